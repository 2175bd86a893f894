/*
 * Exposes viewer notifications as .NET events using delegate types nested in WebViewerControl,
 * covering lifecycle, camera, selection and measurements. Unlike the COM sink IWebViewerEvents, it
 * has no browser scroll, proxy, legal notice or object properties members.
 */
using MelnoNo.WebViewer;

namespace WebViewer
{
    public interface IWebViewerNETEvents
    {
        event WebViewerControl.SimpleVoidDelegate InitializationCompleteEvent;
        event WebViewerControl.SimpleVoidDelegate InitializationFailedEvent;
        event WebViewerControl.SimpleVoidDelegate ModelLoadedEvent;
        event WebViewerControl.SimpleVoidDelegate ModelLoadingFailedEvent;
        event WebViewerControl.SimpleVoidDelegate ModelClosedEvent;
        event WebViewerControl.CameraModifiedEventHandler CameraModifiedEvent;
        event WebViewerControl.ObjectSelectedEventHandler ObjectSelectedEvent;
        event WebViewerControl.SimpleMeasureDelegate MeasurementStartedEvent;
        event WebViewerControl.SimpleMeasureDelegate MeasurementDeletedEvent;
        event WebViewerControl.SimpleMeasureDelegate MeasurementFinishedEvent;
        event WebViewerControl.SimpleVoidDelegate MeasurementCanceledEvent;
        event WebViewerControl.SimpleMeasureDelegate MeasurementUpdatedEvent;

    }

}
