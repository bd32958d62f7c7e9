/*
 * Runs the update triggers and the client program against the StandIn server. Each test's
 * constructor puts an Updater 9.0 script and an HWS 3.0 script on the server. It also resets the
 * single shared UpdaterConfigManager.Settings: the server's bucket and install URLs with matching
 * credentials, a new script folder, version 2.0.2, Updater enabled and HWS disabled. Because
 * Settings is one static instance, this reset undoes what earlier tests changed. Check collects
 * trigger messages into log.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using SOLMEREN.AutoUpdater.UpdateTriggers;
using SOLMEREN.Modules.Configuration;
using Xunit;

namespace Tests
{
    public class UpdaterTests
    {
        private readonly StringBuilder log = new StringBuilder();
        private readonly UpdaterSettings settings = UpdaterConfigManager.Settings;

        public UpdaterTests()
        {
            // The server offers the newest version folder's first file, and 9.0 is newer than the
            // installed 2.0.2, so an update is offered.
            StandIn.Put("Updater/9.0/UpdaterFlow.xaml", Encoding.UTF8.GetBytes("updater flow"));
            StandIn.Put("HWS/3.0/HwsFlow.xaml", Encoding.UTF8.GetBytes("hws flow"));
            settings.Environment = EnvironmentType.Production;
            settings.S3ProdUrlPath = StandIn.Prefix + "bucket";
            settings.SolmerenInstallSvcUrl = StandIn.Prefix + "install";
            settings.SolmerenInstallSvcUser = "updater";
            settings.SolmerenInstallSvcPassword = "secret";
            settings.ScriptPath = StandIn.NewFolder();
            settings.Version = "2.0.2";
            settings.EnabledSoftware.Clear();
            settings.EnabledSoftware.Add("Updater", true);
            settings.EnabledSoftware.Add("HWS", false);
        }

        [Fact]
        public void TheProgramDownloadsANewerScriptAndReportsTheFlowToRun()
        {
            var output = new StringWriter();
            // Main writes only to the console, so output is captured and the standard output
            // restored afterwards.
            Console.SetOut(output);
            try
            {
                SOLMEREN.AutoUpdater.Client.Program.Main();
            }
            finally
            {
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            }

            var flow = Path.Combine(settings.ScriptPath, "UpdaterFlow.xaml");
            // The flow to run is the downloaded script's local path under ScriptPath, and its
            // contents must equal the bytes put on the server.
            Assert.Contains("Updater: Flow to run: " + flow, output.ToString());
            Assert.Equal("updater flow", File.ReadAllText(flow));
            Assert.Contains("HWS: Trigger HWS is disabled.", output.ToString());
        }

        [Fact]
        public void ADisabledTriggerIsSkippedAndAMissingFlagIsSaved()
        {
            settings.EnabledSoftware.Remove("Updater");

            // With its flag removed, the Updater trigger still counts as enabled and the flag is
            // saved as true. EMV, which has no flag, is reported disabled and saved as false.
            Assert.True(new AutoUpdaterTrigger().IsEnabled());
            Assert.False(Check(new EmvUpdateTrigger()));
            Assert.Contains("Trigger EMV is disabled.", log.ToString());
            var saved = SavedSettings.Read();
            Assert.Contains("\"Updater\":true", saved);
            Assert.Contains("\"EMV\":false", saved);
        }

        [Fact]
        public void WrongInstallServiceCredentialsGiveAnInvalidStatus()
        {
            // The server compares the whole Basic Authorization header, so a wrong password gets
            // 401, which the trigger is expected to log as status Failure.
            settings.SolmerenInstallSvcPassword = "wrong";

            Assert.False(Check(new AutoUpdaterTrigger()));
            Assert.Contains("Invalid response status when checking for new install script: Failure", log.ToString());
        }

        [Fact]
        public void HwsSendsTheRegistryVersionOrZero()
        {
            settings.EnabledSoftware["HWS"] = true;
            using (var key = Registry.LocalMachine.CreateSubKey(HwServiceConfiguration.KeyPath))
            {
                key.SetValue("HSVersion", "3.0");
                // A registry version of 3.0 equals the newest HWS folder, so the server answers
                // status 2 and no update is due.
                Assert.False(Check(new HwsUpdateTrigger()));
                Assert.Contains("HWS is up to date.", log.ToString());

                key.DeleteValue("HSVersion");
                // With the value gone, the trigger is expected to send no version or "0". Both
                // parse to 0.0 on the server, so 3.0 is newer and an update is found.
                Assert.True(Check(new HwsUpdateTrigger()));
            }
        }

        private bool Check(UpdateTrigger trigger)
        {
            string flowToRun;
            return trigger.CheckForUpdateWorkflow(out flowToRun, message => log.Append(message));
        }
    }
}
