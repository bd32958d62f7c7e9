using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WorkflowExtensions
{
    public class WorkflowStatus
    {
        public List<string> ActivitesToRun { get; set; } = new List<string>();
        public bool IsAttended { get; set; }
        /// <summary>
        /// Every Register call appends here, so CollectionChanged fires on the calling thread; a
        /// bound UI sees each entry as it is added, and entries are never removed.
        /// </summary>
        public ObservableCollection<string> ActivityLog = new ObservableCollection<string>();
        public string CurrentActivity;
        public string WorkflowFilename { get; set; }
        public bool VerifoneOnly { get; set; }
        public string OfflineInstallDirectory { get; set; }

        public WorkflowStatus()
        {
            // Starts empty so messages logged before any RegisterStart read ": message" instead of
            // containing "null".
            CurrentActivity = "";
            IsAttended = false;
            WorkflowFilename = "";
        }

        /// <summary>
        /// Call at the beginning of a workflow function to log the start and name
        /// </summary>
        /// <param name="activityName">Name of the activity being started</param>
        public void RegisterStart(string activityName)
        {
            // Later RegisterComplete and RegisterInfo calls are prefixed with this name until the
            // next RegisterStart, so activities must run one at a time.
            CurrentActivity = activityName;
            ActivityLog.Add(activityName + ": Activity Started");
        }

        /// <summary>
        /// Call at the end of a workflow function to log the completion and name
        /// </summary>
        public void RegisterComplete() { ActivityLog.Add(CurrentActivity + ": Activity completed"); }

        /// <summary>
        /// Call to log workflow progress in the middle of a function
        /// </summary>
        /// <param name="message">Message for the log</param>
        public void RegisterInfo(string message) { ActivityLog.Add(CurrentActivity + ": " + message); }
    }
}
