/*
 * Checks that each Register call appends one "activity: message" entry to ActivityLog and raises
 * one change notification with it. Before any RegisterStart the activity name is empty, giving ":
 * early".
 */
using System.Collections.Generic;
using WorkflowExtensions;
using Xunit;

namespace Tests
{
    public class WorkflowStatusTests
    {
        [Fact]
        public void RegisterCallsAppendEntriesPrefixedWithTheActivityAndNotifyEach()
        {
            var status = new WorkflowStatus();
            var notified = new List<string>();
            // Only NewItems[0] is read, which relies on each entry arriving in its own
            // notification.
            status.ActivityLog.CollectionChanged += (sender, e) => notified.Add((string)e.NewItems[0]);

            status.RegisterInfo("early");
            status.RegisterStart("Download");
            status.RegisterInfo("halfway");
            status.RegisterComplete();

            var expected = new[] { ": early", "Download: Activity Started", "Download: halfway", "Download: Activity completed" };
            Assert.Equal(expected, notified);
            Assert.Equal(expected, status.ActivityLog);
        }
    }
}
