using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace DataManager
{
    /// <summary>
    /// One saved form in the forms folder: its display name, whether it is completed and the form
    /// definition it was filled from. The page instances are filled by the window that shows it.
    /// </summary>
    public class SaveFileProperties
    {
        private readonly FileInfo file;
        private readonly string display = string.Empty;
        private readonly string formfile = string.Empty;
        private readonly bool completed;
        private readonly List<PageInstance> pageInstances = new List<PageInstance>();

        /// <summary>
        /// A file that does not exist yet, or cannot be read, gives an empty display name and form
        /// file and is not completed.
        /// </summary>
        public SaveFileProperties(DirectoryInfo appdir, FileInfo file)
        {
            this.file = file;
            if (!file.Exists)
            {
                return;
            }
            try
            {
                XElement form = XDocument.Load(file.FullName).Element(Constants.xform);
                display = (string)form.Element(Constants.xdisplay) ?? string.Empty;
                formfile = (string)form.Element(Constants.xformfile) ?? string.Empty;
                completed = "true".Equals((string)form.Element(Constants.xcompleted));
            }
            catch (System.Exception)
            {
            }
        }

        public string getDisplay()
        {
            return display;
        }

        public bool getCompleted()
        {
            return completed;
        }

        /// <summary>
        /// The full path of the saved form.
        /// </summary>
        public string getFilename()
        {
            return file.FullName;
        }

        public string getFormfile()
        {
            return formfile;
        }

        public List<PageInstance> getPageInstances()
        {
            return pageInstances;
        }

        public override string ToString()
        {
            return display.Length > 0 ? display : file.Name;
        }
    }
}
