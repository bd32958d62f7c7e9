/*
 * Tests AutoUpdaterCustomActions through the text files the TaskScheduler stub writes and through
 * the saved settings file. Install should register a "SOLMEREN Updater" task in a SOLMEREN folder,
 * with a daily and a boot trigger, running the client exe as SYSTEM at the highest run level. It
 * should also save default settings while keeping software flags already present. Uninstall and
 * Rollback are checked only for the task file and folder they leave behind.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Microsoft.Win32.TaskScheduler;
using SOLMEREN.AutoUpdater.Installer.CustomActions;
using SOLMEREN.Modules.Configuration;
using Xunit;

namespace Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// These paths follow the stub's store layout: &lt;temp&gt;/Tasks/&lt;folder&gt;/&lt;task
        /// name&gt;.
        /// </summary>
        private static readonly string TaskFolder = Path.Combine(TaskService.StorePath, "SOLMEREN");
        private static readonly string TaskFile = Path.Combine(TaskFolder, "SOLMEREN Updater");

        [Fact]
        public void InstallRegistersTheDailyAndBootTaskAndSavesTheDefaults()
        {
            // The Updater flag is removed and HWS is saved as false beforehand. The asserts
            // therefore show Install adding a missing Updater flag as true and keeping HWS false.
            UpdaterConfigManager.Settings.EnabledSoftware.Remove("Updater");
            UpdaterConfigManager.Settings.EnabledSoftware["HWS"] = false;
            UpdaterConfigManager.Save();

            new AutoUpdaterCustomActions().Install(new Hashtable());

            var task = File.ReadAllLines(TaskFile);
            Assert.Equal("Description: SOLMEREN Updater", task[0]);
            // The stub writes the description, then one line per trigger in order, then the
            // actions, run level, user and logon type. The "s" format makes the daily trigger's
            // start read today's date at hour 00.
            Assert.StartsWith("Trigger: DailyTrigger, StartBoundary " + DateTime.Today.ToString("yyyy-MM-dd") + "T00:", task[1]);
            Assert.EndsWith(", DaysInterval 1, Enabled True", task[1]);
            Assert.StartsWith("Trigger: BootTrigger,", task[2]);
            Assert.EndsWith("Enabled True", task[2]);
            Assert.Contains(@"\Updater\SOLMEREN.AutoUpdater.Client.exe, Arguments , WorkingDirectory ", task[3]);
            Assert.Equal(new[] { "RunLevel: Highest", "User: SYSTEM", "LogonType: ServiceAccount" }, task.Skip(4));

            var saved = new JavaScriptSerializer().Deserialize<UpdaterSettings>(SavedSettings.Read());
            Assert.Equal(EnvironmentType.Production, saved.Environment);
            Assert.Equal("2.0.2", saved.Version);
            Assert.True(saved.EnabledSoftware["Updater"]);
            Assert.False(saved.EnabledSoftware["HWS"]);
        }

        [Fact]
        public void UninstallRemovesTheTaskAndRollbackNeedsNoTaskOrFolder()
        {
            var actions = new AutoUpdaterCustomActions();
            actions.Install(new Hashtable());
            actions.Uninstall(new Hashtable());
            Assert.False(File.Exists(TaskFile));

            // The folder is deleted so Rollback finds neither task nor folder. The test then
            // requires only that Rollback does not throw and does not recreate the folder.
            Directory.Delete(TaskFolder, true);
            actions.Rollback(new Hashtable());
            Assert.False(Directory.Exists(TaskFolder));
        }
    }
}
