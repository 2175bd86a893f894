/*
 * Declares the late-bound event sink a host implements to receive viewer notifications, along with
 * the dispatch ids that bind each sink method. Because the interface is IDispatch-only, callers
 * reach methods by these ids rather than by position, so declaration order does not matter but
 * each constant value does. Some sink methods return data to the caller, such as a proxy string
 * for a URL or an int reply to a legal notice.
 */
using System.Runtime.InteropServices;

namespace WebViewer
{
    /// <summary>
    /// interface for websession with web browser events
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)][Guid("3379937A-5912-4aa1-954F-92A3AF5F4230")]
    public interface IWebViewerEvents
    {
        [DispId(WebViewerEventDispIds.InitializationCompleteEvent)] void InitializationCompleteEvent();
        [DispId(WebViewerEventDispIds.InitializationFailedEvent)] void InitializationFailedEvent();

        [DispId(WebViewerEventDispIds.AllowBrowserScrollEvent)] void AllowBrowserScrollEvent(int bAllow);
        [DispId(WebViewerEventDispIds.GetBrowserProxyEvent)] string GetBrowserProxyEvent(string strUrl);

        [DispId(WebViewerEventDispIds.ModelLoadedEvent)] void ModelLoadedEvent();
        [DispId(WebViewerEventDispIds.ModelLoadingFailedEvent)] void ModelLoadingFailedEvent();
        [DispId(WebViewerEventDispIds.ModelClosedEvent)] void ModelClosedEvent();

        [DispId(WebViewerEventDispIds.LegalNoticeEvent)] int LegalNoticeEvent(string strLegalNotice);
        
        [DispId(WebViewerEventDispIds.CameraModifiedEvent)] void CameraModifiedEvent(double dX, double dY, double dZ, float fAngle);
        [DispId(WebViewerEventDispIds.ObjectSelectedEvent)] void ObjectSelectedEvent(string strId);
        [DispId(WebViewerEventDispIds.ObjectPropertiesEvent)] void ObjectPropertiesEvent(string strProperties);

        [DispId(WebViewerEventDispIds.MeasurementStartedEvent)] void MeasurementStartedEvent(int iId);
        [DispId(WebViewerEventDispIds.MeasurementDeletedEvent)] void MeasurementDeletedEvent(int iId);
        [DispId(WebViewerEventDispIds.MeasurementFinishedEvent)] void MeasurementFinishedEvent(int iId);
        [DispId(WebViewerEventDispIds.MeasurementCanceledEvent)] void MeasurementCanceledEvent();
        [DispId(WebViewerEventDispIds.MeasurementUpdatedEvent)] void MeasurementUpdatedEvent(int iId);
    }

    /// <summary>
    /// dispIds for WebViewerEvents AND WebViewer_NET_Events
    /// </summary>
    public static class WebViewerEventDispIds
    {
        /// <summary>
        /// Ids 1 to 16 are each used once; they must be compile-time constants to appear in DispId
        /// attributes, and two methods sharing a value would collide in dispatch.
        /// </summary>
        public const int InitializationCompleteEvent = 1;
        public const int InitializationFailedEvent = 2;
        public const int ModelLoadedEvent = 3;
        public const int ModelLoadingFailedEvent = 4;
        public const int ModelClosedEvent = 5;
        public const int CameraModifiedEvent = 6;
        public const int ObjectSelectedEvent = 7;

        public const int MeasurementStartedEvent = 8;
        public const int MeasurementDeletedEvent = 9;
        public const int MeasurementFinishedEvent = 10;
        public const int MeasurementCanceledEvent = 11;
        public const int MeasurementUpdatedEvent = 12;

        /// <summary>
        /// These four ids are declared in a different order in the interface, which is harmless
        /// because dispatch goes by value.
        /// </summary>
        public const int LegalNoticeEvent = 13;
        public const int AllowBrowserScrollEvent = 14;
        public const int GetBrowserProxyEvent = 15;
        public const int ObjectPropertiesEvent = 16;
    }

}
