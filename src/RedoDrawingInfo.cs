/*
 * Holds a panel together with a handwriting stroke.
 */
using System.Windows.Forms;

namespace DataManager
{
    internal class RedoDrawingInfo
    {
        public Panel Panel { get; set; }

        public HandwritingStroke Stroke { get; set; }
    }
}
