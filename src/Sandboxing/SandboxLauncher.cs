/*
 * Starts a child process under a reduced token and reports whether the current process runs above
 * a given integrity level, using Win32 token and process APIs. StartLowIntegrityProcess opens the
 * current process token and derives a reduced primary token, first with CreateRestrictedToken and,
 * if that fails, through a Safer level. It then writes a mandatory integrity label into that token
 * and passes it to StartWithToken, which builds a quoted command line and launches the process.
 * All native handles and buffers are released in using or finally blocks, so every exception path
 * frees them as well.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Resources.Text;

namespace Sandboxing
{
    internal static class SandboxLauncher
    {
        /// <summary>
        /// Token access rights requested together in StartLowIntegrityProcess: the duplicate and
        /// derive calls need duplicate and query access, and the derived token must be usable as a
        /// primary token whose default settings and session can be adjusted.
        /// </summary>
        private const uint TokenAssignPrimary = 0x0001u;
        private const uint TokenDuplicate = 0x0002u;
        private const uint TokenQuery = 0x0008u;
        private const uint TokenAdjustDefault = 0x0080u;
        private const uint TokenAdjustSessionId = 0x0100u;
        /// <summary>
        /// Flag for CreateRestrictedToken that removes every privilege from the new token except
        /// the change-notify privilege.
        /// </summary>
        private const uint DisableMaxPrivilege = 0x1u;
        private const uint CreateNoWindow = 0x08000000u;
        /// <summary>
        /// Attribute bit marking the SID in a mandatory label as an integrity group.
        /// </summary>
        private const uint SeGroupIntegrity = 0x20u;
        /// <summary>
        /// Scope, level and open flag for SaferCreateLevel, which together select the normal-user
        /// Safer level.
        /// </summary>
        private const uint SaferScopeUser = 1u;
        private const uint SaferLevelNormalUser = 0x20000u;
        private const uint SaferLevelOpen = 1u;
        /// <summary>
        /// Error-mode bits that suppress critical-error and fault dialog boxes; StartWithToken sets
        /// them only while a process is being created.
        /// </summary>
        private const uint SemFailCriticalErrors = 0x0001u;
        private const uint SemNoGpFaultErrorBox = 0x0002u;
        /// <summary>
        /// Win32 error for a missing privilege; only this code makes StartWithToken retry with
        /// CreateProcessWithTokenW.
        /// </summary>
        private const int ErrorPrivilegeNotHeld = 1314;
        /// <summary>
        /// TOKEN_INFORMATION_CLASS value selecting the token's integrity label.
        /// </summary>
        private const int TokenIntegrityLevel = 25;
        /// <summary>
        /// RID of the low mandatory level; IsAtLeastMediumIntegrity returns true only for integrity
        /// RIDs above it.
        /// </summary>
        private const int SecurityMandatoryLowRid = 0x1000;

        /// <summary>
        /// Serializes the set-and-restore of the process-wide error mode, so two concurrent
        /// launches cannot restore each other's saved value out of order.
        /// </summary>
        private static readonly object processCreationLock = new object();

        [DllImport("kernel32.dll", EntryPoint = "SetErrorMode")]
        private static extern uint SetErrorMode(uint mode);

        [DllImport("advapi32.dll", EntryPoint = "OpenProcessToken", SetLastError = true)]
        private static extern bool OpenProcessToken(nint processHandle, uint desiredAccess, out SafeAccessTokenHandle tokenHandle);

        [DllImport("advapi32.dll", EntryPoint = "CreateRestrictedToken", SetLastError = true)]
        private static extern bool CreateRestrictedToken(SafeAccessTokenHandle existingToken, uint flags, uint disableSidCount, nint sidsToDisable, uint deletePrivilegeCount, nint privilegesToDelete, uint restrictedSidCount, nint sidsToRestrict, out SafeAccessTokenHandle newToken);

        [DllImport("advapi32.dll", EntryPoint = "SaferCreateLevel", SetLastError = true)]
        private static extern bool SaferCreateLevel(uint scopeId, uint levelId, uint openFlags, out nint levelHandle, nint reserved);

        [DllImport("advapi32.dll", EntryPoint = "SaferComputeTokenFromLevel", SetLastError = true)]
        private static extern bool SaferComputeTokenFromLevel(nint levelHandle, SafeAccessTokenHandle inAccessToken, out SafeAccessTokenHandle outAccessToken, uint flags, nint reserved);

        [DllImport("advapi32.dll", EntryPoint = "SaferCloseLevel", SetLastError = true)]
        private static extern bool SaferCloseLevel(nint levelHandle);

        [DllImport("advapi32.dll", EntryPoint = "SetTokenInformation", SetLastError = true)]
        private static extern bool SetTokenInformation(SafeAccessTokenHandle tokenHandle, int informationClass, nint information, int informationLength);

        [DllImport("advapi32.dll", EntryPoint = "GetTokenInformation", SetLastError = true)]
        private static extern bool GetTokenInformation(SafeAccessTokenHandle tokenHandle, int informationClass, nint information, int informationLength, out int returnLength);

        [DllImport("advapi32.dll", EntryPoint = "CreateProcessAsUser", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcessAsUser(SafeAccessTokenHandle token, string applicationName, StringBuilder commandLine, nint processAttributes, nint threadAttributes, bool inheritHandles, uint creationFlags, nint environment, string currentDirectory, ref StartupInfo startupInfo, out ProcessInformation processInformation);

        [DllImport("advapi32.dll", EntryPoint = "CreateProcessWithTokenW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcessWithToken(SafeAccessTokenHandle token, uint logonFlags, string applicationName, StringBuilder commandLine, uint creationFlags, nint environment, string currentDirectory, ref StartupInfo startupInfo, out ProcessInformation processInformation);

        [DllImport("advapi32.dll", EntryPoint = "ConvertStringSidToSid", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ConvertStringSidToSid(string stringSid, out nint sid);

        [DllImport("advapi32.dll", EntryPoint = "GetLengthSid")]
        private static extern int GetLengthSid(nint sid);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree")]
        private static extern nint LocalFree(nint memory);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandle(nint handle);

        /// <summary>
        /// Throws PlatformNotSupportedException off Windows, and Win32Exception if the token cannot
        /// be opened, reduced or labeled, or if process creation fails. The returned Process is a
        /// new object looked up by id; the native process and thread handles are already closed.
        /// </summary>
        public static Process StartLowIntegrityProcess(string fileName, IReadOnlyList<string> arguments, string workingDirectory)
        {
            if (!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException(ResourceStringTable.GetText(61));
            }
            SafeAccessTokenHandle processToken, restrictedToken;
            using (var currentProcess = Process.GetCurrentProcess())
            {
                const uint desiredAccess = TokenAssignPrimary | TokenDuplicate | TokenQuery | TokenAdjustDefault | TokenAdjustSessionId;
                if (!OpenProcessToken(currentProcess.Handle, desiredAccess, out processToken))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error(), ResourceStringTable.GetText(62));
                }
                using (processToken)
                {
                    // The Safer path runs only when CreateRestrictedToken fails. If both fail, the
                    // last Win32 error comes from the Safer calls.
                    if (!CreateRestrictedPrimaryToken(processToken, DisableMaxPrivilege, out restrictedToken) && !CreateSaferToken(processToken, out restrictedToken))
                    {
                        int error = Marshal.GetLastWin32Error();
                        throw new Win32Exception(error, $"{ResourceStringTable.GetText(63)}{error}{ResourceStringTable.GetText(13)}");
                    }
                    // Both tokens are disposed once the child starts, since the new process keeps
                    // its own reference to the token.
                    using (restrictedToken)
                    {
                        SetLowIntegrity(restrictedToken);
                        return StartWithToken(restrictedToken, fileName, arguments, workingDirectory);
                    }
                }
            }
        }

        private static bool CreateRestrictedPrimaryToken(SafeAccessTokenHandle token, uint flags, out SafeAccessTokenHandle restrictedToken)
        {
            return CreateRestrictedToken(token, flags, 0, IntPtr.Zero, 0, IntPtr.Zero, 0, IntPtr.Zero, out restrictedToken);
        }

        /// <summary>
        /// Returns false, with saferToken holding a zero handle, if the Safer level cannot be
        /// created. The level handle is closed in every case once the token has been computed or
        /// has failed.
        /// </summary>
        private static bool CreateSaferToken(SafeAccessTokenHandle token, out SafeAccessTokenHandle saferToken)
        {
            saferToken = new SafeAccessTokenHandle(IntPtr.Zero);
            if (!SaferCreateLevel(SaferScopeUser, SaferLevelNormalUser, SaferLevelOpen, out nint levelHandle, IntPtr.Zero))
            {
                return false;
            }
            try
            {
                return SaferComputeTokenFromLevel(levelHandle, token, out saferToken, 0, IntPtr.Zero);
            }
            finally
            {
                SaferCloseLevel(levelHandle);
            }
        }

        /// <summary>
        /// Returns false off Windows and whenever any token query fails, so false means either a
        /// low level or an unknown level.
        /// </summary>
        public static bool IsAtLeastMediumIntegrity()
        {
            if (!OperatingSystem.IsWindows())
            {
                return false;
            }
            using (var currentProcess = Process.GetCurrentProcess())
            {
                if (!OpenProcessToken(currentProcess.Handle, TokenQuery, out SafeAccessTokenHandle token))
                {
                    return false;
                }
                using (token)
                {
                    // First call with no buffer only to learn the required size. Its return value
                    // is ignored, and a non-positive length means the query failed.
                    GetTokenInformation(token, TokenIntegrityLevel, IntPtr.Zero, 0, out int returnLength);
                    if (returnLength <= 0)
                    {
                        return false;
                    }
                    nint buffer = Marshal.AllocHGlobal(returnLength);
                    try
                    {
                        if (!GetTokenInformation(token, TokenIntegrityLevel, buffer, returnLength, out _))
                        {
                            return false;
                        }
                        var label = Marshal.PtrToStructure<TokenMandatoryLabel>(buffer);
                        // The byte at offset 1 of a SID is its sub-authority count. A label SID
                        // with no sub-authorities carries no RID, so it is treated as not above
                        // low.
                        byte subAuthorityCount = Marshal.ReadByte(label.Label.Sid, 1);
                        if (subAuthorityCount == 0)
                        {
                            return false;
                        }
                        // Sub-authorities start at offset 8, after the revision byte, the count
                        // byte and the 6-byte identifier authority. The integrity RID is the last
                        // one, for example at offset 8 for a count of 1 and at offset 12 for a
                        // count of 2.
                        int integrityRid = Marshal.ReadInt32(IntPtr.Add(label.Label.Sid, 8 + (subAuthorityCount - 1) * 4));
                        return integrityRid > SecurityMandatoryLowRid;
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                }
            }
        }

        /// <summary>
        /// Labels the token with the SID parsed from resource entry 64, throwing Win32Exception if
        /// parsing or SetTokenInformation fails.
        /// </summary>
        private static void SetLowIntegrity(SafeAccessTokenHandle token)
        {
            if (!ConvertStringSidToSid(ResourceStringTable.GetText(64), out nint sid))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), ResourceStringTable.GetText(65));
            }
            try
            {
                int labelSize = Marshal.SizeOf<TokenMandatoryLabel>();
                int sidLength = GetLengthSid(sid);
                // The label structure and a copy of the SID share one allocation, so the Sid
                // pointer in the label points into the same block whose total length is passed to
                // SetTokenInformation.
                nint buffer = Marshal.AllocHGlobal(labelSize + sidLength);
                try
                {
                    nint sidCopy = IntPtr.Add(buffer, labelSize);
                    byte[] sidBytes = new byte[sidLength];
                    // The SID bytes are copied through a managed array because Marshal.Copy has no
                    // overload that copies directly between two native pointers.
                    Marshal.Copy(sid, sidBytes, 0, sidBytes.Length);
                    Marshal.Copy(sidBytes, 0, sidCopy, sidBytes.Length);
                    var label = new TokenMandatoryLabel
                    {
                        Label = new SidAndAttributes
                        {
                            Sid = sidCopy,
                            Attributes = SeGroupIntegrity
                        }
                    };
                    Marshal.StructureToPtr(label, buffer, false);
                    if (!SetTokenInformation(token, TokenIntegrityLevel, buffer, labelSize + sidLength))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error(), ResourceStringTable.GetText(66));
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            finally
            {
                // The SID from ConvertStringSidToSid is allocated by the system and must be
                // released with LocalFree. This runs after the label buffer is freed and also when
                // SetTokenInformation throws.
                LocalFree(sid);
            }
        }

        private static Process StartWithToken(SafeAccessTokenHandle token, string fileName, IReadOnlyList<string> arguments, string workingDirectory)
        {
            // The file name is quoted and placed first as argv[0], then each argument is quoted
            // separately and separated by a single space.
            var commandLine = new StringBuilder(QuoteArgument(fileName));
            foreach (string argument in arguments)
            {
                commandLine.Append(' ').Append(QuoteArgument(argument));
            }
            var startupInfo = new StartupInfo
            {
                Size = Marshal.SizeOf<StartupInfo>()
            };
            ProcessInformation info;
            lock (processCreationLock)
            {
                uint previousErrorMode = SetErrorMode(SemFailCriticalErrors | SemNoGpFaultErrorBox);
                try
                {
                    // No handles are inherited, no window is created, and the null environment
                    // pointer gives the child the environment of the calling process.
                    if (!CreateProcessAsUser(token, fileName, commandLine, IntPtr.Zero, IntPtr.Zero, false, CreateNoWindow, IntPtr.Zero, workingDirectory, ref startupInfo, out info))
                    {
                        int firstError = Marshal.GetLastWin32Error();
                        // The fallback runs only for ERROR_PRIVILEGE_NOT_HELD and reuses the same
                        // command line, startup info and flags through CreateProcessWithTokenW.
                        if (firstError != ErrorPrivilegeNotHeld || !CreateProcessWithToken(token, 0, fileName, commandLine, CreateNoWindow, IntPtr.Zero, workingDirectory, ref startupInfo, out info))
                        {
                            // secondError is read only when the fallback was tried. For example, a
                            // first error of 5 reports 5 with a second error of 0, while a first
                            // error of 1314 followed by a fallback error of 2 reports 2 and
                            // includes both codes in the message.
                            int secondError = firstError == ErrorPrivilegeNotHeld ? Marshal.GetLastWin32Error() : 0;
                            int reportedError = secondError != 0 ? secondError : firstError;
                            string prefix = ResourceStringTable.GetText(67);
                            throw new Win32Exception(reportedError, string.Concat(prefix, $"{ResourceStringTable.GetText(68)}{firstError}{ResourceStringTable.GetText(69)}{secondError}{ResourceStringTable.GetText(13)}"));
                        }
                    }
                }
                finally
                {
                    // Restoring the previous mode keeps the dialog suppression limited to the
                    // launch. A process created during the window inherits the suppressed mode.
                    SetErrorMode(previousErrorMode);
                }
            }
            try
            {
                // Process.GetProcessById opens its own handle, so the native handles from process
                // creation are closed in finally whether or not the lookup succeeds.
                return Process.GetProcessById(info.ProcessId);
            }
            finally
            {
                CloseHandle(info.Thread);
                CloseHandle(info.Process);
            }
        }

        /// <summary>
        /// Follows the usual Windows argv parsing rules. A non-empty value with no whitespace or
        /// double quote is returned unchanged, and an empty value always takes the quoted path.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value.Length > 0)
            {
                if (!value.Any(c => char.IsWhiteSpace(c) || c == '"'))
                {
                    return value;
                }
            }
            // The builder starts with resource text 70, and the loop appends the escaped body
            // followed by a closing quote.
            var builder = new StringBuilder(ResourceStringTable.GetText(70));
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                }
                else if (c == '"')
                {
                    // A run of backslashes before a double quote is doubled, and one more escapes
                    // the quote itself. For example, one backslash before a quote becomes three
                    // backslashes and then the quote.
                    builder.Append('\\', backslashes * 2 + 1).Append('"');
                    backslashes = 0;
                }
                else
                {
                    // Backslashes not followed by a quote are literal, so they are emitted
                    // unchanged.
                    builder.Append('\\', backslashes).Append(c);
                    backslashes = 0;
                }
            }
            // Trailing backslashes are doubled so the closing quote is not escaped. For example, a
            // value ending in one backslash emits two before the quote.
            builder.Append('\\', backslashes * 2).Append('"');
            return builder.ToString();
        }

        /// <summary>
        /// Filled by the process-creation calls with the new process and thread handles and ids.
        /// StartWithToken closes both handles.
        /// </summary>
        private struct ProcessInformation
        {
            public nint Process;
            public nint Thread;
            public int ProcessId;
            public int ThreadId;
        }

        private struct SidAndAttributes
        {
            public nint Sid;
            public uint Attributes;
        }

        /// <summary>
        /// Layout of TOKEN_MANDATORY_LABEL. Its size, padding included, is where SetLowIntegrity
        /// places the SID copy.
        /// </summary>
        private struct TokenMandatoryLabel
        {
            public SidAndAttributes Label;
        }

        /// <summary>
        /// Mirrors STARTUPINFOW with Unicode strings. Size must be set to the marshaled size before
        /// the structure is passed in, and all other fields are left at zero or null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct StartupInfo
        {
            public int Size;
            public string Reserved;
            public string Desktop;
            public string Title;
            public int X;
            public int Y;
            public int XSize;
            public int YSize;
            public int XCountChars;
            public int YCountChars;
            public int FillAttribute;
            public int Flags;
            public short ShowWindow;
            public short Reserved2;
            public nint Reserved2Pointer;
            public nint StandardInput;
            public nint StandardOutput;
            public nint StandardError;
        }
    }
}
