/*
 * Base for the per-package update checks. A subclass supplies a trigger name and the installed
 * version, and BaseCheckForUpdateWorkflow decides whether to ask the install server, downloads the
 * update script when one is offered and reports where it was saved. The trigger name serves as the
 * key into the enabled-software settings and as the service name sent to the server. A trigger
 * runs when its flag is on or when a process named ProcessName is running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SOLMEREN.AutoUpdater.UpdateTriggers.WebService;
using SOLMEREN.Modules.Configuration;
using HardwareServicesUtils;

namespace SOLMEREN.AutoUpdater.UpdateTriggers
{
    public abstract class UpdateTrigger
    {

        public string ProcessName { get; set; }
        private static string _logLocation = "C:\\Program Files\\SOLMEREN Financial\\SOLMEREN Logs\\Updater\\UpdateTriggerLog.txt";

        public UpdateTrigger()
        {
            this.ProcessName = "";
        }

        public bool BaseCheckForUpdateWorkflow(out string flowToRun, Action<string> log
                        , string currentVersion)

        {
            flowToRun = string.Empty;

            //Log this so it could be used for troubleshooting installs
            if (log != null)
                log("\nTrigger for " + TriggerName + " running. ");

            var clubNumber = ClubSettingsConfigManager.Settings.ClubNumber;
            // IsEnabled runs first and may add and save a missing flag; the process lookup runs
            // only when the flag is off.
            if (!IsEnabled() && !IsServicExist(log))
            {
                if (log != null)
                    log("Trigger " + TriggerName + " is disabled. \n");
                return false;
            }

            // A failed call returns a default UpdateResponse whose Status is Failure, so this path
            // returns false; a null version is sent as '0.0'.
            var response = InstallServerComm.MakeWebServiceRequest<UpdateResponse>(RequestType.GetUpdateScript, TriggerName, log, currentVersion ?? "0.0", clubNumber);
            if (response.Status != ResponseStatus.Success)
            {
                if (log != null)
                    log(response.Status == ResponseStatus.UpToDate
                            ? TriggerName + " is up to date. \n"
                            : string.Format("Invalid response status when checking for new install script: {0}\n", response.Status));
                return false;
            }

            // For a script URL 'x/y/run.cmd' the file name is 'run.cmd', so flowToRun becomes
            // ScriptPath\run.cmd.
            flowToRun = Path.Combine(UpdaterConfigManager.Settings.ScriptPath, response.Script.Url.Split('/').Last());
            HttpDownloader downloader = new HttpDownloader(UpdaterConfigManager.Settings.Environment == EnvironmentType.Production ? UpdaterConfigManager.Settings.S3ProdUrlPath : UpdaterConfigManager.Settings.S3DevUrlPath, _logLocation);
            // Passing the URL folder as both remote directory and key path leaves no subfolder, so
            // the file lands directly in ScriptPath, where flowToRun points. The host is the
            // production or development base URL.
            downloader.DownloadFile(response.Script.Url.Substring(0, response.Script.Url.LastIndexOf("/")),
                response.Script.Url.Substring(0, response.Script.Url.LastIndexOf("/")),
               response.Script.Url.Split('/').Last(),
               UpdaterConfigManager.Settings.ScriptPath);

            if (log != null)
                log("Ready to update to version " + response.TargetVersion + "\n");
            return true;
        }

        public abstract bool CheckForUpdateWorkflow(out string flowToRun, Action<string> log);

        public abstract string TriggerName { get; }

        /// <summary>
        /// A trigger with no entry gets one saved to the settings, set to true only for the trigger
        /// named Updater.
        /// </summary>
        public bool IsEnabled()
        {
            if (!UpdaterConfigManager.Settings.EnabledSoftware.ContainsKey(TriggerName))
            {
                UpdaterConfigManager.Settings.EnabledSoftware.Add(TriggerName, TriggerName == "Updater");
                UpdaterConfigManager.Save();
            }

            return UpdaterConfigManager.Settings.EnabledSoftware[TriggerName];
        }

        /// <summary>
        /// Returns true when a process named exactly ProcessName is running; a lookup error is
        /// logged and counts as not found.
        /// </summary>
        public bool IsServicExist(Action<string> log)
        {
            Process[] processes = null;
            try
            {
                processes = Process.GetProcessesByName(ProcessName);
            }
            catch (Exception ex)
            {
                if (log != null)
                    log(ex.Message + " encountered while checking for " + ProcessName + " service. \n");
                return false;
            }

            foreach (Process p in processes)
            {
                if (p.ProcessName == this.ProcessName)
                {
                    if (log != null)
                        log(this.ProcessName + " service found, overriding unchecked " + TriggerName + " flag setting. \n");
                    return true;
                }
            }
            return false;
        }


    }
}
