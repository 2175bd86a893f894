/*
 * Routes the viewer control's menu, toolbar and runtime events into changes on the render runtime
 * and the surrounding tool strips. Menu clicks toggle HUD items, fill and cull modes, tool strips
 * and the parent form's top-most state. The location bar turns typed coordinates into a camera
 * jump. Runtime callbacks track loading, cache work, camera movement and the model's lifecycle.
 * Handlers raised off the UI thread re-post themselves with Invoke or BeginInvoke before touching
 * controls. Shared flags such as _bUserLocationTextInput, _bShowLocation and
 * _bLoadingProgressActive, plus the lock-guarded _setLoadingInstances, link these handlers, and
 * most of them return early until IsInitialized and log exceptions rather than rethrow them.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using CityViewer.XML.Settings;
using CityViewer.XML.Types;
using Microsoft.Xna.Framework.Graphics;
using Shared.ProxyClient.XML;
using Shared.UI.Forms;
using WebViewer;
using log4net;
using SlimMath;
using MelnoNo.WebViewer.Properties;
using Shared.Classes;
using MelnoNo.WebViewer.Utils;
using Environment = System.Environment;

namespace MelnoNo.WebViewer
{
    /// <summary>
    /// This control provides extended features for IMAGE IN WEB <see cref="Runtime">rendering-sdk</see>.
    /// </summary>
    /// <version>1.0.0</version>
    public partial class WebViewerControl : UserControl, IWebViewerNETEvents, IObjectSafety, IWebViewerAccess, IBrowserProxy, ICityViewerControl
    {
        // ------------------------------------------------------------------------
        #region private control event handler
        // ------------------------------------------------------------------------

        /// <summary>
        /// If the user chooses the proxy-item from the menu-strip then this fuction will be trigged.
        /// Opens the proxy dialog
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnProxyItemClick(object sender, EventArgs e)
        {
            // open proxy dialog
            Open(1000050);
        }

        /// <summary>
        /// If the user chooses the cache-item from the menu-strip then this fuction will be trigged.
        /// Opens the cache dialog
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnCacheItemClick(object sender, EventArgs e)
        {
            // open cache dialog
            Open(1000030);
        }

        /// <summary>
        /// If the user chooses the display-options-item from the menu-strip then this fuction will be trigged.
        /// Opens the display options dialog
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnDisplayOptionsClick(object sender, EventArgs e)
        {
            // open display options dialog
            Open(1000040);
        }

        /// <summary>
        /// Hides/shows the compass
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnCompassItemClick(object sender, EventArgs e)
        {
            // Clicks that arrive before the control is initialized are ignored, because Runtime
            // and its HUD are not ready to be read or changed yet.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // Inverts the current HUD flag, so each click alternates between showing and
                // hiding the compass.
                Runtime.Hud.ShowCompass = !Runtime.Hud.ShowCompass;

                // Renders right away so the HUD change appears without waiting for the next camera
                // move.
                Runtime.Render();

                // Brings check marks and buttons back in line with the new compass state.
                UpdateUi();
            }
            catch (Exception ex)
            {
                // This catch pattern repeats across the handlers: stop in an attached debugger,
                // then log through log4net under the control's runtime type, and never let the
                // exception reach the WinForms event loop.
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// If the user clicks the address-info-item, this function will toggle the visibility of the AddressInfoPanel.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnAddressInfoItemClick(object sender, EventArgs e)
        {
            // The chained assignment flips the persisted setting and keeps the new value, so the
            // setting and the panel's visibility stay equal. Unlike most handlers here, this one
            // runs before initialization too.
            var bShow = (ViewerSettings.GetInstance().ShowAddressInfo = !ViewerSettings.GetInstance().ShowAddressInfo);
            // Applies the value just stored. For example, if ShowAddressInfo was true, it becomes
            // false and the panel is hidden.
            ShowAddressInfo(bShow);
        }

        /// <summary>
        /// Copys the current 3D-location into the clipboard.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnCopyLocationBtnClick(object sender, EventArgs e)
        {
            // Nothing is copied before initialization, because the camera and the location text
            // boxes are not yet meaningful.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // Counts the clipboard tries. The loop below makes at most three SetText calls
                // before it gives up.
                int iAttempts = 3;
                // Builds one line of space-separated easting, northing and height, taken as typed
                // in the location text boxes rather than read from the camera.
                string strInText = _textEasting.Text.ToString(CultureInfo.InvariantCulture) + " " +
                    _textNorthing.Text.ToString(CultureInfo.InvariantCulture) + " " +
                        _textHeight.Text.ToString(CultureInfo.InvariantCulture);

                // With a debugger attached, a second line holds the camera's direction vector X, Y
                // and Z in invariant culture.
                if (Debugger.IsAttached)
                {
                    strInText = (strInText + Environment.NewLine +
                                Runtime.Camera.Direction.X.ToString(CultureInfo.InvariantCulture) + " " +
                                Runtime.Camera.Direction.Y.ToString(CultureInfo.InvariantCulture) + " " +
                                Runtime.Camera.Direction.Z.ToString(CultureInfo.InvariantCulture));
                }

                // Retries the clipboard write, since Clipboard.SetText can throw when the
                // clipboard is held by another process.
                while (true)
                {
                    try
                    {
                        // copy text into clipboard
                        Clipboard.SetText(strInText);

                        // The success dialog sits inside the retry try block, so an exception
                        // thrown while showing it is handled like a clipboard failure.
                        TemplateMessageBox.ShowDialog(this, Resources.strSuccess, Resources.strLocationCopied, SystemIcons.Information, MessageBoxButtons.OK, null);

                        // Leaves the retry loop after the first write that succeeds.
                        break;
                    }
                    catch (Exception)
                    {
                        // The sleep only runs on the try where the counter still reads 1, which is
                        // the third failure.
                        if (iAttempts == 1)
                        {
                            Thread.Sleep(50);
                        }

                        // Trace with iAttempts = 3: the first failure leaves 2, the second leaves
                        // 1, and the third reaches 0 and rethrows to the outer handler.
                        if (--iAttempts == 0)
                        {
                            // Rethrowing keeps the original clipboard exception for the log and
                            // the error dialog below.
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, clipboard or otherwise, is logged and then shown to the user as an
                // input error.
                LogManager.GetLogger(GetType())
                   .Error(ex.Message, ex);

                // Shows the exception in the shared template dialog under the input-error title.
                TemplateMessageBox.ShowDialog(this, Resources.strInputError, ex, true);
            }
        }

        /// <summary>
        /// Jumps to the location specified in the textboxes below.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnJumpBtnClick(object sender, EventArgs e)
        {
            // Jumping needs an initialized control; without a loaded model the handler does
            // nothing, and no error is shown.
            if (!IsInitialized)
            {
                return;
            }

            // Without a loaded model there is no camera target to move, so the click is silently
            // dropped.
            if (Runtime.IsModelLoaded)
            {
                // Parse errors from the text boxes land in the catch below and appear as an
                // input-error dialog.
                try
                {
                    // Convert.ToDecimal with invariant culture needs '.' as the decimal separator.
                    // Text like "12,5" either fails or is read differently, and empty text throws.
                    var decEasting = Convert.ToDecimal(_textEasting.Text, CultureInfo.InvariantCulture);
                    var decNorthing = Convert.ToDecimal(_textNorthing.Text, CultureInfo.InvariantCulture);
                    var decHeight = Convert.ToDecimal(_textHeight.Text, CultureInfo.InvariantCulture);
                    
                    // Wraps the three parsed values as geo coordinates in a Location, the form
                    // both the camera and the flight service accept.
                    var loc = new Location(new GeoVector3(decEasting, decNorthing, decHeight));
                    // Vector3.Zero means no view direction was given. The direction is kept only
                    // when the caller passes EventArgs<Vector3>.
                    var vecLookTarget = Vector3.Zero;

                    // OnStripLocationTextChanged passes such arguments when six numbers were
                    // entered. A plain button click passes ordinary EventArgs, so the camera
                    // direction stays as it was.
                    if (e is Shared.Classes.EventArgs<Vector3>)
                    {
                        vecLookTarget = ((Shared.Classes.EventArgs<Vector3>)e).Value;
                    }

                    // Without a flight service the camera is placed directly and rendered once;
                    // with one, the move goes through NavigateTo instead.
                    if (_svcFlight == null)
                    {
                        // Sets the position immediately with no animation, and keeps the current
                        // direction unless a target vector was given.
                        Runtime.Camera.Position = loc;

                        // if look at target is not zero
                        if (vecLookTarget != Vector3.Zero)
                        {
                            // The supplied vector becomes the camera direction as it stands.
                            Runtime.Camera.Direction = vecLookTarget;
                        }

                        // Render is explicit here because direct camera assignment is not followed
                        // by any other redraw call in this method.
                        Runtime.Render();
                    }
                    else
                    {
                        // if look at target is not zero
                        if (vecLookTarget != Vector3.Zero)
                        {
                            // Hands both target location and direction to the flight service,
                            // which owns the move from here on.
                            _svcFlight.NavigateTo(loc, vecLookTarget);
                        }
                        else
                        {
                            // Without a direction, the overload gets null plus a true flag; what
                            // the flag selects is up to the flight service.
                            _svcFlight.NavigateTo(loc, null, true);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Logs the parse or navigation failure and shows the input-error dialog, as
                    // the copy handler does.
                    LogManager.GetLogger(GetType())
                       .Error(ex.Message, ex);

                    TemplateMessageBox.ShowDialog(this, Resources.strInputError, ex, true);
                }
            }
        }

        /// <summary>
        /// Fired when location text changed.
        /// Parses the location and moves camera.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnStripLocationTextChanged(object sender, EventArgs e)
        {
            // Text changes during startup are ignored so the location strip can be filled before
            // the runtime exists.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // Only typed input goes further. SetLocationBarTexts and OnCameraModified clear
                // this flag while they write, so their own writes never open the jump prompt.
                if (!_bUserLocationTextInput)
                {
                    return;
                }

                // Stays null when the text is empty, and stays null unless GetDecimals fills it.
                decimal[] aryLocDecimals = null;
                // The cast assumes the handler is only wired to ToolStripTextBox items; any other
                // sender throws into the catch below.
                var textbox = (ToolStripTextBox)sender;

                if (!string.IsNullOrEmpty(textbox.Text))
                {
                    // Pulls every decimal number out of the free text, e.g. "100.5 200.25 0" gives
                    // three values.
                    Shared.Classes.Tools.GetDecimals(textbox.Text, out aryLocDecimals);
                }

                // Text that yields no numbers is ignored without any message.
                if (aryLocDecimals != null)
                {
                    // Exactly three numbers give a position only; exactly six also give a view
                    // direction. Any other count, such as a half-typed "100.5 200", does nothing,
                    // so typing one character at a time prompts only once a full set is present.
                    if (aryLocDecimals.Length == 3 || aryLocDecimals.Length == 6)
                    {
                        // "#.##" keeps at most two decimals and drops trailing zeros: 200.25 stays
                        // "200.25" and 100.50 becomes "100.5".
                        var strEasting = aryLocDecimals[0].ToString("#.##", CultureInfo.InvariantCulture);
                        var strNorthing = aryLocDecimals[1].ToString("#.##", CultureInfo.InvariantCulture);
                        var strHeight = aryLocDecimals[2].ToString("#.##", CultureInfo.InvariantCulture);

                        // "#.##" formats zero as an empty string, so a zero height is written as
                        // "0" to keep the text parsable later.
                        if (aryLocDecimals[2] == 0)
                        {
                            strHeight = "0";
                        }

                        // The prompt lines take their captions from strip items 0, 2 and 4 and
                        // join them with the formatted values, one line per axis.
                        var strLocText = _stripLocation.Items[0].Text + ": " + strEasting + Environment.NewLine +
                                        _stripLocation.Items[2].Text + ": " + strNorthing + Environment.NewLine +
                                        _stripLocation.Items[4].Text + ": " + strHeight;

                        // Clears the flag while the prompt is shown and answered, so text the
                        // callback writes into the boxes does not restart this handler.
                        _bUserLocationTextInput = false;

                        // The dialog title reuses the jump button's tooltip. The callback receives
                        // the user's choice as args.Result.
                        TemplateMessageBox.ShowDialog(this, _tsBtnJumpPosition.ToolTipText, strLocText, SystemIcons.Question, MessageBoxButtons.YesNo, (boxSender, args) =>
                            {
                                // The callback has its own try block because it may run after the
                                // outer try has already exited.
                                try
                                {
                                    // Yes copies the rounded values into the three location boxes,
                                    // which OnJumpBtnClick then reads and parses.
                                    if (args.Result == DialogResult.Yes)
                                    {
                                        // The boxes get the "#.##" strings, so the jump uses
                                        // values rounded to two decimals, not the raw numbers
                                        // entered.
                                        _textEasting.Text = strEasting;
                                        _textNorthing.Text = strNorthing;
                                        _textHeight.Text = strHeight;

                                        // if there was a view direction
                                        if (aryLocDecimals.Length == 6)
                                        {
                                            // Replaces the captured event args with
                                            // EventArgs<Vector3> built from numbers four to six,
                                            // cast to float, so OnJumpBtnClick takes them as the
                                            // look direction.
                                            e =
                                                new Shared.Classes.EventArgs<Vector3>(new Vector3((float)aryLocDecimals[3],
                                                                                                  (float)aryLocDecimals[4],
                                                                                                  (float)aryLocDecimals[5]));
                                        }

                                        // simulate a click to the jump button
                                        OnJumpBtnClick(_tsBtnJumpPosition, e);
                                    }
                                    else
                                    {
                                        // No puts only the easting string back into the box that
                                        // raised the event, replacing the pasted multi-value text.
                                        textbox.Text = strEasting;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Exceptions inside the dialog callback are logged here and do
                                    // not reach the outer handler.
                                    if (Debugger.IsAttached)
                                    {
                                        Debugger.Break();
                                    }

                                    LogManager.GetLogger(GetType())
                                        .Error(ex.Message, ex);
                                }
                            }
                        );

                        // Turns typed-input tracking back on once the dialog call returns.
                        _bUserLocationTextInput = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Toggles display bar.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnDisplayBarItemClick(object sender, EventArgs e)
        {
            // Re-parenting and toggling wait for initialization so the container panels exist.
            if (!IsInitialized)
            {
                return;
            }

            // The same three steps are used for the camera, model and last-locations bars below:
            // attach the strip to the top panel if needed, then flip its visibility.
            try
            {
                // if not already done
                if (_stripDisplay.Parent != _tscMainContainer.TopToolStripPanel)
                {
                    // Attaches the strip to the top tool strip panel, so a bar that was detached
                    // or never docked shows up there when turned on.
                    _stripDisplay.Parent = _tscMainContainer.TopToolStripPanel;
                }

                // Toggling means the first click hides a visible bar; OnToolbarDropDownOpening
                // reflects the new state as a check mark.
                _stripDisplay.Visible = !_stripDisplay.Visible;
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Toggles location bar.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnLocationBarItemClick(object sender, EventArgs e)
        {
            // Ignored until initialized, like the other bar toggles.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // if not already done
                if (_stripLocation.Parent != _tscMainContainer.TopToolStripPanel)
                {
                    // Docks the location strip in the top panel before its visibility changes.
                    _stripLocation.Parent = _tscMainContainer.TopToolStripPanel;
                }

                _stripLocation.Visible = !_stripLocation.Visible;
                // _bShowLocation is the flag OnCameraModified and OnFlightServiceNavigationStopped
                // read to decide whether to keep the location boxes current.
                _bShowLocation = _stripLocation.Visible;

                // The boxes are filled at once when the bar appears, rather than waiting for the
                // next camera event. The Runtime null check guards this read.
                if (_bShowLocation && Runtime != null && Runtime.IsModelLoaded)
                {
                    // Reads the current camera position so SetLocationBarTexts can write it
                    // without starting the jump prompt.
                    var locPosition = Runtime.Camera.Position;
                    SetLocationBarTexts(locPosition);
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Opens the change log for this build.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnChangelogItemClick(object sender, EventArgs e)
        {
            Open(1000120);
        }

        /// <summary>
        /// Opens the model information.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnModelInfoItemClick(object sender, EventArgs e)
        {
            Open(1000100);
        }

        /// <summary>
        /// Gets called when legend data is available.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="eventArgs">args</param>
        private void OnRuntimeHudLegendFetched(object sender, EventArgs eventArgs)
        {
            // Legend events from the runtime are ignored until the control is initialized.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // The legend fetch can report from a worker thread, so the handler posts itself to
                // the UI thread and ends the off-thread call.
                if (InvokeRequired)
                {
                    // BeginInvoke does not block, so the fetching thread continues while the UI
                    // thread runs the same handler again.
                    BeginInvoke((MethodInvoker)delegate
                     {
                         OnRuntimeHudLegendFetched(sender, eventArgs);
                     });
                }
                else
                {
                    // Records what the user asked for before the flag is clamped by availability.
                    var bShowLegend = Runtime.Hud.ShowLegend;

                    // Keeps the legend on only if it was requested and data exists. For example,
                    // requested true with no data available becomes false.
                    Runtime.Hud.ShowLegend = (Runtime.Hud.ShowLegend && Runtime.Hud.LegendAvailable);

                    // Keeps the requested state, true in that example, so OnModelClosed can turn
                    // the legend back on.
                    _bShowLegendIfAvailable = bShowLegend;

                    // Updates the UI so the legend item's state matches the clamped flag.
                    UpdateUi();
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Hides/shows the legend
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnLegendItemClick(object sender, EventArgs e)
        {
            // The legend toggle also waits for initialization.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // Sets the HUD flag and the remembered request to the same new value, so a user's
                // choice outlives the clamping in OnRuntimeHudLegendFetched.
                Runtime.Hud.ShowLegend = _bShowLegendIfAvailable = !Runtime.Hud.ShowLegend;

                // Renders and then updates the UI, so the HUD and the menu state both show the new
                // legend setting.
                Runtime.Render();

                UpdateUi();
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Switches the render fill mode
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnPresentationModeClick(object sender, EventArgs e)
        {
            // Fill mode can only be changed once the runtime exists.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // Menu items and toolbar buttons share this handler; each pair maps to one XNA
                // FillMode.
                if (sender.Equals(_itemSolid) || sender.Equals(_tsBtnSolid))
                {
                    Runtime.FillMode = FillMode.Solid;
                }
                else if (sender.Equals(_itemWireframe) || sender.Equals(_tsBtnWireframe))
                {
                    Runtime.FillMode = FillMode.WireFrame;
                }
                else if (sender.Equals(_itemVertices) || sender.Equals(_tsBtnVertices))
                {
                    // Point fill draws only vertices. A sender matching none of the three pairs
                    // leaves FillMode as it was, but still renders and updates the UI.
                    Runtime.FillMode = FillMode.Point;
                }

                Runtime.Render();

                UpdateUi();
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets called before the toolbar dropdown opens
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnToolbarDropDownOpening(object sender, EventArgs e)
        {
            // Check marks are synced only after initialization, when the strips exist.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // Runs just before the dropdown opens, copying each strip's real visibility into
                // its menu check mark so both stay in step whichever way a strip was shown or
                // hidden.
                _itemDisplayBar.Checked = _stripDisplay.Visible;
                _itemLocationBar.Checked = _stripLocation.Visible;
                _itemCameraBar.Checked = _stripCamera.Visible;
                _itemModel.Checked = _stripModel.Visible;
                _itemLastLocations.Checked = _stripLastLocations.Visible;
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Switches the cull mode
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnCullModeBtnClick(object sender, EventArgs e)
        {
            // Cull mode changes are ignored until the runtime exists.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // The front-face controls cull clockwise triangles and the back-face controls cull
                // counter-clockwise ones; which side counts as front depends on the winding order
                // the runtime uses.
                if (sender.Equals(_tsBtnFront) || sender.Equals(_itemShowFrontFaces))
                {
                    Runtime.CullMode = CullMode.CullClockwiseFace;
                }
                else if (sender.Equals(_tsBtnBack) || sender.Equals(_itemShowBackFaces))
                {
                    Runtime.CullMode = CullMode.CullCounterClockwiseFace;
                }
                else
                {
                    // Every other sender, including any control not listed here, turns culling off
                    // so both faces are drawn.
                    Runtime.CullMode = CullMode.None;
                }

                // Renders at once, then updates the UI so the cull-mode controls match the new
                // mode.
                Runtime.Render();

                UpdateUi();
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// If toolbar item is clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnCameraBarItemClick(object sender, EventArgs e)
        {
            // Bar toggles wait for initialization, when the container panels exist.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // if not already done
                if (_stripCamera.Parent != _tscMainContainer.TopToolStripPanel)
                {
                    // Same docking step as the display bar, so the camera bar shows up in the top
                    // panel.
                    _stripCamera.Parent = _tscMainContainer.TopToolStripPanel;
                }

                // toggle visibility
                _stripCamera.Visible = !_stripCamera.Visible;
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// If toolbar item is clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnModelBarItemClick(object sender, EventArgs e)
        {
            // The model bar is handled like the camera bar.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // if not already done
                if (_stripModel.Parent != _tscMainContainer.TopToolStripPanel)
                {
                    _stripModel.Parent = _tscMainContainer.TopToolStripPanel;
                }

                // toggle visibility
                _stripModel.Visible = !_stripModel.Visible;
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// If toolbar item is clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnLastLocationsBarItemClick(object sender, EventArgs e)
        {
            // The last-locations bar is handled like the camera and model bars.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // if not already done
                if (_stripLastLocations.Parent != _tscMainContainer.TopToolStripPanel)
                {
                    _stripLastLocations.Parent = _tscMainContainer.TopToolStripPanel;
                }

                // toggle visibility
                _stripLastLocations.Visible = !_stripLastLocations.Visible;
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Switches <see cref="Form.TopMost" /> value of <see cref="Form">top level form</see>.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnAlwaysOnTopClick(object sender, EventArgs e)
        {
            // Ignored until initialized, so no form state changes during startup.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // ParentForm is null when the control is not placed on a Form, and then the click
                // has no effect.
                if (ParentForm != null)
                {
                    // Flips TopMost on the whole hosting form, not on this control.
                    ParentForm.TopMost = !ParentForm.TopMost;

                    // UpdateUi is only reached when the form state actually changed.
                    UpdateUi();
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Handles loading finished events.
        /// </summary>
        /// <param name="sender">object, must not be null, the instance with raised load event</param>
        /// <param name="e">args</param>
        private void OnLoadingFinished(object sender, EventArgs e)
        {
            // Loading events before initialization are ignored.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // Holds the count taken under the lock, so later decisions use a consistent
                // snapshot.
                int iLoadingInstancesCount;

                // Loading events come from many threads, so every read and write of
                // _setLoadingInstances goes through this lock.
                lock (_setLoadingInstances)
                {
                    // Removes the finished sender; removing a sender that is not in the set has no
                    // effect.
                    _setLoadingInstances.Remove(sender);

                    // Reads the count inside the lock, so the count matches the set just changed.
                    iLoadingInstancesCount = _setLoadingInstances.Count;
                }

                // check if loading is in progress (leave here, otherwise will stop loading progress if loading finishes above cache)
                if (!_bLoadingProgressActive)
                {
                    // Removal happens before this check on purpose: a sender that finishes while
                    // no progress is shown must still leave the set, or the count never returns to
                    // zero.
                    return;
                }

                // Re-posted to the UI thread. That second call removes the sender again, which is
                // harmless, and takes a fresh count.
                if (InvokeRequired)
                {
                    // call again from main thread
                    this.BeginInvoke(new EventHandler(OnLoadingFinished), sender, e);
                }
                else
                {
                    // The indicator is only reset when no sender is still loading; otherwise it
                    // stays on.
                    if (iLoadingInstancesCount == 0)
                    {
                        // Disables the indicator first, even if it stays visible below.
                        _tslLoading.Enabled = false;

                        if (_tslLoading.Visible)
                        {
                            // With a streaming model loaded the label stays visible, only
                            // disabled; in every other case it is hidden.
                            if (!Runtime.IsModelLoaded || !Runtime.Model.IsStreamingModel)
                            {
                                if (_tslLoading.Visible)
                                {
                                    _tslLoading.Visible = false;
                                }
                            }
                        }

                        // Clearing the flag lets the next OnLoadingStarted show the indicator
                        // again.
                        _bLoadingProgressActive = false;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets called when loading started. 
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">args</param>
        private void OnLoadingStarted(object sender, EventArgs e)
        {
            // Loading starts before initialization are ignored.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // Snapshot of the set size, taken under the lock.
                int iLoadingInstancesCount;

                lock (_setLoadingInstances)
                {
                    // Each sender is kept once, with the args from its first start; repeated
                    // starts from the same sender do not change the count.
                    if (!_setLoadingInstances.ContainsKey(sender))
                    {
                        _setLoadingInstances.Add(sender, e);
                    }

                    // The count is read before the lock is released, so it matches the set at that
                    // moment.
                    iLoadingInstancesCount = _setLoadingInstances.Count;
                }

                // check if loading progress is not already active
                if (_bLoadingProgressActive)
                {
                    // When the indicator is already up, registering the sender is all that is
                    // needed.
                    return;
                }

                // The re-posted call runs later on the UI thread. By then the sender may have
                // finished and been removed.
                if (InvokeRequired)
                {
                    // call again from main thread
                    this.BeginInvoke((MethodInvoker)delegate
                    {
                        // Takes the lock to check that the sender is still loading before
                        // re-entering, so an indicator is not shown for work already done.
                        lock (_setLoadingInstances)
                        {
                            if (_setLoadingInstances.ContainsKey(sender))
                            {
                                // Re-entering takes the lock again on the same thread, which the
                                // reentrant C# lock allows; the re-entered call finds the sender
                                // already present and only refreshes the count.
                                OnLoadingStarted(sender, e);
                            }
                        }
                    });
                }
                else
                {
                    // Nothing is shown when the set is empty, for example after a model close
                    // cleared it.
                    if (iLoadingInstancesCount > 0)
                    {
                        // if we need to show the loading bar
                        if (!_tslLoading.Visible)
                        {
                            // Shown by default. Only a bool? argument holding true hides it.
                            var bShowProgress = true;

                            // if nullable
                            if (e is Shared.Classes.EventArgs<bool?>)
                            {
                                // A null Value or false keeps the indicator visible; true means
                                // the sender does not want progress shown.
                                var eArgs = (Shared.Classes.EventArgs<bool?>)e;

                                if (eArgs.Value != null)
                                {
                                    // if explicitly says hide
                                    if (eArgs.Value.Value)
                                    {
                                        bShowProgress = false;
                                    }
                                }
                            }

                            // Writes Visible only when it would change.
                            if (_tslLoading.Visible != bShowProgress)
                            {
                                _tslLoading.Visible = bShowProgress;
                            }
                        }

                        // Enabled and the active flag are set even when visibility was suppressed,
                        // so OnLoadingFinished still counts this run down.
                        _tslLoading.Enabled = true;
                        _bLoadingProgressActive = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Invoked when cache operation is finished.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="eventArgs">args</param>
        private void OnCacheOperationFinished(object sender, EventArgs eventArgs)
        {
            // Cache events are ignored until the control is initialized.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // Uses Invoke, not BeginInvoke, so the cache thread waits until the menu is
                // re-enabled.
                if (InvokeRequired)
                {
                    // call again from main thread
                    Invoke(new EventHandler(OnCacheOperationFinished), sender, eventArgs);
                }
                else
                {
                    // Re-enables the menu strip and each of its top-level items, undoing
                    // OnCacheOperationStarted.
                    _stripMainMenu.Enabled = true;

                    foreach (var oItem in _stripMainMenu.Items)
                    {
                        ((ToolStripItem)oItem).Enabled = true;
                    }

                    // _ctrlProgress may not exist, so its visibility is only changed when it is
                    // present.
                    if (_ctrlProgress != null)
                    {
                        _ctrlProgress.Visible = false;
                    }

                    // load model if necessary
                    if (_strPreInitLoadRequest != null)
                    {
                        // A load request stored earlier in _strPreInitLoadRequest is replayed now,
                        // with its saved start location, look-at target, jump id and highlight id.
                        LoadModel(_strPreInitLoadRequest, _locStart, _locStartLookAtTarget, _strJumptoId, _strHighlightId);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Invoked when cache operation is started.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="eventArgs">args</param>
        private void OnCacheOperationStarted(object sender, EventArgs eventArgs)
        {
            // Cache events before initialization are ignored.
            if (!IsInitialized)
            {
                return;
            }

            try
            {
                // Synchronous Invoke makes the cache worker block until the menu is locked, before
                // it goes on.
                if (InvokeRequired)
                {
                    // call again from main thread
                    Invoke(new EventHandler(OnCacheOperationStarted), sender, eventArgs);
                }
                else
                {
                    // Disabling the strip and each item keeps the user out of the menus while
                    // cache work runs; OnCacheOperationFinished re-enables them.
                    _stripMainMenu.Enabled = false;

                    foreach (var oItem in _stripMainMenu.Items)
                    {
                        ((ToolStripItem)(oItem)).Enabled = false;
                    }

                    // _ctrlProgress is optional; when present it shows the cleaning-cache text.
                    if (_ctrlProgress != null)
                    {
                        _ctrlProgress.Text = Resources.strCleaningCache;
                        _ctrlProgress.Visible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets called when the flight service stops navigation.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="eventArgs">args</param>
        private void OnFlightServiceNavigationStopped(object sender, EventArgs eventArgs)
        {
            // Stop notifications that arrive before initialization are ignored.
            if (!IsInitialized)
            {
                return;
            }

            // The flight service can report from another thread; the handler re-posts itself and
            // returns at once.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs>(OnFlightServiceNavigationStopped), sender, eventArgs);

                return;
            }

            // Shows the final camera position once the flight has ended, if the location bar is
            // visible.
            if (_bShowLocation)
            {
                SetLocationBarTexts(Runtime.Camera.Position);
            }

            // inform browser
            FireCameraModifiedBrowserEvent();

            // start delayed render timer
            StartDelayedRenderTimer();
        }

        /// <summary>
        /// Writes the given position into the three location boxes with two decimals, e.g. easting
        /// 1234.5 becomes "1234.50".
        /// </summary>
        private void SetLocationBarTexts(Location locPosition)
        {
            // Before initialization the boxes are left as they are.
            if (!IsInitialized)
            {
                return;
            }

            // Clearing the flag makes OnStripLocationTextChanged ignore the three writes below, so
            // no jump prompt appears.
            _bUserLocationTextInput = false;

            // "0.00" always writes two decimals, unlike the "#.##" used for the prompt. The cached
            // _decEasting, _decNorthing and _decHeight values are not touched here.
            _textEasting.Text = locPosition.Geo.X.ToString("0.00", CultureInfo.InvariantCulture);
            _textNorthing.Text = locPosition.Geo.Y.ToString("0.00", CultureInfo.InvariantCulture);
            _textHeight.Text = locPosition.Geo.Z.ToString("0.00", CultureInfo.InvariantCulture);

            // Typed changes count as user input again after the writes.
            _bUserLocationTextInput = true;
        }


        /// <summary>
        /// Gets called when the camera position has been changed.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="eventArgs">args</param>
        private void OnCameraModified(object sender, Shared.Classes.EventArgs<bool> eventArgs)
        {
            // Camera events before initialization are ignored entirely, including the browser
            // notification at the end.
            if (!IsInitialized)
            {
                return;
            }

            // Throttles to one update per 200 ms of Environment.TickCount, and skips while no
            // model is loaded. Throttled calls also skip the browser event at the end.
            if ((Environment.TickCount - _iLastUiUpdate) < 200 || !Runtime.IsModelLoaded)
            {
                return;
            }

            // The address panel is updated on whatever thread raised the event, before any
            // marshalling.
            _wndRender.AddressInfo.Update(_runtime.Camera);
            // Stamps the update time so calls within the next 200 ms return early.
            _iLastUiUpdate = Environment.TickCount;

            // While recording, the location and height labels are not refreshed, but the browser
            // is still informed.
            if (!Runtime.IsRecording)
            {
                // Text is only needed in pedestrian mode (height label) or while the location bar
                // is shown.
                if (Runtime.Camera.Mode == CameraMode.Pedestrian || _bShowLocation)
                {
                    // Control text must be changed on the UI thread, so the call is re-posted
                    // there.
                    if (InvokeRequired)
                    {
                        // call again from main thread
                        BeginInvoke((MethodInvoker)delegate
                        {
                            // Moves the stamp back 200 ms so the re-posted call passes the
                            // throttle check instead of being dropped as too soon.
                            _iLastUiUpdate = Environment.TickCount - 200;
                            // The re-posted call also repeats the address update and sends the
                            // browser event, so this off-thread call returns before doing either.
                            OnCameraModified(sender, eventArgs);
                        });

                        return;
                    }
                
                    try
                    {
                        // if we want to show location AND no textbox has focus
                        if (_bShowLocation && !_textEasting.Focused && 
                            !_textNorthing.Focused && !_textHeight.Focused)
                        {
                            // Writes below are programmatic, so the typed-input flag is cleared to
                            // keep the jump prompt from opening.
                            _bUserLocationTextInput = false;

                            // Reads the camera position once, and the three axes below use that
                            // value.
                            var locPosition = Runtime.Camera.Position;

                            // set location text if necessary
                            if (Math.Abs(locPosition.Geo.X - _decEasting) >= 0.01M)
                            {
                                // Updates the cache only together with the text, so small drifts
                                // add up until they cross the 0.01 step.
                                _decEasting = (decimal)locPosition.Geo.X;
                                _textEasting.Text = locPosition.Geo.X.ToString("0.00", CultureInfo.InvariantCulture);
                            }
                            // Same 0.01 step for northing.
                            if (Math.Abs(locPosition.Geo.Y - _decNorthing) >= 0.01M)
                            {
                                _decNorthing = (decimal)locPosition.Geo.Y;
                                _textNorthing.Text = locPosition.Geo.Y.ToString("0.00", CultureInfo.InvariantCulture);
                            }
                            // Same 0.01 step for height.
                            if (Math.Abs(locPosition.Geo.Z - _decHeight) >= 0.01M)
                            {
                                _decHeight = (decimal)locPosition.Geo.Z;
                                _textHeight.Text = locPosition.Geo.Z.ToString("0.00", CultureInfo.InvariantCulture);
                            }

                            // Typed changes count as user input again once all three boxes are
                            // written.
                            _bUserLocationTextInput = true;
                        }

                        // check pedestrian height
                        if (Runtime.Camera.Mode == CameraMode.Pedestrian)
                        {
                            // Float comparison using the same 0.01 step; the label is rebuilt only
                            // when the height changed by at least that.
                            if (Math.Abs(Runtime.Camera.PedestrianHeight - _fPedHeight) >= 0.01)
                            {
                                _fPedHeight = Runtime.Camera.PedestrianHeight;

                                // Label text is the resource prefix, the height with two decimals,
                                // and " m".
                                _tslPedHeight.Text = Resources.strPedestrianHeight + 
                                                    Runtime.Camera.PedestrianHeight.ToString("0.00", CultureInfo.InvariantCulture) + " m";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Debugger.IsAttached)
                        {
                            Debugger.Break();
                        }

                        LogManager.GetLogger(GetType())
                            .Error(ex.Message, ex);
                    }
                }
            }

            // inform browser again
            FireCameraModifiedBrowserEvent();
        }

        /// <summary>
        /// Gets called when the model is closed.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="eventArgs">args</param>
        private void OnModelClosed(object sender, EventArgs eventArgs)
        {
            // Close events before initialization are ignored.
            if (!IsInitialized)
            {
                return;
            }

            // The close event can arrive off the UI thread; the handler re-posts itself and
            // returns.
            if (InvokeRequired)
            {
                // call again from main thread
                BeginInvoke(new EventHandler(OnModelClosed), sender, eventArgs);

                return;
            }

            try
            {
                // backup start position and orientation
                var locLookAt = new Location(_runtime.Camera.Position.Model + _runtime.Camera.Direction).Geo;
                // Saves the closing view under the current model label text, so ViewerSettings
                // keeps it as a start location for the model.
                var locStartLocation = new StartLocation(_tslModel.Text,
                            Runtime.Camera.Position.Geo.X, 
                            Runtime.Camera.Position.Geo.Y,
                            Runtime.Camera.Position.Geo.Z, 
                            locLookAt.X, locLookAt.Y, locLookAt.Z);

                // Stores the view before anything below resets runtime or UI state.
                ViewerSettings.GetInstance().AddStartLocation(locStartLocation);

                // clear last locations
                _tsComboLastLocations.Items.Clear();

                // Restores a legend that OnRuntimeHudLegendFetched turned off only because no
                // legend data was available.
                if (_bShowLegendIfAvailable)
                {
                    Runtime.Hud.ShowLegend = true;
                }

                // Detaches the address service and hides and later clears the panel, so no address
                // from the closed model stays on screen.
                _wndRender.AddressInfo.AddressService = null;
                _wndRender.AddressInfo.Visible = false;

                // loading instances remove
                lock (_setLoadingInstances)
                {
                    _setLoadingInstances.Clear();
                }

                // Resets the indicator and the active flag together, so the next OnLoadingStarted
                // can show it again.
                _tslLoading.Enabled = false;
                _tslLoading.Visible = false;
                _bLoadingProgressActive = false;

                // The UI is refreshed only after the loading state has been reset.
                UpdateUi();

                _wndRender.AddressInfo.Clear();

                // Stops the memory check timer while no model is loaded.
                _timerCheckMemoryCritical.Stop();

                // dereference highlighting service and context
                if (_svcHighlighting != null)
                {
                    if (_ctxHighlighting != null)
                    {
                        _ctxHighlighting.Dispose();
                        _ctxHighlighting = null;
                    }

                    _svcHighlighting = null;
                }

                // dereference flight service and events
                if (_svcFlight != null)
                {
                    _svcFlight.NavigationStopped -= OnFlightServiceNavigationStopped;
                }

                _svcFlight = null;

                // Clears the active mouse listener, then tells each permanent listener it was
                // unregistered before emptying the list.
                _tmlMouseListener = null;

                foreach (var toolMouseListener in _listPermanentToolMouseListeners)
                {   
                    toolMouseListener.OnMouseListenerUnregistered();
                }
                _listPermanentToolMouseListeners.Clear();

                // Keyboard listeners are torn down the same way as mouse listeners.
                _tmlKeyboardListener = null;
                foreach (var toolKeyboardListener in _listPermanentToolKeyboardListeners)
                {
                    toolKeyboardListener.OnKeyboardListenerUnregistered();
                }
                _listPermanentToolKeyboardListeners.Clear();

                // Releases the single-instance lock, then recomputes _bLocked from the current
                // AppLocker state.
                AppLocker.ReleaseSingleInstanceLock();
                _bLocked = !AppLocker.IsSingleInstance();

                // close legal notice form (if not null)
                if (_formLegalNotice != null)
                {
                    _formLegalNotice.Close();
                }

                // if someone is listening, inform caller about closed model
                if (ModelClosed != null)
                {
                    ModelClosed(this, null);
                }

                // inform browser about change
                FireModelClosedBrowserEvent();
                FireAllowBrowserScrollEvent(true);

                // set default cursor
                _wndRender.RenderTarget.Cursor = Cursors.Default;
                
                // stop timer for updating address bar
                _timerHover.Stop();
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets called before model is loaded. Model information is also loaded.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="eventArgs">args</param>
        private void OnModelLoading(object sender, Shared.Classes.EventArgs<string> eventArgs)
        {
            // Loading notices before initialization are ignored.
            if (!IsInitialized)
            {
                return;
            }

            // The runtime may report from a worker thread; the handler re-posts to the UI thread
            // and returns.
            if (InvokeRequired)
            {
                // call again from main thread
                BeginInvoke(new EventHandler<Shared.Classes.EventArgs<string>>(OnModelLoading), sender, eventArgs);

                return;
            }

            try
            {
                // Sets _bGettingModelInformation to true. Nothing in this method resets it.
                _bGettingModelInformation = true;

                // Hides the project label and shows the waiting-for-connection text, with the
                // event value as the description, until model information arrives.
                _tslProject.Visible = false;
                _tslModel.Text = Resources.strWaitingForConnection;
                _tslDescription.Text = eventArgs.Value;

                // The progress overlay is optional; when present it switches to the loading-model
                // text.
                if (_ctrlProgress != null)
                {
                    _ctrlProgress.Text = Resources.strLoadingModel;
                    _ctrlProgress.Visible = true;
                }

                // if someone is listening
                if (ModelLoading != null)
                {
                    // inform caller about loading start
                    ModelLoading(this, new Shared.Classes.EventArgs<string>(eventArgs.Value));
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                LogManager.GetLogger(GetType())
                    .Error(ex.Message, ex);
            }
        }

        #endregion
    }
}
