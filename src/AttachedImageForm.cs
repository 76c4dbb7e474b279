using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace DataManager
{
    public class AttachedImageForm : Form
    {
        public AttachedImageForm(List<string> files, DirectoryInfo imageDir)
        {
        }
    }
}
