/*
 * Runs one update cycle for the files under paddir and reports the outcome to the parent MainForm.
 * The check runs on a thread-pool thread through delegate BeginInvoke. When updates are reported,
 * the user is asked on the parent's thread, and approval leads to an authentication dialog and a
 * background download through UpdateTransport. Downloaded temp files are moved into paddir; an xml
 * whose pad file list changed is first copied to a timestamped .bxml backup, and the saved forms
 * using it are repointed to that backup. Methods that touch controls re-enter themselves through
 * Invoke, and the flows end in closeForm, which re-enables the parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Net;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace DataManager
{
  /// <summary>
  /// Pairs the target path, relative to paddir, with the name of the downloaded file in the system
  /// temp folder; updateFiles combines the first with paddir and the second with
  /// Path.GetTempPath().
  /// </summary>
  public sealed class LocalFileEntry
  {

    private readonly string filename;

    private readonly string localFilename;

    public LocalFileEntry(string filename, string localFilename)
    {
      this.filename = filename;
      this.localFilename = localFilename;
    }

    public string getFilename()
    {
      return filename;
    }

    public string getLocalFilename()
    {
      return localFilename;
    }
  }

  public class FileUpdateForm : Form
  {
    private delegate void authenticationDelegate(bool retry);

    private delegate void checkForUpdatesDelegate();

    private delegate void closeFormDelegate(bool updatePerformed);

    private delegate void enableParentDelegate(bool enabled, bool updatePerformed);

    private delegate void noUpdateRequiredDelegate();

    private delegate void performUpdatesDelegate(AuthenticationResult auth);

    private delegate void resetFormDelegate();

    private delegate void showModalDelegate();

    private delegate void updateCheckDelegate(int updateCount);

    private delegate void updateCompletedDelegate(bool result, string message);

    private delegate void updateUIDelegate(string status);

    /// <summary>
    /// Passed unchanged to both QueryUpdateTransport and UpdateTransport.
    /// </summary>
    public int CheckForUpdate;

    private readonly MainForm parent;

    private readonly DirectoryInfo paddir;

    private readonly bool manualUpdate;

    private System.ComponentModel.IContainer components;

    private Label label1;

    private ProgressBar progressBar1;

    private Button button_cancel;

    /// <summary>
    /// Shared by the Cancel button, which only sets it to cancelling, and UpdateTransport, which
    /// receives it in doPerformUpdates; a pending cancel is reset before a retried download.
    /// </summary>
    private readonly MyAsyncContext asyncContext = new MyAsyncContext();

    private List<IconInfo> desktopIcons = new List<IconInfo>();

    public FileUpdateForm(MainForm parent, DirectoryInfo paddir,bool manualUpdate, int CheckForUpdate)
    {
      this.CheckForUpdate = CheckForUpdate;
      this.InitializeComponent();
      this.paddir = paddir;
      this.parent = parent;
      this.manualUpdate = manualUpdate;
    }

    /// <summary>
    /// Returns at once; doCheckForUpdates runs on a thread-pool thread, and its outcome reaches the
    /// UI only through the Invoke-based callbacks.
    /// </summary>
    public void checkForUpdates()
    {

      new checkForUpdatesDelegate(doCheckForUpdates).BeginInvoke(null,null);
    }

    /// <summary>
    /// Runs on the parent's thread via Invoke from doCheckForUpdates. For count 1 the prompt reads
    /// "There is 1 update available, would you like to download it now?", and for 3 it reads "There
    /// are 3 updates available, ... them". The bar's Maximum is count + 1, so 3 updates give a
    /// range of 0..4; doPerformUpdates spends one step on its own "Requesting updates..." status.
    /// The parent stays disabled until closeForm re-enables it.
    /// </summary>
    public void checkForUserPermission(int count)
    {
      DialogResult result = MessageBox.Show(string.Format("There {0} {1} update{2} available,{3}would you like to download {4} now?", new object[]
      {
        count == 1 ? "is" : "are",
        count,
        count == 1 ? string.Empty : "s",
        Environment.NewLine,
        count == 1 ? "it" : "them"
      }), "Updates Available", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
      if (DialogResult.Yes == result)
      {
        this.parent.Enabled = false;
        this.progressBar1.Minimum = 0;
        this.progressBar1.Maximum = count + 1;
        this.progressBar1.Step = 1;
        doAuthenticationThenDownload(false);
        return;
      }
      // Declining closes the form with updatePerformed false, so the parent is re-enabled without
      // an update being reported.
      closeForm(false);
    }

    /// <summary>
    /// Cancelling does not stop anything directly: it flags asyncContext and disables the button,
    /// and doPerformUpdates sees IsCancelling once transportCompleted returns.
    /// </summary>
    private void button_cancel_Click(object sender, EventArgs e)
    {
      DialogResult result = MessageBox.Show("Are you sure you want to cancel?", "Cancel", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
      if (DialogResult.Yes == result)
      {
        this.asyncContext.Cancel();
        this.button_cancel.Enabled = false;
      }
    }

    /// <summary>
    /// Used when the update query answers Unauthorized. On OK, the user name is saved to lastuser
    /// because doCheckForUpdates builds its query from that setting, and the check then restarts on
    /// a pool thread. Dismissing the dialog closes the form.
    /// </summary>
    private void doAuthenticationThenCheckForUpdates(bool retry)
    {
      if (this.InvokeRequired)
      {
        Invoke(new authenticationDelegate(doAuthenticationThenCheckForUpdates), new object[]
        {
          retry
        });
        return;
      }
      AuthenticationForm authenticationForm = new AuthenticationForm(retry);
      if (!DialogResult.OK.Equals(authenticationForm.ShowDialog()))
      {
        this.closeForm(false);
        return;
      }
      AuthenticationResult authenticationResult = (AuthenticationResult)authenticationForm.Tag;
      Properties.Settings.Default.lastuser = authenticationResult.getUsername();
      Properties.Settings.Default.Save();
      new checkForUpdatesDelegate(checkForUpdates).BeginInvoke(null, null);
    }

    /// <summary>
    /// Called from a pool thread, it marshals to the parent's thread and blocks there until the
    /// modal dialog closes; this keeps the caller of BeginInvoke free to start the download.
    /// </summary>
    private void showModal()
    {
      if (parent.InvokeRequired)
      {
        parent.Invoke(new showModalDelegate(showModal), new object[] { });
        return;
      }
      this.ShowDialog(this.parent);
      this.Focus();
    }

    /// <summary>
    /// Runs on the form's thread. If an earlier attempt left a cancel pending, the context is reset
    /// and the button re-enabled so the retry can be cancelled again. The form is shown modally
    /// only if it is not already visible, and the download then starts on a pool thread with the
    /// entered credentials.
    /// </summary>
    private void doAuthenticationThenDownload(bool retry)
    {
      if (this.InvokeRequired)
      {
        Invoke(new authenticationDelegate(doAuthenticationThenDownload), new object[]
        {
          retry
        });
        return;
      }
      AuthenticationForm authenticationForm = new AuthenticationForm(retry);
      if (!DialogResult.OK.Equals(authenticationForm.ShowDialog()))
      {
        this.closeForm(false);
        return;
      }
      AuthenticationResult authentication = (AuthenticationResult)authenticationForm.Tag;
      if (this.asyncContext.IsCancelling)
      {
        this.asyncContext.Reset();
        this.button_cancel.Enabled = true;
      }
      try
      {
        if (!Visible)
        {
          new showModalDelegate(showModal).BeginInvoke(null, null);
        }
      }
      catch (Exception)
      {
      }
      new performUpdatesDelegate(doPerformUpdates).BeginInvoke(authentication, null, null);
    }

    /// <summary>
    /// Four outcomes: a positive count asks the user; a zero count shows "No updates" for a manual
    /// check and closes silently otherwise; Unauthorized reopens authentication with retry true;
    /// any other failure closes silently for an automatic check and, for a manual one, reports the
    /// response message or "Server response: &lt;status&gt;".
    /// </summary>
    private void doCheckForUpdates()
    {
      QueryUpdateTransport queryUpdateTransport = new QueryUpdateTransport(Properties.Settings.Default.lastuser, paddir, this.CheckForUpdate);
      QueryUpdateResponse queryUpdateResponse = queryUpdateTransport.requiresUpdate();

      if (queryUpdateResponse.hasUpdates())
      {
        if (queryUpdateResponse.getUpdates() > 0)
        {
          parent.Invoke(new updateCheckDelegate(checkForUserPermission), new object[]
                {
                  queryUpdateResponse.getUpdates()
                });
        }
        else
        {
          if (manualUpdate)
          {
            noUpdatesRequired();
          }
          else
          {
            closeForm(false);
          }
        }
      }
      else if (HttpStatusCode.Unauthorized.Equals(queryUpdateResponse.getStatus()))
      {
        doAuthenticationThenCheckForUpdates(true);
      }
      else
      {
        if (!manualUpdate)
        {
          closeForm(false);
        }
        else
        {
          if (queryUpdateResponse.hasMessage())
          {
            updateCompleted(false, queryUpdateResponse.getMessage());
          }
          else
          {
            updateCompleted(false, string.Format("Server response: {0}", queryUpdateResponse.getStatus()));
          }
        }
      }
    }

    /// <summary>
    /// Runs on a pool thread and receives the credentials from doAuthenticationThenDownload. A
    /// cancel closes with updatePerformed true without installing files. A result installs the
    /// files and reports success. A message or a non-Unauthorized status is reported as a failure.
    /// Unauthorized resets the bar and asks again with retry true, which starts a fresh
    /// doPerformUpdates. Any exception, including one from updateFiles, becomes a failure message.
    /// </summary>
    private void doPerformUpdates(AuthenticationResult auth)
    {
      UpdateTransport updateTransport = new UpdateTransport(auth, this.paddir, this.asyncContext, this.CheckForUpdate);
      updateStatus("Requesting updates...");
      try
      {
        UpdateTransportResult updateTransportResult = updateTransport.transportCompleted(this);
        if (this.asyncContext.IsCancelling)
        {
          this.closeForm(true);
        }
        else
        {
          if (updateTransportResult.hasResult())
          {
            updateFiles(updateTransportResult.getResponse());
            this.updateCompleted(true, string.Empty);
          }
          else
          {
            if (updateTransportResult.hasMessage())
            {
              this.updateCompleted(false, updateTransportResult.getMessage());
            }
            else
            {
              if (HttpStatusCode.Unauthorized.Equals(updateTransportResult.getStatus()))
              {
                this.resetForm();
                this.doAuthenticationThenDownload(true);
              }
              else
              {
                this.updateCompleted(false, string.Format("Server response: {0}", updateTransportResult.getStatus()));
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        this.updateCompleted(false, ex.Message);
      }
    }

    /// <summary>
    /// Each call sets the label and advances the bar by one Step; both controls are checked because
    /// either may require marshalling.
    /// </summary>
    public void updateStatus(string status)
    {
      if (this.label1.InvokeRequired || this.progressBar1.InvokeRequired)
      {
        Invoke(new updateUIDelegate(updateStatus), new object[]
        {
          status
        });
        return;
      }
      try
      {
        this.label1.Text = status;
        this.progressBar1.PerformStep();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Success shows "File update completed successfully."; a failure appends a newline and the
    /// message after "File update completed with errors.". Both cases close with updatePerformed
    /// true.
    /// </summary>
    private void updateCompleted(bool result, string message)
    {
      if (this.InvokeRequired)
      {
        Invoke(new updateCompletedDelegate(updateCompleted), new object[]
        {
          result,
          message
        });
        return;
      }
      MessageBox.Show(string.Format("File update completed {0}{1}{2}", new object[]
      {
        result ? "successfully." : "with errors.",
        result ? string.Empty : Environment.NewLine,
        result ? string.Empty : message
      }), "Update complete", MessageBoxButtons.OK, result ? MessageBoxIcon.Information : MessageBoxIcon.Error);
      closeForm(true);
    }

    /// <summary>
    /// Also prunes .bxml backups that no saved form references, before telling the user nothing was
    /// found.
    /// </summary>
    private void noUpdatesRequired()
    {
      if (this.InvokeRequired)
      {
        Invoke(new noUpdateRequiredDelegate(noUpdatesRequired), new object[]{});
        return;
      }

      checkOldFormFiles();
      MessageBox.Show("No updates were found.", "No Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
      closeForm(false);
    }

    /// <summary>
    /// The parent is re-enabled and notified before this form is closed and disposed.
    /// </summary>
    private void closeForm(bool updatePerformed)
    {
      if (this.InvokeRequired)
      {
        Invoke(new closeFormDelegate(closeForm), new object[]
        {
          updatePerformed
        });
        return;
      }
      enableParent(true, updatePerformed);
      Close();
      base.Dispose();
    }

    /// <summary>
    /// Clears the bar before a re-authenticated download so the new attempt counts its steps from
    /// zero.
    /// </summary>
    private void resetForm()
    {
      if (this.InvokeRequired)
      {
        Invoke(new resetFormDelegate(resetForm), new object[]{});
        return;
      }
      this.progressBar1.Value = 0;
    }

    /// <summary>
    /// On enabling, the parent's updateCompleted callback runs before Enabled is set, both on the
    /// parent's thread.
    /// </summary>
    private void enableParent(bool enabled, bool updatePerformed)
    {
      if (this.parent.InvokeRequired)
      {
        this.parent.Invoke(new enableParentDelegate(enableParent), new object[]
        {
          enabled,
          updatePerformed
        });
        return;
      }
      if (enabled)
      {
        this.parent.updateCompleted(updatePerformed);
      }
      this.parent.Enabled = enabled;
    }

    private String getPadFilename(FileInfo file)
    {
      try
      {
        XDocument.Load(file.FullName);
      }
      catch
      {
        return "";
      }
      return "";
    }

    /// <summary>
    /// Compares pad file lists ignoring order: old ["b","a"] and new ["a","b"] both join to "a,b",
    /// so the result is false. Duplicates still count, so ["a","a"] versus ["a"] is reported as
    /// changed. Both files are parsed as FormProperties, so the new file must exist in the temp
    /// folder.
    /// </summary>
    private bool hasPadFilenameChanged(FileInfo oldFile, FileInfo newFile)
    {
      FormProperties oldProperties = new FormProperties(oldFile);
      FormProperties newProperties = new FormProperties(newFile);
      List<string> padfilesOld = oldProperties.getPadfiles();
      List<string> padfilesNew = newProperties.getPadfiles();
      padfilesOld.Sort();
      padfilesNew.Sort();
      return String.Join(",", padfilesOld) != String.Join(",", padfilesNew);
    }

    /// <summary>
    /// Runs on the download's pool thread after a successful transport. Partial forms and stale
    /// backups are handled once, after all entries are installed.
    /// </summary>
    private void updateFiles(List<LocalFileEntry> responseFiles)
    {
      foreach (LocalFileEntry localFileEntry in responseFiles)
      {
        string filename = Path.Combine(paddir.FullName, localFileEntry.getFilename());
        // An entry whose combined path resolves outside paddir, such as "..\x.xml", is skipped
        // without being installed.
        if (!isWithinDirectory(filename, paddir))
        {
          continue;
        }
        FileInfo fileInfo = new FileInfo(filename);
        FileInfo fileInfoNew = new FileInfo(Path.Combine(Path.GetTempPath(), localFileEntry.getLocalFilename()));
        // Both tables are new for each entry, and all saved forms in the inner loop share the same
        // key, so each replaced xml gets at most one backup copy.
        Hashtable htReplacementFile = new Hashtable();
        Hashtable htFormFile = new Hashtable();
        if (localFileEntry.getFilename().EndsWith(".xml") && fileInfo.Exists && hasPadFilenameChanged(fileInfo, fileInfoNew))
        {
          foreach (SaveFileProperties saveFileProperties in StartupUtils.loadSaveFiles(parent.getAppDir(), parent.getFormDir()))
          {
            string backupFilename = "";
            if (saveFileProperties.getFormfile().Equals(fileInfo.Name))
            {
              if (htReplacementFile.ContainsKey(fileInfo.Name))
              {
                backupFilename = (string)htReplacementFile[fileInfo.Name];
              }
              else
              {
                String formFname = fileInfo.Name;
                int pos = formFname.LastIndexOf('.');
                // For "order.xml" the backup becomes "order_<yyyyMMddTHHmmss>.bxml": the stamp is
                // inserted before the last dot, then ".xml" is swapped for ".bxml". The dot always
                // exists because the entry was checked to end with ".xml".
                string dateTimeStamp = "_" + DateTime.Now.ToString("yyyyMMddTHHmmss");
                backupFilename = formFname.Insert(pos, dateTimeStamp);
                backupFilename = backupFilename.Replace(".xml", ".bxml");
                htReplacementFile.Add(fileInfo.Name, backupFilename);
                string filenamebxml = Path.Combine(this.paddir.FullName, backupFilename);
                FileUtils.CopyFiles(fileInfo.ToString(), filenamebxml);
              }
              // The key is the saved form's file name and the value is the backup name;
              // replaceFormFile writes the value into that saved form's formfile element.
              htFormFile[saveFileProperties.getFilename()] = backupFilename;
            }
          }
        }
        // With an empty table, as for any non-xml entry, this does nothing.
        replaceFormFile(htFormFile, this.parent.getFormDir());

        // The existing target is removed first because FileInfo.MoveTo refuses to overwrite an
        // existing destination.
        if (fileInfo.Exists)
        {
          try
          {
            fileInfo.Delete();
          }
          catch
          {
            filename = filename + ".temp";
            File.Delete(filename);
            fileInfoNew.MoveTo(filename);
          }
        }
        // Rename downloaded file, into its subfolder of PAD where the archive had one
        fileInfo.Directory.Create();
        fileInfoNew.MoveTo(filename);
      }
      checkForNewPartials();
      checkOldFormFiles();
    }

    /// <summary>
    /// A separator is appended so that a base of "C:\pad" becomes "C:\pad\" and cannot match a
    /// sibling such as "C:\padold\x.xml". Both paths are fully resolved before the prefix test, and
    /// the comparison ignores case.
    /// </summary>
    private static bool isWithinDirectory(string path, DirectoryInfo dir)
    {
      string basePath = Path.GetFullPath(dir.FullName);
      if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
      {
        basePath += Path.DirectorySeparatorChar;
      }
      return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Converts each xml in the app's Partialforms folder into a saved form. Display and completed
    /// elements are added and saved back, the display name is computed from the form definition
    /// under the app's PAD folder, and the result is written to the forms folder before the partial
    /// file is deleted. The parent then reloads its saved forms, even when the folder is absent.
    /// </summary>
    private void checkForNewPartials()
    {
      DirectoryInfo partialformsdir = new DirectoryInfo(parent.getAppDir().FullName + Path.DirectorySeparatorChar + "Partialforms");

      //look for .xml files in the partial directory 
      if (partialformsdir.Exists)
      {
        foreach (String file in Directory.EnumerateFiles(partialformsdir.FullName, "*.xml"))
        {
          Console.WriteLine("Processing: " + file);
          var fullXml = new XmlDocument();
          fullXml.Load(file);

          //Make a quick form inserting the displayName element then Forms will convert it later
          XmlNode formNode = fullXml.SelectSingleNode("/form");
          XmlElement displayName = fullXml.CreateElement("display");
          displayName.InnerText = "TempDisplay";
          formNode.AppendChild(displayName);
          XmlElement completed = fullXml.CreateElement("completed");
          completed.InnerText = "false"; // this way Partial is still active...
          formNode.AppendChild(completed);
          // Saving here means the file at this path already holds the placeholder display and
          // completed elements when its path is passed to getDisplayName at 525.
          fullXml.Save(file);

          String formname = "";
          XmlNode nodeFormname = fullXml.SelectSingleNode("/form/formfile");
          if (nodeFormname != null)
          {
            formname = nodeFormname.InnerText;
          }
          var formProperties = new FormProperties(new FileInfo(parent.getAppDir().FullName + Path.DirectorySeparatorChar + "PAD" + Path.DirectorySeparatorChar + formname));
          string displayValue = "";
          if (formProperties.hasClientDisplay())
          {
            FileInfo fi = new FileInfo(file); // only used for filename attributes...
            SaveFileProperties saveFileProperties = new SaveFileProperties(parent.getAppDir(), fi);
            displayValue = PadDisplayFormat.getDisplayName(fullXml, formProperties.getClientDisplay(), saveFileProperties);

          }
          else
          {
            displayValue = PadDisplayFormat.getDisplayName(formProperties, file);
          }
          displayName.InnerText = displayValue; // insert this into the actual save file...
          // The milliseconds in the stamp keep the names of partials converted within the same
          // second apart.
          var outputFile = parent.getAppDir().FullName + Path.DirectorySeparatorChar + "forms" + Path.DirectorySeparatorChar + DateTime.Now.ToString("yyyyMMddTHHmmssfff") + ".xml";
          fullXml.Save(outputFile);

          File.Delete(file);
        }
      }
      // checkForUpdatesDelegate is used here only as a parameterless void delegate for marshalling
      // reloadSavedForms.
      this.Invoke(new checkForUpdatesDelegate(parent.reloadSavedForms), new object[] { });
    }

    /// <summary>
    /// Deletes each .bxml backup in paddir that no saved form names as its formfile; the saved
    /// forms are reloaded once for each backup checked.
    /// </summary>
    private void checkOldFormFiles()
    {
      String[] xmlForms = Directory.GetFiles(this.paddir.ToString(),"*.bxml");
      foreach (String formfile in xmlForms)
      {
        bool fileFound = false;
        FileInfo fi = new FileInfo(formfile);
        foreach (SaveFileProperties s in StartupUtils.loadSaveFiles(parent.getAppDir(), parent.getFormDir()))
        {
          if (s.getFormfile().Equals(fi.Name))
          {
            fileFound = true;
            break;
          }
        }
        if (!fileFound)
          fi.Delete();

      }
    }

    /// <summary>
    /// Writes each backup name into form/formfile of the saved form it is keyed by, in the form
    /// directory.
    /// </summary>
    private void replaceFormFile(Hashtable filenames, DirectoryInfo formdir)
    {
      foreach (DictionaryEntry dictionaryEntry in filenames)
      {
        string savedFilename = (string)dictionaryEntry.Key;
        string newFilename = (string)dictionaryEntry.Value;
        string pathname = Path.Combine(formdir.FullName, savedFilename);

        XDocument xDocument;
        try
        {
          xDocument = XDocument.Load(pathname);
        }
        catch
        {
          // An unreadable saved form is skipped; the remaining entries are still updated.
          continue;
        }
        
        xDocument.Element(Constants.xform).Element(Constants.xformfile).SetValue(newFilename);
        xDocument.Save(pathname);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// ControlBox is false, so the form has no close box; it ends only through closeForm.
    /// </summary>
    private void InitializeComponent()
    {
      this.label1 = new Label();
      this.progressBar1 = new ProgressBar();
      this.button_cancel = new Button();
      base.SuspendLayout();
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(14, 10);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(0, 15);
      this.label1.TabIndex = 0;
      this.progressBar1.Location = new System.Drawing.Point(14, 49);
      this.progressBar1.Name = "progressBar1";
      this.progressBar1.Size = new System.Drawing.Size(303, 27);
      this.progressBar1.TabIndex = 1;
      this.button_cancel.Location = new System.Drawing.Point(230, 82);
      this.button_cancel.Name = "button_cancel";
      this.button_cancel.Size = new System.Drawing.Size(87, 27);
      this.button_cancel.TabIndex = 2;
      this.button_cancel.Text = "Cancel";
      this.button_cancel.UseVisualStyleBackColor = true;
      this.button_cancel.Click += new EventHandler(this.button_cancel_Click);
      base.AutoScaleDimensions = new System.Drawing.SizeF(7f, 15f);
      base.AutoScaleMode = AutoScaleMode.Font;
      base.ClientSize = new System.Drawing.Size(331, 122);
      base.ControlBox = false;
      base.Controls.Add(this.button_cancel);
      base.Controls.Add(this.progressBar1);
      base.Controls.Add(this.label1);
      this.Font = new System.Drawing.Font("Calibri", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
      base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
      base.Name = "FileUpdateForm";
      base.ShowIcon = false;
      base.ShowInTaskbar = false;
      base.StartPosition = FormStartPosition.CenterParent;
      this.Text = "File Update";
      base.ResumeLayout(false);
      base.PerformLayout();
    }
  }
}
