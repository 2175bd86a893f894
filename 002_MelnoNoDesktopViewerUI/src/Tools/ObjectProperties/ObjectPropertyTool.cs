/*
 * Desktop object property tool that creates the desktop menu variant and, before an object
 * selection is reported, pushes it to the PoI search, overlay and properties forms. The properties
 * form only receives the selection while its dock state is neither Hidden nor Unknown. Its flag is
 * true only when neither of the other forms reported taking the selection.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Shared.Classes;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Semantic;
using static MelnoNo.BasicRuntime.Services.HighlightingService;
using MelnoNo.DesktopViewer.UI.Tools.Overlays;
using MelnoNo.DesktopViewer.UI.Tools.PoIs;
using MelnoNo.WebViewer;

namespace MelnoNo.DesktopViewer.UI.Tools.ObjectProperties
{
    [ComVisible(false)]
	internal class ObjectPropertyTool : WebViewer.UI.Tools.ObjectProperties.ObjectPropertyTool
    {
        #region Constructors (1)

        private readonly PoiSearchForm _formPoiSearch = null;
        private readonly OverlayForm _formOverlays = null;
        private readonly ObjectPropertiesForm _formProperties = null;
        protected internal ObjectPropertyTool(ICityViewerControl ctrlViewer, ObjectPropertiesForm formProperties, PoiSearchForm formPoiSearch, OverlayForm formOverlays)
            : base(ctrlViewer)
		{
            _formPoiSearch = formPoiSearch;
            _formOverlays = formOverlays;
            _formProperties = formProperties;
		}

        #endregion Constructors

        #region Methods (2)

        // Protected Methods (2) 

        protected override WebViewer.UI.Tools.ObjectProperties.ObjectPropertyMenu CreateObjectPropertyMenu()
		{
			// Both the menu and the tool get ShowPropertyForm set, and the menu is tied to the
			// same properties form the tool holds.
			var menu = new ObjectPropertyMenu(_ctrlViewer, _formProperties)
					{
						PropertysEntry = true,
						ShowPropertyForm = true
					};
            ShowPropertyForm = true;
            return menu;
		}

        protected override bool BeforeFireObjectSelected(IObjectId oId, IList<Pair<SemanticMetadata, object>> listProperties, Highlight ho, Overlay ov)
		{
			var triple = new Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, Highlight>(oId, listProperties, ho);
			// The PoI and overlay forms are each offered the selection, even when the first
			// returns true.
			var bPoiSelected = _formPoiSearch.SetSelection(triple);			
			var bOverlaySelected = _formOverlays.SetSelection(ov);
            // A Hidden or Unknown dock state means the form is not shown, so it is skipped. The
            // second argument is true only when both SetSelection calls returned false; for
            // example, a PoI match passes false.
            if (_formProperties.DockState != WeifenLuo.WinFormsUI.Docking.DockState.Hidden && _formProperties.DockState != WeifenLuo.WinFormsUI.Docking.DockState.Unknown)
            {
                _formProperties.SetSelection(triple, (!bPoiSelected && !bOverlaySelected));
            }
			// Returns true whichever form took the selection.
			return true;
		}

        #endregion Methods
    }
}
