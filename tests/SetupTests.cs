/*
 * Runs the setup tools under mono as child processes. Each process has HOME, XDG_CONFIG_HOME and
 * the machine registry path pointed into a temporary folder, and the tests then read the settings
 * JSON and registry values.xml files left there. xUnit makes a new instance per test, so each test
 * gets its own folder, and Dispose deletes it. Each test runs a tool first and only then reads the
 * files it expects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Setup jobs K1-K4 as the .NET Framework tools run them (the InstallUtil and RegAsm stand-ins), each in a
    /// child process whose HOME and machine registry are a temporary folder. Mono keeps the registry as
    /// folders of values.xml, named in lower case.
    /// </summary>
    public class SetupTests : IDisposable
    {
        private const string Url = "http://127.0.0.1:8080/outlook-office/v1/~DBAlias";
        private static readonly string Bin = Path.GetDirectoryName(typeof(SetupTests).Assembly.Location);
        /// <summary>
        /// A random name per instance keeps tests from sharing settings or registry files.
        /// </summary>
        private readonly string home = Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid().ToString("N"));

        private string SettingsFile => Path.Combine(home, ".config", "Galsator", "UserSettings.json");
        /// <summary>
        /// The current-user registry key lives under HOME, with the lower-case folder names the
        /// summary describes.
        /// </summary>
        private string EmulationValues => Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "microsoft",
            "internet explorer", "main", "featurecontrol", "feature_browser_emulation", "values.xml");

        public void Dispose()
        {
            if (Directory.Exists(home))
                Directory.Delete(home, true);
        }

        /// <summary>
        /// Only the tool path is quoted. The arguments are joined with spaces as they stand, so an
        /// argument containing spaces must bring its own quotes, as Setup does.
        /// </summary>
        private void Run(string tool, params string[] args)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, tool) + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "machine");
            using (Process child = Process.Start(start))
            {
                // Both streams are read asynchronously before waiting, so the child never stalls
                // on a full pipe.
                var output = child.StandardOutput.ReadToEndAsync();
                var errors = child.StandardError.ReadToEndAsync();
                // After 120000 ms the child is killed. The second WaitForExit makes sure it has
                // ended before ExitCode is read, and a failure message carries its output.
                bool done = child.WaitForExit(120000);
                if (!done)
                    child.Kill();
                child.WaitForExit();
                Assert.True(done && child.ExitCode == 0, tool + " failed: " + output.Result + errors.Result);
            }
        }

        /// <summary>
        /// Maps each value element's name attribute to its text. A repeated name would make
        /// ToDictionary throw.
        /// </summary>
        private static Dictionary<string, string> Values(string file) =>
            XDocument.Load(file).Root.Elements("value").ToDictionary(v => (string)v.Attribute("name"), v => v.Value);

        private static string Setup => "\"" + Path.Combine(Bin, "SetupLibrary.dll") + "\"";

        [Fact]
        public void InstallStoresTheUrlAndBrowserEmulationAndUninstallRuns()
        {
            // The install saves the given Url with UrlEditable false, and writes for each of the
            // four programs a value from the accepted set.
            Run("InstallUtil.exe", "/urlValue=" + Url, "/urlEditValue=False", Setup);
            JObject settings = JObject.Parse(File.ReadAllText(SettingsFile));
            Assert.Equal(Url, (string)settings["Url"]);
            Assert.False((bool)settings["UrlEditable"]);
            var values = Values(EmulationValues);
            foreach (string program in new[] { "WINWORD.EXE", "POWERPNT.EXE", "EXCEL.EXE", "OUTLOOK.EXE" })
                Assert.Contains(values[program], new[] { "11001", "10001", "9999", "8888", "7000" });

            Run("InstallUtil.exe", "/u", Setup);
            // Uninstalling still succeeds and leaves the settings file in place.
            Assert.True(File.Exists(SettingsFile));
        }

        [Fact]
        public void WithNoUrlGivenOrSavedTheUrlStaysEditable()
        {
            // With no Url given, Url stays null and UrlEditable is true even though False was
            // passed.
            Run("InstallUtil.exe", "/urlEditValue=False", Setup);
            JObject settings = JObject.Parse(File.ReadAllText(SettingsFile));
            Assert.Null((string)settings["Url"]);
            Assert.True((bool)settings["UrlEditable"]);
        }

        [Fact]
        public void AnInvalidUrlEditValueSkipsSaveAndRegistryButSetupSucceeds()
        {
            // An unparsable edit value writes neither file, yet Run still requires exit code 0.
            Run("InstallUtil.exe", "/urlValue=" + Url, "/urlEditValue=maybe", Setup);
            Assert.False(File.Exists(SettingsFile));
            Assert.False(File.Exists(EmulationValues));
        }

        [Fact]
        public void RegistersTheOutlookAddinForAllUsersAndUnregistersIt()
        {
            string addIn = "\"" + Path.Combine(Bin, "SolsaRio.dll") + "\"";
            // RegAsm writes under LocalMachine inside the machine registry path. Unregistering
            // removes the whole key folder.
            string key = Path.Combine(home, "machine", "LocalMachine", "software", "microsoft", "office", "outlook", "addins", "solsario.addinmodule");
            Run("RegAsm.exe", addIn);
            var values = Values(Path.Combine(key, "values.xml"));
            Assert.Equal("GalsatortOutlookAddIn", values["FriendlyName"]);
            Assert.Equal("3", values["LoadBehavior"]);

            Run("RegAsm.exe", "/u", addIn);
            Assert.False(Directory.Exists(key));
        }
    }
}
