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
        /// throws, so the caller does not go on as if the copy existed.
        /// </summary>
        internal static void CopyFiles(string sourcePath, string destinationPath)
        {
            File.Delete(destinationPath);
            File.Copy(sourcePath, destinationPath);
        }
    }
}
