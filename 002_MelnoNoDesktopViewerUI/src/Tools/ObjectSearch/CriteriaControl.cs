/*
 * One row of the object search, where the user picks an attribute and enters an operator and
 * operand in the SemanticCriteria editor, with an and/or strip above and a delete button.
 * SetMetadata stores the attribute list, and each dropdown refills the combo from it. Choosing an
 * attribute passes it to _Criteria. GetOperator, GetOperand and GetCompositeOperator return the
 * row as query text. On a FormatException they highlight the error in _Criteria and rethrow.
 * IsFirst drops the and/or strip and the delete button from the first row.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Semantic;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Diagnostics;

namespace MelnoNo.DesktopViewer.UI.Tools.ObjectSearch {
    [ComVisible( false )]
    public partial class CriteriaControl : UserControl {
        /// <summary> 最初のパネル？(AND、ORの指定が無い) </summary>
        private bool _bIsFirst = false;
        /// <summary> メタデータ </summary>
        private List<SameMetadataList> _listMetadata = null;
        /// <summary>
        /// すべての&lt;属性名,メタデータ&gt;群
        /// この属性で検索語句の候補をドロップダウンする時に使用される
        /// </summary>
        internal IList<SameMetadataList> MetadataAll {
            get {
                // Builds a new read-only wrapper on each read, so callers cannot add or remove
                // entries. Before SetMetadata the field is null, and the ReadOnlyCollection
                // constructor throws ArgumentNullException.
                return new ReadOnlyCollection<SameMetadataList>( _listMetadata );
            }
        }

        public bool IsFirst {
            get {
                return this._bIsFirst;
            }
            set {
                _bIsFirst = value;

                // 最初のパネルの場合は不要な部分を非表示に
                if ( _bIsFirst && panel3.Contains( _btnDelete ) && this.Controls.Contains( cbo_compositeOperator ) ) {
                    int cboHeight = cbo_compositeOperator.Height;
                    this.Controls.Remove( cbo_compositeOperator );
                    panel3.Controls.Remove( _btnDelete );
                    // The strip is docked at the top and is 15 high, so the row goes from 41 to
                    // 26, the height of panel1.
                    this.Height -= cboHeight;
                }
            }
        }

        /// <summary>削除ボタンがクリックされた時のイベントハンドラ</summary>
        public event EventHandler DeleteButtonClicked;

        /// <param name="errorProvider"></param>
        public CriteriaControl ( ErrorProvider errorProvider ) {
            InitializeComponent();
            // Must follow InitializeComponent, because that is where _Criteria is created.
            _Criteria.SetErrorProvider( errorProvider );
        }

        /// <summary>
        /// 検索条件が有効かどうか取得する。
        /// 有効の場合はアクティブコントロールの状態による。
        /// </summary>
        public bool CriteriaEnabled {
            get {
                // Changes only when the active checkbox is toggled, so an unchecked row reports
                // false.
                return _Criteria.Enabled;
            }
        }

        /// <summary>
        /// 入力検証を行う
        /// </summary>
        /// <returns></returns>
        public bool DoValidate () {
            try {
                // The operand is parsed only for its FormatException. The value is discarded.
                // Success clears any earlier error mark, and failure leaves the message shown.
                _Criteria.GetOperand();
                _Criteria.ClearError();
                return true;
            } catch ( System.FormatException ex ) {
                _Criteria.HighlightError( ex.Message );
                return false;
            }
        }

        public string GetOperand () {
            try {
                var operand = _Criteria.GetOperand().ToString();
                _Criteria.ClearError();
                return operand;
            } catch ( System.FormatException ex ) {
                _Criteria.HighlightError( ex.Message );
                // Rethrows after marking the error, so callers of GetOperand must catch
                // FormatException themselves.
                throw;
            }
        }

        /// <param name="bOperandIsNull"></param>
        /// <returns></returns>
        public string GetOperator ( bool bOperandIsNull ) {
            // bOperandIsNull turns each comparison into IS or IS NOT. For example, Greater gives
            // ">" with a value, but "IS NOT" with a null operand.
            try {
                var ope = _Criteria.GetOperator();
                _Criteria.ClearError();

                switch ( ope ) {
                    case QueryCriteria.Operator.Equal:
                        return ( !bOperandIsNull ) ? "=" : "IS";
                    case QueryCriteria.Operator.Greater:
                        return ( !bOperandIsNull ) ? ">" : "IS NOT";
                    case QueryCriteria.Operator.GreaterEqual:
                        return ( !bOperandIsNull ) ? ">=" : "IS NOT";
                    case QueryCriteria.Operator.Less:
                        return ( !bOperandIsNull ) ? "<" : "IS";
                    case QueryCriteria.Operator.LessEqual:
                        return ( !bOperandIsNull ) ? "<=" : "IS";
                    case QueryCriteria.Operator.Like:
                        return ( !bOperandIsNull ) ? "like" : "IS NOT";
                    case QueryCriteria.Operator.NotEqual:
                        return ( !bOperandIsNull ) ? "!=" : "IS NOT";
                    default:
                        // An operator value not listed above stops in the debugger if one is
                        // attached, then falls through to the "=" below.
                        if ( Debugger.IsAttached )
                            Debugger.Break();
                        break;
                }
                return "=";
            } catch ( System.FormatException ex ) {
                _Criteria.HighlightError( ex.Message );
                throw;
            }
        }

        /// <summary>
        /// 指定の属性群を設定する
        /// </summary>
        /// <param name="list"></param>
        internal void SetMetadata ( List<SameMetadataList> list ) {
            // Keeps the caller's list itself; the combo is filled only in OnMetadataDropDown.
            _listMetadata = list;

            // コンボボックスに新たに追加した場合
            if ( _comboAttribute.Items.Count > 0 )
                _comboAttribute.SelectedIndex = 0;
        }

        /// <summary>
        /// 選択中の属性状態を返す。
        /// PickListFilterクラスで使用するためのもの。
        /// </summary>
        internal SameMetadataList GetSelectedMetadata () {
            // Gives null when nothing is selected.
            return (SameMetadataList)_comboAttribute.SelectedItem;
        }

        /// <summary>
        /// 属性が変化したイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMetadataSelectedIndexChanged ( object sender, System.EventArgs e ) {
            SameMetadataList type = (SameMetadataList)_comboAttribute.SelectedItem;
            // Passes the selection, which may be null, to _Criteria so the operand input matches
            // the chosen attribute.
            _Criteria.SetContentToSelect( type );
        }

        /// <summary>
        /// ドロップダウン時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMetadataDropDown ( object sender, System.EventArgs e ) {
            float maxWidth = 0;

            // DropDownWidthをアイテムの文字列で調整
            var scrollWidth = ( ( _comboAttribute.Items.Count > _comboAttribute.MaxDropDownItems ) ? SystemInformation.VerticalScrollBarWidth : 0 );

            // コンボボックスに再設定
            _comboAttribute.Items.Clear();
            // DropDownWidthをアイテムの文字列で調整
            using ( var gra = _comboAttribute.CreateGraphics() ) {
                foreach ( SameMetadataList mdl in _listMetadata ) {
                    var size = gra.MeasureString( mdl.ToString(), _comboAttribute.Font );
                    maxWidth = Math.Max( maxWidth, size.Width );

                    _comboAttribute.Items.Add( mdl );
                }
            }
            // Never narrower than the combo itself. For example, with a width of 89, a widest text
            // of 120.6 and a 17-pixel scroll bar, the result is max(89, 120 + 17) = 137.
            _comboAttribute.DropDownWidth = Math.Max( _comboAttribute.Width, (int)maxWidth + scrollWidth );
        }

        #region コンパウンド

        public string GetCompositeOperator () {
            // Still answers after IsFirst removes the strip from the layout, giving "and" by
            // default.
            switch ( cbo_compositeOperator.GetOperator() ) {
                case QueryCriteria.BoolOperator.And:
                    return "and";
                case QueryCriteria.BoolOperator.Or:
                    return "or";
            }
            // Reached only if GetOperator returned neither And nor Or.
            return "";
        }
        #endregion

        /// <summary>
        /// 検索有効になったかのチェック状態が変化した時のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnActiveCheckCheckedChanged ( object sender, System.EventArgs e ) {
            // Both controls follow the checkbox, which starts checked.
            _comboAttribute.Enabled = _cbActive.Checked;
            _Criteria.Enabled = _cbActive.Checked;
        }

        /// <summary>
        /// 更にOR条件で検索設定を行うためのパネルを削除する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeleteButtonClick ( object sender, System.EventArgs e ) {
            // Forwards the click with this row as the sender; the null check covers the case of no
            // subscribers.
            if ( this.DeleteButtonClicked != null )
                this.DeleteButtonClicked( this, e );
        }

        /// <summary>検索条件</summary>
        private SemanticCriteria _Criteria;
        /// <summary>属性コンボボックス</summary>
        protected System.Windows.Forms.ComboBox _comboAttribute;
        /// <summary>削除ボタン</summary>
        private System.Windows.Forms.Button _btnDelete;
        /// <summary>所属条件</summary>
        private CombinationControl cbo_compositeOperator;
        /// <summary>検索有効になったかのチェックボックス</summary>
        private System.Windows.Forms.CheckBox _cbActive;
        /// <summary>
        /// _pnlLeft docks left and holds panel2 (the checkbox) and the combo. panel1 fills the area
        /// below the strip. panel3 docks right and holds the delete button that IsFirst removes.
        /// </summary>
        private System.Windows.Forms.Panel _pnlLeft;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
    }
}
