/*
 * Desktop object property menu: clicking the properties entry forwards the selection held in the
 * menu's Tag to the properties form. The link list is filled from the action string of a feature
 * attached to an overlay.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Shared.Classes;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Semantic;
using static MelnoNo.BasicRuntime.Services.HighlightingService;
using MelnoNo.DesktopRuntime.Services.Feature;
using MelnoNo.WebViewer;

namespace MelnoNo.DesktopViewer.UI.Tools.ObjectProperties
{
    [ComVisible(false)]
	internal class ObjectPropertyMenu : WebViewer.UI.Tools.ObjectProperties.ObjectPropertyMenu
    {
        #region Fields (1)

        private readonly ObjectPropertiesForm _formProperties;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Passes null for the base constructor's second argument and keeps the properties form for
        /// click handling.
        /// </summary>
        protected internal ObjectPropertyMenu(ICityViewerControl ctrlViewer, ObjectPropertiesForm formProperties)
			: base(ctrlViewer, null)
		{
            _formProperties = formProperties;
		}

        #endregion Constructors

        #region Methods (2)

        // Protected Methods (2) 

        protected override void OnPropertyItemClick(object sender, EventArgs e)
		{
			// Tag must hold the selection triple; it is cleared after reading so the menu does not
			// keep the selection once handled.
			var triple = (Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, Highlight>)Tag;
            Tag = null;
			_formProperties.SetSelection(triple, true);        }

		protected override bool FillLinkList(Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, Highlight> triple)
		{
            if (triple == null)
                return false;
			// Only an object id that is an Overlay tagged with a Feature with a non-empty action
			// yields a link. The action string serves as both the item text and its Tag for
			// OnLinkClicked; every other case returns false.
			var ov = triple.value1 as Overlay;
			if (ov != null && ov.Tag is Feature)
			{
				var feature = (Feature)ov.Tag;
				if (!String.IsNullOrEmpty(feature.szAction))
				{
					var szLink = feature.szAction;
					var stItem = _tsiLinks.DropDownItems.Add(szLink, null, OnLinkClicked);
					stItem.Tag = szLink;

					return true;
				}
			}
            return false;
		}

        #endregion Methods
    }
}
