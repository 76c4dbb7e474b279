using System;
using System.Drawing;
using System.Windows.Forms;

namespace DataManager
{
    /// <summary>
    /// For delete image functionality.
    /// </summary>
    public class CustomGalleryBox : Panel
    {
        /// <summary>
        /// For delete image functionality.
        /// </summary>
        public Button btn = new Button();

        /// <summary>
        /// Image shown in the box
        /// </summary>
        public PictureBox img = new PictureBox();

        /// <summary>
        /// For delete image functionality.
        /// </summary>
        public CustomGalleryBox()
        {
            // The close button and picture are transparent so the panel's background shows through
            // them.
            ForeColor = Color.Black;
            btn.BackColor = Color.Transparent;
            img.BackColor = Color.Transparent;
            // A flat style with a zero border lets the button show only its image or text.
            btn.FlatAppearance.BorderSize = 0;
            btn.FlatStyle = FlatStyle.Flat;
            btn.MouseHover += btnClose_MouseHover;
        }

        private void btnClose_MouseHover(object sender, EventArgs e)
        {
            // ignored
        }
    }
}
