using System.Reflection;

namespace DataManager
{
    internal class VersionUtil
    {
        /// <summary>
        /// Four-part major.minor.build.revision version of the executing assembly.
        /// </summary>
        public static string getAppVersion()
        {
            var assemblyName = Assembly.GetExecutingAssembly().GetName();
            return assemblyName.Version.ToString();
        }
    }
}
