/*
 * Trigger for the updater itself: it sends the updater's own configured version to the shared
 * workflow, sets no process name, and its enabled entry defaults to true when first added.
 */
using System;
using SOLMEREN.Modules.Configuration;

namespace SOLMEREN.AutoUpdater.UpdateTriggers
{
    public class AutoUpdaterTrigger : UpdateTrigger
    {

        public override string TriggerName
        {
            get
            {
                return "Updater";
            }
        }

        public override bool CheckForUpdateWorkflow(out string flowToRun, Action<string> log)
        {
            return base.BaseCheckForUpdateWorkflow(out flowToRun
                            , log, UpdaterConfigManager.Settings.Version);
        }
    }


}
