using System.Windows.Forms;

namespace DataManager
{
    /// <summary>
    /// A panel that handwriting is drawn on; its Tag is the HandwritingEntry. Double buffered so
    /// strokes do not flicker while drawn.
    /// </summary>
    public class DrawPanel : Panel
    {
        public DrawPanel()
        {
            DoubleBuffered = true;
        }
    }
}
