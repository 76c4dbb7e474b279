/*
 * Prepares the application's local data folders and loads its form definitions and save files
 * while the splash screen is shown. The splash calls startup once, and startup runs doStartup on a
 * pool thread. doStartup resolves a base folder under the user's local application data, creates
 * the PAD, forms, Partialforms and Images subfolders when they are missing, reads the XML files in
 * PAD and forms, and hands the collected StartupInfo back through setInfo. Separately,
 * updateClientPreferences copies a server address from a settings file beside the executable into
 * the application settings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Web;
using System.Windows.Forms;
using System.Xml.Linq;
namespace DataManager
{
    public class StartupUtils
    {
        /// <summary>
        /// Runs doStartup on a thread-pool thread through the delegate's BeginInvoke, so the splash
        /// keeps fading and repainting while folders are made and files are read. An exception
        /// thrown in doStartup is shown, and the splash closes without a StartupInfo.
        /// </summary>
        public static void startup(SplashScreen splash)
        {
            startupDelegate w = new startupDelegate(doStartup);

            w.BeginInvoke(splash, result =>
            {
                try
                {
                    w.EndInvoke(result);
                }
                catch (Exception e)
                {
                    // Shown over the splash on its own thread, then the splash closes.
                    splash.Invoke(new MethodInvoker(() =>
                    {
                        MessageBox.Show(splash, e.Message, "Startup failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        splash.Close();
                    }));
                }
            }, null);
        }

        private static void doStartup(SplashScreen splash)
        {
            StartupInfo startupInfo = new StartupInfo();

            // Each SetStatus only stores text, and the splash picks it up on its next timer tick,
            // so a quick step may never be shown.
            splash.SetStatus("Get application directory");
            // The base folder must be resolved first, because every other folder below is built
            // from its full path.
            startupInfo.appdir = getAppDir();
            
            splash.SetStatus("Init metadata directory");
            startupInfo.paddir = getPadDir(startupInfo.appdir);
            
            splash.SetStatus("Init save directory");
            startupInfo.formdir = getFormDir(startupInfo.appdir);

            splash.SetStatus("Loading forms");
            startupInfo.partialdir = getPartialFormDir(startupInfo.appdir);
            
            splash.SetStatus("Loading Partial forms");   
            startupInfo.imagedir = getImageDir(startupInfo.appdir);
            
            splash.SetStatus("Loading Images");

            // Form definitions are read from the PAD folder, and save files from the forms folder.
            startupInfo.initialForms = loadFormFiles(startupInfo.paddir);
            
            splash.SetStatus("Loading save files");
            
            startupInfo.initialSaveFiles = loadSaveFiles(startupInfo.appdir, startupInfo.formdir);

            // Called last, because the splash starts fading out as soon as it sees a StartupInfo.
            // An exception before this point leaves none set, and startup's handler closes the
            // splash instead.
            splash.setInfo(startupInfo);
        }

        public static List<FormProperties> loadFormFiles(DirectoryInfo paddir)
        {
            List<FormProperties> forms = new List<FormProperties>();
            // Only the top level of the folder is searched, and an empty folder yields an empty
            // list. An exception from any FormProperties constructor ends the whole load and
            // reaches startup's handler.
            FileInfo[] files = paddir.GetFiles("*.xml");

            foreach (FileInfo file in files)
            {
                forms.Add(new FormProperties(file));
            }


            return forms;
        }

        public static List<SaveFileProperties> loadSaveFiles(DirectoryInfo appdir, DirectoryInfo formdir)
        {
            List<SaveFileProperties> saveFiles = new List<SaveFileProperties>();
            FileInfo[] files = formdir.GetFiles("*.xml");

            foreach (FileInfo file in files)
            {
                saveFiles.Add(new SaveFileProperties(appdir, file));
            }

            return saveFiles;
        }

        public static void updateClientPreferences()
        {
            // The file sits beside the executable, not in the local data folder, and it is parsed
            // as XML whatever its extension.
            string propPath = System.Windows.Forms.Application.StartupPath + Path.DirectorySeparatorChar + "settings.properties";
            FileInfo propFile = new FileInfo(propPath);
            if(propFile.Exists)
            {
            using (FileStream propStream = propFile.OpenRead())
            {
                // Any exception is swallowed, so a malformed file leaves the existing setting in
                // place.
                try
                {
                    XDocument definition = XDocument.Load(propStream);

                    // Only a root element named preferences with a serverUrl child is used. Any
                    // other layout leaves the setting unchanged.
                    if (definition.Element(XName.Get("preferences")) != null
                            && definition.Element(XName.Get("preferences")).Element(XName.Get("serverUrl")) != null)
                    {
                            string serverUrl = definition.Element(XName.Get("preferences")).Element(XName.Get("serverUrl")).Value;

                            if(serverUrl != null)
                            {
                                // The trimmed value is given a trailing slash, so ' base/path '
                                // becomes 'base/path/'.
                                if(!serverUrl.Trim().EndsWith("/"))
                                {
                                    serverUrl = serverUrl.Trim() + "/";
                                }
                             DataManager.Properties.Settings.Default.baseurl = serverUrl;
                             // Save persists the new base address in the user settings store.
                             DataManager.Properties.Settings.Default.Save();
                                  

                            }



                       }
                    }
                catch (Exception)
                {
                }
                }
            }
        }
        
        private static DirectoryInfo getAppDir()
        {
            // The base folder is the per-user local application data folder joined with the name
            // from getAppName.
            string appdir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            
            DirectoryInfo dir = new DirectoryInfo(appdir + Path.DirectorySeparatorChar + getAppName());
            validateDirectory("App home", dir);
            return dir;
        }
        
        private static DirectoryInfo getPadDir(DirectoryInfo appdir)
        {
            DirectoryInfo dir = new DirectoryInfo(appdir.FullName + Path.DirectorySeparatorChar + "PAD");
            validateDirectory("PAD", dir);
            return dir;
        }
        
        private static DirectoryInfo getFormDir(DirectoryInfo appdir)
        {
            DirectoryInfo dir = new DirectoryInfo(appdir.FullName + Path.DirectorySeparatorChar + "forms");
            validateDirectory("forms", dir);
            return dir;
        }

        private static DirectoryInfo getPartialFormDir(DirectoryInfo appdir)
        {
            DirectoryInfo dir = new DirectoryInfo(appdir.FullName + Path.DirectorySeparatorChar + "Partialforms");
            validateDirectory("Partialforms", dir);
            return dir;
        }

        private static DirectoryInfo getImageDir(DirectoryInfo appdir)
        {
            DirectoryInfo dir = new DirectoryInfo(appdir.FullName + Path.DirectorySeparatorChar + "Images");
            validateDirectory("Images", dir);
            return dir;
        }
        
        
        private static void validateDirectory(string name, DirectoryInfo directory)
        {
            // Create also makes any missing parent folders, so a fresh profile gets the base
            // folder and its subfolder in one call.
            if (!directory.Exists)
            {
                directory.Create();
            }
        }
        
        private static string getAppName()
        {
            // The assembly title is preferred. A missing or empty title falls back to the
            // executable's file name, so a CodeBase ending in /Tool.exe gives Tool.
            object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
            
            if (attributes.Length > 0)
            {
                AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                if (titleAttribute.Title != "")
                {
                    return titleAttribute.Title;
                }
            }
            return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
        }
        /// <summary>
        /// The delegate's BeginInvoke runs doStartup on a pool thread, and EndInvoke rethrows its
        /// exception inside startup's callback.
        /// </summary>
        private delegate void startupDelegate(SplashScreen splash);
    }
    
    /// <summary>
    /// The result of startup, filled step by step in doStartup and passed to the splash through
    /// setInfo, which later stores it in the splash's Tag.
    /// </summary>
    public class StartupInfo
    {
        public DirectoryInfo appdir { get; set; }
        public DirectoryInfo paddir { get; set; }
        public DirectoryInfo formdir { get; set; }
        public DirectoryInfo partialdir { get; set; }
        public DirectoryInfo imagedir { get; set; }
        public List<FormProperties> initialForms { get; set; }
        public List<SaveFileProperties> initialSaveFiles { get; set; }
    }
}
