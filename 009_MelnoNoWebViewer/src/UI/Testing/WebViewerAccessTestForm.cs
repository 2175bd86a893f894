namespace MelnoNo.WebViewer.UI.Testing
{
    using Shared.Classes;
    using Shared.Log;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Reflection;
    using System.Windows.Forms;
    using global::WebViewer;

    /// <summary>
    /// This is a test form for the <see cref="IWebViewerAccess"/> interface.
    /// It has a button for all methods, constants and this prepared to be used for events.
    /// There are also buttons for constant values
    /// </summary>
    public class WebViewerAccessTestForm : Form
    {
        #region Fields

        /// <summary>
        /// Interface between this test form and the webviewer ocx
        /// </summary>
        private readonly IWebViewerAccess _WebViewer;

        /// <summary>
        /// Event raiser
        /// </summary>
        private readonly IWebViewerNETEvents _WebViewerEvents;

        #endregion Fields

        #region Consturctors

        /// <summary>
        /// Initializes a new instance of the <see cref="WebViewerAccessTestForm"/> class.
        /// Creates all buttons programmatically.
        /// </summary>
        /// <param name="access">The WebViewer access to test.</param>
        /// <param name="webViewerEvents">The webviewer events interface which is raising test events.</param>
        /// <param name="strApplicationId">The application identifier.</param>
        public WebViewerAccessTestForm(IWebViewerAccess access, IWebViewerNETEvents webViewerEvents, string strApplicationId)
        {
            InitializeComponent();
            _WebViewer = access;
            _WebViewerEvents = webViewerEvents;
            Text = strApplicationId;
            // A null access throws here, before any buttons are built.
            Text += " v" + access.GetVersion();
            // This must run after InitializeComponent and after _WebViewer is set. It binds
            // delegates to _WebViewer, fills _comboConstants and measures the designer controls.
            FillCombo();
            // button1 sends a fixed object-properties event, so it is only shown while a debugger
            // is attached.
            button1.Visible = Debugger.IsAttached;
            // Paired with FreeConsole in OnClosed, so the console window exists only while this
            // form is open.
            log4netConfigurator.AllocConsole();
        }
        #endregion Consturctors

        #region Methods

        /// <summary>
        /// Handles the Closed event of the <see cref="WebViewerAccessTestForm" /> control and closes the console window (if opened).
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected override void OnClosed(EventArgs e)
        {
            // Releases the console opened in the constructor before the base close handling runs.
            log4netConfigurator.FreeConsole();
            base.OnClosed(e);
        }

        /// <summary>
        /// Extracts all constants as <see cref="FieldInfo"/>-Array
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>Array of <see cref="FieldInfo"/>-constants</returns>
        protected virtual FieldInfo[] GetConstants(Type type)
        {
            var constants = new ArrayList();

            // FlattenHierarchy also returns public static fields declared on base types, so
            // inherited constants get buttons too.
            FieldInfo[] fieldInfos = type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);

            // Go through the list and only pick out the constants
            foreach (FieldInfo fi in fieldInfos)
            {
                // IsLiteral determines if its value is written at 
                //   compile time and not changeable
                // IsInitOnly determine if the field can be set 
                //   in the body of the constructor
                // for C# a field which is readonly keyword would have both true 
                //   but a const field would have only IsLiteral equal to true
                if (fi.IsLiteral && !fi.IsInitOnly)
                {
                    constants.Add(fi);
                }
            }

            // Return an array of FieldInfos
            return (FieldInfo[])constants.ToArray(typeof(FieldInfo));
        }

        /// <summary>
        /// Fills the combobox with all possible constants from webviewer access
        /// </summary>
        private void FillCombo()
        {
            // get all ui-constants
            var messages = new List<functionbutton>();
            var constantsUi = new List<functionbutton>();
            var methods = new List<functionbutton>();

            // The initial value true is a bool, so this entry becomes a CheckBox whose state
            // replaces the argument on each click.
            methods.Add(new functionbutton( "AllowShowMenu", (FuncIn<int>)_WebViewer.AllowShowMenu, true));
            foreach (FieldInfo fi in GetConstants(typeof(USER_INTERFACE)))
            {
                Object rawConstantValue = fi.GetRawConstantValue();
                if (fi.Name.StartsWith("FORM_"))
                {
                    // Replace removes every "FORM_" in the name, not just the prefix, to form the
                    // button text.
                    messages.Add(new functionbutton(fi.Name.Replace("FORM_", ""), (FuncIn<int>)_WebViewer.Open, rawConstantValue));
                }
                else if (fi.Name.StartsWith("TOOLBAR_") || fi.Name.StartsWith("MAIN_MENU") || fi.Name.StartsWith("STATUS_BAR"))
                {
                    // Only "TOOLBAR_" is stripped, so MAIN_MENU and STATUS_BAR entries keep their
                    // full names. Each entry gets its own array, so toggling one never changes
                    // another.
                    constantsUi.Add(new functionbutton(fi.Name.Replace("TOOLBAR_", ""), (FuncIn<int, int>)_WebViewer.ShowToolbar, new Object[] { rawConstantValue, 1 }));
                }
                else
                {
                    // Any other USER_INTERFACE constant also goes through ShowToolbar, in the
                    // third column.
                    methods.Add(new functionbutton(fi.Name, (FuncIn<int, int>)_WebViewer.ShowToolbar, new Object[] { rawConstantValue, 1 }));
                }
            }

            foreach (FieldInfo fi in GetConstants(typeof(CONFIG_SETTING)))
            {
                // Unboxing requires an exact int. A CONFIG_SETTING constant of any other type
                // throws InvalidCastException in the constructor.
                var rawConstantValue = (int)fi.GetRawConstantValue();
                _comboConstants.Items.Add(new TaggedObject<string, int>(fi.Name, rawConstantValue));
            }

            int width = 200;
            int widthStep = 0;
            // Post-increment gives columns at x = 12, 212 and 412, each exactly one 200-pixel
            // button wide.
            int posx = 12 + widthStep++ * width;
            int posy = 12;
            AddButtonsFromObjects(messages, null, posx, ref posy);

            posx = 12 + widthStep++ * width;
            posy = 12;

            AddButtonsFromObjects(constantsUi, false, posx, ref posy);

            posx = 12 + widthStep++ * width;
            posy = 12;

            AddButtonsFromObjects(methods, false, posx, ref posy);
            // The designer controls are always in Controls, so the minimums never stay at
            // int.MaxValue.
            int minx = int.MaxValue;
            int miny = int.MaxValue;
            int maxx = 0;
            int maxy = 0;
            foreach (var o in Controls)
            {
                var con = o as Control;
                if (con != null)
                {
                    minx = System.Math.Min(minx, con.Location.X);
                    miny = System.Math.Min(miny, con.Location.Y);
                    maxx = System.Math.Max(maxx, con.Location.X + con.Size.Width);
                    maxy = System.Math.Max(maxy, con.Location.Y + con.Size.Height);
                }
            }

            // The right margin matches the left one. Example: button4 ends at 839 + 43 = 882 and
            // minx is 12, giving Width 882 + 24 = 906. This overrides the designer ClientSize.
            Width = maxx + 2 * minx;
            // Example: a column of 10 buttons ends at 12 + 9 * 29 + 23 = 296, giving Height 296 +
            // 24 = 320.
            Height = maxy + 2 * miny;
        }

        /// <summary>
        /// Adds the buttons from functionbutton objects.
        /// </summary>
        /// <param name="functionbuttons">The function objects.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="iPosX">The i position x.</param>
        /// <param name="iPosY">The i position y.</param>
        private void AddButtonsFromObjects(List<functionbutton> functionbuttons, Object tag, Int32 iPosX, ref Int32 iPosY)
        {
            foreach (var constants in functionbuttons)
            {
                Control c;
                // Two parameters or a leading bool make a toggle-style CheckBox whose check state
                // Call feeds into the delegate. A single non-bool parameter makes a plain Button,
                // as for the FORM_ entries.
                if (constants._param.Length == 2 || constants._param[0] is bool)
                {
                    var checkBox = new CheckBox();
                    c = checkBox;
                    checkBox.Appearance = Appearance.Button;
                }
                else
                {
                    c = new Button();
                }
                c.Tag = tag;
                c.Text = constants._buttonname;
                c.Click += constants.Call;
                c.Size = new Size(200, 23);
                c.Location = new Point(iPosX, iPosY);
                // 29 is the 23-pixel button height plus a 6-pixel gap.
                iPosY = iPosY + 29;

                Controls.Add(c);
            }
        }

        /// <summary>
        /// Handles the Click event of the button1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void button1_Click(object sender, EventArgs e)
        {
            string[] INSPIRE_IDs = { "744319" };
            _WebViewer.RaiseObjectPropertiesEvents(INSPIRE_IDs[0]);
        }

        private void button4_Click(object sender, EventArgs e)
        {
            // Declared outside the try so the catch can restore the displayed value for the same
            // setting.
            TaggedObject<string, int> constant = null;
            try
            {
                if (_comboConstants.SelectedItem != null)
                {
                    constant = (TaggedObject<string, int>)_comboConstants.SelectedItem;
                    // The text is sent unparsed as a string. Reading it back as float shows what
                    // the viewer actually stored.
                    _WebViewer.SetString(constant.Tag, _textValue.Text);
                    _textValue.Text = _WebViewer.GetFloat(constant.Tag).ToString(CultureInfo.InvariantCulture);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
                if (constant != null)
                {
                    // Restores the last stored value after a failed set. If this read also throws,
                    // the exception leaves the handler.
                    _textValue.Text = _WebViewer.GetFloat(constant.Tag).ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Wenn da Constant wechselt, wird der neue textwert ermittelt.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void _comboConstants_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (_comboConstants.SelectedItem != null)
                {
                    var constant = (TaggedObject<string, int>)_comboConstants.SelectedItem;
                    var constantKey = constant.Tag;
                    // Every setting is read as a float. InvariantCulture keeps '.' as the decimal
                    // separator so the same text can be sent back by Set.
                    var floatValue = _WebViewer.GetFloat(constantKey);
                    _textValue.Text = floatValue.ToString(CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Test class for function membert
        /// </summary>
        private class functionbutton
        {
            #region Fields

            /// <summary>
            /// The buttonname
            /// </summary>
            public string _buttonname;

            /// <summary>
            /// The parameters passed to the delegate
            /// </summary>
            public object[] _param;

            #endregion Fields

            #region Variables

            /// <summary>
            /// The delegate
            /// </summary>
            private Delegate dDelegate;

            #endregion Variables

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="functionbutton" /> class.
            /// </summary>
            /// <param name="buttonname">The buttonname.</param>
            /// <param name="del">The del.</param>
            /// <param name="param">The parameter.</param>
            public functionbutton(String buttonname, FuncIn<bool> del, Object param)
            {
                _buttonname = buttonname;
                dDelegate = del;
                // A single parameter is wrapped in a one-element array so DynamicInvoke passes it
                // as one argument.
                _param = new Object[] { param };
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="functionbutton" /> class.
            /// </summary>
            /// <param name="buttonname">The buttonname.</param>
            /// <param name="del">The del.</param>
            /// <param name="param">The parameter.</param>
            public functionbutton(String buttonname, FuncIn<int> del, Object param)
            {
                _buttonname = buttonname;
                dDelegate = del;
                _param = new Object[] { param };
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="functionbutton" /> class.
            /// </summary>
            /// <param name="buttonname">The buttonname.</param>
            /// <param name="del">The delegate.</param>
            /// <param name="param">An array of parameter to be passed to the delegate.</param>
            public functionbutton(String buttonname, FuncIn<int, int> del, Object[] param)
            {
                _buttonname = buttonname;
                dDelegate = del;
                // The array is kept, not copied, and Call writes the check state into it. The
                // caller must not share one array between buttons.
                _param = param;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Returns a <see cref="System.String" /> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String" /> that represents this instance.
            /// </returns>
            public override string ToString()
            {
                return _buttonname;
            }

            /// <summary>
            /// Called when the sender is clicked; a checkbox sender passes its check state to the delegate.
            /// </summary>
            /// <param name="sender">The sender of the event.</param>
            /// <param name="eventArgs">EventArgs of this event.</param>
            public void Call(object sender, EventArgs eventArgs)
            {
                var checkBox = sender as CheckBox;
                if (checkBox != null)
                {
                    var cb = checkBox;
                    if (_param.Length > 1)
                    {
                        // The check state replaces the second element, the 1 set in FillCombo. It
                        // stays in the shared array until the next click overwrites it.
                        _param[1] = cb.Checked ? 1 : 0;
                    }
                    else if (_param.Length == 1)
                    {
                        _param[0] = dDelegate is FuncIn<int> ? (object)(cb.Checked ? 1 : 0) : cb.Checked;
                    }
                }
                // Arguments are matched to the delegate's parameters only at run time, so a count
                // or type mismatch throws on click, not at build time.
                dDelegate.DynamicInvoke(_param);
            }

            #endregion Methods
        }

        #region Designcode

        private System.ComponentModel.IContainer components = null;

        #region Fields

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ComboBox _comboConstants;
        private System.Windows.Forms.TextBox _textValue;
        private System.Windows.Forms.Button button4;

        #endregion Fields

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this._comboConstants = new System.Windows.Forms.ComboBox();
            this._textValue = new System.Windows.Forms.TextBox();
            this.button4 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(426, 100);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // _comboConstants
            // 
            this._comboConstants.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboConstants.FormattingEnabled = true;
            this._comboConstants.Location = new System.Drawing.Point(518, 103);
            this._comboConstants.Name = "_comboConstants";
            this._comboConstants.Size = new System.Drawing.Size(209, 21);
            this._comboConstants.TabIndex = 1;
            this._comboConstants.SelectedIndexChanged += new System.EventHandler(this._comboConstants_SelectedIndexChanged);
            // 
            // _textValue
            // 
            this._textValue.Location = new System.Drawing.Point(733, 103);
            this._textValue.Name = "_textValue";
            this._textValue.Size = new System.Drawing.Size(100, 20);
            this._textValue.TabIndex = 2;
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(839, 101);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(43, 23);
            this.button4.TabIndex = 0;
            this.button4.Text = "Set";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // WebViewerAccessTestForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(906, 407);
            this.Controls.Add(this._textValue);
            this.Controls.Add(this._comboConstants);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button1);
            this.Name = "WebViewerAccessTestForm";
            this.Text = "WebViewerAccessTestForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Windows Form Designer generated code

        #endregion Designcode

        #endregion Methods
    }
}
