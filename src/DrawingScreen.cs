using System.Windows.Forms;
using System.Xml.Linq;

namespace DataManager
{
    public class DrawingScreen : Form
    {
        public DrawingScreen(XElement draw, ControlTag controlTag, string image, string appdir, string name)
        {
        }
    }
}
