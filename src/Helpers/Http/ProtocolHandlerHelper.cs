/*
 * Makes links with the symerio scheme open the running executable by keeping a per-user entry
 * under HKCU\Software\Classes. RegisterProtocolHandler first checks whether the stored open
 * command names the current executable and rewrites the entry only when it does not, so repeated
 * calls leave a correct entry untouched. The registry methods swallow exceptions and report
 * failure as false, and RegisterProtocolHandler ignores that result.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Reflection.Metadata;
using System.Windows.Forms;

namespace SymeRio.Helpers.Http
{
    /// <summary>
    /// Registers the "symerio" link scheme under the current user's classes key so links launch
    /// this executable with the link as its argument.
    /// </summary>
    public class ProtocolHandlerHelper
    {
        private const string URL_PROTOCOL_NAME = "symerio";
        private const string URL_NAME = "\"URL:SymeRio Protocol\"";
        private const string URL_PROTOCOL = "URL Protocol";

        #region Public methods

        public static void RegisterProtocolHandler()
        {
            // A missing key, a mismatched command or any exception during the check all lead to a
            // rewrite.
            if (!IsProtocolHandlerValid())
            {
                UpdateProtocolHandler();
            }
        }

        #endregion

        #region Private methods

        private static bool IsProtocolHandlerValid()
        {
            try
            {
                using var classesKey = Registry.CurrentUser.OpenSubKey(@"Software\Classes");
                if (classesKey == null)
                {
                    return false;
                }

                using var protocolKey = classesKey.OpenSubKey(URL_PROTOCOL_NAME);
                if (protocolKey == null)
                {
                    return false;
                }

                using var openCommandKey = protocolKey.OpenSubKey(@"shell\open\command");
                if (openCommandKey == null)
                {
                    return false;
                }

                // The command key's default value must equal the quoted executable path followed
                // by a quoted %1, compared without regard to case, for example
                // "C:\Apps\SymeRio.exe" "%1". If the executable moves, the check fails and the
                // entry is rewritten.
                var currentKeyValue = openCommandKey.GetValue(String.Empty) as String;
                var processPath = Process.GetCurrentProcess().MainModule.FileName;
                var expectedOpenCommand = "\"" + processPath + "\" \"%1\"";
                return String.Equals(currentKeyValue, expectedOpenCommand, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool UpdateProtocolHandler()
        {
            try
            {
                using var classesKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes");
                if (classesKey == null)
                {
                    return false;
                }
                // An existing key is opened for writing and a new one is created only when it is
                // absent, so values already present survive.
                using var protocolKey = classesKey.OpenSubKey(URL_PROTOCOL_NAME, true) ?? classesKey.CreateSubKey(URL_PROTOCOL_NAME);
                if (protocolKey == null)
                {
                    return false;
                }

                // Add the URL name as default value
                if (protocolKey.GetValue(String.Empty) == null)
                {
                    // The display name and the URL Protocol marker are written only when missing,
                    // so existing values are kept; only the command value below is always
                    // overwritten.
                    protocolKey.SetValue(String.Empty, URL_NAME);
                }

                // Add "URL Protocol" (empty string)
                if (protocolKey.GetValue(URL_PROTOCOL) == null)
                {
                    // An empty-valued "URL Protocol" entry is what marks the key to Windows as a
                    // URL scheme handler.
                    protocolKey.SetValue(URL_PROTOCOL, String.Empty);
                }

                // Add "shell\open\command" and specify the path to this program
                using var openCommandKey = protocolKey.OpenSubKey(@"shell\open\command", true) ?? protocolKey.CreateSubKey(@"shell\open\command");
                if (openCommandKey == null)
                {
                    return false;
                }
                var productPath = Process.GetCurrentProcess().MainModule?.FileName ?? String.Empty;
                // This must produce the same string that IsProtocolHandlerValid expects. If the
                // two formats differ, every check fails and the entry is rewritten on each call.
                openCommandKey.SetValue(String.Empty, "\"" + productPath + "\" \"%1\"");

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool DeleteProtocolRegistryKey()
        {
            try
            {
                using var classesKey = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true);
                if (classesKey == null)
                {
                    return false;
                }

                // Passing false suppresses the exception for an absent scheme key, so deleting a
                // scheme that was never registered still returns true.
                classesKey.DeleteSubKeyTree(URL_PROTOCOL_NAME, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}
