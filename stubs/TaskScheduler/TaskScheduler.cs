// Stand-in for Windows' Task Scheduler (Microsoft.Win32.TaskScheduler), a host these machines lack.
// It keeps a scheduler store and runs nothing: each registered task is one readable text file under
// <temp>/Tasks/<task folder>/, so another process sees it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskRunLevel
    {
        LUA,
        Highest
    }

    public enum TaskCreation
    {
        CreateOrUpdate = 6
    }

    public enum TaskLogonType
    {
        ServiceAccount = 5
    }

    public class TaskService : IDisposable
    {
        public static readonly string StorePath = Path.Combine(Path.GetTempPath(), "Tasks");

        public TaskFolder RootFolder
        {
            get { return GetFolder("\\"); }
        }

        public TaskDefinition NewTask()
        {
            return new TaskDefinition();
        }

        public TaskFolder GetFolder(string folderName)
        {
            var folder = new TaskFolder(folderName);
            return Directory.Exists(folder.FullPath) || folderName == "\\" ? folder : null;
        }

        public void Dispose()
        {
        }
    }

    public class TaskFolder
    {
        private readonly string name;

        public TaskFolder(string folderName)
        {
            name = folderName.Trim('\\');
        }

        public string FullPath
        {
            get { return Path.Combine(TaskService.StorePath, name); }
        }

        public IEnumerable<Task> Tasks
        {
            get
            {
                return Directory.Exists(FullPath)
                    ? Directory.GetFiles(FullPath).Select(f => new Task { Name = Path.GetFileName(f) })
                    : Enumerable.Empty<Task>();
            }
        }

        /// <summary>
        /// This stub ignores sddlForm and exceptionOnExists and reuses an existing folder without
        /// complaint. The library throws when the folder exists and exceptionOnExists is true.
        /// </summary>
        public TaskFolder CreateFolder(string subFolderName, string sddlForm, bool exceptionOnExists)
        {
            var folder = new TaskFolder(name + "\\" + subFolderName.Trim('\\'));
            Directory.CreateDirectory(folder.FullPath);
            return folder;
        }

        public Task RegisterTaskDefinition(string taskName, TaskDefinition definition, TaskCreation createType,
            string userId, string password, TaskLogonType logonType)
        {
            var lines = new List<string> { "Description: " + definition.RegistrationInfo.Description };
            foreach (var trigger in definition.Triggers)
            {
                var daily = trigger as DailyTrigger;
                lines.Add("Trigger: " + trigger.GetType().Name + ", StartBoundary " + trigger.StartBoundary.ToString("s")
                    + (daily != null ? ", DaysInterval " + daily.DaysInterval : "") + ", Enabled " + trigger.Enabled);
            }
            foreach (var action in definition.Actions)
            {
                lines.Add("Action: " + action.Path + ", Arguments " + action.Arguments + ", WorkingDirectory " + action.WorkingDirectory);
            }
            lines.Add("RunLevel: " + definition.Principal.RunLevel);
            lines.Add("User: " + userId);
            lines.Add("LogonType: " + logonType);
            Directory.CreateDirectory(FullPath);
            File.WriteAllLines(Path.Combine(FullPath, taskName), lines);
            return new Task { Name = taskName };
        }

        /// <summary>
        /// This stub ignores exceptionOnNotFound, so a missing task file in an existing folder is
        /// passed over silently. The library throws for a missing task when the flag is true.
        /// </summary>
        public void DeleteTask(string taskName, bool exceptionOnNotFound)
        {
            File.Delete(Path.Combine(FullPath, taskName));
        }
    }

    public class Task
    {
        public string Name { get; set; }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public List<Trigger> Triggers { get; } = new List<Trigger>();
        public List<ExecAction> Actions { get; } = new List<ExecAction>();
        public TaskPrincipal Principal { get; } = new TaskPrincipal();
    }

    public class RegistrationInfo
    {
        public string Description { get; set; }
    }

    public class TaskPrincipal
    {
        public TaskRunLevel RunLevel { get; set; }
    }

    public abstract class Trigger
    {
        public DateTime StartBoundary { get; set; }
        public bool Enabled { get; set; }
    }

    public class DailyTrigger : Trigger
    {
        public DailyTrigger(short daysInterval)
        {
            DaysInterval = daysInterval;
        }

        public short DaysInterval { get; set; }
    }

    public class BootTrigger : Trigger
    {
    }

    public class ExecAction
    {
        public ExecAction(string path, string arguments, string workingDirectory)
        {
            Path = path;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
        }

        public string Path { get; }
        public string Arguments { get; }
        public string WorkingDirectory { get; }
    }
}
