/*
 * Wraps the Win32 Credential Manager functions in advapi32 to store, read and delete generic
 * credentials keyed by a target name. WriteCredential copies the target, user name and secret into
 * unmanaged memory, builds a CREDENTIAL record, calls CredWrite and then frees those buffers.
 * ReadCredential reverses this: it copies the strings and secret bytes out of the buffer that
 * CredRead returns, then releases that buffer with CredFree. Both sides treat the secret as UTF-16
 * bytes, so they must keep the same encoding. Failures return false and write the Win32 error code
 * to the console.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SymeRio.Helpers
{
    public static class CredentialManager
    {
        // Win32 API 구조체 및 상수 정의
        private const uint CRED_TYPE_GENERIC = 0x00000001;
        private const uint CRED_PERSIST_LOCAL_MACHINE = 0x00000002;

        /// <summary>
        /// Field order and types must match the native CREDENTIAL layout, because CredWrite reads
        /// this record and PtrToStructure maps CredRead's buffer onto it. Reordering fields breaks
        /// both. Strings are held as IntPtr so that their unmanaged memory is allocated and freed
        /// by hand.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CREDENTIAL
        {
            public uint Flags;
            public uint Type;
            public IntPtr TargetName;
            public IntPtr Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public uint CredentialBlobSize;
            public IntPtr CredentialBlob;
            public uint Persist;
            public uint AttributeCount;
            public IntPtr Attributes;
            public IntPtr TargetAlias;
            public IntPtr UserName;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredWrite([In] ref CREDENTIAL userCredential, [In] uint flags);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredRead(string target, uint type, uint flags, out IntPtr pCredential);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredDelete(string targetName, uint type, uint flags);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern void CredFree([In] IntPtr buffer);

        // 자격 증명 저장
        public static bool WriteCredential(string target, string username, string secret)
        {
            // A null secret is stored as an empty blob. Each UTF-16 character takes two bytes
            // here, so "abc" becomes 6 bytes and CredentialBlobSize is 6.
            byte[] secretBytes = Encoding.Unicode.GetBytes(secret ?? string.Empty);

            CREDENTIAL cred = new CREDENTIAL
            {
                Flags = 0,
                Type = CRED_TYPE_GENERIC,
                TargetName = Marshal.StringToCoTaskMemUni(target),
                Comment = IntPtr.Zero,
                LastWritten = new System.Runtime.InteropServices.ComTypes.FILETIME(),
                CredentialBlobSize = (uint)secretBytes.Length,
                CredentialBlob = Marshal.AllocCoTaskMem(secretBytes.Length),
                Persist = CRED_PERSIST_LOCAL_MACHINE,
                AttributeCount = 0,
                Attributes = IntPtr.Zero,
                TargetAlias = IntPtr.Zero,
                UserName = Marshal.StringToCoTaskMemUni(username)
            };

            // CredWrite reads the secret from this unmanaged buffer, so the bytes must be copied
            // in before the call.
            Marshal.Copy(secretBytes, 0, cred.CredentialBlob, secretBytes.Length);

            bool result = CredWrite(ref cred, 0);

            // 메모리 해제
            Marshal.FreeCoTaskMem(cred.TargetName);
            // The three buffers allocated above are freed whether or not the write succeeded.
            Marshal.FreeCoTaskMem(cred.CredentialBlob);
            Marshal.FreeCoTaskMem(cred.UserName);

            if (!result)
            {
                // This code is available because the import sets SetLastError = true.
                int lastError = Marshal.GetLastWin32Error();
                Console.WriteLine($"CredWrite failed. Error code: {lastError}");
            }

            return result;
        }

        // 자격 증명 읽기
        public static bool ReadCredential(string target, out string username, out string password)
        {
            username = null;
            password = null;

            // Either a false return or a null pointer counts as failure. In that case username and
            // password are left null.
            if (!CredRead(target, CRED_TYPE_GENERIC, 0, out IntPtr credPtr) || credPtr == IntPtr.Zero)
            {
                int lastError = Marshal.GetLastWin32Error();
                Console.WriteLine($"CredRead failed (target: {target}). Error code: {lastError}");
                return false;
            }

            try
            {
                // The struct is a copy, but its pointers still point into CredRead's buffer. That
                // is why both strings are copied out before CredFree runs.
                CREDENTIAL cred = Marshal.PtrToStructure<CREDENTIAL>(credPtr);
                username = Marshal.PtrToStringUni(cred.UserName);

                if (cred.CredentialBlobSize > 0)
                {
                    byte[] secretBytes = new byte[cred.CredentialBlobSize];
                    Marshal.Copy(cred.CredentialBlob, secretBytes, 0, (int)cred.CredentialBlobSize);
                    // Trailing NULs are stripped. A blob holding "ab" plus a terminator is 6
                    // bytes, decodes to "ab\0" and comes back as "ab".
                    password = Encoding.Unicode.GetString(secretBytes).TrimEnd('\0');
                }
                else
                {
                    password = string.Empty;
                }

                return true;
            }
            finally
            {
                // Runs even if a copy throws. After this call the pointers inside cred are no
                // longer valid.
                CredFree(credPtr);
            }
        }

        // 자격 증명 삭제
        public static bool DeleteCredential(string target)
        {
            bool result = CredDelete(target, CRED_TYPE_GENERIC, 0);
            if (!result)
            {
                int lastError = Marshal.GetLastWin32Error();
                Console.WriteLine($"CredDelete failed (target: {target}). Error code: {lastError}");
            }

            return result;
        }
    }
}
