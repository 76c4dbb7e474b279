/*
 * Text box whose font is fitted to the scaled user area it is tagged with, where area sizes are
 * scaled by the width of the control's grandparent. When the text changes, the font is refitted to
 * the real text, except for areas in "multi" mode. redoFontSize refits to a four-space sample and
 * caps "multi" areas at 14. Measuring uses the parent PadForm's shared Graphics when one was
 * given, and otherwise a Graphics created for each call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZBobb;

namespace DataManager
{
    public class CustomTextBox : AlphaBlendTextBox
    {

        public int origHeight;
        public int origWidth;
        public int numLines;
        public string type;
        public string mField;

        public CustomTextBox()
        {
            this.BorderStyle = BorderStyle.None;
        }

        private PadForm myForm;

        public CustomTextBox(PadForm parentForm) : this()
        {
            myForm = parentForm;
        }

        /// <summary>
        /// Tab and Shift+Tab count as input keys, so they reach this control instead of moving
        /// focus to the next control.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Tab) return true;
            if (keyData == (Keys.Shift | Keys.Tab)) { return true; }
            return base.IsInputKey(keyData);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            string val = this.Text;
            ControlTag ct = (ControlTag)this.Tag;
            if (ct != null)
            {
                UserArea ua = ct.UserArea;
                // Multi-mode areas keep their font when the text changes; only redoFontSize sizes
                // them.
                if (ua.getMMode() != "multi")
                {
                    int userWidth = this.Parent.Parent.Width;
                    int height = ua.getHeight(userWidth);
                    int width = ua.getWidth(userWidth);
                    var fSize = getFontSize(val, width, height, this.Font);
                    this.Font = new Font("Segoe", fSize);
                }
            }
            base.OnTextChanged(e);
            this.Invalidate();
        }

        public void redoFontSize()
        {
            string val = "    ";
            ControlTag ct = (ControlTag)this.Tag;
            if (ct != null)
            {
                UserArea ua = ct.UserArea;
                int userWidth = this.Parent.Parent.Width;
                int height = ua.getHeight(userWidth);
                int width = ua.getWidth(userWidth);
                var fSize = getFontSize(val, width, height, this.Font);
                if (ua.getMMode() == "multi")
                    fSize = Math.Min(14, fSize);
                this.Font = new Font("Segoe", fSize);
            }
        }

        /// <summary>
        /// Starts at currentHeight / 1.5, truncated, so 30 gives 20, then lowers one point at a
        /// time until the text fits both sizes or the size reaches 5. The loop never goes below 5,
        /// so the text can still overflow at the returned size, which is always a whole number.
        /// </summary>
        public float getFontSize(string text, int currentWidth, int currentHeight, Font currentFont)
        {
            Graphics g = null;
            if (myForm != null)
                g = myForm.fontSizeGraphics;
            else
                g = CreateGraphics();

            var currentFontSize = (int)(currentHeight / 1.5);
            currentFont = new Font("Segoe", currentFontSize);
            var currentStrSize = g.MeasureString(text, currentFont);
            while ((currentStrSize.Width > currentWidth || currentStrSize.Height > currentHeight) && (currentFontSize > 5))
            {
                currentFontSize--;
                currentFont.Dispose();
                currentFont = new Font("Segoe", currentFontSize);
                currentStrSize = g.MeasureString(text, currentFont);
            }
            currentFont.Dispose();
            // Only a Graphics made here is released; the form's shared one stays.
            if (myForm == null)
                g.Dispose();

            return currentFontSize;
        }


    }
}
