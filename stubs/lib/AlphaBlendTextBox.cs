// Stand-in for the ZBobb AlphaBlendTextBox control (not served on NuGet): a TextBox that takes a
// transparent BackColor, as CustomTextBox and RepeatArea set one.
using System.Windows.Forms;

namespace ZBobb
{
    public class AlphaBlendTextBox : TextBox
    {
        public AlphaBlendTextBox()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }
    }
}
