/*
 * Keeps the shadow-simulation settings of a city viewer and mirrors them onto the
 * ShadowSimulationService of whichever model is open. The settings object outlives models.
 * ModelLoaded activates the service for the new model and pushes the current settings into it, and
 * ModelClosed drops the service so later changes are only stored. SetShadowSimulation and the
 * SetConfig overloads update the settings, push them, and in some cases ask the runtime to render.
 * GetInteger and GetFloat read the settings back by numeric config id.
 */
using System;
using System.Runtime.InteropServices;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Services;
using CityViewer.XML.Tools;
using CityViewer.XML.Types;
using Shared.Classes;

namespace MelnoNo.WebViewer.UI.Tools.ShadowSimulation
{
    [ComVisible(false)]
    internal class ShadowSimulation
    {
        #region Fields

        /// <summary>
        /// Config ids: Active, DateTime, SmoothingType and RenderAlways go through the int
        /// overloads, while Range and Opacity go through the float ones.
        /// </summary>
        private const int ConfigIdActive = 60010;
        private const int ConfigIdDateTime = 60020;
        private const int ConfigIdRange = 60030;
        private const int ConfigIdSmoothingType = 60040;
        private const int ConfigIdOpacity = 60050;
        private const int ConfigIdRenderAlways = 60060;

        protected readonly ICityViewerControl _ctrlViewer;

        private ShadowSimulationSettings _settings;
        /// <summary>
        /// Null while no model is open; every use checks for null first.
        /// </summary>
        private ShadowSimulationService _svcSimulation;

        #endregion

        #region Properties

        /// <summary>
        /// The setter casts with as, so a ToolSettings of another type leaves _settings null.
        /// </summary>
        protected internal ToolSettings Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value as ShadowSimulationSettings;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Subscribes before Initialize so that a model loaded afterwards is caught by the event,
        /// while Initialize covers a model that is already loaded.
        /// </summary>
        internal ShadowSimulation(ICityViewerControl ctrlViewer)
        {
            _ctrlViewer = ctrlViewer;

            ctrlViewer.ModelLoaded += new EventHandler<EventArgs<CityModel>>(OnModelLoaded);
            ctrlViewer.ModelClosed += new EventHandler(OnModelClosed);

            Initialize(ctrlViewer);
        }

        #endregion

        #region Event Handlers

        private void OnModelClosed(object sender, EventArgs e)
        {
            _svcSimulation = null;
        }

        #endregion

        #region Private Methods

        private void Initialize(ICityViewerControl ctrlViewer)
        {
            // The settings must exist before OnModelLoaded runs, because it pushes them to the
            // service.
            _settings = new ShadowSimulationSettings(GetType().FullName);
            if ((_ctrlViewer.Runtime != null) && (_ctrlViewer.Runtime.IsModelLoaded))
            {
                OnModelLoaded(this, new EventArgs<CityModel>(_ctrlViewer.Runtime.Model));
            }
        }

        private void OnModelLoaded(object sender, EventArgs<CityModel> eventArgs)
        {
            _svcSimulation = eventArgs.Value.ServiceManager.TryActivateService<ShadowSimulationService>();
            SetSettingsToService();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Stores and pushes all six values but requests no render.
        /// </summary>
        public void SetShadowSimulation(bool bActive, float fOpacity, float fRange, bool bRenderAlways, ShadowSmoothingType smoothingType, DateTime time)
        {
            _settings.Active = bActive;
            _settings.Opacity = fOpacity;
            _settings.Range = fRange;
            _settings.RenderAlways = bRenderAlways;
            _settings.SmoothingType = smoothingType;
            _settings.Time = time;
            SetSettingsToService();
        }

        public void SetConfig(int iConfigId, int value)
        {
            bool bChanged = false;

            switch (iConfigId)
            {
                // Active always counts as a change and renders even if the service is now
                // disabled. Turning shadows off sets Enabled to false, and without the id check
                // below no Render call would follow.
                case ConfigIdActive:
                    _settings.Active = (value != 0);
                    bChanged = true;
                    break;
                case ConfigIdDateTime:
                    // The int value is converted by DateTimeFromUnixTime; GetInteger converts it
                    // back with UnixTimeFromDateTime.
                    _settings.Time = Shared.Classes.Tools.DateTimeFromUnixTime(value);
                    bChanged = true;
                    break;
                case ConfigIdSmoothingType:
                    // An undefined value throws before anything is pushed, and the message lists
                    // the valid enum values and names.
                    if (Enum.IsDefined(typeof(ShadowSmoothingType), value))
                    {
                        _settings.SmoothingType = (ShadowSmoothingType)value;
                        bChanged = true;
                    }
                    else
                    {
                        throw new FormatException("Invalid CS_SHADOW_SMOOTHINGTYPE: " + value + Environment.NewLine + "Valid values are: "
                            + Shared.Classes.Tools.Enum<ShadowSmoothingType>.GetValidValuesAndNamesDescription());
                    }
                    break;
                // RenderAlways is stored and pushed but leaves bChanged false, so it triggers no
                // render on its own.
                case ConfigIdRenderAlways:
                    _settings.RenderAlways = (value != 0);
                    break;
            }

            // Runs for every id, including unknown ones that changed nothing.
            SetSettingsToService();

            if ((bChanged) && (_svcSimulation != null))
            {
                if ((_svcSimulation.Enabled) || (iConfigId == ConfigIdActive))
                {
                    _ctrlViewer.Runtime.Render();
                }
            }
        }

        public void SetConfig(int iConfigId, float value)
        {
            bool bChanged = false;
            
            switch (iConfigId)
            {
                case ConfigIdRange:
                    _settings.Range = value;
                    bChanged = true;
                    break;
                case ConfigIdOpacity:
                    // Opacity is clamped to 0..1, so 1.5 becomes 1 and -0.2 becomes 0; Range is
                    // stored as given.
                    value = Math.Max(0, value);
                    value = Math.Min(value, 1);
                    _settings.Opacity = value;
                    bChanged = true;
                    break;
            }

            SetSettingsToService();

            if ((bChanged) && (_svcSimulation != null))
            {
                // The settings are pushed first, so Enabled here already reflects them; float
                // changes redraw only while the simulation is enabled.
                if (_svcSimulation.Enabled)
                {
                    _ctrlViewer.Runtime.Render();
                }
            }
        }

        /// <summary>
        /// Unknown ids, including the float ids Range and Opacity, return the id itself; for
        /// example, GetInteger(60030) gives 60030.
        /// </summary>
        public int GetInteger(int iConfigId)
        {
            switch (iConfigId)
            {
                case ConfigIdActive:
                    return _settings.Active ? 1 : 0;
                case ConfigIdDateTime:
                    return Shared.Classes.Tools.UnixTimeFromDateTime(_settings.Time);
                case ConfigIdSmoothingType:
                    return Convert.ToInt32(_settings.SmoothingType);
                case ConfigIdRenderAlways:
                    return _settings.RenderAlways ? 1 : 0;
                default:
                    {
                        return iConfigId;
                    }
            }
        }

        /// <summary>
        /// Likewise, an unknown id comes back as its own value converted to float.
        /// </summary>
        public float GetFloat(int iConfigId)
        {
            switch (iConfigId)
            {
                case ConfigIdRange:
                    return _settings.Range;
                case ConfigIdOpacity:
                    return _settings.Opacity;
                default:
                    {
                        return iConfigId;
                    }
            }
        }

        private void SetSettingsToService()
        {
            if (_svcSimulation != null)
            {
                _svcSimulation.Enabled = _settings.Active;
                _svcSimulation.Opacity = _settings.Opacity;
                _svcSimulation.Range = _settings.Range;
                _svcSimulation.RenderShadowAlways = _settings.RenderAlways;
                _svcSimulation.SmoothingType = _settings.SmoothingType;
                _svcSimulation.DateTime = _settings.Time;
            }
        }

        #endregion
    }
}
