/*
 * Computes MD5 hashes as lowercase hex strings and builds an XML inventory of a directory. The
 * inventory has one file element per matching file holding its name and hash, grouped by four file
 * patterns in a fixed order. Both update transports send this inventory to the server as their
 * payload.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace DataManager
{
    internal class MD5Util
    {
        /// <summary>
        /// Only the directory itself is searched, not its subfolders. An empty directory yields
        /// just the empty root element.
        /// </summary>
        public static string getDirectoryXml(DirectoryInfo paddir)
        {
            var newDoc = new XDocument();
            var files = new XElement(Constants.xfiles);
            newDoc.Add(files);
            includeFileType(paddir, files, "*.xml");
            includeFileType(paddir, files, "*.pad");
            includeFileType(paddir, files, "*.png");
            includeFileType(paddir, files, "*.autocomplete");

            return newDoc.ToString(SaveOptions.None);
        }

        public static string getMD5(FileInfo file)
        {
            var sb = new StringBuilder();
            using (var fileStream = file.OpenRead())
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(fileStream);
                for (int i = 0; i < hash.Length; i++)
                {
                    // Each byte becomes two lowercase hex digits, so the 16-byte hash gives a
                    // 32-character string.
                    sb.Append(hash[i].ToString("x2")); // hex format
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the text and gives the same 32-digit lowercase form as the
        /// file overload.
        /// </summary>
        public static string getMD5(string input)
        {
            var bytes = Encoding.UTF8.GetBytes(input);

            byte[] result;
            using (var provider = new MD5CryptoServiceProvider())
            {
                result = provider.ComputeHash(bytes);
            }

            var sb = new StringBuilder();
            foreach (var b in result)
            {
                sb.Append(b.ToString("x2").ToLower());
            }

            return sb.ToString();
        }

        private static void includeFileType(DirectoryInfo paddir, XElement element, string extension)
        {
            foreach (var file in paddir.GetFiles(extension))
            {
                var md5 = getMD5(file);
                var fileElement = new XElement(Constants.xfile, new XElement(Constants.xfilename, file.Name),
                    new XElement(Constants.xmd5, md5));
                element.Add(fileElement);
            }
        }
    }
}
