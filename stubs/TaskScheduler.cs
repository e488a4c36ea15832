// Stand-in for the Windows Task Scheduler COM interop (TaskScheduler), with only the members that
// DashboardNotificationManagerInstaller calls. Registered tasks are kept for the life of the process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace TaskScheduler
{
    public enum _TASK_LOGON_TYPE { TASK_LOGON_INTERACTIVE_TOKEN = 3 }
    public enum _TASK_RUNLEVEL { TASK_RUNLEVEL_LUA = 0 }
    public enum _TASK_COMPATIBILITY { TASK_COMPATIBILITY_V2_1 = 4 }
    public enum _TASK_TRIGGER_TYPE2 { TASK_TRIGGER_LOGON = 9 }
    public enum _TASK_ACTION_TYPE { TASK_ACTION_EXEC = 0 }
    public enum _TASK_CREATION { TASK_CREATE_OR_UPDATE = 6 }

    public interface IRegistrationInfo { string Author { get; set; } string Description { get; set; } }
    public interface IPrincipal { _TASK_LOGON_TYPE LogonType { get; set; } _TASK_RUNLEVEL RunLevel { get; set; } }
    public interface ITaskSettings
    {
        bool StartWhenAvailable { get; set; }
        bool Enabled { get; set; }
        _TASK_COMPATIBILITY Compatibility { get; set; }
        bool DisallowStartIfOnBatteries { get; set; }
    }
    public interface ITrigger { bool Enabled { get; set; } }
    public interface ILogonTrigger : ITrigger { }
    public interface ITriggerCollection { ITrigger Create(_TASK_TRIGGER_TYPE2 type); }
    public interface IAction { }
    public interface IExecAction : IAction { string Path { get; set; } string WorkingDirectory { get; set; } }
    public interface IActionCollection { IAction Create(_TASK_ACTION_TYPE type); }

    public interface ITaskDefinition
    {
        IRegistrationInfo RegistrationInfo { get; }
        IPrincipal Principal { get; }
        ITaskSettings Settings { get; }
        ITriggerCollection Triggers { get; }
        IActionCollection Actions { get; }
    }

    public interface IRegisteredTask
    {
        string Name { get; }
        void Run(object parameters);
        void Stop(int flags);
    }

    public interface IRegisteredTaskCollection : IEnumerable { }

    public interface ITaskFolder
    {
        IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl);
        IRegisteredTask GetTask(string path);
        IRegisteredTaskCollection GetTasks(int flags);
        void DeleteTask(string name, int flags);
    }

    public interface ITaskService
    {
        void Connect();
        ITaskFolder GetFolder(string path);
        ITaskDefinition NewTask(uint flags);
    }

    public class TaskScheduler : ITaskService
    {
        private static readonly Dictionary<string, RegisteredTask> _tasks = new Dictionary<string, RegisteredTask>();

        /// <summary>
        /// Does nothing here; the Task Scheduler's Connect opens a connection to the scheduler
        /// service.
        /// </summary>
        public void Connect() { }

        /// <summary>
        /// The path is ignored, so every folder shares one process-wide table; the real call
        /// returns the folder at that path.
        /// </summary>
        public ITaskFolder GetFolder(string path) => new Folder();

        public ITaskDefinition NewTask(uint flags) => new Definition();

        private class Definition : ITaskDefinition, IRegistrationInfo, IPrincipal, ITaskSettings, ITriggerCollection, IActionCollection
        {
            public List<IExecAction> ExecActions = new List<IExecAction>();
            public IRegistrationInfo RegistrationInfo => this;
            public IPrincipal Principal => this;
            public ITaskSettings Settings => this;
            public ITriggerCollection Triggers => this;
            public IActionCollection Actions => this;
            public string Author { get; set; }
            public string Description { get; set; }
            public _TASK_LOGON_TYPE LogonType { get; set; }
            public _TASK_RUNLEVEL RunLevel { get; set; }
            public bool StartWhenAvailable { get; set; }
            public bool Enabled { get; set; }
            public _TASK_COMPATIBILITY Compatibility { get; set; }
            public bool DisallowStartIfOnBatteries { get; set; }
            /// <summary>
            /// The trigger is not stored, so nothing here starts a task at logon as the Task
            /// Scheduler would.
            /// </summary>
            public ITrigger Create(_TASK_TRIGGER_TYPE2 type) => new LogonTrigger();

            public IAction Create(_TASK_ACTION_TYPE type)
            {
                ExecAction action = new ExecAction();
                ExecActions.Add(action);
                return action;
            }
        }

        private class LogonTrigger : ILogonTrigger { public bool Enabled { get; set; } }

        private class ExecAction : IExecAction
        {
            public string Path { get; set; }
            public string WorkingDirectory { get; set; }
        }

        private class RegisteredTask : IRegisteredTask
        {
            private readonly List<Process> _running = new List<Process>();
            public string Name { get; set; }
            public Definition Definition { get; set; }

            /// <summary>
            /// Starts each exec action as a child of this process, rather than having the scheduler
            /// service run the task.
            /// </summary>
            public void Run(object parameters)
            {
                foreach (IExecAction action in Definition.ExecActions)
                {
                    _running.Add(Process.Start(new ProcessStartInfo(action.Path) { WorkingDirectory = action.WorkingDirectory }));
                }
            }

            public void Stop(int flags)
            {
                foreach (Process proc in _running)
                {
                    if (!proc.HasExited)
                    {
                        proc.Kill();
                    }
                }
                _running.Clear();
            }
        }

        private class TaskCollection : List<IRegisteredTask>, IRegisteredTaskCollection
        {
        }

        private class Folder : ITaskFolder
        {
            /// <summary>
            /// Flags, account, password, logon type and descriptor are ignored, and the task lasts
            /// only as long as this process, unlike the scheduler's own store.
            /// </summary>
            public IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl)
            {
                lock (_tasks)
                {
                    return _tasks[path] = new RegisteredTask { Name = path, Definition = (Definition)definition };
                }
            }

            public IRegisteredTask GetTask(string path)
            {
                lock (_tasks)
                {
                    RegisteredTask task;
                    if (!_tasks.TryGetValue(path, out task))
                    {
                        throw new System.IO.FileNotFoundException("The task " + path + " does not exist.");
                    }
                    return task;
                }
            }

            public IRegisteredTaskCollection GetTasks(int flags)
            {
                lock (_tasks)
                {
                    TaskCollection tasks = new TaskCollection();
                    tasks.AddRange(_tasks.Values);
                    return tasks;
                }
            }

            public void DeleteTask(string name, int flags)
            {
                lock (_tasks)
                {
                    if (!_tasks.Remove(name))
                    {
                        throw new System.IO.FileNotFoundException("The task " + name + " does not exist.");
                    }
                }
            }
        }
    }
}
