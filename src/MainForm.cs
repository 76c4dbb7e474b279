/*
 * Shows the enabled form definitions and the saved forms side by side, and runs everything done
 * with them from the buttons and double-clicks. Opening a definition or a saved form runs PadForm
 * as a modal dialog and then reads the saved forms from disk again, so the list shows whatever the
 * dialog wrote. An update check hands the definitions directory or the partial directory to
 * FileUpdateForm, and updateCompleted reloads both lists when an update was applied. Sending asks
 * for sign-in, runs the transport dialog over every saved file and sums up the replies in one
 * message. If any reply is Unauthorized, it starts over with a new sign-in.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace DataManager
{
    /// <summary>
    /// The main window: the enabled form definitions on the left, the saved forms on the right,
    /// and the buttons that open, send and update them.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Holds the directories and the lists read at startup: paddir holds the form definitions,
        /// formdir the saved forms, and partialdir the target of a partial update.
        /// </summary>
        private readonly StartupInfo startupInfo;
        private readonly ListBox listBoxForms = new ListBox();
        private readonly ListView listViewSaved = new ListView();

        public MainForm(StartupInfo startupInfo)
        {
            this.startupInfo = startupInfo;
            Text = ClientConfig.AppName;
            ClientSize = new Size(760, 480);
            StartPosition = FormStartPosition.CenterScreen;

            Label labelForms = new Label { Text = "Forms", Location = new Point(10, 10), AutoSize = true };
            listBoxForms.Location = new Point(10, 30);
            listBoxForms.Size = new Size(280, 390);
            listBoxForms.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            // A double-click on a definition does the same as the New form button.
            listBoxForms.DoubleClick += (sender, e) => openNewForm();

            Label labelSaved = new Label { Text = "Saved forms", Location = new Point(300, 10), AutoSize = true };
            listViewSaved.Location = new Point(300, 30);
            listViewSaved.Size = new Size(450, 390);
            listViewSaved.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listViewSaved.View = View.Details;
            listViewSaved.FullRowSelect = true;
            listViewSaved.MultiSelect = false;
            listViewSaved.Columns.Add("Name", 330);
            listViewSaved.Columns.Add("Completed", 100);
            // A double-click on a saved row does the same as the Open button.
            listViewSaved.DoubleClick += (sender, e) => openSavedForm();

            FlowLayoutPanel buttons = new FlowLayoutPanel { Location = new Point(10, 430), Size = new Size(740, 40) };
            buttons.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            addButton(buttons, "New form", (sender, e) => openNewForm());
            addButton(buttons, "Open", (sender, e) => openSavedForm());
            addButton(buttons, "Send", (sender, e) => sendForms(false));
            // Both buttons pass manualUpdate true. The second value picks a full check (0) or a
            // partial check (1), and checkForUpdates turns that into a choice of directory.
            addButton(buttons, "Check for updates", (sender, e) => checkForUpdates(true, 0));
            addButton(buttons, "Partial update", (sender, e) => checkForUpdates(true, 1));

            Controls.AddRange(new Control[] { labelForms, listBoxForms, labelSaved, listViewSaved, buttons });

            // The first lists come from the startup scan, so building the window reads nothing
            // from disk.
            showForms(startupInfo.initialForms);
            showSavedForms(startupInfo.initialSaveFiles);
            // The automatic check waits until the window is on screen and passes manualUpdate
            // false, which tells it apart from the button-driven checks.
            Shown += (sender, e) => checkForUpdates(false, 0);
        }

        private static void addButton(FlowLayoutPanel panel, string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            panel.Controls.Add(button);
        }

        public DirectoryInfo getAppDir()
        {
            return startupInfo.appdir;
        }

        public DirectoryInfo getFormDir()
        {
            return startupInfo.formdir;
        }

        /// <summary>
        /// Scans appdir and formdir again and replaces every row, so rows for files that were
        /// deleted or added since the last scan are dropped or shown.
        /// </summary>
        public void reloadSavedForms()
        {
            showSavedForms(StartupUtils.loadSaveFiles(startupInfo.appdir, startupInfo.formdir));
        }

        /// <summary>
        /// Called when an update check ends; after an update the form definitions and the saved
        /// forms are read again.
        /// </summary>
        public void updateCompleted(bool updatePerformed)
        {
            // When no update was applied, both lists are kept as they are.
            if (updatePerformed)
            {
                showForms(StartupUtils.loadFormFiles(startupInfo.paddir));
                reloadSavedForms();
            }
        }

        /// <summary>
        /// Clears the list and adds only the definitions whose getEnabled is true. The items are
        /// the FormProperties objects themselves, shown by their ToString, so openNewForm can cast
        /// SelectedItem straight back.
        /// </summary>
        private void showForms(List<FormProperties> forms)
        {
            listBoxForms.Items.Clear();
            foreach (FormProperties form in forms)
            {
                if (form.getEnabled())
                {
                    listBoxForms.Items.Add(form);
                }
            }
        }

        private void showSavedForms(List<SaveFileProperties> saveFiles)
        {
            listViewSaved.Items.Clear();
            foreach (SaveFileProperties saveFile in saveFiles)
            {
                // The first column uses the save file's ToString, and the second shows Yes or No
                // from its completed flag.
                ListViewItem item = new ListViewItem(new string[] { saveFile.ToString(), saveFile.getCompleted() ? "Yes" : "No" });
                // Tag keeps the SaveFileProperties so openSavedForm can get the object back from
                // the selected row.
                item.Tag = saveFile;
                listViewSaved.Items.Add(item);
            }
        }

        private void checkForUpdates(bool manualUpdate, int checkForUpdate)
        {
            // A partial check compares, downloads into and imports from Partialforms, not PAD.
            DirectoryInfo updateDir = checkForUpdate == 1 ? startupInfo.partialdir : startupInfo.paddir;
            // The update form gets this window along with the directory and both flags.
            new FileUpdateForm(this, updateDir, manualUpdate, checkForUpdate).checkForUpdates();
        }

        private void openNewForm()
        {
            // With nothing selected the cast gives null and the click does nothing.
            FormProperties formProperties = listBoxForms.SelectedItem as FormProperties;
            if (formProperties != null)
            {
                showPadForm(formProperties, null);
            }
        }

        private void openSavedForm()
        {
            if (listViewSaved.SelectedItems.Count == 0)
            {
                return;
            }
            // MultiSelect is off, so index 0 is the only selected row.
            SaveFileProperties saveFile = (SaveFileProperties)listViewSaved.SelectedItems[0].Tag;
            // The definition a saved form names is looked up in paddir, not in the directory where
            // the saved form lies.
            FileInfo formFile = new FileInfo(Path.Combine(startupInfo.paddir.FullName, saveFile.getFormfile()));
            // An empty definition name, or a definition no longer in paddir, shows a message
            // naming it instead of opening the form.
            if (saveFile.getFormfile().Length == 0 || !formFile.Exists)
            {
                MessageBox.Show(string.Format("The form definition {0} of this form is missing.", saveFile.getFormfile()), Text);
                return;
            }
            showPadForm(new FormProperties(formFile), saveFile);
        }

        /// <summary>
        /// Used for new and saved forms alike: a null saveFile makes PadForm start a new one.
        /// </summary>
        private void showPadForm(FormProperties formProperties, SaveFileProperties saveFile)
        {
            // The dialog is modal and disposed when it closes. The saved list is read again
            // afterwards whether or not anything was saved.
            using (PadForm padForm = new PadForm(startupInfo, formProperties, saveFile))
            {
                padForm.ShowDialog(this);
            }
            reloadSavedForms();
        }

        /// <summary>
        /// Sends the completed saved forms after sign-in, then reports what the server answered;
        /// a refused sign-in asks again.
        /// </summary>
        private void sendForms(bool retry)
        {
            // Collects the file name of every saved form found on disk at this moment, before
            // sign-in.
            List<string> forms = new List<string>();
            foreach (SaveFileProperties saveFile in StartupUtils.loadSaveFiles(startupInfo.appdir, startupInfo.formdir))
            {
                forms.Add(saveFile.getFilename());
            }
            // The retry flag is passed on to the dialog, so a sign-in asked for after an
            // Unauthorized reply is opened with true.
            AuthenticationForm authenticationForm = new AuthenticationForm(retry);
            // Any result other than OK ends the send with nothing sent and no report.
            if (!DialogResult.OK.Equals(authenticationForm.ShowDialog(this)))
            {
                return;
            }
            // The dialog hands back its AuthenticationResult through Tag.
            AuthenticationResult auth = (AuthenticationResult)authenticationForm.Tag;
            // The signed-in user name is stored in the settings and saved at once, before anything
            // is sent.
            Properties.Settings.Default.lastuser = auth.getUsername();
            Properties.Settings.Default.Save();

            List<TransportResponse> replies;
            // The transport dialog gets appdir, the file list, the base URL from the settings and
            // the sign-in result.
            using (TransportProgressForm progress = new TransportProgressForm(startupInfo.appdir, forms, Properties.Settings.Default.baseurl, auth))
            {
                progress.ShowDialog(this);
                // A dialog that leaves Tag null yields an empty list, and the report then reads "0
                // forms sent." with the information icon.
                replies = (List<TransportResponse>)progress.Tag ?? new List<TransportResponse>();
            }
            // The saved list is read again as soon as the transport dialog closes, before the
            // replies are looked at.
            reloadSavedForms();

            int sent = 0;
            StringBuilder report = new StringBuilder();
            foreach (TransportResponse reply in replies)
            {
                // One Unauthorized reply is enough to drop this whole report and call sendForms
                // again with retry true. That run rescans the saved files, signs in again and
                // sends them all. The chain stops when the user cancels sign-in or no reply is
                // Unauthorized.
                if (HttpStatusCode.Unauthorized.Equals(reply.getCode()))
                {
                    sendForms(true);
                    return;
                }
                // Only replies with the OK status count as sent. Every other code adds a line to
                // the report.
                if (HttpStatusCode.OK.Equals(reply.getCode()))
                {
                    sent++;
                }
                else
                {
                    // Each failure line gives the reply's display text, the numeric status code
                    // and the server message, for example "name: 500 message".
                    report.AppendLine(string.Format("{0}: {1} {2}", reply.getDisplay(), (int)reply.getCode(), reply.getMessage()));
                }
            }
            // The count line goes in front of the failure lines once they are all known. For
            // example, 1 gives "1 form sent." and 3 gives "3 forms sent.".
            report.Insert(0, string.Format("{0} form{1} sent.{2}", sent, sent == 1 ? "" : "s", Environment.NewLine));
            // The information icon is shown only when every reply was OK, including when there
            // were no replies at all; otherwise the warning icon is shown.
            MessageBox.Show(this, report.ToString(), "Send", MessageBoxButtons.OK, sent == replies.Count ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        }
    }
}
