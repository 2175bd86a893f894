using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MelnoNo.DesktopRuntime.Services;
using MelnoNo.DesktopViewer.UI.Tools.Recorder;
using MelnoNo.DesktopViewer.UI.General;
using Shared.Classes;
using Shared.XML.CompactCityFeature;
using SlimMath;
using Tests.MelnoNoBasicRuntime.Model;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>
    /// The recorder window of the main window, with a model that grants the recorder: key frames
    /// added at three camera places, the flight saved, cleared, loaded back and flown to a key
    /// frame, played back, and recorded to two AVIs one after the other (a second Record call during the
    /// first changes nothing), whose headers are read back;
    /// MP4 refuses.
    /// </summary>
    public class RecorderTests
    {
        [Fact]
        public void FlightIsSavedLoadedPlayedAndRecordedToAvi()
        {
            string dir = Ui.NewFolder();
            string ccf = MainWindowTests.WriteModelGranting(dir, ModelPermission.Recorder);

            var messages = new List<string>();
            // message boxes are noted and closed; the tool windows (dock contents) stay
            Func<Form, bool> answer = f => { if (f is WeifenLuo.WinFormsUI.Docking.DockContent) return false; messages.Add(f.GetType().Name + ": " + string.Join(" ", f.Controls.Cast<Control>().SelectMany(Texts))); return true; };
            CityViewerForm main = null;
            try
            {
                main = MainWindowTests.OpenMainWindow();
                var control = Ui.Get<CityViewerControl>(main, "_ctrlViewer");
                using (new Ui.DialogWatcher(answer))
                {
                    MainWindowTests.LoadModelAndWait(control, ccf);
                    control.ShowRecorderTool();
                    Ui.WaitFor(() => false, 500);
                }
                // an error box of any step is noted (and closed) instead of blocking the test
                using (new Ui.DialogWatcher(answer))
                {
                    var form = Ui.Get<RecorderForm>(control, "_formRecorder");
                    var recorder = Ui.Get<RecorderService>(form, "_svcRecorder");
                    Assert.NotNull(recorder);
                    var grid = Ui.Get<DataGridView>(form, "_gvWaypoints");
                    var camera = control.Runtime.Camera;

                    // three key frames at the camera's places
                    Location start = camera.Position;
                    foreach (var offset in new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 3), new Vector3(4, 0, 3) })
                    {
                        camera.Position = new Location(start.Model + offset);
                        Ui.Get<Button>(form, "_btnAdd").PerformClick();
                    }
                    Assert.Equal(3, grid.Rows.Count);
                    Assert.Equal(7f, recorder.RouteLengthMeter, 0);
                    // a fast route (1.67 m a frame) keeps its middle key frame where it was given
                    recorder.CameraSpeed = 180f;
                    Assert.Equal(7f, recorder.RouteLengthMeter, 3);

                    // the flight saved, cleared, loaded back and flown to its second key frame
                    string flight = Path.Combine(dir, "flight.shp");
                    Ui.Call(form, "SaveWaypoints", flight);
                    Ui.Call(form, "ClearWaypoints");
                    Assert.Equal(0, grid.Rows.Count);
                    Ui.Call(form, "LoadWaypoints", flight);
                    Assert.Equal(3, grid.Rows.Count);
                    Ui.Call(form, "UpdateServiceWaypoints");
                    Assert.Equal(7f, recorder.RouteLengthMeter, 0);
                    camera.Position = start;
                    Ui.Call(form, "OnGridViewCellDoubleClick", grid, new DataGridViewCellEventArgs(0, 1));
                    Assert.True(Ui.WaitFor(() => Vector3.Distance(camera.Position.Model, start.Model + new Vector3(0, 0, 3)) < 0.01f, 10000),
                        "camera at " + camera.Position.Model + " " + string.Join(" / ", messages));

                    // played back: the recorder plays, then stops again
                    var statuses = new List<RecorderService.RecorderStatus>();
                    recorder.StatusChanged += (s, e) => statuses.Add(e.Value);
                    // the recording pane opened, as its header's click does
                    Ui.Get<VIBlend.WinForms.Controls.vNavPane>(form, "_npRecorder").SelectedItem = Ui.Get<VIBlend.WinForms.Controls.vNavPaneItem>(form, "_npiRecording");
                    Ui.WaitFor(() => false, 200);
                    // each frame shown puts the camera where the frame is and turns it the frame's way
                    var route = Ui.Get<MelnoNo.BasicRuntime.Utils.RouteManager>(recorder, "_routeManager");
                    var offFrame = new List<float>();
                    recorder.FrameRendered += (s, e) =>
                    {
                        var frame = Ui.Get<MelnoNo.BasicRuntime.Utils.RouteManager.FrameValues>(route, "_frame");
                        offFrame.Add(Vector3.Distance(camera.Position.Model, frame.Position) + Vector3.Distance(camera.Direction, Vector3.Normalize(frame.Direction)));
                    };
                    Ui.Get<Button>(form, "_btnPlay").PerformClick();
                    Assert.True(Ui.WaitFor(() => statuses.Contains(RecorderService.RecorderStatus.Playing) && recorder.Status == RecorderService.RecorderStatus.Stopped, 60000), string.Join(",", statuses) + " " + recorder.Status);
                    Assert.True(offFrame.Count > 1 && offFrame.All(d => d < 0.001f), string.Join(" ", offFrame));

                    // recorded to AVI with the codec configured; MP4 refuses (its encoder is missing)
                    var combo = Ui.Get<ComboBox>(form, "_comboWriter");
                    var output = Ui.Get<TextBox>(form, "_textOutput");
                    Ui.Get<NumericUpDown>(form, "_udVideoWidth").Value = 160;
                    Ui.Get<NumericUpDown>(form, "_udVideoHeight").Value = 120;
                    combo.SelectedIndex = Enumerable.Range(0, combo.Items.Count).First(i => combo.Items[i].ToString().Contains(".mp4"));
                    output.Text = Path.Combine(dir, "clip.mp4");
                    Ui.Get<Button>(form, "_btnRecord").PerformClick();
                    Ui.WaitFor(() => recorder.Status == RecorderService.RecorderStatus.Stopped && messages.Count > 0, 10000);

                    Assert.False(File.Exists(Path.Combine(dir, "clip.mp4")));
                    Assert.Contains(messages, m => m.Contains("libx264"));

                    // two AVIs, one after the other: each is whole
                    combo.SelectedIndex = Enumerable.Range(0, combo.Items.Count).First(i => combo.Items[i].ToString().Contains(".avi"));
                    Ui.Get<Button>(form, "_btnConfigureCodec").PerformClick();
                    bool bFinished = false;
                    recorder.RecordingFinished += (s, e) => bFinished = true;
                    foreach (string clip in new[] { "clip.avi", "clip2.avi" })
                    {
                        bFinished = false;
                        output.Text = Path.Combine(dir, clip);
                        // its Success box comes up inside the flight's timer tick; a watcher that
                        // closed such a box ticks no more under Mono, so each recording has its own
                        using (new Ui.DialogWatcher(answer))
                        {
                            Ui.Get<Button>(form, "_btnRecord").PerformClick();
                            // a second Record while the first records leaves its writer in place
                            if (clip == "clip.avi")
                                recorder.Record(recorder.VideoWriter.First(w => w is MelnoNo.DesktopRuntime.Video.Formats.SingleFramePngWriter),
                                    Path.Combine(dir, "frame.png"), new System.Drawing.Size(160, 120), new List<CityViewer.XML.Tools.RecorderLogo>());
                            Assert.True(Ui.WaitFor(() => bFinished, 60000), string.Join("; ", messages));
                            Ui.WaitFor(() => false, 500);
                        }

                        byte[] avi = File.ReadAllBytes(Path.Combine(dir, clip));
                        Assert.Equal("RIFF", Encoding.ASCII.GetString(avi, 0, 4));
                        Assert.Equal("AVI ", Encoding.ASCII.GetString(avi, 8, 4));
                        Assert.Equal(recorder.OverallFrames, BitConverter.ToInt32(avi, 32 + 16));
                        Assert.True(recorder.OverallFrames > 1);
                        Assert.Equal(160, BitConverter.ToInt32(avi, 32 + 32));
                        Assert.Equal(120, BitConverter.ToInt32(avi, 32 + 36));
                    }
                }
            }
            finally
            {
                MainWindowTests.CloseMainWindow(main);
            }
        }

        private static IEnumerable<string> Texts(Control c)
        {
            return new[] { c.Text }.Concat(c.Controls.Cast<Control>().SelectMany(Texts));
        }
    }
}
