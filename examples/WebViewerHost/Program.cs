using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using MelnoNo.WebViewer;
using WebViewer;

namespace WebViewerHost
{
    /// <summary>
    /// Does a browser page's part for the WebViewer control, and no more: puts the control in a
    /// form, calls its IWebViewerAccess members as the page's script would and prints what they
    /// return and the events (IWebViewerNETEvents) that the control raises.
    /// Usage: WebViewerHost.exe [model path or URL] [--wait seconds]
    /// </summary>
    internal static class Program
    {
        private static WebViewerControl _ctrl;
        private static IWebViewerAccess _page;
        private static string _strModel;
        private static int _iWaitSeconds = 5;
        private static bool _bScriptDone;

        [STAThread]
        private static int Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--wait" && i + 1 < args.Length)
                    _iWaitSeconds = int.Parse(args[++i], CultureInfo.InvariantCulture);
                else
                    _strModel = args[i];
            }
            // a page hands the control a URL or a full path
            if (_strModel != null && File.Exists(_strModel))
                _strModel = Path.GetFullPath(_strModel);

            var form = new Form { Text = "WebViewerHost", ClientSize = new Size(1024, 700) };
            _ctrl = new WebViewerControl { Dock = DockStyle.Fill };
            _page = _ctrl;
            Subscribe(_ctrl);
            form.Controls.Add(_ctrl);

            // the page closes after the script ran and the wait is over (time for a screenshot)
            var timerEnd = new Timer { Interval = 1000 };
            int iTicks = 0;
            timerEnd.Tick += (s, e) =>
            {
                if (++iTicks >= 120 || (_bScriptDone && iTicks >= _iWaitSeconds))
                {
                    timerEnd.Stop();
                    Print("closing the page");
                    form.Close();
                }
            };
            form.Shown += (s, e) => timerEnd.Start();
            Application.Run(form);
            return 0;
        }

        private static void Subscribe(IWebViewerNETEvents ev)
        {
            ev.InitializationCompleteEvent += () => { Print("event InitializationCompleteEvent"); RunScriptStart(); };
            ev.InitializationFailedEvent += () => { Print("event InitializationFailedEvent"); _bScriptDone = true; };
            ev.ModelLoadedEvent += () => { Print("event ModelLoadedEvent"); RunScriptModel(); };
            ev.ModelLoadingFailedEvent += () => { Print("event ModelLoadingFailedEvent"); _bScriptDone = true; };
            ev.ModelClosedEvent += () => Print("event ModelClosedEvent");
            ev.CameraModifiedEvent += (x, y, z, a) => Print(string.Format(CultureInfo.InvariantCulture, "event CameraModifiedEvent {0:0.###} {1:0.###} {2:0.###} angle {3:0.#}", x, y, z, a));
            ev.ObjectSelectedEvent += id => Print("event ObjectSelectedEvent " + id);
            ev.MeasurementStartedEvent += id => Print("event MeasurementStartedEvent " + id);
            ev.MeasurementFinishedEvent += id => Print("event MeasurementFinishedEvent " + id);
            ev.MeasurementDeletedEvent += id => Print("event MeasurementDeletedEvent " + id);
            ev.MeasurementUpdatedEvent += id => Print("event MeasurementUpdatedEvent " + id);
            ev.MeasurementCanceledEvent += () => Print("event MeasurementCanceledEvent");
        }

        /// <summary>What the page's script does once the control reports it is ready.</summary>
        private static void RunScriptStart()
        {
            Call("GetVersion()", () => _page.GetVersion());
            Call("IsModelLoaded()", () => _page.IsModelLoaded());

            // a setting: set, then read back through the matching getter
            Call("SetBool(CS_SHOW_COMPASS, true)", () => _page.SetBool(CONFIG_SETTING.CS_SHOW_COMPASS, true));
            Call("GetBool(CS_SHOW_COMPASS)", () => _page.GetBool(CONFIG_SETTING.CS_SHOW_COMPASS));
            Call("SetFloat(CS_FIELD_OF_VIEW, 60)", () => _page.SetFloat(CONFIG_SETTING.CS_FIELD_OF_VIEW, 60f));
            Call("GetFloat(CS_FIELD_OF_VIEW)", () => _page.GetFloat(CONFIG_SETTING.CS_FIELD_OF_VIEW));
            Call("SetColor(CS_UNTEXTURED_SURFACE_COLOR, 200, 180, 160, 255)", () => _page.SetColor(CONFIG_SETTING.CS_UNTEXTURED_SURFACE_COLOR, 200, 180, 160, 255));
            Call("GetColorRed/Green/Blue(CS_UNTEXTURED_SURFACE_COLOR)", () => _page.GetColorRed(CONFIG_SETTING.CS_UNTEXTURED_SURFACE_COLOR) + " "
                + _page.GetColorGreen(CONFIG_SETTING.CS_UNTEXTURED_SURFACE_COLOR) + " " + _page.GetColorBlue(CONFIG_SETTING.CS_UNTEXTURED_SURFACE_COLOR));
            Call("ShowToolbar(UI_TOOLBAR_CAMERA, 1)", () => _page.ShowToolbar(USER_INTERFACE.UI_TOOLBAR_CAMERA, 1));
            Call("IsToolbarShown(UI_TOOLBAR_CAMERA)", () => _page.IsToolbarShown(USER_INTERFACE.UI_TOOLBAR_CAMERA));

            if (string.IsNullOrEmpty(_strModel))
            {
                Print("no model given: WebViewerHost.exe <model> [--wait seconds]");
                _bScriptDone = true;
                return;
            }
            Call("LoadModel(" + _strModel + ")", () => _page.LoadModel(_strModel));
        }

        /// <summary>What the page's script does once the model is loaded.</summary>
        private static void RunScriptModel()
        {
            Call("IsModelLoaded()", () => _page.IsModelLoaded());
            double x = 0, y = 0, z = 0;
            Call("GetCameraPosition", () => Position(out x, out y, out z));
            Call("GetCameraDirection", () => Direction());

            // navigate: a new position, a step forward, a turn, then read where the camera is
            // (the sample model lies west and north of its start corner: geo X falls, Y grows)
            Call("SetCameraPosition(x - 50, y + 20, z + 5)", () => _page.SetCameraPosition(x - 50, y + 20, z + 5));
            Call("GetCameraPosition", () => Position(out _, out _, out _));
            Call("MoveForwardBackward(5)", () => _page.MoveForwardBackward(5f));
            Call("GetCameraPosition", () => Position(out _, out _, out _));
            Call("RotateLeftRight(0.5)", () => _page.RotateLeftRight(0.5f));
            Call("GetCameraDirection", () => Direction());
            Call("SetCameraTarget(x - 50, y + 50, z - 20)", () => _page.SetCameraTarget(x - 50, y + 50, z - 20));
            Call("GetCameraDirection", () => Direction());

            // the blocks around the camera load while the page's message loop runs: the ground
            // height and the wall's base are known once they are in
            var timerLoaded = new Timer { Interval = 3000 };
            timerLoaded.Tick += (s, e) =>
            {
                timerLoaded.Stop();
                Call("GetCameraHeightAboveGround()", () => _page.GetCameraHeightAboveGround());

                // a wall across the model's middle (X,Y pairs)
                string strWall = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", x - 20, y + 50, x - 80, y + 50);
                Call("SetWall(" + strWall + ", 10, 1, 255, 0, 0)", () => _page.SetWall(strWall, 10f, 1f, 255, 0, 0));
                Call("SetWallHeight(15)", () => _page.SetWallHeight(15f));
                Call("ShowWall(1)", () => _page.ShowWall(1));
                _bScriptDone = true;
            };
            timerLoaded.Start();
        }

        private static string Direction()
        {
            return Format(_page.GetCameraDirectionX(), _page.GetCameraDirectionY(), _page.GetCameraDirectionZ());
        }

        private static string Position(out double x, out double y, out double z)
        {
            x = _page.GetCameraPositionX();
            y = _page.GetCameraPositionY();
            z = _page.GetCameraPositionZ();
            return Format(x, y, z);
        }

        private static string Format(double x, double y, double z)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.###} {1:0.###} {2:0.###}", x, y, z);
        }

        private static void Call(string strCall, Action call)
        {
            Call(strCall, () => { call(); return "done"; });
        }

        private static void Call(string strCall, Func<object> call)
        {
            try
            {
                Print(strCall + " -> " + Convert.ToString(call(), CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                Print(strCall + " threw " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        private static void Print(string strLine)
        {
            Console.WriteLine(strLine);
            Console.Out.Flush();
        }
    }
}
