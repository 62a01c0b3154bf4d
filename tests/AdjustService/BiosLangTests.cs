/*
 * Checks the service's firmware-language step under a French OS culture. The step is switched on
 * by the SetBiosLang DWORD and works on a variable store kept as name=value lines in
 * SetBiosLang.txt. Each test reads the store back to see which variable, if any, took the OS
 * language.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace Tests.AdjustService
{
    public class BiosLangTests
    {
        // Runs the firmware-language step for a French OS with these variables in the SetBiosLang
        // stand-in's store (SetBiosLang.txt in the current folder) and returns the store's lines after.
        static string[] SetLang(string variables)
        {
            Sandbox.UseRegistry();
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GIGABYTE\AppCenter"))
                key.SetValue("SetBiosLang", 1, RegistryValueKind.DWord);
            string folder = Directory.GetCurrentDirectory();
            // The current folder and the thread culture are shared by later code, so both are
            // saved here and put back in the finally block whether or not the handler throws.
            var culture = Thread.CurrentThread.CurrentCulture;
            Directory.SetCurrentDirectory(Sandbox.NewFolder());
            try
            {
                File.WriteAllText("SetBiosLang.txt", variables);
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                Sandbox.Call(typeof(global::AdjustService.Service1), new global::AdjustService.Service1(), "SetBiosLangTimer_Handler", null, null);
                return File.ReadAllLines("SetBiosLang.txt");
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Directory.SetCurrentDirectory(folder);
            }
        }

        [Fact]
        public void FirmwareTakesTheOsLanguage()
        {
            Assert.Contains("PlatformLang=fr-FR", SetLang("PlatformLang=en-US\nPlatformLangCodes=en-US;fr-FR\n"));
        }

        [Fact]
        public void OnlyLangTakesTheThreeLetterCode()
        {
            // With only Lang and LangCodes in the store, the test expects the three-letter code
            // fra, which is listed in the six-letter code list engfra.
            Assert.Contains("Lang=fra", SetLang("Lang=eng\nLangCodes=engfra\n"));
        }

        [Fact]
        public void UnsupportedLanguageIsLeftAlone()
        {
            Assert.Contains("PlatformLang=en-US", SetLang("PlatformLang=en-US\nPlatformLangCodes=en-US;de-DE\n"));
        }
    }
}
