/*
 * Adapts the viewer runtime and its services to the ICityViewer interface, so tool code such as
 * the road-condition highlighter works through interfaces rather than the runtime types. Each call
 * goes to one of two places. Some go to the wrapped CityViewerControl, which covers docking, tool
 * listeners, model events and the render control. The rest go to one of the internal service
 * fields, which the constructor does not set and which must be assigned before their members are
 * used. Runtime Overlay objects returned by the services are wrapped in IOverlayImpl before they
 * leave this class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.DesktopViewer.UI.Tools.RoadCondition;
using MelnoNo.WebViewer.UI;
using MelnoNo.WebViewer.UI.Tools;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Shared.Interfaces.Delegates;
using WeifenLuo.WinFormsUI.Docking;
using EventArgs = System.EventArgs;

namespace MelnoNo.DesktopViewer
{
    using Control=System.Windows.Forms.Control;
    using System.Windows.Forms;

    public class ICityViewerImpl : ICityViewer
    {
        private readonly CityViewerControl _ctrl;

        /// <summary>
        /// Assigned from outside the constructor. Render, SaveScreenshot and RenderControlHandle
        /// dereference it, so they fail with a null reference until it is set.
        /// </summary>
        internal BasicRuntime.BasicRuntime _runtime;

        internal HighlightingService _highlightingService;

        internal OverlayService _overlayService;

        internal ObjectIdService _objectIdService;

        internal FlightService _flightService;

        /// <summary>
        /// Stores only the control. The runtime and the four service fields stay null at this
        /// point.
        /// </summary>
        public ICityViewerImpl(CityViewerControl ctrlCityViewer)
        {
            _ctrl = ctrlCityViewer;
        }

        public void Render()
        {
            _runtime.Render();
        }

        public IHighlightingContext GetContext(string str)
        {
            return new IHighlightingContextImpl(_highlightingService.GetContext(str));
        }

        /// <summary>
        /// Returns null when no overlay is at the pixel. Otherwise a new IOverlayImpl wraps the
        /// hit, so two calls for the same spot yield two distinct wrapper objects.
        /// </summary>
        public IOverlay GetOverlayAtPosition(int x, int y)
        {
            Overlay ov = _overlayService.GetOverlayAtPosition(x, y);
            if (ov != null)
                return new IOverlayImpl(ov);

            return null;
        }

        public IntPtr RenderControlHandle { get { return _runtime.RenderControlHandle; } }
        public Control RenderControl { get { return _ctrl.RenderControl; } }

        public DockPanel DockMainPanel { get { return _ctrl.DockMainPanel; } }

        /// <summary>
        /// Only results that are runtime Overlay instances get wrapped in IOverlayImpl. Any other
        /// object id, including null, is passed through unchanged.
        /// </summary>
        public IObjectId GetObjectId(int i, int i1)
        {
            IObjectId result = _objectIdService.GetObjectId(i, i1);
            if (result is Overlay)
            {
                return new IOverlayImpl((Overlay)result);
            }
            return result;
        }
        #region IControlableCityViewer impl
        public void BeginBulkPositionUpdate()
        {
            _overlayService.BeginBulkPositionUpdate();
        }

        public void EndBulkPositionUpdate()
        {
            _overlayService.EndBulkPositionUpdate();
        }
        #endregion
        /// <summary>
        /// Wraps each created SimpleFeatureOverlay in the same order the overlay service returned
        /// them. The result list is sized up front to that count.
        /// </summary>
        public IList<IOverlay> CreateMultipleFromShapeFile(string getShapePath, GetShapeAttributeDelegate getShapeOverlayAttribute)
        {
            IList<SimpleFeatureOverlay> ovList = _overlayService.CreateMultipleFromShapeFile(getShapePath, getShapeOverlayAttribute);
            List<IOverlay> result = new List<IOverlay>(ovList.Count);
            foreach (SimpleFeatureOverlay ov in ovList)
            {
                result.Add(new IOverlayImpl(ov));
            }

            return result;
        }

        public void NavigateTo(BoundingBox3D boxDestination, SimpleVoid delOnStopped)
        {
            _flightService.NavigateTo(boxDestination, delOnStopped);
        }

        public bool SaveScreenshot(string absFileName, ImageFileFormat jpg)
        {
            return _runtime.SaveScreenshot(absFileName, jpg);
        }

        public void AddDockWindow(DockContent dock, DockState dockLeft)
        {
            _ctrl.AddDockWindow(dock, dockLeft);
        }

        /// <summary>
        /// Handlers are attached to and removed from the control's event directly, so the sender
        /// and arguments they receive are whatever the control raises.
        /// </summary>
        public event EventHandler<EventArgs<CityModel>> ModelLoaded
        {
            add
            {
                _ctrl.ModelLoaded += value;
            }

            remove
            {
                _ctrl.ModelLoaded -= value;
            }
        }

        public event EventHandler ModelClosed
        {
            add
            {
                _ctrl.ModelClosed += value;
            }

            remove
            {
                _ctrl.ModelClosed -= value;
            }
        }

        public void RegisterToolListener(IToolMouseListener mouseListener, Cursor current)
        {
            _ctrl.RegisterToolListener(mouseListener, current);
        }

        public void RegisterToolListener(IToolKeyboardListener keyboardListener)
        {
            _ctrl.RegisterToolListener(keyboardListener);
        }
    }
}
