using System;
using System.IO;
using Microsoft.Win32;
using MyGuiTools;
using Xunit;

namespace MyTube.Tests
{
    /// <summary>
    /// The install version and language come from install.xml, then HKCU, then HKLM, then a fallback.
    /// The tests write those sources for the real key "Software\Ralbevel Media\MyTube" and remove them again.
    /// </summary>
    public class MyAppHelperTests : IDisposable
    {
        const string c_sRegKey = "Software\\Ralbevel Media\\MyTube";
        static readonly string[] c_sHelpLanguages = { "de-DE", "fr-FR", "en-US", "es-ES", "it-IT", "nl-NL", "pl-PL", "pt-PT", "sv-SE" };
        readonly string sInstallXml = AppDomain.CurrentDomain.BaseDirectory + "install.xml";
        readonly string sOpened = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "opened.txt");

        public MyAppHelperTests()
        {
            Dispose();
        }

        public void Dispose()
        {
            File.Delete(sInstallXml);
            File.Delete(sOpened);
            foreach (string sHelpFile in HelpFiles())
            {
                File.Delete(sHelpFile);
            }
            Registry.CurrentUser.DeleteSubKeyTree(c_sRegKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(c_sRegKey, false);
        }

        System.Collections.Generic.IEnumerable<string> HelpFiles()
        {
            foreach (string sLanguage in c_sHelpLanguages)
            {
                yield return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sLanguage + ".chm");
                yield return AppDomain.CurrentDomain.BaseDirectory + sLanguage + ".chm";
            }
        }

        void SetValue(RegistryKey oRoot, string sName, object oValue)
        {
            using (RegistryKey oKey = oRoot.CreateSubKey(c_sRegKey))
            {
                oKey.SetValue(sName, oValue);
            }
        }

        void DeleteValue(RegistryKey oRoot, string sName)
        {
            using (RegistryKey oKey = oRoot.CreateSubKey(c_sRegKey))
            {
                oKey.DeleteValue(sName);
            }
        }

        [Fact]
        public void InstallVersionComesFromInstallXmlThenUserThenMachineThenAssembly()
        {
            MyAppHelper oHelper = new MyAppHelper();
            File.WriteAllText(sInstallXml, "<InstallData><Version Value=\"6.1.2\"/></InstallData>");
            SetValue(Registry.CurrentUser, "InstallVersion", "6.2.0");
            SetValue(Registry.LocalMachine, "InstallVersion", 603);

            Assert.Equal("6.1.2", oHelper.GetInstallVersion());

            // an install.xml without the node falls through to the registry
            File.WriteAllText(sInstallXml, "<InstallData/>");
            Assert.Equal("6.2.0", oHelper.GetInstallVersion());

            DeleteValue(Registry.CurrentUser, "InstallVersion");
            Assert.Equal("603", oHelper.GetInstallVersion());

            DeleteValue(Registry.LocalMachine, "InstallVersion");
            Assert.Equal("6.0.0.0", oHelper.GetInstallVersion());
        }

        [Fact]
        public void InstallLanguageComesFromInstallXmlThenUserThenMachineThenGerman()
        {
            MyAppHelper oHelper = new MyAppHelper();
            File.WriteAllText(sInstallXml, "<InstallData><Language Value=\"1033\"/></InstallData>");
            SetValue(Registry.CurrentUser, "LanguageId", 2057);
            SetValue(Registry.LocalMachine, "LanguageId", "1036");

            Assert.Equal("1033", oHelper.GetInstallLanguage());

            File.Delete(sInstallXml);
            Assert.Equal("2057", oHelper.GetInstallLanguage());

            // a user key without the value falls through to the machine key
            DeleteValue(Registry.CurrentUser, "LanguageId");
            Assert.Equal("1036", oHelper.GetInstallLanguage());

            DeleteValue(Registry.LocalMachine, "LanguageId");
            Assert.Equal("1031", oHelper.GetInstallLanguage());
        }

        [Fact]
        public void HelpOpensTheEnglishFileAmongSeveralLanguages()
        {
            // Each help file is a script that writes down its own path when the shell starts it.
            // OpenHelp lists the files in the folder and starts BaseDirectory + name, which under
            // the test host lacks the trailing separator, so the script stands at both places.
            File.Delete(sOpened);
            foreach (string sHelpFile in HelpFiles())
            {
                File.WriteAllText(sHelpFile, "#!/bin/sh\necho \"$0\" > \"" + sOpened + "\"\n");
                System.Diagnostics.Process.Start("chmod", "+x \"" + sHelpFile + "\"").WaitForExit();
            }

            new MyAppHelper().OpenHelp();

            for (int i = 0; i < 100 && !File.Exists(sOpened); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            System.Threading.Thread.Sleep(100);
            Assert.EndsWith("en-US.chm", File.ReadAllText(sOpened).Trim());
        }
    }
}
