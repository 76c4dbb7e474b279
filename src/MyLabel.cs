/*
 * Label for a user area that shrinks its font until its text fits the label, and turns the text
 * blue when even the last size tried does not fit.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DataManager
{
    internal class MyLabel : Label
    {
        public UserArea UserArea { get; }
        public LabelType LabelType { get; }

        public MyLabel(UserArea userArea, LabelType type)
        {
            this.UserArea = userArea;
            this.BackColor = Color.Transparent;
            this.LabelType = type;
            this.Margin = new Padding(0);
            this.Padding = new Padding(0, 0, 0, 0);
            this.AutoSize = false;
            TextAlign = ContentAlignment.MiddleLeft;
        }



        /// <summary>
        /// Starts at a point size equal to the label's height in pixels, so 20 for a 20-pixel
        /// label. It lowers the size by one while the measured text is wider or taller than the
        /// label, stopping at 5. Empty text leaves the font and color unchanged.
        /// </summary>
        public void recalculateFontSize()
        {
            if (Text.Length > 0)
            {
                var aspectPaddingX = 0;
                var aspectPaddingY = 0;
                var currentHeight = Height - aspectPaddingY;
                var currentWidth = Width - aspectPaddingX;
                var currentFontSize = (float)currentHeight;
                var currentFont = new Font("Segoe", currentFontSize);
                var currentStrSize = TextRenderer.MeasureText(Text, currentFont);
                while ((currentStrSize.Width > currentWidth || currentStrSize.Height > currentHeight) &&
                       (currentFontSize > 5))
                {
                    currentFontSize--;
                    currentFont.Dispose();
                    currentFont = new Font("Segoe", currentFontSize);
                    currentStrSize = TextRenderer.MeasureText(Text, currentFont);
                }
                currentFont.Dispose();

                // Blue marks text that overflows even at the final size.
                if (currentStrSize.Width > currentWidth || currentStrSize.Height > currentHeight)
                    ForeColor = Color.Blue;
                else
                    ForeColor = Color.Black;
                Font = new Font("Segoe", currentFontSize);
                Invalidate();
            }
        }
    }
}
