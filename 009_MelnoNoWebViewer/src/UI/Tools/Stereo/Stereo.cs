/*
 * Keeps stereo-rendering settings (active flag, eye distance, focal distance) that survive model
 * changes, and copies them onto the StereoService of whatever model is open. ModelLoaded activates
 * the service and pushes the settings; ModelClosed drops the service, so changes are only stored
 * until the next load. SetConfig and the getters expose the settings by numeric id, and SetConfig
 * requests a render when a change can alter the image.
 */
using System;
using System.Runtime.InteropServices;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Services;
using CityViewer.XML.Tools;
using Shared.Classes;

namespace MelnoNo.WebViewer.UI.Tools.Stereo
{
    [ComVisible(false)]
    internal class Stereo
    {
        #region Fields

        private const int ConfigIdActive = 70010;
        private const int ConfigIdEyeDistance = 70020;
        private const int ConfigIdFocalDistance = 70030;

        protected readonly ICityViewerControl _ctrlViewer;

        /// <summary>
        /// Replaced only by Initialize or by the Settings setter, which leaves it null for a value
        /// that is not a StereoSettings.
        /// </summary>
        private StereoSettings _settings;
        /// <summary>
        /// Null while no model is open; SetSettingsToService and SetConfig check for it.
        /// </summary>
        private StereoService _svcStereo;

        #endregion

        #region Properties

        protected internal ToolSettings Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value as StereoSettings;
            }
        }

        #endregion

        #region Constructor

        internal Stereo(ICityViewerControl ctrlViewer)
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
            _svcStereo = null;
        }

        #endregion

        #region Private Methods

        private void Initialize(ICityViewerControl ctrlViewer)
        {
            // Created before OnModelLoaded so that the push in SetSettingsToService has settings
            // to copy.
            _settings = new StereoSettings(GetType().FullName);
            if ((_ctrlViewer.Runtime != null) && (_ctrlViewer.Runtime.IsModelLoaded))
            {
                OnModelLoaded(this, new EventArgs<CityModel>(_ctrlViewer.Runtime.Model));
            }
        }

        private void OnModelLoaded(object sender, EventArgs<CityModel> eventArgs)
        {
            _svcStereo = eventArgs.Value.ServiceManager.TryActivateService<StereoService>();
            SetSettingsToService();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Pushes the three values to the service without requesting a render.
        /// </summary>
        public void SetStereo(bool bActive, float fEyeDistance, float fFocalDistance)
        {
            _settings.Active = bActive;
            _settings.EyeDistance = fEyeDistance;
            _settings.FocalDistance = fFocalDistance;

            SetSettingsToService();
        }

        public void SetConfig(int iConfigId, int value)
        {
            bool bChanged = false;

            switch (iConfigId)
            {
                case ConfigIdActive:
                    // Counts as a change only when the flag flips. With Active true, a value of 5
                    // maps to true and gives no render, while 0 does.
                    bChanged = (_settings.Active != (value != 0));
                    _settings.Active = (value != 0);
                    break;
            }

            SetSettingsToService();

            // Renders even when stereo was just turned off, because the check is on the flip, not
            // on the service being active.
            if ((bChanged) && (_svcStereo != null))
            {
                _ctrlViewer.Runtime.Render();
            }
        }

        public void SetConfig(int iConfigId, float value)
        {
            bool bChanged = false;

            switch (iConfigId)
            {
                case ConfigIdEyeDistance:
                    _settings.EyeDistance = value;
                    bChanged = true;
                    break;
                case ConfigIdFocalDistance:
                    _settings.FocalDistance = value;
                    bChanged = true;
                    break;
            }

            SetSettingsToService();

            // Distance changes redraw only while the service is active, and Active is read after
            // the push.
            if ((bChanged) && (_svcStereo != null) && (_svcStereo.Active))
            {
                _ctrlViewer.Runtime.Render();
            }
        }

        /// <summary>
        /// Only ConfigIdActive is read here; any other id is returned unchanged.
        /// </summary>
        public int GetInteger(int iConfigId)
        {
            if (iConfigId == ConfigIdActive)
            {
                return _settings.Active ? 1 : 0;
            }
            return iConfigId;
        }

        public float GetFloat(int iConfigId)
        {
            switch (iConfigId)
            {
                case ConfigIdEyeDistance:
                    return _settings.EyeDistance;
                case ConfigIdFocalDistance:
                    return _settings.FocalDistance;
                // An unknown id is returned as its own value converted to float; for example,
                // 70010 gives 70010.0.
                default:
                    {
                        return iConfigId;
                    }
            }
        }

        private void SetSettingsToService()
        {
            if (_svcStereo != null)
            {
                _svcStereo.Active = _settings.Active;
                _svcStereo.EyeDistance = _settings.EyeDistance;
                _svcStereo.FocalDistance = _settings.FocalDistance;
            }
        }

        #endregion
    }
}
