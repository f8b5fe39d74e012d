/*
 * Writes per-user registry entries under HKEY_CURRENT_USER. These are a custom URL protocol whose
 * open command runs the given executable with the URL as its argument, and a chain of keys ending
 * in an allow-list entry for that protocol. A further method adds a Run value that starts the
 * executable at logon.
 */
using ERP_PrinterCommom.Extensions;
using Microsoft.Win32;

namespace ERP_PrintIntegrator.Services
{
    public static class RegisterProtocolService
    {
        public static void Register(string path, string customProtocolName, string chromeWhitelistProtocolPath)
        {
            string sKeyPath = @"Software\Classes\" + customProtocolName;
            RegistryKey sKey = Registry.CurrentUser.OpenSubKey(sKeyPath);

            // The protocol key and its description are written only when the key is missing. The
            // command below is rewritten on every call, so it follows the current executable path.
            if (sKey == null)
            {
                sKey = Registry.CurrentUser.CreateSubKey(sKeyPath);
                sKey.SetValue(string.Empty, $"URL: {customProtocolName} Protocol");
                sKey.SetValue("URL Protocol", string.Empty);
                sKey.CreateSubKey(@"shell\open\command").Close();
            }

            var parentKey = sKey;
            // The command key is opened writable. The parent handle is closed because only the
            // command key is used from here on.
            sKey = sKey.OpenSubKey(@"shell\open\command", true);
            parentKey.Close();
            sKey.SetValue(string.Empty, $"{path} %1");
            sKey.Close();
            RegisterWhitelistChromeProtocol(chromeWhitelistProtocolPath, customProtocolName);
        }
        /// <summary>
        /// Walks the path one backslash at a time, creating each missing key level, and recurses
        /// while the prefix is shorter than the full path. The allow-list value is written only
        /// when the final key is newly created, so an existing key is left untouched.
        /// </summary>
        private static void RegisterWhitelistChromeProtocol(string path, string customProtocolName, int occurrenceNumber = 1)
        {
            int index = path.NthOccurence('\\', occurrenceNumber);

            string pathSubstring = path.Substring(0, index);

            RegistryKey handlersKey = Registry.CurrentUser.OpenSubKey(pathSubstring);

            if (handlersKey == null)
            {
                handlersKey = Registry.CurrentUser.CreateSubKey(pathSubstring);

                if(pathSubstring == path)
                {
                    handlersKey.SetValue("9999", $"{customProtocolName}://*");
                }
            }

            handlersKey.Close();

            if (pathSubstring.Length < path.Length)
            {
                RegisterWhitelistChromeProtocol(path, customProtocolName, occurrenceNumber + 1);
            }
        }

        public static void RegisterStartupWindows(string path)
        {
            // The Run key is opened writable, and the named value is overwritten on each call.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);

            key.SetValue("ERP Integraçao Impressora", $"{path} c2hvd1dpbmRvdz1mYWxzZQ==");
            key.Close();
        }
    }
}
