/*
 * Checks, in HKEY_CURRENT_USER, the registry entries that RegisterProtocolService writes: the
 * custom protocol's open command, its Chrome whitelist value, and the Run value that starts the
 * program at logon.
 */
using ERP_PrintIntegrator.Services;
using Microsoft.Win32;
using Xunit;

namespace ERP_PrintIntegrator.Tests
{
    public class RegisterProtocolServiceTests
    {
        private const string Exe = "/opt/erp/ERP_PrintIntegrator.exe";

        [Fact]
        public void Register_WritesTheProtocolAndTheChromeWhitelist()
        {
            var protocol = AppSettingsService.CustomProtocolName;
            // With throwOnMissingSubKey set to false, an absent key is not an error. Clearing both
            // keys means the asserted values can only come from this Register call.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + protocol, false);
            Registry.CurrentUser.DeleteSubKeyTree(AppSettingsService.ChromeWhitelistProtocolPath, false);

            RegisterProtocolService.Register(Exe, protocol, AppSettingsService.ChromeWhitelistProtocolPath);

            using (var command = Registry.CurrentUser.OpenSubKey($@"Software\Classes\{protocol}\shell\open\command"))
                Assert.Equal($"{Exe} %1", command.GetValue(string.Empty));
            using (var whitelist = Registry.CurrentUser.OpenSubKey(AppSettingsService.ChromeWhitelistProtocolPath))
                Assert.Equal($"{protocol}://*", whitelist.GetValue("9999"));
        }

        [Fact]
        public void RegisterStartupWindows_StartsHiddenAtLogon()
        {
            const string run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            // The Run key is created and closed first so that OpenSubKey below finds it.
            Registry.CurrentUser.CreateSubKey(run).Close();

            RegisterProtocolService.RegisterStartupWindows(Exe);

            using (var key = Registry.CurrentUser.OpenSubKey(run))
            {
                var value = (string)key.GetValue("ERP Integraçao Impressora");
                Assert.StartsWith(Exe + " ", value);
                // The value holds the exe path and a space, then the arguments. Parsing those
                // arguments must give ShowWindow false.
                Assert.False(ParametersService.GetParams(value.Substring(Exe.Length + 1)).ShowWindow);
            }
        }
    }
}
