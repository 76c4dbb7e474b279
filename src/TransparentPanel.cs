/*
 * Panel whose window is created with the transparent extended style, which is added to the base
 * creation parameters each time they are read.
 */
using System.Windows.Forms;
namespace DataManager
{
    class TransparentPanel : Panel
    {
        public TransparentPanel() { }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams parameters = base.CreateParams;
                parameters.ExStyle |= 0x00000020; ////WS_EX_TRANSPARENT
                return parameters;
            }
        }
    }

}
