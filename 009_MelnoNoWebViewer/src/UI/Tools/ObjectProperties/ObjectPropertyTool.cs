/*
 * A mouse tool on the 3D city viewer that picks objects under the cursor, highlights them, shows a
 * property menu on right-click and reports an object id on left-click. The constructor only
 * subscribes to model events: ModelLoaded creates the menu, activates the property and flight
 * services and registers the tool as a permanent mouse listener, and ModelClosed undoes this.
 * Down, move and up share _ptStart to tell a click from a drag, and up shares
 * _iCheckCollisionHintCounter to count clicks that hit nothing. Property data is fetched
 * asynchronously, with a marquee progress bar that is hidden when the service's DataFetched event
 * comes back on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.BasicRuntime.Semantic.Databases;
using MelnoNo.BasicRuntime.Services;
using static MelnoNo.BasicRuntime.Services.HighlightingService;
using MelnoNo.WebViewer.Properties;
using MelnoNo.WebViewer.UI.General;
using CityViewer.XML.Constants;
using CityViewer.XML.Settings;
using Shared.Auth;
using Shared.CCF3;
using Shared.Classes;
using Shared.Interfaces;
using Shared.Semantic;
using Shared.UI.Forms;
// ReSharper disable UnusedMethodReturnValue.Local

namespace MelnoNo.WebViewer.UI.Tools.ObjectProperties
{
    /// <summary>
    /// Subclasses can replace the context menu through CreateObjectPropertyMenu and veto left-click
    /// selection through BeforeFireObjectSelected.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ObjectPropertyTool : IToolMouseListener, IDisposable
    {
        /// <summary>
        /// Key for the highlighting context, so every highlight this tool adds lands in the same
        /// context and is disposed with it on model close.
        /// </summary>
        private const string HighlightingContextKey = "ObjectPropertyToolHighlightingContext";
        private bool _openMenuIfNoMouseOver;
        private bool _showPropertyForm;
        
        /// <summary>
        /// Semantic functions whose non-empty value makes an object interactive: hovering it shows
        /// the hand cursor, and right-clicking it opens the menu even when OpenMenuIfNoMouseOver is
        /// false. The list is returned by reference, so callers fill it directly.
        /// </summary>
        private readonly List<SemanticFunction> _handCursorForMouseOver;
        public List<SemanticFunction> HandCursorForMouseOver
        {
            get { return _handCursorForMouseOver; }
        }

        /// <summary>
        /// Only read while the highlighting service is not yet activated; once a context exists,
        /// InitHighlightService returns true whatever this flag is.
        /// </summary>
        public bool HighlightObjects { get; set; }

        /// <summary>
        /// The setter pushes the value to an existing menu; a menu created later gets it in
        /// CreateObjectPropertyMenu.
        /// </summary>
        public bool OpenMenuIfNoMouseOver
        {
            get { return _openMenuIfNoMouseOver; }
            set 
            { 
                _openMenuIfNoMouseOver = value;
                if (_cmPropertyMenu != null)
                {
                    _cmPropertyMenu.PropertysEntry = value;
                }
            }
        }

        public bool ShowPropertyForm
        {
            get { return _showPropertyForm; }
            set
            {
                _showPropertyForm = value;
                if (_cmPropertyMenu != null)
                {
                    _cmPropertyMenu.ShowPropertyForm = value;
                }
            }
        }

        /// <summary>
        /// Raised on a left-click that resolved a non-empty id string, unless
        /// BeforeFireObjectSelected returned false.
        /// </summary>
        public event EventHandler<EventArgs<string>> ObjectSelected;
        /// <summary>
        /// Raised once per "name: value" line by GetProperties, and once per line of a
        /// menu-supplied string.
        /// </summary>
        public event EventHandler<EventArgs<string>> ObjectProperties;

        private ObjectPropertyMenu _cmPropertyMenu;
        protected ICityViewerControl _ctrlViewer;
        private HighlightingContext _ctxHighlighting;
        /// <summary>
        /// Highlight of the current selection, disposed at the start of every un-dragged click.
        /// </summary>
        private Highlight _hoSelection;
        /// <summary>
        /// Held from FetchPropertyData until OnPropertyDataFetched hides and releases it.
        /// </summary>
        private ProgressController _progressController;
        /// <summary>
        /// Press position of a left or right button; reset to (0,0) once a drag is detected, and
        /// mouse-up ignores an empty point, so a press exactly at the origin is ignored too.
        /// </summary>
        private Point _ptStart;
        private FlightService _svcFlight;
        private HighlightingService _svcHighlighting;
        private ObjectPropertyService _svcProperty;

        /// <summary>
        /// Mouse callbacks do nothing useful until a model loads, because the tool registers itself
        /// as a listener only in OnModelLoaded.
        /// </summary>
        protected internal ObjectPropertyTool(ICityViewerControl ctrlViewer)
        {
            _ctrlViewer = ctrlViewer;
            _handCursorForMouseOver = new List<SemanticFunction>();
            ctrlViewer.ModelLoaded += OnModelLoaded;
            ctrlViewer.ModelClosed += OnModelClosed;
        }

        /// <summary>
        /// Reverses OnModelLoaded; any exception is logged and shown in an error dialog instead of
        /// propagating into the viewer's event.
        /// </summary>
        private void OnModelClosed(object sender, EventArgs e)
        {
            try
            {
                _ctrlViewer.UnregisterPermanentToolListener(this);
                if (_cmPropertyMenu != null)
                {
                    _cmPropertyMenu.Dispose();
                    _cmPropertyMenu = null;
                }

                if (_svcHighlighting != null)
                {
                    if (_ctxHighlighting != null)
                    {
                        _ctxHighlighting.Dispose();
                        _ctxHighlighting = null;
                    }

                    // Clearing the service makes InitHighlightService activate it again for the
                    // next model.
                    _svcHighlighting = null;
                }

                _svcProperty = null;
                _svcFlight = null;
            }
            catch (Exception exception)
            {
                log4net.LogManager.GetLogger(GetType()).Error(exception.Message, exception);
                TemplateMessageBox.ShowDialog(_ctrlViewer, Resources.strError, exception);
            }


        }

        /// <summary>
        /// Copies the current flag values, because the property setters only reach a menu that
        /// already exists.
        /// </summary>
        protected virtual ObjectPropertyMenu CreateObjectPropertyMenu()
        {
            return new ObjectPropertyMenu(_ctrlViewer, this)
                       {
                           PropertysEntry = OpenMenuIfNoMouseOver, 
                           ShowPropertyForm = _showPropertyForm
                       };
        }

        private void OnModelLoaded(object sender, EventArgs<CityModel> e)
        {
            if (_cmPropertyMenu != null)
            {
                // Detaching the handler keeps a replaced menu from forwarding ObjectProperties.
                _cmPropertyMenu.ObjectProperties -= CmPropertyMenuOnObjectProperties;
            }

            _cmPropertyMenu = CreateObjectPropertyMenu();
            _cmPropertyMenu.ObjectProperties += CmPropertyMenuOnObjectProperties;

            try
            {
                // ActivateService may throw NotSupportedException, which is swallowed; the tool is
                // then never registered, so it stays inactive for this model although the menu
                // exists.
                _svcProperty = e.Value.ServiceManager.ActivateService<ObjectPropertyService>();
                _svcProperty.DataFetched += OnPropertyDataFetched;

                // TryActivateService may return null; double-click navigation is then skipped.
                _svcFlight = e.Value.ServiceManager.TryActivateService<FlightService>();

                _ctrlViewer.RegisterPermanentToolListener(this);
            }
            catch (NotSupportedException )
            {}
        }

        /// <summary>
        /// The menu may send several lines in one string. "a: 1\nb: 2" raises two events, "a: 1"
        /// and "b: 2"; Trim also strips a trailing '\r'. The menu stays the sender.
        /// </summary>
        private void CmPropertyMenuOnObjectProperties(object sender, EventArgs<string> eventArgs)
        {
            var values = eventArgs.Value.Split('\n');

            foreach (var val in values)
            {
                if (ObjectProperties != null)
                {
                    ObjectProperties.Invoke(sender, new EventArgs<string>(val.Trim()));
                }
            }
        }
        /// <summary>
        /// Starts a fetch only if the service exists, no earlier fetch failed and the data is not
        /// there yet; the progress controller may be null, in which case no bar is shown.
        /// </summary>
        private void FetchPropertyData(ModelUrl url)
        {
            if (_svcProperty != null && !_svcProperty.HasFetchFailed(url) && !_svcProperty.IsDataAvailable(url))
            {
                _progressController = _ctrlViewer.GetProgressController(this);
                if (_progressController != null)
                {
                    _progressController.Style = ProgressBarStyle.Marquee;
                    _progressController.Visible = true;
                }
                _svcProperty.FetchData(url);
            }
        }
        /// <summary>
        /// The event can arrive off the UI thread, so the handler re-posts itself with
        /// BeginControlInvoke and touches the progress bar only on the UI thread.
        /// </summary>
        private void OnPropertyDataFetched(object sender, EventArgs<Pair<ModelUrl, DatabaseType>> e)
        {
            if (_ctrlViewer.InvokeRequired)
            {
                _ctrlViewer.BeginControlInvoke(new EventHandler<EventArgs<Pair<ModelUrl, DatabaseType>>>(OnPropertyDataFetched), sender, e);
                return;
            }

            if (_progressController != null)
            {
                _progressController.Visible = false;
                _progressController.Release();
                _progressController = null;
            }
        }
        /// <summary>
        /// Leaves the viewer reference null, so the tool cannot be used afterwards.
        /// </summary>
        public void Dispose()
        {
            _ctrlViewer.UnregisterPermanentToolListener(this);
            _ctrlViewer.ModelLoaded -= OnModelLoaded;
            _ctrlViewer.ModelClosed -= OnModelClosed;
            _svcProperty = null;
            _svcFlight = null;
            _svcHighlighting = null;
            _ctrlViewer = null;
        }

        /// <summary>
        /// Other buttons leave the previous start point untouched.
        /// </summary>
        public void OnRenderControlMouseDown(MouseEventArgs args, out bool bCancelEvent)
        {
            if (args.Button == MouseButtons.Right || args.Button == MouseButtons.Left)
            {
                _ptStart = args.Location;
            }
            bCancelEvent = false;
        }

        public void OnRenderControlMouseMove(MouseEventArgs args, out bool bCancelEvent)
        {
            if (args.Button == MouseButtons.Right || args.Button == MouseButtons.Left)
            {
                // Squared distance against 40, about 6.3 pixels. From (100,100) to (105,104) gives
                // 25+16=41, a drag; resetting _ptStart to empty makes the following mouse-up skip
                // picking.
                if ((_ptStart.X - args.X) * (_ptStart.X - args.X) + (_ptStart.Y - args.Y) * (_ptStart.Y - args.Y) > 40)
                {
                    // Dragging
                    _ptStart = new Point(0, 0);
                }
            }

            bCancelEvent = false;
        }

        /// <summary>
        /// Assumes a model is loaded, since _svcProperty is used without a null check. Lists the
        /// properties of the object with the given id in the main model as "name: value" events,
        /// and does nothing if no one listens.
        /// </summary>
        public void GetProperties(string strId)
        {
            if (ObjectProperties == null)
            {
                return;
            }
            ModelUrl url = ModelUrl.MainURL;
            // The fetch runs asynchronously; the lookup below does not wait for it.
            if (!_svcProperty.IsDataAvailable(url) && !_svcProperty.HasFetchFailed(url))
            {   // data not yet fetched -> start ansyncronous fetching
                FetchPropertyData(url);
            }
            BoundingBox3D boundingBox3D;
            IList<Pair<SemanticMetadata, object>> propertyList = _svcProperty.GetObjectProperties(strId, url, out boundingBox3D);
            if (propertyList != null)
            {
                // Empty and null values are dropped; metadata keys must be distinct, because Add
                // throws on a duplicate.
                Dictionary<SemanticMetadata, object> properties = new Dictionary<SemanticMetadata, object>(propertyList.Count);
                foreach (Pair<SemanticMetadata, object> pair in propertyList)
                {
                    if(pair.value2 != null && !string.IsNullOrEmpty(pair.value2.ToString()))
                    {   // the metadata has a non empty value
                        properties.Add(pair.value1, pair.value2);
                    }
                }
                // CombineMetas groups the metadata; a group with one entry is labelled with the
                // group Name, a larger group with each entry's ColumnName, and ID metadata always
                // with "ID". A single-entry group "Height" with 12.5 yields "Height: 12.5".
                foreach (SameMetadataList metadataList in SameMetadataList.CombineMetas(properties.Keys))
                {
                    foreach (SemanticMetadata metadata in metadataList.List)
                    {
                        string valueString = "";
                        object value = properties[metadata];
                        // Values of Undefined type keep an empty string and are skipped below.
                        if (metadata.ValueType != SemanticValueType.Undefined)
                        {
                            valueString = value != null ? value.ToString() : null;
                        }
                        if (!string.IsNullOrEmpty(valueString))
                        {   // the metadata has a non empty value (3rd check)
                            string name;
                            if (metadata.Function == SemanticFunction.ID)
                            {
                                name = "ID";
                            }
                            else
                            {
                                name = metadataList.List.Count > 1 ? metadata.ColumnName : metadataList.Name;
                            }
                            ObjectProperties.Invoke(this, 
                                new EventArgs<string>(name + ": " + valueString));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles an un-dragged click: clears the old selection, picks the object at the cursor,
        /// highlights it, then opens the menu (right button) or resolves and reports an id (left
        /// button).
        /// </summary>
        public void OnRenderControlMouseUp(MouseEventArgs args, bool bMouseMovedAfterDown, out bool bCancelEvent)
        {
            bCancelEvent = false;
            if (_svcProperty == null)
            {
                return;
            }
            // A release after movement counts as no miss: the miss counter restarts at 0 unless it
            // is disabled at -1.
            if (bMouseMovedAfterDown)
            {
                if (_iCheckCollisionHintCounter != -1)
                {
                    _iCheckCollisionHintCounter = 0;
                }
                return;
            }

            if (args.Button == MouseButtons.Right || args.Button == MouseButtons.Left)
            {
                if (!_ptStart.IsEmpty)
                {
                    bool bRefresh = false;
                    bool bInvalidate = false;

                    // if old selection, the dispose will remove it from the display
                    if (_hoSelection != null)
                    {
                        _hoSelection.Dispose();
                        _hoSelection = null;
                        bInvalidate = true;
                    }

                    if (_cmPropertyMenu.Tag != null)
                    {
                        var tag = (Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, Highlight>)_cmPropertyMenu.Tag;
                        if (tag.value3 != null)
                        {
                            tag.value3.Dispose();
                            bInvalidate = true;
                        }
                        _cmPropertyMenu.Tag = null;
                    }
                    Overlay ov = null;
                    BoundingBox3D boundingBox3D;
                    IObjectId oId;
                    IList<Pair<SemanticMetadata, object>> propertyList = _svcProperty.GetObjectProperties(args.X, args.Y, out boundingBox3D, out oId);
                    Highlight highlight = null;
                    if (oId != null)
                    {
                        // Any hit marks the event as handled, even if no highlight or menu
                        // follows.
                        bCancelEvent = true;
                        if (!_svcProperty.IsDataAvailable(oId.Url) && !_svcProperty.HasFetchFailed(oId.Url))
                        {   // data not yet fetched -> start ansyncronous fetching
                            FetchPropertyData(oId.Url);
                        }
                        // Highlighting needs a context; without one the object is still selected,
                        // but nothing is drawn around it.
                        if (InitHighlightService())
                        {
                            if (oId.Type == ObjectIdType.Overlay)
                            {
                                ov = (Overlay)oId;
                                highlight = _hoSelection = _ctxHighlighting.AddOverlay(ov, ViewerConstants.BoundingBoxActiveColor);
                                bInvalidate = true;
                            }
                            else if (oId.Type == ObjectIdType.SurfaceId || oId.Type == ObjectIdType.CityObject)
                            {
                                if (_ctxHighlighting != null)
                                {
                                    // The last argument tells the context whether a bounding box
                                    // was found for the object.
                                    highlight = _hoSelection = _ctxHighlighting.AddBuilding(boundingBox3D, oId, ViewerConstants.BoundingBoxActiveColor, boundingBox3D != null);
                                    bInvalidate = true;
                                }
                            }
                        }
                    }

					if (ov != null || oId != null)
					{
						if (args.Button == MouseButtons.Right)
						{
						    // The menu opens when OpenMenuIfNoMouseOver is set, or when a property
						    // whose function is in the hand-cursor list has a non-empty value.
						    bool show = OpenMenuIfNoMouseOver;
							if (!show && propertyList != null)
							{
								foreach (var meta in propertyList)
								{
									if (_handCursorForMouseOver.Contains(meta.value1.Function) &&
										(meta.value2 != null) && !String.IsNullOrEmpty(meta.value2.ToString()))
									{
									    show = true;
									    break;
									}
								}
							}

						    if (show)
						    {
                                // The Tag carries the id, the properties and the highlight, so the
                                // menu can use them and the next click can dispose the highlight.
                                _cmPropertyMenu.Tag = new Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, Highlight>(oId, propertyList, highlight);
						        _cmPropertyMenu.Show(_ctrlViewer.RenderControl, args.X, args.Y);
						    }
						}
						else
						{
						    // find technical ID
						    string objId = null;
						    // An overlay is identified by its name; otherwise by the ID property,
						    // where the last match wins and a non-string value gives null.
						    if (ov != null)
						    {
						        objId = ov.Name;
						    }
                            else if (propertyList != null)
                            {
                                foreach (Pair<SemanticMetadata, object> meta in propertyList)
                                {
                                    if (meta.value1.Function == SemanticFunction.ID)
                                    {
                                        // ReSharper disable once RedundantCast
                                        objId = meta.value2 as string;
                                    }
                                }
                            }

						    // Surfaces and city objects without an ID property fall back to the
						    // service's id string, but only if an ObjectIdService can be
						    // activated.
						    if (objId == null && (oId.Type == ObjectIdType.SurfaceId || oId.Type == ObjectIdType.CityObject))
						    {
                                var osv = _ctrlViewer.Runtime.Model.ServiceManager.TryActivateService<ObjectIdService>();
                                if (osv != null)
                                {
                                    objId = _svcProperty.GetObjectIdString(oId);
                                }
                            }

						    // An empty id passes null to the hook, and ObjectSelected is not
						    // raised.
						    if (string.IsNullOrEmpty(objId))
						    {
                                // invalid
						        oId = null;
						    }
                            // allow overwriting of the click
						    var selectionAllowed = BeforeFireObjectSelected(oId, propertyList, highlight, ov);
                            // A left-click sets bRefresh, so it renders only if highlights
                            // changed; right-clicks and misses always render.
                            bRefresh = true;
						    if (selectionAllowed && ObjectSelected != null && !string.IsNullOrEmpty(objId))
						    {
                                ObjectSelected(this, new EventArgs<string>(objId)); 
						    }
						}
					}
					else
					{
					    // A miss with either button still calls the hook with null, so subclasses
					    // can react to deselection.
					    BeforeFireObjectSelected(null, null, highlight, ov);
					}

                    // highlight or remove highlight along object border
                    if (oId != null)
                    {
                        // A hit disables the collision hint for good; only misses count toward it.
                        _iCheckCollisionHintCounter = -1;
                    }
                    else
                    {
                        if (_iCheckCollisionHintCounter != -1)
                        {
                            // Three misses in a row (0→1→2→3) show the hint once, and the counter
                            // is then disabled.
                            if (++_iCheckCollisionHintCounter >= 3)
                            {
                                _ctrlViewer.CheckCollisionHint(this);
                                _iCheckCollisionHintCounter = -1;
                            }
                        }
                    }
                    if (!bRefresh)
                    {
                        bInvalidate = true;
                    }
                    if (bInvalidate)
                    {
                        _ctrlViewer.Runtime.Render();
                    }
				}
			}
		}
        
        /// <summary>
        /// On hover with no button pressed and data loaded for the current url, shows the hand
        /// cursor over an object that has a non-empty string value for one of the
        /// HandCursorForMouseOver functions. Non-string values are ignored here, unlike on
        /// right-click. This method never resets the cursor.
        /// </summary>
        public void OnRenderControlMouseMoveIntermittent(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
            if (_svcProperty == null)
            {
                return;
            }
            if (args != null && args.Button == MouseButtons.None 
                && _svcProperty.IsDataAvailable(_svcProperty.CurrentUrl)) // no drag action
            {
                BoundingBox3D bbox;
                IObjectId oId;
                var items = _svcProperty.GetObjectProperties(args.X, args.Y, out bbox, out oId);
                if (items != null && items.Count > 0)
                {   // gui found an mained object
                    foreach (Pair<SemanticMetadata, object> meta in items)
                    {
                        if (_handCursorForMouseOver.Contains(meta.value1.Function) && 
                            !string.IsNullOrEmpty(meta.value2 as string))
                        {
                            bCancelEvent = true;
                            break;
                        }
                    }
                }
            }
            if (bCancelEvent)
            {
                if (_ctrlViewer.RenderControl.Cursor != Cursors.Hand)
                {
                    _ctrlViewer.RenderControl.Cursor = Cursors.Hand;
                }
            }
        }

        public void OnRenderControlMouseWheel(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        /// <summary>
        /// Needs the flight service. A hit with a bounding box flies to the building; a terrain hit
        /// without one flies to the picked point, each only if its ViewerSettings flag is on.
        /// </summary>
        public void OnRenderControlMouseDoubleClick(MouseEventArgs args, out bool bCancelEvent) // implements IToolMouseListener.OnRenderControlMouseDoubleClick
        {
            bCancelEvent = false;
            if (_svcProperty == null)
            {
                return;
            }
            if (_svcFlight != null)
            {
                BoundingBox3D boundingBox3D;
                IObjectId oId = _svcProperty.GetObject(args.X, args.Y, out boundingBox3D);
                if (boundingBox3D != null)
                {
                    if (ViewerSettings.GetInstance().FocusBuildingOnDoubleClick)
                    {
                        _svcFlight.NavigateTo(boundingBox3D, false);
                        bCancelEvent = true;
                    }
                }
                else if (oId != null && oId.Type == ObjectIdType.Terrain)
                {
                    if (ViewerSettings.GetInstance().NavigateToTerrainOnDoubleClick)
                    {       // in general the select point has a negative offset to the camera position 
                        // Lifts the target to the camera's current altitude: camera Z 350 over a
                        // point at Z 50 gives height 300, so the target is at Z 350.
                        decimal height = _ctrlViewer.Runtime.Camera.Position.Geo.Z - oId.Position.Geo.Z;
                        Location location =
                            oId.Position + new GeoVector3(0, 0, height);
                        _svcFlight.NavigateTo(location, false, true);
                        bCancelEvent = true;
                    }
                }
            }
        }

        #region IToolMouseListener Members
        /// <summary>
        /// Registration holds no resources, so there is nothing to release.
        /// </summary>
        public void OnMouseListenerUnregistered()
        {
        }
        #endregion

        #region public class NamedLink
        // ReSharper disable once UnusedTypeParameter
        public class NamedLink: Pair<string>
		{
			public string Name { get { return value1; } }
			public string Link { get { return value2; } }
			public NamedLink(string strName, string strLink)
			{
				this.value1 = strName;
				this.value2 = strLink;
			}
			public override string ToString()
			{
				return Name;
			}
		}
		#endregion

        /// <summary>
        /// Activates the highlighting service lazily on the first pick and returns whether a
        /// context is available.
        /// </summary>
        private bool InitHighlightService()
        {
            if (HighlightObjects)
            {
                if (_svcHighlighting == null)
                {
                    _svcHighlighting = _ctrlViewer.Runtime.Model.ServiceManager.TryActivateService<HighlightingService>();
                    if (_svcHighlighting != null)
                    {
                        _ctxHighlighting = _svcHighlighting.GetContext(HighlightingContextKey);
                    }
                }
            }
            return _ctxHighlighting != null;
        }

        /// <summary>
        /// Hook called on every un-dragged left-click and on every miss; returning false suppresses
        /// ObjectSelected.
        /// </summary>
        protected virtual bool BeforeFireObjectSelected(IObjectId oId, IList<Pair<SemanticMetadata, object>> listProperties, Highlight ho, Overlay ov)
        {
            return true;
        }

        /// <summary>
        /// -1 disables the collision hint; otherwise the number of consecutive un-dragged clicks
        /// that hit nothing.
        /// </summary>
        private int _iCheckCollisionHintCounter;
    }

}
