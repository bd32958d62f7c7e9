/*
 * Installer custom actions that, on install, register a scheduled task running the updater client
 * daily and at boot, then write default updater settings; on uninstall or rollback they remove
 * that task. Task creation first deletes any task of the same name, then builds the definition,
 * makes sure the folder exists and registers it. Settings are changed through
 * UpdaterConfigManager.Settings and are persisted only by the Save call at the end of Install.
 */
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Linq;
using SOLMEREN.Modules.Configuration;

namespace SOLMEREN.AutoUpdater.Installer.CustomActions
{
    [System.ComponentModel.RunInstaller(true)]
    public class AutoUpdaterCustomActions : System.Configuration.Install.Installer
    {
        private const string TaskName = "SOLMEREN Updater";
        private const string TaskFolder = "\\SOLMEREN";

        private System.ComponentModel.IContainer components;

        public AutoUpdaterCustomActions()
        {
            InitializeComponent();
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // Add scheduled task to run updater once a day
            CreateScheduledTask(TaskName, TaskFolder);

            //default configurations
            UpdaterConfigManager.Settings.Environment = EnvironmentType.Production;

            UpdaterConfigManager.Settings.EmvWebServer = "emv.updates.example";
            UpdaterConfigManager.Settings.SolmerenFileSrvHost = "dtemv.updates.example";

            UpdaterConfigManager.Settings.Version = "2.0.2";
            // Each entry is added only when its key is absent, so a value already stored for
            // "Updater" or "HWS" is kept.
            if (!UpdaterConfigManager.Settings.EnabledSoftware.ContainsKey("Updater"))
                UpdaterConfigManager.Settings.EnabledSoftware.Add("Updater", true);

            if (!UpdaterConfigManager.Settings.EnabledSoftware.ContainsKey("HWS"))
                UpdaterConfigManager.Settings.EnabledSoftware.Add("HWS", true);

            // Without this call the defaults set above are not saved.
            UpdaterConfigManager.Save();

        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);

            // Delete task
            DeleteScheduledTask(TaskName, TaskFolder);
        }

        /// <summary>
        /// Rollback removes the same task as Uninstall, so a failed install does not leave the task
        /// registered.
        /// </summary>
        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);

            // Delete task
            DeleteScheduledTask(TaskName, TaskFolder);
        }

        private void CreateScheduledTask(string taskName, string taskFolder = "\\")
        {
            Random rnd = new Random();
            DateTime today = DateTime.Today;
            // Remove previous version of scheduled task.
            DeleteScheduledTask(taskName, taskFolder);

            using (TaskService ts = new TaskService())
            {
                TaskDefinition task = ts.NewTask();
                task.RegistrationInfo.Description = taskName;

                // Add daily trigger
                DailyTrigger dailyTrigger = new DailyTrigger(1);
                // The minute and second are each rnd.Next(59), which is 0 to 58, so the first run
                // falls between 00:00:00 and 00:58:58 today; for example, 17 and 42 give 00:17:42.
                dailyTrigger.StartBoundary = new DateTime(today.Year, today.Month, today.Day, 0, rnd.Next(59), rnd.Next(59));
                dailyTrigger.DaysInterval = 1;
                dailyTrigger.Enabled = true;
                task.Triggers.Add(dailyTrigger);

                // Add Boot trigger
                BootTrigger bootTrigger = new BootTrigger();
                bootTrigger.Enabled = true;
                task.Triggers.Add(bootTrigger);

                // Setup task action
                task.Actions.Add(new ExecAction(@"C:\Program Files\SOLMEREN Financial\Updater\SOLMEREN.AutoUpdater.Client.exe", null, @"C:\Program Files\SOLMEREN Financial\Updater"));

                // Set task run level (Run with elevated permissions)
                task.Principal.RunLevel = TaskRunLevel.Highest;

                // The task's folder is created only when the lookup returns null, so that
                // registration below has a folder to go into.
                if (ts.GetFolder(taskFolder) == null)
                {
                    ts.RootFolder.CreateFolder(taskFolder, null, true);
                }
                // CreateOrUpdate replaces any definition with the same name, and the SYSTEM
                // service-account logon lets the task run without a signed-in user.
                ts.GetFolder(taskFolder).RegisterTaskDefinition(taskName, task,
                    TaskCreation.CreateOrUpdate, "SYSTEM", null, TaskLogonType.ServiceAccount);
            }
        }

        private void DeleteScheduledTask(string taskName, string taskFolder = "\\")
        {
            using (TaskService ts = new TaskService())
            {
                var folder = ts.GetFolder(taskFolder);
                // Deletion happens only when the folder exists and holds a task with exactly this
                // name, so calling this on a machine without the task does nothing.
                if (folder != null && folder.Tasks.Any(t => t.Name == taskName))
                {
                    ts.GetFolder(taskFolder).DeleteTask(taskName, true);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The component container is disposed only on an explicit dispose, not from a
            // finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
