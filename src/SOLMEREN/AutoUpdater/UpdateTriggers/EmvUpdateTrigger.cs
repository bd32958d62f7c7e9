/*
 * Trigger for the EMV service: it reads the installed version from the EMV version config and sets
 * the process name whose running instance overrides a disabled flag. A failure to read the version
 * goes to this class's own log file and does not stop the check.
 */
using System;
using SOLMEREN.Modules.Configuration;
using System.IO;

namespace SOLMEREN.AutoUpdater.UpdateTriggers
{
    public class EmvUpdateTrigger : UpdateTrigger
    {
        private static string _logLocation = "C:\\Program Files\\SOLMEREN Financial\\SOLMEREN Logs\\Updater\\Log.txt";

        public override string TriggerName
        {
            get {
                return "EMV";
            }
        }


        public EmvUpdateTrigger()
        {
            this.ProcessName = "DtEMVService";
        }

        public override bool CheckForUpdateWorkflow(out string flowToRun, Action<string> log)
        {
            var vers = "";
            try
            {

                vers = EmvConfigManager.VersionConfig.Version;
            }
            catch (Exception ex)
            {
                // On failure vers stays empty rather than null, so the request carries an empty
                // version and not the base default '0.0'.
                LogLocal("Failed to read EMV version from EMV config: " + ex.Message);
            }
            return base.BaseCheckForUpdateWorkflow(out flowToRun, log, vers);
        }

        /// <summary>
        /// Appends a timestamped line to the fixed log path and swallows any error.
        /// </summary>
        public static void LogLocal(string message)
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(_logLocation)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_logLocation));
                }

                using (StreamWriter sw = new StreamWriter(_logLocation, true))
                {
                    sw.WriteLine(string.Format("{0}  {1}", DateTime.Now, message));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
