/*
 * Compares the running assembly's version with a version string fetched over HTTP, and prompts the
 * user when the two differ in a way that counts as outdated. A failed fetch yields an empty
 * string, which counts as up to date.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace DataManager
{
    internal static class VersionChecker
    {
        static string url = "http://download.vendor.example/matrix/tablet/windows/Matrix-Version.txt";

        static string currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public static Boolean checkLatestVersion()
        {
            string latest = getLatestVersion();
            // True means no update prompt is needed.
            return compareVersions(currentVersion, latest);
        }

        private static Boolean compareVersions(String v1, String v2)
        {
            // Equal strings, or an empty fetch result, count as current.
            if (v1.Equals(v2) || v2.Length < 1)
            {
                return true;
            }
            String[] v1Strings = v1.Split(new char[] { '.' });
            String[] v2Strings = v2.Split(new char[] { '.' });

            if (v1Strings.Length != v2Strings.Length)
            {
                return false;
            }

            for (int i = 0; i < v1Strings.Length; i++)
            {
                int k1 = Int32.Parse(v1Strings[i]);
                int k2 = Int32.Parse(v2Strings[i]);
                if (k1 != k2)
                {
                    return k1 > k2;
                }
            }
            return true;

        }

        public static String getLatestVersion()
        {
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create(url);
                // Both the connect limit and the read limit are five seconds, so an unreachable
                // server holds the caller for a bounded time.
                httpWebRequest.Timeout = 5000;
                httpWebRequest.ReadWriteTimeout = 5000;
                httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip;
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (Stream stream = httpWebResponse.GetResponseStream())
                    {
                        using (StreamReader streamReader = new StreamReader(stream))
                        {
                            return streamReader.ReadToEnd();
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                // Failures are written to the Windows Application event log and returned to the
                // caller as an empty string.
                using (EventLog eventLog = new EventLog("Application"))
                {
                    eventLog.Source = "MobileMatrixx";
                    eventLog.WriteEntry("Failed to check for latest version");
                    eventLog.WriteEntry("Exception: " + ex.ToString());
                }
                return "";
            }


        }

        public static void doVersionCheck()
        {
            if (!checkLatestVersion())
            {
                MessageBox.Show("There is an update available for the application, please download and install it.", "Update Available", MessageBoxButtons.OK);
            }
        }

    }
}
