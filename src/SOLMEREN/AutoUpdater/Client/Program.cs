/*
 * Runs the five update triggers in turn and prints what they report. Each entry added to the
 * WorkflowStatus's ActivityLog is written to the console. Each trigger runs between RegisterStart
 * and RegisterComplete under its TriggerName and reports through status.RegisterInfo. When
 * CheckForUpdateWorkflow returns true, the flow it gives is logged too.
 */
using System;
using SOLMEREN.AutoUpdater.UpdateTriggers;
using WorkflowExtensions;

namespace SOLMEREN.AutoUpdater.Client
{
    public static class Program
    {
        public static void Main()
        {
            var status = new WorkflowStatus();
            status.ActivityLog.CollectionChanged += (sender, e) =>
            {
                foreach (var entry in e.NewItems)
                {
                    Console.WriteLine(entry);
                }
            };

            var triggers = new UpdateTrigger[]
            {
                new AutoUpdaterTrigger(), new HwsUpdateTrigger(), new EmvUpdateTrigger(), new ClubSettingManager(), new KaseyaUpdateTrigger()
            };
            foreach (var trigger in triggers)
            {
                status.RegisterStart(trigger.TriggerName);
                string flowToRun;
                if (trigger.CheckForUpdateWorkflow(out flowToRun, status.RegisterInfo))
                {
                    status.RegisterInfo("Flow to run: " + flowToRun);
                }
                status.RegisterComplete();
            }
        }
    }
}
