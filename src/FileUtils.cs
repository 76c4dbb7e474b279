using System;
using System.Data.SqlTypes;
using System.IO;

using System.Security.Cryptography;

namespace DataManager
{
    internal class FileUtils
    {
        /// <summary>
        /// Deletes the destination first so the copy never fails on an existing file; a failed copy
        /// is swallowed, which can leave no destination file at all.
        /// </summary>
        internal static void CopyFiles(string sourcePath, string destinationPath)
        {
            File.Delete(destinationPath);
            try
            {
                File.Copy(sourcePath, destinationPath);
            }
            catch (Exception)
            {

                //ignore
            }
        }
    }
}
