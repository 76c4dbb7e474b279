/*
 * Holds the settings shown in a property grid and tracks whether the user changed any of them. The
 * constructor seeds the server URL and last user from the saved application settings. The setters
 * for those two values raise a shared dirty flag, which Dirty exposes. The version string comes
 * from the running assembly.
 */
using System;
using System.ComponentModel; //CategoryAttribute, DefaultValueAttribute and DescriptionAttribute are here.

namespace DataManager 
{
    //DefaultProperty attribute
    //helps with formatting in the Property Grid. 
    [DefaultPropertyAttribute("BaseUrlCode")]
    public class AppSettings
    {
        /// <summary>
        /// Only the BaseUrlCode and LastUser setters set this, and nothing in this class clears it.
        /// </summary>
        private bool dirty = false;

        private string baseURLCode = string.Empty;
        [CategoryAttribute("Server Settings"),
        DefaultValueAttribute("http://"),
        DescriptionAttribute("Server base URL Code. Please contact Contoso for this setting.")]
        public string BaseUrlCode
        {
            set
            {
                if (!value.Equals(this.baseURLCode))
                {
                    this.baseURLCode = value;
                    dirty = true;
                }
            }
            get { return this.baseURLCode; }
        }

        private string lastUser = string.Empty;
        [CategoryAttribute("Server Settings"),
        DefaultValueAttribute(""),
        DescriptionAttribute("Previous user interacting with the server. Updated each time a form is sent.")]
        public string LastUser
        {
            set
            {
                if (!value.Equals(this.lastUser))
                {
                    this.lastUser = value;
                    dirty = true;
                }
            }
            get { return this.lastUser; }
        }

        private string appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        [CategoryAttribute("Version"),
        DefaultValueAttribute("1.0"),
        ReadOnlyAttribute(true),
        DescriptionAttribute("Contoso Data Manager version.")]
        public string AppVersion
        {
            get { return this.appVersion; }
            // This setter doesn't touch dirty, so a version change alone doesn't show in Dirty.
            set { appVersion = value; }
        }

        [BrowsableAttribute(false)]
        public bool Dirty
        {
            get { return this.dirty; }
        }

        /// <summary>
        /// Assigns the fields directly rather than through the setters, so a freshly loaded object
        /// reports Dirty as false.
        /// </summary>
        public AppSettings()
        {
            this.baseURLCode = Properties.Settings.Default.baseurl;
            this.lastUser = Properties.Settings.Default.lastuser;
        }
    }
}
