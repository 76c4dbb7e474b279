/*
 * Shows a small progress dialog while a list of saved form files is sent to a server one at a
 * time. Once the dialog is shown, send runs on a pool thread and marshals each progress update to
 * the UI thread with Invoke. At the end it stores the list of server replies in Tag and closes the
 * dialog through the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DataManager { 
    public class TransportProgressForm : Form
    {
        private readonly DirectoryInfo appdir;
        private readonly List<string> forms;
        private readonly AuthenticationResult auth;
        private readonly string url;

        public TransportProgressForm(DirectoryInfo appdir, List<string> forms, string url, AuthenticationResult auth)
        {
            InitializeComponent();
            this.appdir = appdir;
            this.forms = forms;
            this.url = url;
            this.auth = auth;
            this.progressBar1.Minimum = 0;
            // The bar takes one step per file path, including files skipped as incomplete, so it
            // reaches its end when the last file is announced.
            this.progressBar1.Maximum = forms.Count;
            this.progressBar1.Step = 1;

        }

        private void TransportProgressForm_Shown(Object sender, EventArgs e)
        {
            // Started from Shown rather than from the constructor, so that Invoke has a window
            // handle to marshal to.
            new transporterWorkerDelegate(send).BeginInvoke(null, null);
        }

        private delegate void updateUIDelegate(String filename);
        private delegate void completedDelegate();

        private void send()
        {
            FormTransport transport = new FormTransport(this.auth);
            List<TransportResponse> replies = new List<TransportResponse>();
            try
            {
                foreach (string file in forms)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    SaveFileProperties sfp = new SaveFileProperties(appdir, fileInfo);
                    // Invoke blocks until the UI thread has stepped the bar and set the label.
                    this.Invoke(new updateUIDelegate(updateUI), new object[] { string.Format("Sending: {0}", sfp.getDisplay()) });
                    // Files not marked completed are announced and counted but are neither sent
                    // nor deleted.
                    if (sfp.getCompleted())
                    {
                        TransportResponse response = transport.submit(sfp);
                        replies.Add(response);
                        // A reply that forbids continuing stops the run; its file is kept and the
                        // remaining files are not tried.
                        if (!response.canContinue())
                        {
                            break;
                        }
                        if (System.Net.HttpStatusCode.OK.Equals(response.getCode()))
                        {
                            // Only an OK reply removes the local file, and any other code keeps it
                            // for a later run.
                            fileInfo.Delete();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A form that cannot be read or sent stops the run and is reported as not sent.
                replies.Add(new TransportResponse(null, System.Net.HttpStatusCode.BadRequest, e.Message));
            }
            finally
            {
                // Set in finally so the replies gathered so far are returned with it.
                this.Tag = replies;
                this.Invoke(new completedDelegate(completed), new object[] { });
            }

        }

        private delegate void transporterWorkerDelegate();

        private void completed()
        {
            this.Close();
        }


        private void updateUI(String value)
        {
            this.progressBar1.PerformStep();
            this.label1.Text = value;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(5, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 15);
            this.label1.TabIndex = 0;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(11, 49);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(263, 26);
            this.progressBar1.TabIndex = 1;
            // 
            // TransportProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 105);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TransportProgressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = ClientConfig.AppName;
            this.Shown += new System.EventHandler(this.TransportProgressForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar progressBar1;

    }
}
