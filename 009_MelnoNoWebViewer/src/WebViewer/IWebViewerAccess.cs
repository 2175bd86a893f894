/*
 * Defines the COM-visible command surface a host uses to drive the viewer. It covers loading,
 * updating and closing models, moving and querying the camera, and reading and writing settings by
 * numeric id. It also manages a wall overlay, layers, measurements and screenshots. Most yes-or-no
 * results come back as int, and several setters take int flags. The Firefox pair passes in a
 * native window handle and an IWebViewerEvents sink.
 */
using System;
using System.Runtime.InteropServices;

namespace WebViewer
{
    /// <summary>
    /// The fixed Guid keeps the interface identity stable; with no InterfaceType attribute the
    /// interface is exposed as dual, so its vtable follows declaration order, and inserting or
    /// reordering members changes the layout early-bound clients rely on.
    /// </summary>
    [ComVisible(true)]
    [Guid("E53AD8FB-2866-4902-95BB-CE83E59ED575")]
    public interface IWebViewerAccess
    {
        #region Model Loading
        void LoadModel(string strUrl);
        /// <summary>
        /// Jump and highlight targets are passed as object id strings alongside the URL.
        /// </summary>
        void LoadModelWithHighlight(string strUrl, string strJumptoId, string strHighlightId);
        void LoadModelWithStart(string strUrl, double decX, double decY, double decZ);
        void LoadModelWithStartTarget(string strUrl, double decStartX, double decStartY, double decStartZ, double decTargetX, double decTargetY, double decTargetZ);
        void LoadModelWithFocusBox(string strUrl, double dBoxCenterX, double dBoxCenterY, double dBoxCenterZ, double dBoxWidth, double dBoxDepth, double dBoxHeight);
        /// <summary>
        /// Wall points arrive as one string and the colour as separate red, green and blue Int32
        /// components; the two variants below append a start position, then a target, in that
        /// order.
        /// </summary>
        void LoadModelWithWall(string strUrl, string strWallPoints, float fWallHeight, float fWallWidth, Int32 iRed, Int32 iGreen, Int32 iBlue);
        void LoadModelWithWallStart(string strUrl, string strWallPoints, float fWallHeight, float fWallWidth, Int32 iRed, Int32 iGreen, Int32 iBlue, double decStartX, double decStartY, double decStartZ);
        void LoadModelWithWallStartTarget(string strUrl,
                                       string strWallPoints, float fWallHeight, float fWallWidth, Int32 iRed, Int32 iGreen, Int32 iBlue,
                                       double decStartX, double decStartY, double decStartZ,
                                       double decTargetX, double decTargetY, double decTargetZ);

        int CloseModel();
        int IsModelLoaded();

        /// <summary>
        /// Bundles a destination position, a look-at target, a jump id and a highlight id with the
        /// URL in one call.
        /// </summary>
        void UpdateModel(string strUrl, double locDestinationX, double locDestinationY, double locDestinationZ, double locDestinationLookAtTargetX, double locDestinationLookAtTargetY, double locDestinationLookAtTargetZ, string jumpToId, string strHighlightId);
        #endregion

        #region Navigation

        /// <summary>
        /// Position and target are read one axis per call as double, while direction is read as
        /// float, because each method returns a single scalar.
        /// </summary>
        double GetCameraPositionX();
        double GetCameraPositionY();
        double GetCameraPositionZ();
        float GetCameraDirectionX();
        float GetCameraDirectionY();
        float GetCameraDirectionZ();
        double GetCameraTargetX();
        double GetCameraTargetY();
        double GetCameraTargetZ();
        /// <summary>
        /// Returns int rather than bool, like the other Is methods in this interface.
        /// </summary>
        int IsCameraMoving();
        double GetCameraHeightAboveGround();

        void NavigateToCameraTarget(double decX, double decY, double decZ);
        /// <summary>
        /// The String variants take each coordinate as text instead of a double.
        /// </summary>
        void NavigateToCameraTargetString(string decX, string decY, string decZ);
        void NavigateToCameraPosition(double decX, double decY, double decZ);
        void NavigateToCameraPositionString(string strX, string strY, string strZ);
        void NavigateToCameraPositionTarget(double posX, double posY, double posZ, double targetX, double targetY, double targetZ);
        void NavigateToCameraPositionTargetString(string posX, string posY, string posZ, string targetX, string targetY, string targetZ);

        void SetCameraDirection(float fX, float fY, float fZ);
        void SetCameraDirectionFromNorth(float fYawAngle, float fPitchAngle);
        void SetCameraPosition(double decX, double decY, double decZ);
        void SetCameraPositionString(string strX, string strY, string strZ);
        void SetCameraHeightAboveGround(float fHeight);
        void SetCameraTarget(double decX, double decY, double decZ);
        void SetCameraTargetString(string strX, string strY, string strZ);

        void RotateLeftRight(float fAngle);
        void RotateUpDown(float fAngle);
        void MoveForwardBackward(float fSpeed);
        void MoveLeftRight(float fSpeed);
        void MoveUpDown(float fValue);
        void ZoomInOut(float fValue);
        void ResetCamera();

        #endregion

        #region Settings

        /// <summary>
        /// Settings are addressed by an integer config id, with one setter and one getter per value
        /// type.
        /// </summary>
        void SetInteger(int iConfigId, int value);
        void SetFloat(int iConfigId, float value);
        void SetBool(int iConfigId, bool value);
        void SetString(int iConfigId, string value);
        /// <summary>
        /// A colour is set in one call including alpha but read back through four getters, one per
        /// channel, since each getter returns a single int.
        /// </summary>
        void SetColor(int iConfigId, Int32 iRed, Int32 iGreen, Int32 iBlue, Int32 iAlpha);

        int GetInteger(int iConfigId);
        float GetFloat(int iConfigId);
        bool GetBool(int iConfigId);
        string GetString(int iConfigId);
        int GetColorRed(int iConfigId);
        int GetColorGreen(int iConfigId);
        int GetColorBlue(int iConfigId);
        int GetColorAlpha(int iConfigId);

        void Open(int iOpenId);
        int IsOpen(int iOpenId);

        /// <summary>
        /// Unlike SetBool and EnableLayer, bShow here and in ShowWall is an int rather than a bool.
        /// </summary>
        void ShowToolbar(int iToolbarId, int bShow);
        int IsToolbarShown(int iToolbarId);

        void SetWall(string strWallPoints, float fHeight, float fWidth, Int32 iRed, Int32 iGreen, Int32 iBlue);
        void SetWallHeight(float fHeight);
        void SetWallWidth(float fWidth);
        void SetWallColor(Int32 iRed, Int32 iGreen, Int32 iBlue);
        void ShowWall(int bShow);
        void ToggleWall();
        void RemoveWall();

        #endregion

        #region Layers

        /// <summary>
        /// type and iVariant are plain ints; a caller using LAYER.TYPE and LAYER.BASIC passes their
        /// underlying values, for example 1 for LAYER_GEOMETRY or 4 for LAYER_BASIC_POINTCLOUD.
        /// </summary>
        int IsLayerTypeAvailable(int type, int iVariant);
        int IsGeometryLayerCommonEmpty( );

        int IsLayerEnabled(int type, int iVariant);

        int GetLayerCount(int type);
        int GetSelectedTerrainTextureLayer();

        void EnableLayer(int type, int iVariant, bool bEnable);

        string GetLayerName(int type, int iVariant);

        #endregion

        #region Misc
        
        void AllowShowMenu(int bAllow);

        string GetVersion();
        void CheckForWebViewerUpdate();
        /// <summary>
        /// Takes pixel width and height, a format code, a long quality and an int flag for maximum
        /// multisampling, and returns an int.
        /// </summary>
        int SaveScreenshot(int iWidth, int iHeight, int iFormat, long iQuality, int bMaxMultiSampling);

        void SetBackgroundLogoVisible(int bVisible);

        void Log(int logType, string msg);

        #endregion

        #region Measrunements

        /// <summary>
        /// Colour again comes as separate RGB components and bAlwaysOnTop as an int; the methods
        /// below address measurements by int id, and the sink's measurement events also carry an
        /// int id.
        /// </summary>
        int StartMeasurement(int iType, float fWidth, Int32 iRed, Int32 iGreen, Int32 iBlue, int bAlwaysOnTop);
        int StopMeasurement();
        int IsMeasuring();
        int GetMeasurementCount();
        void SaveMeasurement(int iId, string strFilename);
        int RemoveMeasurement(int iId);
        void RemoveLastMeasurement();
        void RemoveAllMeasurements();
        void RemoveSelectedMeasurements();

        void SelectMeasurement(int iId, int bSelect);

        /// <summary>
        /// The string and float accessors take the same iMTValue selector, so each value needs its
        /// own call.
        /// </summary>
        string GetMeasurementString(int iId, int iMTValue);

        float GetMeasurementValue(int iId, int iMTValue);

        void JumpToMeasurement(int iId);
        #endregion

        #region Object Data
        /// <summary>
        /// Takes an object id string; IWebViewerEvents has an ObjectPropertiesEvent that carries a
        /// single properties string.
        /// </summary>
        void RaiseObjectPropertiesEvents(string strId);

        #endregion

        /// <summary>
        /// Pairs with the parameterless FirefoxRelease below; the handle is an IntPtr so it crosses
        /// as a pointer-sized value.
        /// </summary>
        void FirefoxInit(IntPtr handle, IWebViewerEvents listener);

        void FirefoxRelease();

    }
}
