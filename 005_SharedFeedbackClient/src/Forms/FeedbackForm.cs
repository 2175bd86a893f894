/*
 * Shows a dialog for sending a feedback or error report: the user enters type, name, mail, tagline
 * and description next to read-only product details and system information. The constructor
 * restores name, mail and type from FeedbackSettings, and closing saves them back. On load, a
 * worker thread queries system information and hands it to UpdateSystemInfo on the UI thread,
 * which stores it in the shared message and enables Send. Any error text and exception chain
 * passed in are appended to the description at load. Send validates the fields, fills the same
 * message, serializes it as XML, POSTs it to the feedback URL and then closes the form.
 */
using Shared.UI.Forms;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Shared.FeedbackClient.XML;
using System.Net;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using Shared.ProxyClient.XML;
using Shared.XML;
using Shared.FeedbackClient.Properties;
using SystemInformation = Shared.FeedbackClient.XML.SystemInformation;

namespace Shared.FeedbackClient.Forms
{
  public class FeedbackForm : TemplateDialogForm
  {
    /// <summary>
    /// Endpoint used when the viewer settings give no FeedbackUrl.
    /// </summary>
    public const string FeedbackBaseUrl = "https://feedback.example/Services/FeedbackService.ashx?action=submit";
    /// <summary>The viewer settings' FeedbackUrl, else FeedbackBaseUrl.</summary>
    static string ServerUrl
    {
      // Read on every access, so each send sees the current setting; the ?? falls back only on
      // null, not on an empty string.
      get { return CityViewer.XML.Settings.ViewerSettings.GetDefaultInstance().FeedbackUrl ?? FeedbackBaseUrl; }
    }
    const string MailRegExPattern = @"^[\w\.-]{1,}@[\w\.-]{2,}\.\w{2,}$";

    /// <summary>
    /// Set only by the exception constructors; OnFormLoad walks it and its inner exceptions into
    /// the description.
    /// </summary>
    readonly Exception _exError;
    readonly string _strError;
    /// <summary>
    /// Filled in two steps: SystemInformation by UpdateSystemInfo after the background query, all
    /// other fields in OnSendBtnClick just before serializing.
    /// </summary>
    readonly CompactFeedbackMessage _msgFeedback = new CompactFeedbackMessage();
    /// <summary>
    /// Parent of the message boxes; falls back to the form itself when no owner is given.
    /// </summary>
    readonly IWin32Window _owner;
    /// <summary>
    /// Shows the server field and the form icon, and makes Send post to the edited server text
    /// instead of ServerUrl.
    /// </summary>
    readonly bool _bDevMode;

    IContainer components;
    DevExpress.XtraEditors.GroupControl m_boxDetails;
    DevExpress.XtraEditors.GroupControl m_boxInformation;
    DevExpress.XtraEditors.SimpleButton m_btnSend;
    DevExpress.XtraEditors.LabelControl m_lblProduct;
    DevExpress.XtraEditors.TextEdit m_txtOS;
    DevExpress.XtraEditors.TextEdit m_txtProcessor;
    DevExpress.XtraEditors.TextEdit m_txtMemory;
    DevExpress.XtraEditors.TextEdit m_txtDisplay;
    DevExpress.XtraEditors.LabelControl m_lblOS;
    DevExpress.XtraEditors.LabelControl m_lblProcessor;
    DevExpress.XtraEditors.LabelControl m_lblMemory;
    DevExpress.XtraEditors.TextEdit m_txtProduct;
    DevExpress.XtraEditors.TextEdit m_txtBuild;
    DevExpress.XtraEditors.LabelControl m_lblBuild;
    DevExpress.XtraEditors.TextEdit m_txtVersion;
    DevExpress.XtraEditors.LabelControl m_lblVersion;
    DevExpress.XtraEditors.LabelControl m_lblRuntime;
    DevExpress.XtraEditors.LabelControl m_lblDisplay;
    DevExpress.XtraEditors.TextEdit m_txtRuntime;
    DevExpress.XtraEditors.MemoEdit m_txtDescription;
    DevExpress.XtraEditors.LabelControl m_lblDescription;
    DevExpress.XtraEditors.PanelControl panel1;
    DevExpress.XtraEditors.LabelControl m_lblName;
    DevExpress.XtraEditors.LabelControl m_lblTagline;
    DevExpress.XtraEditors.LabelControl m_lblHint;
    DevExpress.XtraEditors.TextEdit m_txtName;
    DevExpress.XtraEditors.LabelControl m_lblType;
    DevExpress.XtraEditors.TextEdit m_txtMail;
    DevExpress.XtraEditors.LabelControl m_lblMail;
    DevExpress.XtraEditors.TextEdit m_txtTagline;
    DevExpress.XtraEditors.SimpleButton m_btnProxy;
    DevExpress.XtraEditors.LabelControl _lblServer;
    DevExpress.XtraEditors.TextEdit _textServer;
    DevExpress.XtraEditors.LabelControl _lblLogfile;
    DevExpress.XtraEditors.LabelControl _lblLogfilePath;
    DevExpress.XtraEditors.ComboBoxEdit m_cmbType;
    TableLayoutPanel tableLayoutPanel3;
    TableLayoutPanel tableLayoutPanel1;
    TableLayoutPanel tableLayoutPanel4;
    TableLayoutPanel tableLayoutPanel2;
    TableLayoutPanel tableLayoutPanel5;

    /// <summary>
    /// Returns the first TextBox among the editor's child controls, or null when the editor is null
    /// or holds none; OnFormLoad calls AppendText on the result without a null check.
    /// </summary>
    TextBox GetInnerTextBox(DevExpress.XtraEditors.TextEdit editor)
    {
      if (editor != null)
      {
        foreach (Control ctlCtrl in editor.Controls)
        {
          if (ctlCtrl is TextBox)
            return ctlCtrl as TextBox;
        }
      }
      return null;
    }

    /// <summary>
    /// Replaces the whole description; error text added in OnFormLoad is appended after it.
    /// </summary>
    public string MessageText
    {
      set
      {
        m_txtDescription.Text = value;
      }
    }

    /// <summary>
    /// Same as the main constructor with dev mode off.
    /// </summary>
    public FeedbackForm(string strProductId, string strVersion, int iBuild, bool bStandalone, IWin32Window owner = null)
      : this(strProductId, strVersion, iBuild, bStandalone, false, owner)
    {
    }

    /// <summary>
    /// Main constructor; every other constructor chains here.
    /// </summary>
    public FeedbackForm(string strProductId, string strVersion, int iBuild, bool bStandalone, bool bDevMode, IWin32Window owner = null)
    {
      InitializeComponent();
      _owner = owner ?? this;
      m_txtProduct.Text = strProductId;
      m_txtVersion.Text = strVersion;
      m_txtBuild.Text = Convert.ToString(iBuild);
      _bDevMode = bDevMode;
      // Server label and box appear only in dev mode.
      _textServer.Visible = _lblServer.Visible = _bDevMode;
      _textServer.Text = ServerUrl;
      ShowIcon = _bDevMode;

      // A standalone form gets the proxy button and a taskbar entry.
      m_btnProxy.Visible = bStandalone;      
      ShowInTaskbar = bStandalone;

      _lblLogfile.Visible = _lblLogfilePath.Visible = LogfileAccess.IsLogFileAvailable;
      if (LogfileAccess.IsLogFileAvailable)
      {
        _lblLogfilePath.Text = LogfileAccess.LogFile;
        if (!_bDevMode)
        {
          // Outside dev mode the server label is hidden, so the logfile label moves into its place
          // and the path label grows by the same amount while its right edge stays put, e.g.
          // logfile Left 200 and server Left 20 give a delta of 180.
          int iDelta = _lblLogfile.Left - _lblServer.Left;
          _lblLogfile.Left = _lblServer.Left;
          _lblLogfilePath.Width += iDelta;
          _lblLogfilePath.Left -= iDelta;
        }
      }

      // Restores the name, mail and report type last saved in OnFormClosing.
      FeedbackSettings fsSettings = FeedbackSettings.GetInstance();
      m_txtName.Text = fsSettings.Name;
      m_txtMail.Text = fsSettings.Mail;
      m_cmbType.SelectedIndex = fsSettings.Type;
    }

    /// <summary>
    /// Dev mode is always off for error reports.
    /// </summary>
    public FeedbackForm(string strProductId, string strVersion, int iBuild, bool bStandalone, Exception ex, IWin32Window owner = null)
      : this(strProductId, strVersion, iBuild, bStandalone, false, owner)
    {
      _exError = ex;
    }

    public FeedbackForm(string strProductId, string strVersion, int iBuild, bool bStandalone, string strError, Exception ex, IWin32Window owner = null)
      : this(strProductId, strVersion, iBuild, bStandalone, false, owner)
    {
      _strError = strError;
      _exError = ex;
    }

    /// <summary>
    /// Only the first failing check shows a warning: name and mail (including the pattern) before
    /// tagline and description.
    /// </summary>
    bool CheckInputFields()
    {
      if (string.IsNullOrEmpty(m_txtName.Text) || string.IsNullOrEmpty(m_txtMail.Text) || !Regex.IsMatch(m_txtMail.Text, MailRegExPattern))
      {
        TemplateMessageBox.ShowDialog(_owner, Properties.Resources.strInvalidInput, Properties.Resources.strValidNameAndMail, SystemIcons.Warning);
        return false;
      }
      if (string.IsNullOrEmpty(m_txtTagline.Text) || string.IsNullOrEmpty(m_txtDescription.Text))
      {
        TemplateMessageBox.ShowDialog(_owner, Properties.Resources.strInvalidInput, Properties.Resources.strTaglineAndDescription, SystemIcons.Warning);
        return false;
      }      
      return true;
    }

    void OnSendBtnClick(object sender, EventArgs e)
    {
      if (CheckInputFields())
      {
        // The message is built only after validation passes; a failed check leaves the form open.
        _msgFeedback.Description = "<![CDATA[" + m_txtDescription.Text + "]]>";
        _msgFeedback.ProductId = m_txtProduct.Text;
        _msgFeedback.ProductVersion = m_txtVersion.Text;
        _msgFeedback.SenderMail = m_txtMail.Text;
        _msgFeedback.SenderName = m_txtName.Text;
        _msgFeedback.Tagline = "<![CDATA[" + m_txtTagline.Text + "]]>";
        // The type is the combo's selected index, narrowed to a short.
        _msgFeedback.Type = Convert.ToInt16(m_cmbType.SelectedIndex);

        try
        {
          // Convert.ToInt16 throws OverflowException for builds above 32767, even though the
          // constructor accepts any int; the message holds the build as a short, so such a
          // report ends in the failure message below.
          _msgFeedback.ProductBuild = Convert.ToInt16(m_txtBuild.Text);
          // In dev mode the user-edited server text is the target.
          WebRequest request = null;
          if (_bDevMode)
            request = ProxySettings.GetInstance().GetWebRequest(_textServer.Text);
          else
            request = ProxySettings.GetInstance().GetWebRequest(ServerUrl);
          // The cast throws if the proxy settings return a non-HTTP request; the catch below turns
          // that into the failure message.
          HttpWebRequest requestHttp = (HttpWebRequest)request;
          requestHttp.SendChunked = false;
          requestHttp.ProtocolVersion = HttpVersion.Version10;

          request.Method = "POST";
          request.ContentType = "text/xml";

          System.IO.Stream objStream = request.GetRequestStream();

          XmlSerializer serializer = new XmlSerializer(typeof(CompactFeedbackMessage));
          serializer.Serialize(objStream, _msgFeedback);

          objStream.Close();
          // GetResponse throws WebException for error statuses, so those reach the catch; the else
          // branch covers other non-error statuses.
          if (((HttpWebResponse)request.GetResponse()).StatusCode == System.Net.HttpStatusCode.OK)
            TemplateMessageBox.ShowDialog(_owner, Properties.Resources.strTransmissionOk, Properties.Resources.strThanks, SystemIcons.Information);
          else
            TemplateMessageBox.ShowDialog(_owner, Properties.Resources.strTransmissionError, Properties.Resources.strFailedToTransmit, SystemIcons.Error);
        }
        catch (Exception)
        {
          TemplateMessageBox.ShowDialog(_owner, Properties.Resources.strTransmissionError, Properties.Resources.strFailedToTransmit, SystemIcons.Error);          
        }
        // Closes after success and failure alike, which runs OnFormClosing and saves the sender
        // fields.
        Close();
      }
    }

    void OnFormLoad(object sender, EventArgs e)
    {
      // The query runs off the UI thread so the form shows at once; its result comes back through
      // UpdateSystemInfo.
      new Thread(GatheringFunction) { Name = "GatheringFunction (" + Thread.CurrentThread.ManagedThreadId.ToString() + ")" }.Start();
      if (!string.IsNullOrEmpty(_strError))
        GetInnerTextBox(m_txtDescription).AppendText(_strError + Environment.NewLine);
      if (_exError != null)
      {
        // An exception report forces the first type and locks the combo so the user cannot change
        // it.
        m_cmbType.SelectedIndex = 0;
        m_cmbType.Enabled = false;
        Exception ex = _exError;
        // Walks the inner-exception chain, writing a dashed separator, then message, type name and
        // stack trace for each level.
        while (null != ex)
        {        
          GetInnerTextBox(m_txtDescription).AppendText(Environment.NewLine + "--------------------------------------" + Environment.NewLine + Environment.NewLine);
          if (! string.IsNullOrEmpty(ex.Message))
            GetInnerTextBox(m_txtDescription).AppendText(ex.Message + Environment.NewLine);          
          GetInnerTextBox(m_txtDescription).AppendText(ex.GetType().ToString());
          if (ex.StackTrace != null)
            GetInnerTextBox(m_txtDescription).AppendText(ex.StackTrace + Environment.NewLine);
          ex = ex.InnerException;
        }
      }
    }

    /// <summary>
    /// Runs on the worker thread. A failed query leaves info null (and breaks into an attached
    /// debugger), but UpdateSystemInfo is still called so Send becomes enabled.
    /// </summary>
    void GatheringFunction()
    {
      SystemInformation info = null;
      try
      {
        info = SystemInformation.Query();
      }
      catch (Exception)
      {
        if (System.Diagnostics.Debugger.IsAttached)
          System.Diagnostics.Debugger.Break();
      }
      UpdateSystemInfo(info);
    }

    private void UpdateSystemInfo(SystemInformation info)
    {
      // Called from the worker thread, it re-posts itself to the UI thread via BeginInvoke and
      // returns; the second call runs the body.
      if (InvokeRequired)
      {
        BeginInvoke((MethodInvoker)delegate
        {
          UpdateSystemInfo(info);
        });
        return;
      }

      try
      {
        // Stores the info in the message so it is sent, then formats each group into its read-only
        // field.
        if (info != null)
        {
          _msgFeedback.SystemInformation = info;
          m_txtProcessor.Text = _msgFeedback.SystemInformation.Processor.Name + ", Count: " + _msgFeedback.SystemInformation.Processor.Count.ToString() +
                                                ", Speed: " + _msgFeedback.SystemInformation.Processor.Speed.ToString();
          m_txtOS.Text = _msgFeedback.SystemInformation.OperatingSystem.Name + ", Version: " + _msgFeedback.SystemInformation.OperatingSystem.Version +
                                        ", SP: " + _msgFeedback.SystemInformation.OperatingSystem.ServicePack;
          m_txtDisplay.Text = _msgFeedback.SystemInformation.Graphics.Name + ", Vertical resolution: " + _msgFeedback.SystemInformation.Graphics.VerticalResolution.ToString() +
                                            ", Horizontal resolution: " + _msgFeedback.SystemInformation.Graphics.HorizontalResolution.ToString() + ", Colors: " +
                                            _msgFeedback.SystemInformation.Graphics.Colors.ToString() + ", Memory: " + _msgFeedback.SystemInformation.Graphics.Memory.ToString();
          m_txtRuntime.Text = _msgFeedback.SystemInformation.DotNETRuntime.Version;
          m_txtMemory.Text = "Total virtual: " + _msgFeedback.SystemInformation.Memory.TotalVirtual.ToString() + ", Free virtual: " + _msgFeedback.SystemInformation.Memory.FreeVirtual.ToString() +
                                          ", Total physical: " + _msgFeedback.SystemInformation.Memory.TotalVisible.ToString() + ", Free physical: " + _msgFeedback.SystemInformation.Memory.FreePhysical.ToString();
        }
        else
        {
          // Without info the fields are cleared and the report is sent without system information.
          m_txtProcessor.Text = m_txtOS.Text = m_txtDisplay.Text = m_txtRuntime.Text = m_txtMemory.Text = "";
        }
        m_btnSend.Enabled = true;
      }
      catch (Exception ex)
      {
        // Any exception while formatting is shown in an error box.
        TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
      }
    }

    /// <summary>
    /// Opens the proxy dialog modally over this form.
    /// </summary>
    void OnProxyBtnClick(object sender, EventArgs e)
    {
      (new Shared.ProxyClient.Forms.ProxyForm()).ShowDialog(this);
    }

    /// <summary>
    /// Runs on every close, so sender name, mail and type persist even when nothing was sent.
    /// </summary>
    void OnFormClosing(object sender, FormClosingEventArgs e)
    {
      FeedbackSettings fsSettings = FeedbackSettings.GetInstance();
      fsSettings.Name = m_txtName.Text;
      fsSettings.Mail = m_txtMail.Text;
      fsSettings.Type = m_cmbType.SelectedIndex;
      fsSettings.Save();
    }

    /// <summary>
    /// Both logfile labels share this handler.
    /// </summary>
    void OnLabelLogfilePathClick(object sender, EventArgs e)
    {
      LogfileAccess.OpenLogFileInExplorer(this);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the controls, places them in the table panels, applies the localized resources and
    /// wires the Send, proxy, logfile-label, Load and FormClosing handlers.
    /// </summary>
    void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(FeedbackForm));
      m_boxDetails = new DevExpress.XtraEditors.GroupControl();
      tableLayoutPanel3 = new TableLayoutPanel();
      m_txtBuild = new DevExpress.XtraEditors.TextEdit();
      m_lblProduct = new DevExpress.XtraEditors.LabelControl();
      m_lblBuild = new DevExpress.XtraEditors.LabelControl();
      m_lblVersion = new DevExpress.XtraEditors.LabelControl();
      m_txtVersion = new DevExpress.XtraEditors.TextEdit();
      m_txtProduct = new DevExpress.XtraEditors.TextEdit();
      m_boxInformation = new DevExpress.XtraEditors.GroupControl();
      tableLayoutPanel1 = new TableLayoutPanel();
      m_txtRuntime = new DevExpress.XtraEditors.TextEdit();
      m_lblHint = new DevExpress.XtraEditors.LabelControl();
      m_txtDisplay = new DevExpress.XtraEditors.TextEdit();
      m_lblOS = new DevExpress.XtraEditors.LabelControl();
      m_txtMemory = new DevExpress.XtraEditors.TextEdit();
      m_lblRuntime = new DevExpress.XtraEditors.LabelControl();
      m_txtProcessor = new DevExpress.XtraEditors.TextEdit();
      m_txtOS = new DevExpress.XtraEditors.TextEdit();
      m_lblProcessor = new DevExpress.XtraEditors.LabelControl();
      m_lblDisplay = new DevExpress.XtraEditors.LabelControl();
      m_lblMemory = new DevExpress.XtraEditors.LabelControl();
      panel1 = new DevExpress.XtraEditors.PanelControl();
      m_btnSend = new DevExpress.XtraEditors.SimpleButton();
      m_txtDescription = new DevExpress.XtraEditors.MemoEdit();
      m_lblDescription = new DevExpress.XtraEditors.LabelControl();
      m_lblName = new DevExpress.XtraEditors.LabelControl();
      m_lblTagline = new DevExpress.XtraEditors.LabelControl();
      m_txtName = new DevExpress.XtraEditors.TextEdit();
      m_lblType = new DevExpress.XtraEditors.LabelControl();
      m_txtMail = new DevExpress.XtraEditors.TextEdit();
      m_lblMail = new DevExpress.XtraEditors.LabelControl();
      m_txtTagline = new DevExpress.XtraEditors.TextEdit();
      m_btnProxy = new DevExpress.XtraEditors.SimpleButton();
      _lblServer = new DevExpress.XtraEditors.LabelControl();
      _textServer = new DevExpress.XtraEditors.TextEdit();
      _lblLogfile = new DevExpress.XtraEditors.LabelControl();
      _lblLogfilePath = new DevExpress.XtraEditors.LabelControl();
      m_cmbType = new DevExpress.XtraEditors.ComboBoxEdit();
      tableLayoutPanel2 = new TableLayoutPanel();
      tableLayoutPanel4 = new TableLayoutPanel();
      tableLayoutPanel5 = new TableLayoutPanel();
      ((ISupportInitialize)m_boxDetails).BeginInit();
      m_boxDetails.SuspendLayout();
      tableLayoutPanel3.SuspendLayout();
      ((ISupportInitialize)m_txtBuild.Properties).BeginInit();
      ((ISupportInitialize)m_txtVersion.Properties).BeginInit();
      ((ISupportInitialize)m_txtProduct.Properties).BeginInit();
      ((ISupportInitialize)m_boxInformation).BeginInit();
      m_boxInformation.SuspendLayout();
      tableLayoutPanel1.SuspendLayout();
      ((ISupportInitialize)m_txtRuntime.Properties).BeginInit();
      ((ISupportInitialize)m_txtDisplay.Properties).BeginInit();
      ((ISupportInitialize)m_txtMemory.Properties).BeginInit();
      ((ISupportInitialize)m_txtProcessor.Properties).BeginInit();
      ((ISupportInitialize)m_txtOS.Properties).BeginInit();
      ((ISupportInitialize)panel1).BeginInit();
      ((ISupportInitialize)m_txtDescription.Properties).BeginInit();
      ((ISupportInitialize)m_txtName.Properties).BeginInit();
      ((ISupportInitialize)m_txtMail.Properties).BeginInit();
      ((ISupportInitialize)m_txtTagline.Properties).BeginInit();
      ((ISupportInitialize)_textServer.Properties).BeginInit();
      ((ISupportInitialize)m_cmbType.Properties).BeginInit();
      tableLayoutPanel2.SuspendLayout();
      tableLayoutPanel4.SuspendLayout();
      tableLayoutPanel5.SuspendLayout();
      SuspendLayout();

      _lblDescription.Appearance.Font = (Font)resources.GetObject("_lblDescription.Appearance.Font");
      resources.ApplyResources(_lblDescription, "_lblDescription");
      _hlpProvider.SetShowHelp(_lblDescription, (bool)resources.GetObject("_lblDescription.ShowHelp"));

      _lblTitle.Appearance.Font = (Font)resources.GetObject("_lblTitle.Appearance.Font");
      _hlpProvider.SetShowHelp(_lblTitle, (bool)resources.GetObject("_lblTitle.ShowHelp"));
      resources.ApplyResources(_lblTitle, "_lblTitle");

      m_boxDetails.Controls.Add(tableLayoutPanel3);
      resources.ApplyResources(m_boxDetails, "m_boxDetails");
      m_boxDetails.Name = "m_boxDetails";
      _hlpProvider.SetShowHelp(m_boxDetails, (bool)resources.GetObject("m_boxDetails.ShowHelp"));

      resources.ApplyResources(tableLayoutPanel3, "tableLayoutPanel3");
      tableLayoutPanel3.Controls.Add(m_txtBuild, 3, 1);
      tableLayoutPanel3.Controls.Add(m_lblProduct, 0, 0);
      tableLayoutPanel3.Controls.Add(m_lblBuild, 2, 1);
      tableLayoutPanel3.Controls.Add(m_lblVersion, 0, 1);
      tableLayoutPanel3.Controls.Add(m_txtVersion, 1, 1);
      tableLayoutPanel3.Controls.Add(m_txtProduct, 1, 0);
      tableLayoutPanel3.Name = "tableLayoutPanel3";
      _hlpProvider.SetShowHelp(tableLayoutPanel3, (bool)resources.GetObject("tableLayoutPanel3.ShowHelp"));

      resources.ApplyResources(m_txtBuild, "m_txtBuild");
      m_txtBuild.Name = "m_txtBuild";
      m_txtBuild.Properties.ReadOnly = true;
      _hlpProvider.SetShowHelp(m_txtBuild, (bool)resources.GetObject("m_txtBuild.ShowHelp"));
      m_txtBuild.TabStop = false;

      resources.ApplyResources(m_lblProduct, "m_lblProduct");
      m_lblProduct.Name = "m_lblProduct";
      _hlpProvider.SetShowHelp(m_lblProduct, (bool)resources.GetObject("m_lblProduct.ShowHelp"));

      resources.ApplyResources(m_lblBuild, "m_lblBuild");
      m_lblBuild.Name = "m_lblBuild";
      _hlpProvider.SetShowHelp(m_lblBuild, (bool)resources.GetObject("m_lblBuild.ShowHelp"));

      resources.ApplyResources(m_lblVersion, "m_lblVersion");
      m_lblVersion.Name = "m_lblVersion";
      _hlpProvider.SetShowHelp(m_lblVersion, (bool)resources.GetObject("m_lblVersion.ShowHelp"));

      resources.ApplyResources(m_txtVersion, "m_txtVersion");
      m_txtVersion.Name = "m_txtVersion";
      m_txtVersion.Properties.ReadOnly = true;
      _hlpProvider.SetShowHelp(m_txtVersion, (bool)resources.GetObject("m_txtVersion.ShowHelp"));
      m_txtVersion.TabStop = false;

      resources.ApplyResources(m_txtProduct, "m_txtProduct");
      tableLayoutPanel3.SetColumnSpan(m_txtProduct, 3);
      m_txtProduct.Name = "m_txtProduct";
      m_txtProduct.Properties.ReadOnly = true;
      _hlpProvider.SetShowHelp(m_txtProduct, (bool)resources.GetObject("m_txtProduct.ShowHelp"));
      m_txtProduct.TabStop = false;

      m_boxInformation.Controls.Add(tableLayoutPanel1);
      resources.ApplyResources(m_boxInformation, "m_boxInformation");
      m_boxInformation.Name = "m_boxInformation";
      _hlpProvider.SetShowHelp(m_boxInformation, (bool)resources.GetObject("m_boxInformation.ShowHelp"));

      resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
      tableLayoutPanel1.Controls.Add(m_txtRuntime, 1, 4);
      tableLayoutPanel1.Controls.Add(m_lblHint, 0, 5);
      tableLayoutPanel1.Controls.Add(m_txtDisplay, 1, 3);
      tableLayoutPanel1.Controls.Add(m_lblOS, 0, 0);
      tableLayoutPanel1.Controls.Add(m_txtMemory, 1, 2);
      tableLayoutPanel1.Controls.Add(m_lblRuntime, 0, 4);
      tableLayoutPanel1.Controls.Add(m_txtProcessor, 1, 1);
      tableLayoutPanel1.Controls.Add(m_txtOS, 1, 0);
      tableLayoutPanel1.Controls.Add(m_lblProcessor, 0, 1);
      tableLayoutPanel1.Controls.Add(m_lblDisplay, 0, 3);
      tableLayoutPanel1.Controls.Add(m_lblMemory, 0, 2);
      tableLayoutPanel1.Name = "tableLayoutPanel1";
      _hlpProvider.SetShowHelp(tableLayoutPanel1, (bool)resources.GetObject("tableLayoutPanel1.ShowHelp"));

      resources.ApplyResources(m_txtRuntime, "m_txtRuntime");
      m_txtRuntime.Name = "m_txtRuntime";
      m_txtRuntime.Properties.ReadOnly = true;
      _hlpProvider.SetShowHelp(m_txtRuntime, (bool)resources.GetObject("m_txtRuntime.ShowHelp"));
      m_txtRuntime.TabStop = false;

      resources.ApplyResources(m_lblHint, "m_lblHint");
      m_lblHint.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
      m_lblHint.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
      tableLayoutPanel1.SetColumnSpan(m_lblHint, 2);
      m_lblHint.Name = "m_lblHint";
      _hlpProvider.SetShowHelp(m_lblHint, (bool)resources.GetObject("m_lblHint.ShowHelp"));

      resources.ApplyResources(m_txtDisplay, "m_txtDisplay");
      m_txtDisplay.Name = "m_txtDisplay";
      m_txtDisplay.Properties.ReadOnly = true;
      _hlpProvider.SetShowHelp(m_txtDisplay, (bool)resources.GetObject("m_txtDisplay.ShowHelp"));
      m_txtDisplay.TabStop = false;

      resources.ApplyResources(m_lblOS, "m_lblOS");
      m_lblOS.Name = "m_lblOS";
      _hlpProvider.SetShowHelp(m_lblOS, (bool)resources.GetObject("m_lblOS.ShowHelp"));

      resources.ApplyResources(m_txtMemory, "m_txtMemory");
      m_txtMemory.Name = "m_txtMemory";
      m_txtMemory.Properties.ReadOnly = true;
      _hlpProvider.SetShowHelp(m_txtMemory, (bool)resources.GetObject("m_txtMemory.ShowHelp"));
      m_txtMemory.TabStop = false;

      resources.ApplyResources(m_lblRuntime, "m_lblRuntime");
      m_lblRuntime.Name = "m_lblRuntime";
      _hlpProvider.SetShowHelp(m_lblRuntime, (bool)resources.GetObject("m_lblRuntime.ShowHelp"));

      resources.ApplyResources(m_txtProcessor, "m_txtProcessor");
      m_txtProcessor.Name = "m_txtProcessor";
      m_txtProcessor.Properties.ReadOnly = true;
      _hlpProvider.SetShowHelp(m_txtProcessor, (bool)resources.GetObject("m_txtProcessor.ShowHelp"));
      m_txtProcessor.TabStop = false;

      resources.ApplyResources(m_txtOS, "m_txtOS");
      m_txtOS.Name = "m_txtOS";
      m_txtOS.Properties.ReadOnly = true;
      _hlpProvider.SetShowHelp(m_txtOS, (bool)resources.GetObject("m_txtOS.ShowHelp"));
      m_txtOS.TabStop = false;

      resources.ApplyResources(m_lblProcessor, "m_lblProcessor");
      m_lblProcessor.Name = "m_lblProcessor";
      _hlpProvider.SetShowHelp(m_lblProcessor, (bool)resources.GetObject("m_lblProcessor.ShowHelp"));

      resources.ApplyResources(m_lblDisplay, "m_lblDisplay");
      m_lblDisplay.Name = "m_lblDisplay";
      _hlpProvider.SetShowHelp(m_lblDisplay, (bool)resources.GetObject("m_lblDisplay.ShowHelp"));

      resources.ApplyResources(m_lblMemory, "m_lblMemory");
      m_lblMemory.Name = "m_lblMemory";
      _hlpProvider.SetShowHelp(m_lblMemory, (bool)resources.GetObject("m_lblMemory.ShowHelp"));

      panel1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      resources.ApplyResources(panel1, "panel1");
      panel1.Name = "panel1";
      _hlpProvider.SetShowHelp(panel1, (bool)resources.GetObject("panel1.ShowHelp"));

      resources.ApplyResources(m_btnSend, "m_btnSend");
      m_btnSend.Name = "m_btnSend";
      _hlpProvider.SetShowHelp(m_btnSend, (bool)resources.GetObject("m_btnSend.ShowHelp"));
      m_btnSend.Click += OnSendBtnClick;

      resources.ApplyResources(m_txtDescription, "m_txtDescription");
      tableLayoutPanel5.SetColumnSpan(m_txtDescription, 2);
      m_txtDescription.Name = "m_txtDescription";
      _hlpProvider.SetShowHelp(m_txtDescription, (bool)resources.GetObject("m_txtDescription.ShowHelp"));

      resources.ApplyResources(m_lblDescription, "m_lblDescription");
      m_lblDescription.Name = "m_lblDescription";
      _hlpProvider.SetShowHelp(m_lblDescription, (bool)resources.GetObject("m_lblDescription.ShowHelp"));

      resources.ApplyResources(m_lblName, "m_lblName");
      m_lblName.Name = "m_lblName";
      _hlpProvider.SetShowHelp(m_lblName, (bool)resources.GetObject("m_lblName.ShowHelp"));

      resources.ApplyResources(m_lblTagline, "m_lblTagline");
      m_lblTagline.Name = "m_lblTagline";
      _hlpProvider.SetShowHelp(m_lblTagline, (bool)resources.GetObject("m_lblTagline.ShowHelp"));

      resources.ApplyResources(m_txtName, "m_txtName");
      m_txtName.Name = "m_txtName";
      _hlpProvider.SetShowHelp(m_txtName, (bool)resources.GetObject("m_txtName.ShowHelp"));

      resources.ApplyResources(m_lblType, "m_lblType");
      m_lblType.Name = "m_lblType";
      _hlpProvider.SetShowHelp(m_lblType, (bool)resources.GetObject("m_lblType.ShowHelp"));

      resources.ApplyResources(m_txtMail, "m_txtMail");
      m_txtMail.Name = "m_txtMail";
      _hlpProvider.SetShowHelp(m_txtMail, (bool)resources.GetObject("m_txtMail.ShowHelp"));

      resources.ApplyResources(m_lblMail, "m_lblMail");
      m_lblMail.Name = "m_lblMail";
      _hlpProvider.SetShowHelp(m_lblMail, (bool)resources.GetObject("m_lblMail.ShowHelp"));

      resources.ApplyResources(m_txtTagline, "m_txtTagline");
      m_txtTagline.Name = "m_txtTagline";
      _hlpProvider.SetShowHelp(m_txtTagline, (bool)resources.GetObject("m_txtTagline.ShowHelp"));

      resources.ApplyResources(m_btnProxy, "m_btnProxy");
      m_btnProxy.Name = "m_btnProxy";
      _hlpProvider.SetShowHelp(m_btnProxy, (bool)resources.GetObject("m_btnProxy.ShowHelp"));
      m_btnProxy.Click += OnProxyBtnClick;

      resources.ApplyResources(_lblServer, "_lblServer");
      _lblServer.Name = "_lblServer";
      _hlpProvider.SetShowHelp(_lblServer, (bool)resources.GetObject("_lblServer.ShowHelp"));

      resources.ApplyResources(_textServer, "_textServer");
      _textServer.Name = "_textServer";
      _hlpProvider.SetShowHelp(_textServer, (bool)resources.GetObject("_textServer.ShowHelp"));

      resources.ApplyResources(_lblLogfile, "_lblLogfile");
      _lblLogfile.Cursor = Cursors.Hand;
      _lblLogfile.Name = "_lblLogfile";
      _hlpProvider.SetShowHelp(_lblLogfile, (bool)resources.GetObject("_lblLogfile.ShowHelp"));
      _lblLogfile.Click += OnLabelLogfilePathClick;

      resources.ApplyResources(_lblLogfilePath, "_lblLogfilePath");
      _lblLogfilePath.Cursor = Cursors.Hand;
      _lblLogfilePath.Name = "_lblLogfilePath";
      _hlpProvider.SetShowHelp(_lblLogfilePath, (bool)resources.GetObject("_lblLogfilePath.ShowHelp"));
      _lblLogfilePath.Click += OnLabelLogfilePathClick;

      resources.ApplyResources(m_cmbType, "m_cmbType");
      m_cmbType.Name = "m_cmbType";
      m_cmbType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
        new DevExpress.XtraEditors.Controls.EditorButton((DevExpress.XtraEditors.Controls.ButtonPredefines)resources.GetObject("m_cmbType.Properties.Buttons"))});
      m_cmbType.Properties.Items.AddRange(new object[] {
        resources.GetString("m_cmbType.Properties.Items"),
        resources.GetString("m_cmbType.Properties.Items1"),
        resources.GetString("m_cmbType.Properties.Items2")});
      m_cmbType.Properties.LookAndFeel.TouchUIMode = DevExpress.LookAndFeel.TouchUIMode.False;
      m_cmbType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
      _hlpProvider.SetShowHelp(m_cmbType, (bool)resources.GetObject("m_cmbType.ShowHelp"));

      resources.ApplyResources(tableLayoutPanel2, "tableLayoutPanel2");
      tableLayoutPanel2.Controls.Add(m_btnProxy, 0, 0);
      tableLayoutPanel2.Controls.Add(_lblLogfile, 1, 0);
      tableLayoutPanel2.Controls.Add(_lblLogfilePath, 2, 0);
      tableLayoutPanel2.Controls.Add(m_btnSend, 3, 0);
      tableLayoutPanel2.Name = "tableLayoutPanel2";
      _hlpProvider.SetShowHelp(tableLayoutPanel2, (bool)resources.GetObject("tableLayoutPanel2.ShowHelp"));

      resources.ApplyResources(tableLayoutPanel4, "tableLayoutPanel4");
      tableLayoutPanel4.Controls.Add(m_lblType, 0, 2);
      tableLayoutPanel4.Controls.Add(m_cmbType, 1, 2);
      tableLayoutPanel4.Controls.Add(_textServer, 1, 0);
      tableLayoutPanel4.Controls.Add(m_lblName, 0, 3);
      tableLayoutPanel4.Controls.Add(m_lblMail, 0, 4);
      tableLayoutPanel4.Controls.Add(m_txtName, 1, 3);
      tableLayoutPanel4.Controls.Add(m_txtMail, 1, 4);
      tableLayoutPanel4.Controls.Add(_lblServer, 0, 0);
      tableLayoutPanel4.Name = "tableLayoutPanel4";
      _hlpProvider.SetShowHelp(tableLayoutPanel4, (bool)resources.GetObject("tableLayoutPanel4.ShowHelp"));

      resources.ApplyResources(tableLayoutPanel5, "tableLayoutPanel5");
      tableLayoutPanel5.Controls.Add(m_lblTagline, 0, 0);
      tableLayoutPanel5.Controls.Add(m_lblDescription, 0, 1);
      tableLayoutPanel5.Controls.Add(m_txtDescription, 0, 2);
      tableLayoutPanel5.Controls.Add(m_txtTagline, 1, 0);
      tableLayoutPanel5.Name = "tableLayoutPanel5";
      _hlpProvider.SetShowHelp(tableLayoutPanel5, (bool)resources.GetObject("tableLayoutPanel5.ShowHelp"));

      AutoScaleMode = AutoScaleMode.Inherit;
      resources.ApplyResources(this, "$this");
      Controls.Add(tableLayoutPanel5);
      Controls.Add(m_boxInformation);
      Controls.Add(tableLayoutPanel4);
      Controls.Add(tableLayoutPanel2);
      Controls.Add(m_boxDetails);
      _hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
      _hlpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
      Name = "FeedbackForm";
      _hlpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
      FormClosing += OnFormClosing;
      Load += OnFormLoad;
      Controls.SetChildIndex(m_boxDetails, 0);
      Controls.SetChildIndex(tableLayoutPanel2, 0);
      Controls.SetChildIndex(tableLayoutPanel4, 0);
      Controls.SetChildIndex(m_boxInformation, 0);
      Controls.SetChildIndex(tableLayoutPanel5, 0);
      ((ISupportInitialize)m_boxDetails).EndInit();
      m_boxDetails.ResumeLayout(false);
      tableLayoutPanel3.ResumeLayout(false);
      tableLayoutPanel3.PerformLayout();
      ((ISupportInitialize)m_txtBuild.Properties).EndInit();
      ((ISupportInitialize)m_txtVersion.Properties).EndInit();
      ((ISupportInitialize)m_txtProduct.Properties).EndInit();
      ((ISupportInitialize)m_boxInformation).EndInit();
      m_boxInformation.ResumeLayout(false);
      tableLayoutPanel1.ResumeLayout(false);
      tableLayoutPanel1.PerformLayout();
      ((ISupportInitialize)m_txtRuntime.Properties).EndInit();
      ((ISupportInitialize)m_txtDisplay.Properties).EndInit();
      ((ISupportInitialize)m_txtMemory.Properties).EndInit();
      ((ISupportInitialize)m_txtProcessor.Properties).EndInit();
      ((ISupportInitialize)m_txtOS.Properties).EndInit();
      ((ISupportInitialize)panel1).EndInit();
      ((ISupportInitialize)m_txtDescription.Properties).EndInit();
      ((ISupportInitialize)m_txtName.Properties).EndInit();
      ((ISupportInitialize)m_txtMail.Properties).EndInit();
      ((ISupportInitialize)m_txtTagline.Properties).EndInit();
      ((ISupportInitialize)_textServer.Properties).EndInit();
      ((ISupportInitialize)m_cmbType.Properties).EndInit();
      tableLayoutPanel2.ResumeLayout(false);
      tableLayoutPanel2.PerformLayout();
      tableLayoutPanel4.ResumeLayout(false);
      tableLayoutPanel4.PerformLayout();
      tableLayoutPanel5.ResumeLayout(false);
      tableLayoutPanel5.PerformLayout();
      ResumeLayout(false);
    }
  }
}
