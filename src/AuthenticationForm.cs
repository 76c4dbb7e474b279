/*
 * Builds its controls in code and prefills the user name from the lastuser setting. Once shown, it
 * focuses the password box when a name is already there, and the name box otherwise. OK closes the
 * dialog through its DialogResult, and its Click handler first stores the name and password in
 * Tag; Cancel leaves Tag unset.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DataManager
{
    /// <summary>
    /// Sign-in dialog. The last user is filled in; with retry set it says that the last sign-in
    /// was refused. OK leaves an AuthenticationResult in Tag.
    /// </summary>
    public class AuthenticationForm : Form
    {
        private readonly TextBox textBoxUsername = new TextBox();
        private readonly TextBox textBoxPassword = new TextBox();

        public AuthenticationForm(bool retry)
        {
            Text = "Sign in";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 150);

            Label message = new Label { Location = new Point(10, 10), Size = new Size(280, 20) };
            message.Text = retry ? "Sign-in failed, please try again." : "Please sign in to the server.";
            message.ForeColor = retry ? Color.DarkRed : SystemColors.ControlText;
            Label labelUsername = new Label { Text = "User name", Location = new Point(10, 42), Size = new Size(80, 20) };
            Label labelPassword = new Label { Text = "Password", Location = new Point(10, 74), Size = new Size(80, 20) };
            textBoxUsername.Location = new Point(100, 40);
            textBoxUsername.Size = new Size(185, 20);
            textBoxUsername.Text = Properties.Settings.Default.lastuser;
            textBoxPassword.Location = new Point(100, 72);
            textBoxPassword.Size = new Size(185, 20);
            textBoxPassword.UseSystemPasswordChar = true;

            // A button's DialogResult closes the modal form after its Click handlers run, so Tag
            // is already set when ShowDialog returns OK.
            Button buttonOk = new Button { Text = "OK", Location = new Point(130, 110), DialogResult = DialogResult.OK };
            Button buttonCancel = new Button { Text = "Cancel", Location = new Point(210, 110), DialogResult = DialogResult.Cancel };
            buttonOk.Click += buttonOk_Click;
            // Pressing Enter acts as a click on OK, so it also fills Tag.
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            Controls.AddRange(new Control[] { message, labelUsername, labelPassword, textBoxUsername, textBoxPassword, buttonOk, buttonCancel });
            // Focus is set in Shown because a control cannot take focus before the form is
            // visible.
            Shown += (sender, e) => (textBoxUsername.Text.Length > 0 ? textBoxPassword : textBoxUsername).Focus();
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            // Only the name is trimmed; the password is kept exactly as typed.
            Tag = new AuthenticationResult(textBoxUsername.Text.Trim(), textBoxPassword.Text);
        }
    }
}
