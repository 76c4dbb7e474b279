namespace DataManager
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The dwFlags of MoveFileEx; nothing calls MoveFileEx, so no flag is named.
    /// </summary>
    [System.Flags]
    internal enum MoveFileFlags
    {
    }

    internal static class NativeMethods
    {

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report the reason when the function returns
        /// false.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool MoveFileEx(string lpExistingFileName, string
            lpNewFileName, MoveFileFlags dwFlags);
    }
}
