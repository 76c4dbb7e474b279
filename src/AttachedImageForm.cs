/*
 * Keeps a private copy of the attachment paths and rebuilds the list box from that copy after
 * every add or remove, so list indexes always match the copy's indexes. Each selection change
 * loads the preview, and the previous preview image is disposed before the next one is set. Adding
 * copies the chosen files into the image directory and appends the copied paths. Removing drops
 * the selected entry. OK publishes the copy through Tag; Cancel only sets the result. Disposing
 * the form releases the last preview image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DataManager
{
    /// <summary>
    /// Modal dialog listing the pictures attached to a gallery area, by full path, with a preview
    /// of the selected one. It works on a copy of the list: on OK, Tag holds the new list; on
    /// Cancel the caller's list is untouched. Added files are copied into the image directory;
    /// removed ones are only dropped from the list, never deleted.
    /// </summary>
    public class AttachedImageForm : Form
    {
        private readonly List<string> files;

        private readonly DirectoryInfo imageDir;

        private ListBox listBox_files;

        private PictureBox pictureBox_preview;

        private Label label_count;

        private Button button_add;

        private Button button_remove;

        private Button button_ok;

        private Button button_cancel;

        public AttachedImageForm(List<string> files, DirectoryInfo imageDir)
        {
            // Edits stay in this copy until OK, so the caller's list never changes here; a null
            // list starts the dialog empty.
            this.files = files == null ? new List<string>() : new List<string>(files);
            this.imageDir = imageDir;
            InitializeComponent();
            // Selecting index 0 raises SelectedIndexChanged, which shows the first file's preview;
            // an empty list clears the preview and disables Remove instead.
            refreshList(0);
        }

        /// <summary>
        /// Fills the list from the copy and selects the given index, or the last entry when the
        /// index is past the end.
        /// </summary>
        private void refreshList(int selectIndex)
        {
            // Clearing and refilling between BeginUpdate and EndUpdate repaints the list once
            // rather than once per item.
            listBox_files.BeginUpdate();
            listBox_files.Items.Clear();
            foreach (string file in files)
            {
                listBox_files.Items.Add(file);
            }
            listBox_files.EndUpdate();
            if (files.Count > 0)
            {
                // The index is clamped into range: asking for 5 with 3 files selects 2, and asking
                // for -1 selects 0. Setting SelectedIndex raises SelectedIndexChanged, which loads
                // the preview.
                listBox_files.SelectedIndex = Math.Min(Math.Max(selectIndex, 0), files.Count - 1);
            }
            else
            {
                // With no entries nothing gets selected and no selection event shows a file, so
                // the old preview is cleared here.
                showPreview(null);
            }
            // One file reads "1 attachment"; any other count is plural, e.g. "0 attachments".
            label_count.Text = files.Count == 1 ? "1 attachment" : files.Count + " attachments";
            button_remove.Enabled = files.Count > 0;
        }

        /// <summary>
        /// The picture is read into memory and copied, so the file is not left locked. A missing
        /// or unreadable file shows nothing.
        /// </summary>
        private void showPreview(string file)
        {
            Image old = pictureBox_preview.Image;
            // The box is emptied before the old image is disposed, so it never holds a disposed
            // image.
            pictureBox_preview.Image = null;
            if (old != null)
            {
                old.Dispose();
            }
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return;
            }
            try
            {
                using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(file)))
                using (Image image = Image.FromStream(stream))
                {
                    // The new Bitmap copy does not depend on the stream, so it stays usable after
                    // both using blocks close the stream.
                    pictureBox_preview.Image = new Bitmap(image);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each chosen file is copied into the image directory under a time stamp plus its own
        /// extension, e.g. "20240131142505123.jpg"; a "_1", "_2" ... suffix keeps names unique.
        /// </summary>
        private void button_add_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Multiselect = true;
                dialog.Title = "Add pictures";
                dialog.Filter = "Images|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff|All files|*.*";
                if (!DialogResult.OK.Equals(dialog.ShowDialog(this)))
                {
                    return;
                }
                foreach (string source in dialog.FileNames)
                {
                    try
                    {
                        // Create does nothing when the directory already exists; calling it inside
                        // the try means a failure is reported for that file only.
                        imageDir.Create();
                        string stamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                        string extension = Path.GetExtension(source);
                        string target = Path.Combine(imageDir.FullName, stamp + extension);
                        // Files copied within the same millisecond share a stamp, so the second
                        // one becomes e.g. "20240131142505123_1.jpg".
                        for (int i = 1; File.Exists(target); i++)
                        {
                            target = Path.Combine(imageDir.FullName, stamp + "_" + i + extension);
                        }
                        // A failed copy is caught below, reported, and the loop goes on with the
                        // next file; the path is added only after the copy succeeds.
                        File.Copy(source, target);
                        files.Add(target);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, string.Format("Could not attach {0}:{1}{2}", source, Environment.NewLine, ex.Message),
                            "Add pictures", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            // This selects the last entry, which is the newest copied file when any copy
            // succeeded.
            refreshList(files.Count - 1);
        }

        private void button_remove_Click(object sender, EventArgs e)
        {
            int index = listBox_files.SelectedIndex;
            if (index >= 0 && index < files.Count)
            {
                files.RemoveAt(index);
                // Refreshing with the same index selects the entry that moved into the gap;
                // removing the last of 3 passes 2, which is clamped to 1.
                refreshList(index);
            }
        }

        private void listBox_files_SelectedIndexChanged(object sender, EventArgs e)
        {
            showPreview(listBox_files.SelectedItem as string);
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            // The caller reads this list from Tag after ShowDialog returns OK.
            this.Tag = files;
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void button_cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            // The preview image was created by showPreview, so the form disposes it along with
            // itself.
            if (disposing && pictureBox_preview != null && pictureBox_preview.Image != null)
            {
                pictureBox_preview.Image.Dispose();
                pictureBox_preview.Image = null;
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.listBox_files = new ListBox();
            this.pictureBox_preview = new PictureBox();
            this.label_count = new Label();
            this.button_add = new Button();
            this.button_remove = new Button();
            this.button_ok = new Button();
            this.button_cancel = new Button();
            base.SuspendLayout();
            this.listBox_files.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.listBox_files.HorizontalScrollbar = true;
            this.listBox_files.IntegralHeight = false;
            this.listBox_files.Location = new Point(12, 12);
            this.listBox_files.Name = "listBox_files";
            this.listBox_files.Size = new Size(300, 300);
            this.listBox_files.TabIndex = 0;
            this.listBox_files.SelectedIndexChanged += new EventHandler(this.listBox_files_SelectedIndexChanged);
            this.pictureBox_preview.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pictureBox_preview.BorderStyle = BorderStyle.FixedSingle;
            this.pictureBox_preview.Location = new Point(324, 12);
            this.pictureBox_preview.Name = "pictureBox_preview";
            this.pictureBox_preview.Size = new Size(300, 300);
            this.pictureBox_preview.SizeMode = PictureBoxSizeMode.Zoom;
            this.label_count.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label_count.AutoSize = true;
            this.label_count.Location = new Point(12, 330);
            this.label_count.Name = "label_count";
            this.button_add.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.button_add.Location = new Point(120, 324);
            this.button_add.Name = "button_add";
            this.button_add.Size = new Size(84, 28);
            this.button_add.TabIndex = 1;
            this.button_add.Text = "Add...";
            this.button_add.UseVisualStyleBackColor = true;
            this.button_add.Click += new EventHandler(this.button_add_Click);
            this.button_remove.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.button_remove.Location = new Point(210, 324);
            this.button_remove.Name = "button_remove";
            this.button_remove.Size = new Size(84, 28);
            this.button_remove.TabIndex = 2;
            this.button_remove.Text = "Remove";
            this.button_remove.UseVisualStyleBackColor = true;
            this.button_remove.Click += new EventHandler(this.button_remove_Click);
            this.button_ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button_ok.Location = new Point(450, 324);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new Size(84, 28);
            this.button_ok.TabIndex = 3;
            this.button_ok.Text = "OK";
            this.button_ok.UseVisualStyleBackColor = true;
            this.button_ok.Click += new EventHandler(this.button_ok_Click);
            this.button_cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button_cancel.Location = new Point(540, 324);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new Size(84, 28);
            this.button_cancel.TabIndex = 4;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.UseVisualStyleBackColor = true;
            this.button_cancel.Click += new EventHandler(this.button_cancel_Click);
            base.ClientSize = new Size(636, 364);
            base.Controls.Add(this.listBox_files);
            base.Controls.Add(this.pictureBox_preview);
            base.Controls.Add(this.label_count);
            base.Controls.Add(this.button_add);
            base.Controls.Add(this.button_remove);
            base.Controls.Add(this.button_ok);
            base.Controls.Add(this.button_cancel);
            base.CancelButton = this.button_cancel;
            base.MinimizeBox = false;
            base.MinimumSize = new Size(520, 260);
            base.Name = "AttachedImageForm";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Attached Pictures";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
