/*
 * Edits the proxy settings object returned by ProxySettings.GetInstance() in a dialog. The
 * constructor copies its values into the editors and then calls UpdateUi, which enables only the
 * fields that matter for the chosen proxy and authentication mode; the CheckedChanged handlers
 * call UpdateUi again on each change. When the form closes, OnFormClosing checks the input,
 * cancels the close with a message if anything is missing or unparsable, and otherwise writes the
 * values back, sets Dirty and calls Save. The test button runs the same checks and parsing but
 * hands the values to ProxyConfigTestForm instead of storing them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Shared.ProxyClient.Properties;
using Shared.ProxyClient.XML;
using Shared.UI;
using Shared.UI.Forms;
namespace Shared.ProxyClient.Forms
{
  /// <summary>
  /// Uses _lblTitle, _lblDescription and _hlpProvider from TemplateDialogForm, which
  /// InitializeComponent configures alongside this form's own controls.
  /// </summary>
  public class ProxyForm
    : TemplateDialogForm
  {
    #region fields

    /// <summary>
    /// Set while UpdateUi runs so that a nested call to it returns at once.
    /// </summary>
    private bool _bUpdating;
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// The three proxy-mode radios (_radioNone, _radioDefault, _radioManual) share RadioGroupIndex
    /// 1, so checking one unchecks the others.
    /// </summary>
    private DevExpress.XtraEditors.CheckEdit _radioManual;
    private DevExpress.XtraEditors.CheckEdit _radioDefault;
    private DevExpress.XtraEditors.TextEdit _textPassword;
    private DevExpress.XtraEditors.TextEdit _textUser;
    private DevExpress.XtraEditors.LabelControl _lblPassword;
    private DevExpress.XtraEditors.LabelControl _lblUser;
    private DevExpress.XtraEditors.LabelControl _lblPort;
    private DevExpress.XtraEditors.TextEdit _textPort;
    private DevExpress.XtraEditors.MemoEdit _textLocal;
    private DevExpress.XtraEditors.CheckEdit _checkBypass;
    private DevExpress.XtraEditors.TextEdit _textHost;
    private DevExpress.XtraEditors.LabelControl _lblAddress;
    private DevExpress.XtraEditors.CheckEdit _checkDontSegment;
    private DevExpress.XtraEditors.GroupControl _grpAuthentification;
    private DevExpress.XtraEditors.GroupControl _grpProxyServer;
    private DevExpress.XtraEditors.LabelControl _lblBypassList;
    /// <summary>
    /// The three authentication radios share RadioGroupIndex 2, separate from the proxy-mode group.
    /// </summary>
    private DevExpress.XtraEditors.CheckEdit _radioCustomCredentials;
    private DevExpress.XtraEditors.CheckEdit _radioWindowsAuth;
    private DevExpress.XtraEditors.CheckEdit _radioNoAuth;
    private DevExpress.XtraEditors.CheckEdit _radioNone;
    private DevExpress.XtraEditors.GroupControl _grpStreaming;
    private DevExpress.XtraEditors.TextEdit _textAutoconfigUrl;
    private DevExpress.XtraEditors.CheckEdit _checkAutoconfig;
    private DevExpress.XtraEditors.LabelControl _lblLine;
    private DevExpress.XtraEditors.SimpleButton _btnTest;

    #endregion fields

    public ProxyForm()
    {
      InitializeComponent();

      ProxySettings proxySettings = ProxySettings.GetInstance();

      // At most one radio is checked here, because each compares against a different SettingsType
      // value.
      _radioNone.Checked = proxySettings.SettingsType == ProxySettings.ProxySettingsType.None;
      _radioDefault.Checked = proxySettings.SettingsType == ProxySettings.ProxySettingsType.SystemDefault;
      _radioManual.Checked = proxySettings.SettingsType == ProxySettings.ProxySettingsType.Custom;

      _checkAutoconfig.Checked = proxySettings.UsePac;
      _textAutoconfigUrl.Text = proxySettings.PacUrl;
      _textHost.Text = proxySettings.Host;
      _textPort.Text = proxySettings.Port.ToString();
      _checkBypass.Checked = proxySettings.BypassLocal;
      // Every entry is followed by a newline, so the memo ends with an empty line; the save path
      // skips empty lines, so this does not add an entry.
      foreach (string address in proxySettings.ExcludeList)
      {
        _textLocal.Text += address + Environment.NewLine;
      }
      
      _radioNoAuth.Checked = proxySettings.AuthenticationType == ProxySettings.ProxyAuthenticationType.None;
      _radioWindowsAuth.Checked = proxySettings.AuthenticationType == ProxySettings.ProxyAuthenticationType.WindowsCredentials;
      _radioCustomCredentials.Checked = proxySettings.AuthenticationType == ProxySettings.ProxyAuthenticationType.Custom;
      _textUser.Text = proxySettings.User;
      _textPassword.Text = proxySettings.Password;

      _checkDontSegment.Checked = proxySettings.DontSegment;

      // The Checked assignments above already fire the CheckedChanged handlers while the fields
      // are only partly loaded; this last call sets the enabled state from the complete values.
      this.UpdateUi();
    }

    private void UpdateUi()
    {
      if (_bUpdating)
      {
        return;
      }

      this._bUpdating = true;
      try
      {
        // Host, port, bypass and autoconfig fields apply only to manual mode; the URL box
        // additionally needs the autoconfig box checked.
        _checkAutoconfig.Enabled = _radioManual.Checked;
        _textAutoconfigUrl.Enabled = _radioManual.Checked && _checkAutoconfig.Checked;
        _lblPort.Enabled = _radioManual.Checked;
        _lblAddress.Enabled = _radioManual.Checked;
        _textLocal.Enabled = _radioManual.Checked;
        _checkBypass.Enabled = _radioManual.Checked;
        _textHost.Enabled = _radioManual.Checked;
        _textPort.Enabled = _radioManual.Checked;
        _textLocal.Enabled = _radioManual.Checked;
        _lblBypassList.Enabled = _radioManual.Checked;

        _lblUser.Enabled = _radioCustomCredentials.Checked;
        _lblPassword.Enabled = _radioCustomCredentials.Checked;
        _textUser.Enabled = _radioCustomCredentials.Checked;
        _textPassword.Enabled = _radioCustomCredentials.Checked;

        _grpAuthentification.Enabled = _radioManual.Checked || _radioDefault.Checked;
      }
      catch (Exception ex)
      {
        // Errors are shown rather than thrown because this runs inside event handlers and the
        // constructor.
        TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
      }
      finally
      {
        // Cleared in finally so an exception cannot leave UpdateUi permanently blocked.
        this._bUpdating = false;
      }
    }

    /// <summary>
    /// Runs on every close of the form; it does not check the close reason or DialogResult, and
    /// setting e.Cancel keeps the dialog open.
    /// </summary>
    private void OnFormClosing(object sender, FormClosingEventArgs e)
    {
      // Neue Einstellungen überprüfen
      ProxySettings proxySettings = ProxySettings.GetInstance();

      try
      {
        // In manual mode an empty host or port is accepted only when autoconfig is on, e.g.
        // autoconfig checked with a URL and an empty host passes.
        if (_radioManual.Checked)
        {
          if (_checkAutoconfig.Checked && String.IsNullOrEmpty(_textAutoconfigUrl.Text))
          {
            e.Cancel = true;
            TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strProxyConfigurationUrlMissing, SystemIcons.Error, MessageBoxButtons.OK);
            return;
          }
          if (String.IsNullOrEmpty(_textHost.Text) || String.IsNullOrEmpty(_textPort.Text))
          {
            if (!_checkAutoconfig.Checked)
            {
              e.Cancel = true;
              TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strProxyHostOrPortMissing, SystemIcons.Error, MessageBoxButtons.OK);
              return;
            }
          }
        }

        // Username and password are required only for custom credentials with a proxy in use; with
        // no proxy chosen they are not checked.
        if (_radioDefault.Checked || _radioManual.Checked)
        {
          if (_radioCustomCredentials.Checked)
          {
            if (String.IsNullOrEmpty(_textUser.Text) || String.IsNullOrEmpty(_textPassword.Text))
            {
              e.Cancel = true;
              TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strUsernameOrPasswordMissing, SystemIcons.Error, MessageBoxButtons.OK);
              return;
            }
          }
        }

        // The else branch also catches the case where no mode radio is checked, storing Custom.
        if (_radioNone.Checked)
        {
          proxySettings.SettingsType = ProxySettings.ProxySettingsType.None;
        }
        else if (_radioDefault.Checked)
        {
          proxySettings.SettingsType = ProxySettings.ProxySettingsType.SystemDefault;
        }
        else
        {
          proxySettings.SettingsType = ProxySettings.ProxySettingsType.Custom;
        }

        if (_radioManual.Checked)
        {
          // An empty port becomes 0; non-numeric or out-of-range text throws and reaches the outer
          // catch, which cancels the close.
          int port = String.IsNullOrEmpty(_textPort.Text) ? 0 : Convert.ToInt32(_textPort.Text);

          if (!String.IsNullOrEmpty(_textHost.Text) && !_textHost.Text.StartsWith("http://"))
          {
            _textHost.Text = _textHost.Text.Insert(0, "http://");
          }
          try
          {
            Uri uri = new Uri(_textHost.Text + ":" + port);
          }
          catch (Exception)
          {
            if (!_checkAutoconfig.Checked)
            {
              throw;
            }
          }

          string pass = _textPassword.Text;
          string user = _textUser.Text;

          List<string> exludelist = new List<string>();
          foreach (string str in _textLocal.Lines)
          {
            if (!String.IsNullOrEmpty(str))
            {
              Uri uri = new Uri(str);
              exludelist.Add(uri.ToString());
            }
          }

          // These fields are written only in manual mode; other modes keep the previously stored
          // host, port, PAC and bypass values.
          proxySettings.UsePac = _checkAutoconfig.Checked;
          proxySettings.PacUrl = _textAutoconfigUrl.Text;
          proxySettings.Host = _textHost.Text;
          proxySettings.Port = port;
          proxySettings.Password = pass;
          proxySettings.User = user;
          proxySettings.ExcludeList = exludelist;
          proxySettings.BypassLocal = _checkBypass.Checked;
        }

        if (_radioNoAuth.Checked)
        {
          proxySettings.AuthenticationType = ProxySettings.ProxyAuthenticationType.None;
        }
        else if (_radioWindowsAuth.Checked)
        {
          proxySettings.AuthenticationType = ProxySettings.ProxyAuthenticationType.WindowsCredentials;
        }
        else
        {
          proxySettings.AuthenticationType = ProxySettings.ProxyAuthenticationType.Custom;
        }

        // Credentials are written in every mode, so they also persist when no proxy or the system
        // default is chosen.
        proxySettings.User = _textUser.Text;
        proxySettings.Password = _textPassword.Text;
        proxySettings.DontSegment = _checkDontSegment.Checked;

        // Dirty is set before Save.
        proxySettings.Dirty = true;

        proxySettings.Save();

      }
      catch (Exception ex)
      {
        // Keine gültige Eingabe
        e.Cancel = true;
        // Any exception from parsing, URI validation or Save lands here, keeps the dialog open and
        // shows the exception.
        TemplateMessageBox.ShowDialog(this, Resources.strInputError, ex);
      }

    }


    /// <summary>
    /// Toggles only the memo; the next UpdateUi call sets _textLocal by proxy mode alone and
    /// overrides this.
    /// </summary>
    private void OnBypassCheckedChanged(object sender, EventArgs e)
    {
      _textLocal.Enabled = _checkBypass.Checked;
    }

    /// <summary>
    /// Also wired to the autoconfig checkbox, so toggling it refreshes the URL box's enabled state.
    /// </summary>
    private void OnProxyModeCheckedChanged(object sender, EventArgs e)
    {
      this.UpdateUi();
    }

    private void OnAuthenticationModeCheckedChanged(object sender, EventArgs e)
    {
      this.UpdateUi();
    }

    /// <summary>
    /// Repeats the closing checks but just returns on a failure, since there is no close to cancel;
    /// nothing is written to ProxySettings here.
    /// </summary>
    private void OnTestConfigurationBtnClick(object sender, EventArgs e)
    {
      try
      {

        ProxySettings.ProxySettingsType proxyMode;
        ProxySettings.ProxyAuthenticationType authentificationMode;
        string pass, user;
        int port = 0;
        // Stays empty unless manual mode is selected, so the test form receives an empty exclude
        // list otherwise.
        List<string> exludelist = new List<string>();

        if (_radioManual.Checked)
        {
          if (_checkAutoconfig.Checked && String.IsNullOrEmpty(_textAutoconfigUrl.Text))
          {
            TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strProxyConfigurationUrlMissing, SystemIcons.Error,
              MessageBoxButtons.OK);
            return;
          }
          if (String.IsNullOrEmpty(_textHost.Text) || String.IsNullOrEmpty(_textPort.Text))
          {
            if (!_checkAutoconfig.Checked)
            {
              TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strProxyHostOrPortMissing, SystemIcons.Error,
                MessageBoxButtons.OK);
              return;
            }
          }
        }

        if (_radioDefault.Checked || _radioManual.Checked)
        {
          if (_radioCustomCredentials.Checked)
          {
            if (String.IsNullOrEmpty(_textUser.Text) || String.IsNullOrEmpty(_textPassword.Text))
            {
              TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strUsernameOrPasswordMissing, SystemIcons.Error,
                MessageBoxButtons.OK);
              return;
            }
          }
        }

        if (_radioNone.Checked)
        {
          proxyMode = ProxySettings.ProxySettingsType.None;
        }
        else if (_radioDefault.Checked)
        {
          proxyMode = ProxySettings.ProxySettingsType.SystemDefault;
        }
        else
        {
          proxyMode = ProxySettings.ProxySettingsType.Custom;
        }


        if (_radioManual.Checked)
        {
          // Converted without the empty check used when closing; empty or non-numeric text throws
          // and is reported by the catch below.
          port = Convert.ToInt32(_textPort.Text);

          if (!String.IsNullOrEmpty(_textHost.Text) && !_textHost.Text.StartsWith("http://"))
          {
            // The prefix is written back into the text box even though the test saves nothing.
            _textHost.Text = _textHost.Text.Insert(0, "http://");
          }
          try
          {
            Uri uri = new Uri(_textHost.Text + ":" + port);
          }
          catch (Exception)
          {
            if (!_checkAutoconfig.Checked)
            {
              throw;
            }
          }

          exludelist = new List<string>();
          foreach (string str in _textLocal.Lines)
          {
            if (!String.IsNullOrEmpty(str))
            {
              Uri uri = new Uri(str);
              exludelist.Add(uri.ToString());
            }
          }
        }

        if (_radioNoAuth.Checked)
        {
          authentificationMode = ProxySettings.ProxyAuthenticationType.None;
        }
        else if (_radioWindowsAuth.Checked)
        {
          authentificationMode = ProxySettings.ProxyAuthenticationType.WindowsCredentials;
        }
        else
        {
          authentificationMode = ProxySettings.ProxyAuthenticationType.Custom;
        }

        // Credentials are read in every mode and passed along.
        user = _textUser.Text;
        pass = _textPassword.Text;

        // The bypass checkbox state is passed here as well.
        ProxyConfigTestForm test = new ProxyConfigTestForm(proxyMode, authentificationMode, user, pass, _checkAutoconfig.Checked,
          _textAutoconfigUrl.Text, _checkBypass.Checked, exludelist, _textHost.Text, port);

        // Shown modally over this form.
        test.ShowDialog(this);

      }
      catch (Exception ex)
      {
        // Keine gültige Eingabe
        TemplateMessageBox.ShowDialog(this, Resources.strInputError, ex);
      }
    }

    /// <summary>
    /// Disposes the designer component container before the base form's own cleanup.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProxyForm));
      this._radioManual = new DevExpress.XtraEditors.CheckEdit();
      this._radioDefault = new DevExpress.XtraEditors.CheckEdit();
      this._textPassword = new DevExpress.XtraEditors.TextEdit();
      this._textUser = new DevExpress.XtraEditors.TextEdit();
      this._lblPassword = new DevExpress.XtraEditors.LabelControl();
      this._lblUser = new DevExpress.XtraEditors.LabelControl();
      this._lblPort = new DevExpress.XtraEditors.LabelControl();
      this._textPort = new DevExpress.XtraEditors.TextEdit();
      this._textLocal = new DevExpress.XtraEditors.MemoEdit();
      this._checkBypass = new DevExpress.XtraEditors.CheckEdit();
      this._textHost = new DevExpress.XtraEditors.TextEdit();
      this._lblAddress = new DevExpress.XtraEditors.LabelControl();
      this._checkDontSegment = new DevExpress.XtraEditors.CheckEdit();
      this._grpAuthentification = new DevExpress.XtraEditors.GroupControl();
      this._radioCustomCredentials = new DevExpress.XtraEditors.CheckEdit();
      this._radioWindowsAuth = new DevExpress.XtraEditors.CheckEdit();
      this._radioNoAuth = new DevExpress.XtraEditors.CheckEdit();
      this._grpProxyServer = new DevExpress.XtraEditors.GroupControl();
      this._lblLine = new DevExpress.XtraEditors.LabelControl();
      this._textAutoconfigUrl = new DevExpress.XtraEditors.TextEdit();
      this._checkAutoconfig = new DevExpress.XtraEditors.CheckEdit();
      this._radioNone = new DevExpress.XtraEditors.CheckEdit();
      this._lblBypassList = new DevExpress.XtraEditors.LabelControl();
      this._grpStreaming = new DevExpress.XtraEditors.GroupControl();
      this._btnTest = new DevExpress.XtraEditors.SimpleButton();

      ((System.ComponentModel.ISupportInitialize)(this._radioManual.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._radioDefault.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._textPassword.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._textUser.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._textPort.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._textLocal.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._checkBypass.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._textHost.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._checkDontSegment.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._grpAuthentification)).BeginInit();
      this._grpAuthentification.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this._radioCustomCredentials.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._radioWindowsAuth.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._radioNoAuth.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._grpProxyServer)).BeginInit();
      this._grpProxyServer.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this._textAutoconfigUrl.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._checkAutoconfig.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._radioNone.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._grpStreaming)).BeginInit();
      this._grpStreaming.SuspendLayout();
      this.SuspendLayout();
      // 
      // _lblDescription
      // 
      this._lblDescription.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("_lblDescription.Appearance.Font")));
      resources.ApplyResources(this._lblDescription, "_lblDescription");
      this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
      // 
      // _lblTitle
      // 
      this._lblTitle.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("_lblTitle.Appearance.Font")));
      this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
      resources.ApplyResources(this._lblTitle, "_lblTitle");
      // 
      // _radioManual
      // 
      resources.ApplyResources(this._radioManual, "_radioManual");
      this._radioManual.Name = "_radioManual";
      this._radioManual.Properties.Caption = resources.GetString("_radioManual.Properties.Caption");
      this._radioManual.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Style1;
      this._radioManual.Properties.RadioGroupIndex = 1;
      this._hlpProvider.SetShowHelp(this._radioManual, ((bool)(resources.GetObject("_radioManual.ShowHelp"))));
      this._radioManual.TabStop = false;
      this._radioManual.CheckedChanged += new System.EventHandler(this.OnProxyModeCheckedChanged);
      // 
      // _radioDefault
      // 
      resources.ApplyResources(this._radioDefault, "_radioDefault");
      this._radioDefault.Name = "_radioDefault";
      this._radioDefault.Properties.Caption = resources.GetString("_radioDefault.Properties.Caption");
      this._radioDefault.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Style1;
      this._radioDefault.Properties.RadioGroupIndex = 1;
      this._hlpProvider.SetShowHelp(this._radioDefault, ((bool)(resources.GetObject("_radioDefault.ShowHelp"))));
      this._radioDefault.TabStop = false;
      this._radioDefault.CheckedChanged += new System.EventHandler(this.OnProxyModeCheckedChanged);
      // 
      // _textPassword
      // 
      resources.ApplyResources(this._textPassword, "_textPassword");
      this._textPassword.Name = "_textPassword";
      this._textPassword.Properties.UseSystemPasswordChar = true;
      this._hlpProvider.SetShowHelp(this._textPassword, ((bool)(resources.GetObject("_textPassword.ShowHelp"))));
      // 
      // _textUser
      // 
      resources.ApplyResources(this._textUser, "_textUser");
      this._textUser.Name = "_textUser";
      this._hlpProvider.SetShowHelp(this._textUser, ((bool)(resources.GetObject("_textUser.ShowHelp"))));
      // 
      // _lblPassword
      // 
      resources.ApplyResources(this._lblPassword, "_lblPassword");
      this._lblPassword.Name = "_lblPassword";
      this._hlpProvider.SetShowHelp(this._lblPassword, ((bool)(resources.GetObject("_lblPassword.ShowHelp"))));
      // 
      // _lblUser
      // 
      resources.ApplyResources(this._lblUser, "_lblUser");
      this._lblUser.Name = "_lblUser";
      this._hlpProvider.SetShowHelp(this._lblUser, ((bool)(resources.GetObject("_lblUser.ShowHelp"))));
      // 
      // _lblPort
      // 
      resources.ApplyResources(this._lblPort, "_lblPort");
      this._lblPort.Name = "_lblPort";
      this._hlpProvider.SetShowHelp(this._lblPort, ((bool)(resources.GetObject("_lblPort.ShowHelp"))));
      // 
      // _textPort
      // 
      resources.ApplyResources(this._textPort, "_textPort");
      this._textPort.Name = "_textPort";
      this._hlpProvider.SetShowHelp(this._textPort, ((bool)(resources.GetObject("_textPort.ShowHelp"))));
      // 
      // _textLocal
      // 
      resources.ApplyResources(this._textLocal, "_textLocal");
      this._textLocal.Name = "_textLocal";
      this._hlpProvider.SetShowHelp(this._textLocal, ((bool)(resources.GetObject("_textLocal.ShowHelp"))));
      // 
      // _checkBypass
      // 
      resources.ApplyResources(this._checkBypass, "_checkBypass");
      this._checkBypass.Name = "_checkBypass";
      this._checkBypass.Properties.Caption = resources.GetString("_checkBypass.Properties.Caption");
      this._hlpProvider.SetShowHelp(this._checkBypass, ((bool)(resources.GetObject("_checkBypass.ShowHelp"))));
      this._checkBypass.CheckedChanged += new System.EventHandler(this.OnBypassCheckedChanged);
      // 
      // _textHost
      // 
      resources.ApplyResources(this._textHost, "_textHost");
      this._textHost.Name = "_textHost";
      this._hlpProvider.SetShowHelp(this._textHost, ((bool)(resources.GetObject("_textHost.ShowHelp"))));
      // 
      // _lblAddress
      // 
      resources.ApplyResources(this._lblAddress, "_lblAddress");
      this._lblAddress.Name = "_lblAddress";
      this._hlpProvider.SetShowHelp(this._lblAddress, ((bool)(resources.GetObject("_lblAddress.ShowHelp"))));
      // 
      // _checkDontSegment
      // 
      resources.ApplyResources(this._checkDontSegment, "_checkDontSegment");
      this._checkDontSegment.Name = "_checkDontSegment";
      this._checkDontSegment.Properties.Caption = resources.GetString("_checkDontSegment.Properties.Caption");
      this._hlpProvider.SetShowHelp(this._checkDontSegment, ((bool)(resources.GetObject("_checkDontSegment.ShowHelp"))));
      // 
      // _grpAuthentification
      // 
      this._grpAuthentification.Controls.Add(this._radioCustomCredentials);
      this._grpAuthentification.Controls.Add(this._radioWindowsAuth);
      this._grpAuthentification.Controls.Add(this._radioNoAuth);
      this._grpAuthentification.Controls.Add(this._lblUser);
      this._grpAuthentification.Controls.Add(this._textUser);
      this._grpAuthentification.Controls.Add(this._lblPassword);
      this._grpAuthentification.Controls.Add(this._textPassword);
      resources.ApplyResources(this._grpAuthentification, "_grpAuthentification");
      this._grpAuthentification.Name = "_grpAuthentification";
      this._hlpProvider.SetShowHelp(this._grpAuthentification, ((bool)(resources.GetObject("_grpAuthentification.ShowHelp"))));
      // 
      // _radioCustomCredentials
      // 
      resources.ApplyResources(this._radioCustomCredentials, "_radioCustomCredentials");
      this._radioCustomCredentials.Name = "_radioCustomCredentials";
      this._radioCustomCredentials.Properties.Caption = resources.GetString("_radioCustomCredentials.Properties.Caption");
      this._radioCustomCredentials.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Style1;
      this._radioCustomCredentials.Properties.RadioGroupIndex = 2;
      this._hlpProvider.SetShowHelp(this._radioCustomCredentials, ((bool)(resources.GetObject("_radioCustomCredentials.ShowHelp"))));
      this._radioCustomCredentials.TabStop = false;
      this._radioCustomCredentials.CheckedChanged += new System.EventHandler(this.OnAuthenticationModeCheckedChanged);
      // 
      // _radioWindowsAuth
      // 
      resources.ApplyResources(this._radioWindowsAuth, "_radioWindowsAuth");
      this._radioWindowsAuth.Name = "_radioWindowsAuth";
      this._radioWindowsAuth.Properties.Caption = resources.GetString("_radioWindowsAuth.Properties.Caption");
      this._radioWindowsAuth.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Style1;
      this._radioWindowsAuth.Properties.RadioGroupIndex = 2;
      this._hlpProvider.SetShowHelp(this._radioWindowsAuth, ((bool)(resources.GetObject("_radioWindowsAuth.ShowHelp"))));
      this._radioWindowsAuth.TabStop = false;
      this._radioWindowsAuth.CheckedChanged += new System.EventHandler(this.OnAuthenticationModeCheckedChanged);
      // 
      // _radioNoAuth
      // 
      resources.ApplyResources(this._radioNoAuth, "_radioNoAuth");
      this._radioNoAuth.Name = "_radioNoAuth";
      this._radioNoAuth.Properties.Caption = resources.GetString("_radioNoAuth.Properties.Caption");
      this._radioNoAuth.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Style1;
      this._radioNoAuth.Properties.RadioGroupIndex = 2;
      this._hlpProvider.SetShowHelp(this._radioNoAuth, ((bool)(resources.GetObject("_radioNoAuth.ShowHelp"))));
      this._radioNoAuth.CheckedChanged += new System.EventHandler(this.OnAuthenticationModeCheckedChanged);
      // 
      // _grpProxyServer
      // 
      this._grpProxyServer.Controls.Add(this._lblLine);
      this._grpProxyServer.Controls.Add(this._textAutoconfigUrl);
      this._grpProxyServer.Controls.Add(this._checkAutoconfig);
      this._grpProxyServer.Controls.Add(this._radioNone);
      this._grpProxyServer.Controls.Add(this._lblBypassList);
      this._grpProxyServer.Controls.Add(this._textLocal);
      this._grpProxyServer.Controls.Add(this._radioDefault);
      this._grpProxyServer.Controls.Add(this._lblAddress);
      this._grpProxyServer.Controls.Add(this._radioManual);
      this._grpProxyServer.Controls.Add(this._textHost);
      this._grpProxyServer.Controls.Add(this._checkBypass);
      this._grpProxyServer.Controls.Add(this._lblPort);
      this._grpProxyServer.Controls.Add(this._textPort);
      resources.ApplyResources(this._grpProxyServer, "_grpProxyServer");
      this._grpProxyServer.Name = "_grpProxyServer";
      this._hlpProvider.SetShowHelp(this._grpProxyServer, ((bool)(resources.GetObject("_grpProxyServer.ShowHelp"))));
      // 
      // _lblLine
      // 
      resources.ApplyResources(this._lblLine, "_lblLine");
      this._lblLine.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
      this._lblLine.Name = "_lblLine";
      this._hlpProvider.SetShowHelp(this._lblLine, ((bool)(resources.GetObject("_lblLine.ShowHelp"))));
      // 
      // _textAutoconfigUrl
      // 
      resources.ApplyResources(this._textAutoconfigUrl, "_textAutoconfigUrl");
      this._textAutoconfigUrl.Name = "_textAutoconfigUrl";
      this._hlpProvider.SetShowHelp(this._textAutoconfigUrl, ((bool)(resources.GetObject("_textAutoconfigUrl.ShowHelp"))));
      // 
      // _checkAutoconfig
      // 
      resources.ApplyResources(this._checkAutoconfig, "_checkAutoconfig");
      this._checkAutoconfig.Name = "_checkAutoconfig";
      this._checkAutoconfig.Properties.Caption = resources.GetString("_checkAutoconfig.Properties.Caption");
      this._hlpProvider.SetShowHelp(this._checkAutoconfig, ((bool)(resources.GetObject("_checkAutoconfig.ShowHelp"))));
      this._checkAutoconfig.CheckedChanged += new System.EventHandler(this.OnProxyModeCheckedChanged);
      // 
      // _radioNone
      // 
      resources.ApplyResources(this._radioNone, "_radioNone");
      this._radioNone.Name = "_radioNone";
      this._radioNone.Properties.Caption = resources.GetString("_radioNone.Properties.Caption");
      this._radioNone.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Style1;
      this._radioNone.Properties.RadioGroupIndex = 1;
      this._hlpProvider.SetShowHelp(this._radioNone, ((bool)(resources.GetObject("_radioNone.ShowHelp"))));
      this._radioNone.CheckedChanged += new System.EventHandler(this.OnProxyModeCheckedChanged);
      // 
      // _lblBypassList
      // 
      resources.ApplyResources(this._lblBypassList, "_lblBypassList");
      this._lblBypassList.Name = "_lblBypassList";
      this._hlpProvider.SetShowHelp(this._lblBypassList, ((bool)(resources.GetObject("_lblBypassList.ShowHelp"))));
      // 
      // _grpStreaming
      // 
      this._grpStreaming.Controls.Add(this._checkDontSegment);
      resources.ApplyResources(this._grpStreaming, "_grpStreaming");
      this._grpStreaming.Name = "_grpStreaming";
      this._hlpProvider.SetShowHelp(this._grpStreaming, ((bool)(resources.GetObject("_grpStreaming.ShowHelp"))));

      // 
      // _btnTest
      // 
      resources.ApplyResources(this._btnTest, "_btnTest");
      this._btnTest.Name = "_btnTest";
      this._hlpProvider.SetShowHelp(this._btnTest, ((bool)(resources.GetObject("_btnTest.ShowHelp"))));
      this._btnTest.Click += new System.EventHandler(this.OnTestConfigurationBtnClick);
      // 
      // ProxyForm
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this._btnTest);
      this.Controls.Add(this._grpStreaming);
      this.Controls.Add(this._grpProxyServer);
      this.Controls.Add(this._grpAuthentification);
      this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
      this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
      this.Name = "ProxyForm";
      this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
      this.Controls.SetChildIndex(this._grpAuthentification, 0);
      this.Controls.SetChildIndex(this._grpProxyServer, 0);
      this.Controls.SetChildIndex(this._grpStreaming, 0);
      this.Controls.SetChildIndex(this._btnTest, 0);
      ((System.ComponentModel.ISupportInitialize)(this._radioManual.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._radioDefault.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._textPassword.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._textUser.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._textPort.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._textLocal.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._checkBypass.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._textHost.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._checkDontSegment.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._grpAuthentification)).EndInit();
      this._grpAuthentification.ResumeLayout(false);
      this._grpAuthentification.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this._radioCustomCredentials.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._radioWindowsAuth.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._radioNoAuth.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._grpProxyServer)).EndInit();
      this._grpProxyServer.ResumeLayout(false);
      this._grpProxyServer.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this._textAutoconfigUrl.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._checkAutoconfig.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._radioNone.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._grpStreaming)).EndInit();
      this._grpStreaming.ResumeLayout(false);
      this.ResumeLayout(false);

    }
  }
}
