using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32.SafeHandles;

namespace App.Validation;

/// <summary>
/// The kernel32 file calls the vault makes on open handles, and the protection of the vault key
/// at rest (DPAPI, bound to the account that runs the vault).
/// </summary>
internal static class VaultNative
{
    /// <summary>
    /// The two disposition structs serve the same call under different information classes. The
    /// extended form carries a flags word, the older form one byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FILE_DISPOSITION_INFORMATION_EX
    {
        public uint Flags;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FILE_DISPOSITION_INFORMATION
    {
        /// <summary>
        /// U1 marshals the flag as the single byte the native BOOLEAN field expects, not as the
        /// default 4-byte BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool DeleteFile;
    }

    /// <summary>
    /// Field order and widths must match the native layout exactly. The volume serial number and
    /// the two file index halves together identify a file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct BY_HANDLE_FILE_INFORMATION
    {
        public uint FileAttributes;
        public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
        public uint VolumeSerialNumber;
        public uint FileSizeHigh;
        public uint FileSizeLow;
        public uint NumberOfLinks;
        public uint FileIndexHigh;
        public uint FileIndexLow;
    }

    /// <summary>
    /// SetLastError lets Marshal.GetLastWin32Error read the cause after an invalid handle or a
    /// false return.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern SafeFileHandle CreateFileW(
        string fileName,
        uint desiredAccess,
        uint shareMode,
        IntPtr securityAttributes,
        uint creationDisposition,
        uint flagsAndAttributes,
        IntPtr templateFile);

    /// <summary>
    /// Two private declarations bind the same export with different struct types. The wrappers
    /// below take the struct by value and pass their copy by reference.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "SetFileInformationByHandle", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetFileInformationByHandleEx(
        SafeFileHandle file,
        int fileInformationClass,
        ref FILE_DISPOSITION_INFORMATION_EX information,
        uint bufferSize);

    [DllImport("kernel32.dll", EntryPoint = "SetFileInformationByHandle", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetFileInformationByHandleLegacy(
        SafeFileHandle file,
        int fileInformationClass,
        ref FILE_DISPOSITION_INFORMATION information,
        uint bufferSize);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool GetFileInformationByHandle(
        SafeFileHandle file,
        out BY_HANDLE_FILE_INFORMATION information);

    /// <summary>
    /// bufferSize must be the size of the struct passed, since the call reads that many bytes from
    /// it.
    /// </summary>
    internal static bool SetFileInformationByHandleEx(
        SafeFileHandle file,
        int fileInformationClass,
        FILE_DISPOSITION_INFORMATION_EX information,
        uint bufferSize)
    {
        return SetFileInformationByHandleEx(file, fileInformationClass, ref information, bufferSize);
    }

    internal static bool SetFileInformationByHandleLegacy(
        SafeFileHandle file,
        int fileInformationClass,
        FILE_DISPOSITION_INFORMATION information,
        uint bufferSize)
    {
        return SetFileInformationByHandleLegacy(file, fileInformationClass, ref information, bufferSize);
    }

    /// <summary>
    /// The key is only stored wrapped; the caller wipes both buffers when done.
    /// </summary>
    internal static byte[] WrapKey(byte[] key)
    {
        // With CurrentUser scope only the same account can unwrap the key; for any other account
        // Unprotect throws CryptographicException.
        return ProtectedData.Protect(key, null, DataProtectionScope.CurrentUser);
    }

    internal static byte[] UnwrapKey(byte[] wrappedKey)
    {
        return ProtectedData.Unprotect(wrappedKey, null, DataProtectionScope.CurrentUser);
    }
}
