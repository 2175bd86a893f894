/*
 * Lets the user view and change the cache size limit and the cache folder, and purge the cache.
 * The constructor loads CacheSettings and the CacheManager's usage into the controls, keeping the
 * limit in megabytes. The radio buttons and the folder dialog only change fields of the form.
 * Nothing is written back until OnFormClosing has checked the inputs and converted the limit to
 * bytes. It then calls SetThresholds or SetCachePath on the CacheManager only where
 * HasThresholdChanged or HasCachePathChanged report a difference. Purging is separate and happens
 * as soon as the user confirms it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using log4net;

using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Cache;
using MelnoNo.BasicRuntime.XML;
using MelnoNo.WebViewer.Properties;

using Shared.Classes;
using Shared.UI.Forms;

namespace MelnoNo.WebViewer.UI.Settings
{
    
  [System.Runtime.InteropServices.ComVisible(false)]
  public partial class CacheForm : TemplateDialogForm
  {
    #region member variables

    /// <summary>
    /// Settings object from CacheSettings.GetInstance(); its values are the baseline that the
    /// Has...Changed properties compare against.
    /// </summary>
    private readonly CacheSettings _cacheSettings;
    private readonly BasicRuntime.BasicRuntime _runtime;
    /// <summary>
    /// Holds megabytes after the constructor and bytes after OnFormClosing. HasThresholdChanged is
    /// only meaningful once the byte value is set.
    /// </summary>
    private long _lMaxCacheUsage = 0L;
    /// <summary>
    /// Folder picked through the browse dialog, always ending in "Cache\"; it is empty while the
    /// default path is in use and stays unchanged if the dialog is cancelled.
    /// </summary>
    private string _strOwnCachePath;
    #endregion


    #region properties

    /// <summary>
    /// Limit in megabytes as shown in the spinner, refreshed by the constructor and by
    /// OnMaximumValueChanged.
    /// </summary>
    public long MaxCacheUsage { get; private set; }

    /// <summary>
    /// The user's path mode, taken from the settings at start and from the default radio button
    /// afterwards.
    /// </summary>
    public bool UseDefaultCachePath { get; private set; }


    /// <summary>
    /// CachePath is only assigned in OnFormClosing, so read this after the checks there. A switch
    /// between default and own path always counts as a change, while two own paths are compared as
    /// strings.
    /// </summary>
    public bool HasCachePathChanged
    {
      get
      {
        if (null == _cacheSettings)
        {
          return false;
        }
        if (UseDefaultCachePath)
        {
          if (_cacheSettings.UseDefaultCachePath)
          {
            return false;
          }
          return true;
        }
        if (_cacheSettings.UseDefaultCachePath)
        {
          return true;
        }
        if (CachePath != _cacheSettings.CurrentCachePath)
        {
          return true;
        }
        
        return false;
      }
    }


    public bool HasThresholdChanged
    {
      get
      {
        if (null == _cacheSettings)
        {
          return false;
        }
        // Compares bytes with bytes: _lMaxCacheUsage has already been multiplied by 1024 * 1024 in
        // OnFormClosing.
        if (_cacheSettings.CacheThresholdHigh != _lMaxCacheUsage)
        {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Cache path
    /// </summary>
    public string CachePath { get; private set; }

    #endregion


    #region creation + destruction

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="runtime">Reference to MelnoNo runtime environment</param>
    public CacheForm(BasicRuntime.BasicRuntime runtime)
    {
      InitializeComponent();
      // OnMaximumValueChanged reads _runtime, so it is set before the spinner's limits and value
      // are changed below.
      _runtime = runtime;
      _cacheSettings = CacheSettings.GetInstance();
      // setup page-dependent properties
      m_udMaxSize.Maximum = 20000;
      // note: CacheThresholdHighe value is in bytes
      m_udMaxSize.SetValueSafe(_cacheSettings.CacheThresholdHigh / (1024 * 1024));
      // The minimum is raised only after the stored value has been applied, and NumericUpDown then
      // lifts any smaller value to 500.
      m_udMaxSize.Minimum = 500;
      MaxCacheUsage = Convert.ToInt64(m_udMaxSize.Value);
      // Example: a threshold of 2147483648 bytes gives 2048 here, and 2048 also becomes the
      // progress bar maximum.
      _lMaxCacheUsage = _cacheSettings.CacheThresholdHigh / (1024 * 1024);
      _progressUsage.Maximum = Convert.ToInt32(_lMaxCacheUsage);
      // note: CacheUsage value is in bytes
      long lUsage = _runtime.CacheManager.CacheUsage / (1024 * 1024);
      // ProgressBar.Value throws when it is set above Maximum, so usage beyond the limit is shown
      // as a full bar.
      if (lUsage <= _progressUsage.Maximum)
      {
        _progressUsage.Value = Convert.ToInt32(lUsage);
      }
      else
      {
        _progressUsage.Value = Convert.ToInt32(_progressUsage.Maximum);
      }
      m_rDefaultCachePath.Checked = _cacheSettings.UseDefaultCachePath;
      if (_cacheSettings.UseDefaultCachePath)
      {
        // The own path stays empty until the user picks a folder, and OnFormClosing refuses an
        // empty path.
        _strOwnCachePath = "";
        UseDefaultCachePath = true;
      }
      else
      {
        _strOwnCachePath = _cacheSettings.CurrentCachePath;
        UseDefaultCachePath = false;
      }
      UpdateUi();
    }
    #endregion


    #region private methods
    /// <summary>
    /// Brings the path controls in line with UseDefaultCachePath: grey text showing the default
    /// path, or white text showing the chosen folder.
    /// </summary>
    private void UpdateUi()
    {
      // setup dependent controls
      if (UseDefaultCachePath)
      {
        // Setting Checked can raise OnUseOwnCachePathCheckedChanged, which recomputes
        // UseDefaultCachePath and enters this method again.
        m_rDefaultCachePath.Checked = true;
        m_textPath.BackColor = Color.FromArgb(255, 212, 208, 200);
        m_textPath.Text = InternetExplorer.GetUnvirtualizedPath(_cacheSettings.DefaultCachePath);
      }
      else
      {
        m_rOwnCachePath.Checked = true;
        m_textPath.BackColor = Color.White;
        m_textPath.Text = _strOwnCachePath;
      }
      // disable radio button and browse button when running in protected mode
      m_rOwnCachePath.Enabled = !InternetExplorer.IsInProtecteMode;
      // Browsing is possible only while the own-path radio is selected and protected mode is off.
      m_btnChoseCacheFolder.Enabled = (!m_rDefaultCachePath.Checked && (!InternetExplorer.IsInProtecteMode));
    }


    /// <summary>
    /// Shows the folder dialog again and again until the user cancels or picks a folder that lies
    /// outside the current cache path and accepts a test file. Only then is _strOwnCachePath
    /// replaced.
    /// </summary>
    private void OnChooseCacheFolderBtnClick(object sender, EventArgs e)
    {
      FolderSelectDialog dlgFolder = new FolderSelectDialog();
      bool bContinue = false;
      string strText = System.Guid.Empty.ToString() + @".tmp";
      while (!bContinue)
      {
        if (dlgFolder.ShowDialog() == DialogResult.OK)
        {
          string strPath = dlgFolder.SelectedPath;
          // Adds the trailing separator so the probe file and the Cache subfolder append
          // correctly, e.g. D:\Data becomes D:\Data\ and finally D:\Data\Cache\.
          if (!strPath.EndsWith(@"\"))
          {
            strPath += @"\";
          }
          try
          {
            // Refuses a folder whose path contains the current cache path, such as that folder
            // itself or one below it; the loop then shows the dialog again.
            if (strPath.Contains(_cacheSettings.CurrentCachePath))
            {
              TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strNewCacheIsPartOfOld, SystemIcons.Error, MessageBoxButtons.OK);
            }
            else
            {
              // Write test: creating and deleting a fixed probe file throws when the folder is not
              // writable, and the catch below handles it.
              File.Create(strPath + strText).Close();
              File.Delete(strPath + strText);
              bContinue = true;
              _strOwnCachePath = strPath + @"Cache\";
            }
          }
          catch (Exception ex)
          {
            LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strNoWriteAccess, ex);
            // show error message but continue checking - user might choose another directory afterwards
          }
        }
        else
        {
          // Cancel ends the loop and keeps the previous path.
          bContinue = true;
        }
      }
      UpdateUi();
    }


    /// <summary>
    /// Wired only to the own-path radio, but the two radios exclude each other, so it fires on
    /// every switch in either direction.
    /// </summary>
    private void OnUseOwnCachePathCheckedChanged(object sender, EventArgs e)
    {
      UseDefaultCachePath = m_rDefaultCachePath.Checked;
      UpdateUi();
    }


    /// <summary>
    /// Called when 'Purge' button is clicked
    /// </summary>
    private void OnPurgeBtnClick(object sender, EventArgs e)
    {
      // DoPurge disposes a loaded model, so in that case the user is warned with a different
      // message.
      string strMessage = _runtime.IsModelLoaded ? Resources.strPurgeAndCloseMessage : Resources.strPurgeMessage;
      TemplateMessageBox.ShowDialog(this, Resources.strPurgeTitle, strMessage, SystemIcons.Question, MessageBoxButtons.YesNo,
        delegate(Object o, DialogResultArgs result)
        {
          if (result.Result == DialogResult.Yes)
            DoPurge();
        }
        );
    }

    /// <summary>
    /// Purge cache
    /// </summary>
    private void DoPurge()
    {
      // The model is disposed before the purge; errors are logged, and the progress bar is reset
      // to zero in every case.
      try
      {
        if (_runtime.IsModelLoaded)
        {
          _runtime.Model.Dispose();
        }

        _runtime.CacheManager.Purge();
      }
      catch (Exception ex)
      {
        if (Debugger.IsAttached)
        {
          Debugger.Break();
        }
        LogManager.GetLogger(GetType()).Error(ex.Message, ex);
      }
      finally
      {
        _progressUsage.Value = 0;
      }
    }

    private void OnPurgeFormClosed(object sender, FormClosedEventArgs args)
    {
      if (((TemplateMessageBox)sender).DialogResult == DialogResult.OK)
        DoPurge();
    }

    /// <summary>
    /// Query's values and calculates cache usage
    /// </summary>
    private void OnFormClosing(object sender, FormClosingEventArgs e)
    {
      // Each failed check shows a message, sets e.Cancel and returns, which keeps the form open.
      // An exception in the outer block is only logged, so the form still closes.
      try
      {
        // try to parse cache size
        long lTemp;
        try
        {
          lTemp = Convert.ToInt64(m_udMaxSize.Value);
        }
        catch (Exception)
        {
          TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strEnterCorrectValues, SystemIcons.Error, MessageBoxButtons.OK);
          // do not close form
          e.Cancel = true;
          return;
        }
        // check value limits
        if ((lTemp < 500) || (20000 < lTemp))
        {
          TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strEnterCorrectValues, SystemIcons.Error, MessageBoxButtons.OK);
          // do not close form
          e.Cancel = true;
          return;
        }
        if (m_rDefaultCachePath.Checked)
        {
          CachePath = _cacheSettings.DefaultCachePath;
        }
        else
        {
          // An own folder equal to the default path is refused; the default radio must be used for
          // it.
          if (_strOwnCachePath == _cacheSettings.DefaultCachePath)
          {
            TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strNotChooseDefaultPath, SystemIcons.Error, MessageBoxButtons.OK);
            // do not close form
            e.Cancel = true;
            return;
          }
          CachePath = _strOwnCachePath;
        }
        // check cache path 
        if (string.IsNullOrEmpty(CachePath))
        {
          // An empty path here means the own-path radio is selected but no folder was chosen.
          TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strChooseCorrectPath, SystemIcons.Error, MessageBoxButtons.OK);
          // do not close form
          e.Cancel = true;
          return;
        }
        // store cache values
        _lMaxCacheUsage = lTemp * 1024L * 1024L;  // convert from MB to bytes
        // thresholds
        CacheManager cm = _runtime.CacheManager;
        // Dialog was not canceled, so set new values
        DialogResult = DialogResult.OK;
        // only change if thresholds have been changed, because it will purge the cache
        if (HasThresholdChanged)
        {
          // 1073741824 bytes is 1024 MB. From that size on, the low threshold sits 500 MB below
          // the limit; below it, 250 MB. Example: 2048 MB gives 2147483648 and 1623195648, and 500
          // MB gives 524288000 and 262144000.
          if (_lMaxCacheUsage >= 1073741824)
          {
            cm.SetThresholds(_lMaxCacheUsage - (500 * 1024 * 1024), _lMaxCacheUsage);
          }
          else
          {
            cm.SetThresholds(_lMaxCacheUsage - (250 * 1024 * 1024), _lMaxCacheUsage);
          }
        }
        // only change if different
        if (HasCachePathChanged)
        {
          if (_runtime.IsModelLoaded)
          {
            // dispose model as it uses the cache path
            _runtime.Model.Dispose();
          }
          // change cache path
          cm.SetCachePath(UseDefaultCachePath, CachePath);
        }
      }
      catch (Exception ex)
      {
        if (Debugger.IsAttached)
        {
          Debugger.Break();
        }
        LogManager.GetLogger(GetType()).Error(ex.Message, ex);
      }
    }


    /// <summary>
    /// Rescales the progress bar to the new limit in megabytes and clamps the current usage as the
    /// constructor does, e.g. 700 MB used with a 500 MB limit shows a full bar.
    /// </summary>
    private void OnMaximumValueChanged(object sender, EventArgs e)
    {
      _progressUsage.Maximum = Convert.ToInt32(m_udMaxSize.Value);
      MaxCacheUsage = Convert.ToInt64(m_udMaxSize.Value);

      // note: CacheUsage value is in bytes
      long lUsage = _runtime.CacheManager.CacheUsage / (1024 * 1024);
      if (lUsage <= _progressUsage.Maximum)
      {
        _progressUsage.Value = Convert.ToInt32(lUsage);
      }
      else
      {
        _progressUsage.Value = Convert.ToInt32(_progressUsage.Maximum);
      }
    }
    #endregion
  }
}
