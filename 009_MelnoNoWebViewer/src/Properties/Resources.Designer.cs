namespace MelnoNo.WebViewer.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MelnoNo.WebViewer.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static global::System.Drawing.Icon icoElementCopy {
            get {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("icoElementCopy", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgAbout16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgAbout16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgAddress16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgAddress16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgApplicationNew16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgApplicationNew16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgBack16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgBack16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgCamera16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgCamera16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgCollision16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgCollision16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgCompass16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgCompass16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgCopy16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgCopy16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgEarthNetwork16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgEarthNetwork16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgFlight16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgFlight16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgFolderNetwork16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgFolderNetwork16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgFolderOut16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgFolderOut16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgFront16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgFront16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgFrontBack16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgFrontBack16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgHarddisk16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgHarddisk16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgHelp16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgHelp16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgInformation16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgInformation16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgKeyboardKey16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgKeyboardKey16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgLayers16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgLayers16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgLegend16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgLegend16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgLoading16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgLoading16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgLock16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgLock16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgLockOpen16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgLockOpen16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgMailForward16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgMailForward16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgMonitorPreferences16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgMonitorPreferences16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgNavigateDown16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgNavigateDown16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgNavigateUp16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgNavigateUp16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgNote16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgNote16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgOrthogonal16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgOrthogonal16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgPedestrian16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgPedestrian16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgSolid16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgSolid16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgTarget16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgTarget16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgUndo16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgUndo16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgVertices16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgVertices16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgWebViewer {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgWebViewer", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgWebViewer_locked_de {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgWebViewer_locked_de", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgWebViewer_locked_en {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgWebViewer_locked_en", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgWindows16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgWindows16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap imgWireframe16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("imgWireframe16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap measure_catchline_16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("measure_catchline_16", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap measure_catchpoint_16 {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("measure_catchpoint_16", resourceCulture);
            }
        }
        
        public static string strChooseCorrectPath {
            get {
                return ResourceManager.GetString("strChooseCorrectPath", resourceCulture);
            }
        }
        
        public static string strCleaningCache {
            get {
                return ResourceManager.GetString("strCleaningCache", resourceCulture);
            }
        }
        
        public static string strCollision {
            get {
                return ResourceManager.GetString("strCollision", resourceCulture);
            }
        }
        
        public static string strCollisionHint {
            get {
                return ResourceManager.GetString("strCollisionHint", resourceCulture);
            }
        }
        
        public static string strCoordinateOffset {
            get {
                return ResourceManager.GetString("strCoordinateOffset", resourceCulture);
            }
        }
        
        public static string strDownloadingTipText {
            get {
                return ResourceManager.GetString("strDownloadingTipText", resourceCulture);
            }
        }
        
        public static string strDownloadingTipTitle {
            get {
                return ResourceManager.GetString("strDownloadingTipTitle", resourceCulture);
            }
        }
        
        public static string strEnterCorrectValues {
            get {
                return ResourceManager.GetString("strEnterCorrectValues", resourceCulture);
            }
        }
        
        public static string strError {
            get {
                return ResourceManager.GetString("strError", resourceCulture);
            }
        }
        
        public static string strFeatureLocked {
            get {
                return ResourceManager.GetString("strFeatureLocked", resourceCulture);
            }
        }
        
        public static string strFeatureUnlocked {
            get {
                return ResourceManager.GetString("strFeatureUnlocked", resourceCulture);
            }
        }
        
        public static string strFilterImages {
            get {
                return ResourceManager.GetString("strFilterImages", resourceCulture);
            }
        }
        
        public static string strInputError {
            get {
                return ResourceManager.GetString("strInputError", resourceCulture);
            }
        }
        
        public static string strInvalidCoords {
            get {
                return ResourceManager.GetString("strInvalidCoords", resourceCulture);
            }
        }
        
        public static string strInvalidUri {
            get {
                return ResourceManager.GetString("strInvalidUri", resourceCulture);
            }
        }
        
        public static string strInvalidWallDefinition {
            get {
                return ResourceManager.GetString("strInvalidWallDefinition", resourceCulture);
            }
        }
        
        public static string strLabelMeasuring {
            get {
                return ResourceManager.GetString("strLabelMeasuring", resourceCulture);
            }
        }
        
        public static string strLayerBuildings {
            get {
                return ResourceManager.GetString("strLayerBuildings", resourceCulture);
            }
        }
        
        public static string strLayerObjectMaterials {
            get {
                return ResourceManager.GetString("strLayerObjectMaterials", resourceCulture);
            }
        }
        
        public static string strLayerObjectTextures {
            get {
                return ResourceManager.GetString("strLayerObjectTextures", resourceCulture);
            }
        }
        
        public static string strLayerPanorama {
            get {
                return ResourceManager.GetString("strLayerPanorama", resourceCulture);
            }
        }
        
        public static string strLayerPointcloud {
            get {
                return ResourceManager.GetString("strLayerPointcloud", resourceCulture);
            }
        }
        
        public static string strLayerTerrain {
            get {
                return ResourceManager.GetString("strLayerTerrain", resourceCulture);
            }
        }
        
        public static string strLoadingFailedMessage {
            get {
                return ResourceManager.GetString("strLoadingFailedMessage", resourceCulture);
            }
        }
        
        public static string strLoadingFailedTip {
            get {
                return ResourceManager.GetString("strLoadingFailedTip", resourceCulture);
            }
        }
        
        public static string strLoadingFailedTitle {
            get {
                return ResourceManager.GetString("strLoadingFailedTitle", resourceCulture);
            }
        }
        
        public static string strLoadingModel {
            get {
                return ResourceManager.GetString("strLoadingModel", resourceCulture);
            }
        }
        
        public static string strLocationCopied {
            get {
                return ResourceManager.GetString("strLocationCopied", resourceCulture);
            }
        }
        
        public static string strLockActive {
            get {
                return ResourceManager.GetString("strLockActive", resourceCulture);
            }
        }
        
        public static string strLockTitle {
            get {
                return ResourceManager.GetString("strLockTitle", resourceCulture);
            }
        }
        
        public static string strMemoryCriticalText {
            get {
                return ResourceManager.GetString("strMemoryCriticalText", resourceCulture);
            }
        }
        
        public static string strMemoryCriticalTitle {
            get {
                return ResourceManager.GetString("strMemoryCriticalTitle", resourceCulture);
            }
        }
        
        public static string strModel {
            get {
                return ResourceManager.GetString("strModel", resourceCulture);
            }
        }
        
        public static string strModelFileFilter {
            get {
                return ResourceManager.GetString("strModelFileFilter", resourceCulture);
            }
        }
        
        public static string strNewCacheIsPartOfOld {
            get {
                return ResourceManager.GetString("strNewCacheIsPartOfOld", resourceCulture);
            }
        }
        
        public static string strNoWriteAccess {
            get {
                return ResourceManager.GetString("strNoWriteAccess", resourceCulture);
            }
        }
        
        public static string strNotChooseDefaultPath {
            get {
                return ResourceManager.GetString("strNotChooseDefaultPath", resourceCulture);
            }
        }
        
        public static string strPedestrianHeight {
            get {
                return ResourceManager.GetString("strPedestrianHeight", resourceCulture);
            }
        }
        
        public static string strProxyAuthFailedText {
            get {
                return ResourceManager.GetString("strProxyAuthFailedText", resourceCulture);
            }
        }
        
        public static string strProxyAuthFailedTitle {
            get {
                return ResourceManager.GetString("strProxyAuthFailedTitle", resourceCulture);
            }
        }
        
        public static string strProxyAuthRequiredText {
            get {
                return ResourceManager.GetString("strProxyAuthRequiredText", resourceCulture);
            }
        }
        
        public static string strProxyAuthRequiredTitle {
            get {
                return ResourceManager.GetString("strProxyAuthRequiredTitle", resourceCulture);
            }
        }
        
        public static string strPurgeAndCloseMessage {
            get {
                return ResourceManager.GetString("strPurgeAndCloseMessage", resourceCulture);
            }
        }
        
        public static string strPurgeMessage {
            get {
                return ResourceManager.GetString("strPurgeMessage", resourceCulture);
            }
        }
        
        public static string strPurgeTitle {
            get {
                return ResourceManager.GetString("strPurgeTitle", resourceCulture);
            }
        }
        
        public static string strRangeTipCaption {
            get {
                return ResourceManager.GetString("strRangeTipCaption", resourceCulture);
            }
        }
        
        public static string strScreenshotFailure {
            get {
                return ResourceManager.GetString("strScreenshotFailure", resourceCulture);
            }
        }
        
        public static string strScreenshotSuccess {
            get {
                return ResourceManager.GetString("strScreenshotSuccess", resourceCulture);
            }
        }
        
        public static string strSelectedRecordsSaved {
            get {
                return ResourceManager.GetString("strSelectedRecordsSaved", resourceCulture);
            }
        }
        
        public static string strShapeFileFilter {
            get {
                return ResourceManager.GetString("strShapeFileFilter", resourceCulture);
            }
        }
        
        public static string strSuccess {
            get {
                return ResourceManager.GetString("strSuccess", resourceCulture);
            }
        }
        
        public static string strUsernamePasswordRequired {
            get {
                return ResourceManager.GetString("strUsernamePasswordRequired", resourceCulture);
            }
        }
        
        public static string strWaitingForConnection {
            get {
                return ResourceManager.GetString("strWaitingForConnection", resourceCulture);
            }
        }
    }
}
