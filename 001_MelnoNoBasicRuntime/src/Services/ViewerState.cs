// Whether a camera service is moving the camera right now. The first commit's FlightService.Status
// is compared with ViewerState.Deactive (ModelLoader) and with RouteManager.RouteStatus values
// (the desktop viewer's road condition view), so both names stand for one enum (p002).
global using ViewerState = MelnoNo.BasicRuntime.Utils.RouteManager.RouteStatus;
