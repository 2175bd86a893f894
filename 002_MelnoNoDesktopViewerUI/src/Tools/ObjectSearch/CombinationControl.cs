/*
 * A fixed-size strip with two radio buttons that picks how a search condition joins the one before
 * it, reported as a QueryCriteria.BoolOperator.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Semantic;

namespace MelnoNo.DesktopViewer.UI.Tools.ObjectSearch {
    [ComVisible( false )]
    public partial class CombinationControl : UserControl {
        /// <summary>
        /// 初期化
        /// </summary>
        public CombinationControl () {
            InitializeComponent();
        }

        /// <summary>
        /// Gives Or whenever rad_and is unchecked; rad_and starts checked, so the default is And.
        /// </summary>
        public QueryCriteria.BoolOperator GetOperator () {
            if ( rad_and.Checked ) {
                return QueryCriteria.BoolOperator.And;
            } else {
                return QueryCriteria.BoolOperator.Or;
            }
        }
    }
}
