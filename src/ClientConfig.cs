using System;
using System.Data.SqlTypes;

using System.Security.Cryptography;



namespace DataManager
{
    class ClientConfig
    {
        public static String ClientName = "Matrix"; // default value if not set in code

        public static String ClientResourcePrefix = ""; // a override if exists; e.g. "test"

      
        public static String ClientCode = ""; // default value if not set in code

        
        public static String AppName = "Mobile Matrix"; // default value if not set in code


        /// <summary>
        /// Looks up a resource by name, trying the client-prefixed name first, then the plain name,
        /// then the second resource set; returns null if none has it.
        /// </summary>
        public static object getResource(string name)
        {
            object o = null;
            // With an empty prefix the prefixed lookup is skipped, so only the plain names are
            // searched.
            if (ClientResourcePrefix.Length > 0)
            {
                // For prefix "test" and name "logo" this asks for "test_logo".
                o = Properties.Resources.ResourceManager.GetObject(ClientResourcePrefix + "_" + name);
            }

            if (o == null)
            {
                o = Properties.Resources.ResourceManager.GetObject(name);
            }

            if (o == null)
            {
                o = Resources.Resource1.ResourceManager.GetObject(name);
            }
            return o;
        }


    }
}
