/*
 * Trigger for the hardware service: its version comes from the registry value HSVersion, and a
 * running process with the configured name overrides a disabled flag.
 */
using System;
using SOLMEREN.Modules.Configuration;

namespace SOLMEREN.AutoUpdater.UpdateTriggers
{
    public class HwsUpdateTrigger : UpdateTrigger
    {

        public override string TriggerName
        {
            get
            {
                return "HWS";
            }
        }

        public HwsUpdateTrigger()
        {
            this.ProcessName = "DataTrakHardwareService";
        }

        public override bool CheckForUpdateWorkflow(out string flowToRun, Action<string> log)
        {
            var vers = HwServiceConfiguration.RegistryValue("HSVersion");
            // A missing or empty registry value is reported as '0.0'.
            if (string.IsNullOrEmpty(vers))
                vers = "0.0";
            return base.BaseCheckForUpdateWorkflow(out flowToRun, log, vers);
        }
    }
}
