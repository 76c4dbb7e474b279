using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DataManager
{
    public class PadForm : Form
    {
        public Graphics fontSizeGraphics;

        public PadForm(StartupInfo startupInfo, FormProperties formProperties, SaveFileProperties saveFileProperties)
        {
            fontSizeGraphics = CreateGraphics();
        }

        public Control findControl(string controlname)
        {
            return null;
        }

        public static List<string> createFilteredResults(List<AutoCompleteSearchItem> values, IDictionary<string, UserArea> userAreas, string text)
        {
            return new List<string>();
        }
    }
}
