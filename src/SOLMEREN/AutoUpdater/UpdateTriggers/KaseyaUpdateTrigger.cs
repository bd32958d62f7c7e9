/*
 * Trigger that passes the version from its own config manager's settings to the shared update
 * workflow; it sets no process name of its own.
 */
using System;
using SOLMEREN.Modules.Configuration;


namespace SOLMEREN.AutoUpdater.UpdateTriggers
{
    class KaseyaUpdateTrigger : UpdateTrigger
    {
        public override bool CheckForUpdateWorkflow(out string flowToRun, Action<string> log)
        {
            var vers = KaseyaConfigManager.Settings.Version;
            return base.BaseCheckForUpdateWorkflow(out flowToRun, log, vers);
        }


        public override string TriggerName
        {
            get
            {
                return "Kaseya";
            }
        }
    }
}
