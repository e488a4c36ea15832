/*
 * Installs, starts and removes a notification helper that Windows Task Scheduler launches at user
 * logon. Install copies the embedded zip into the dashboard folder, extracts it into a subfolder
 * and registers the logon task; Install.BeginInstall then calls
 * StartDashboardNotificationManagerTask so the helper runs without waiting for the next logon.
 * Uninstall.BeginUninstall calls DeleteDashboardNotificationManagerTask and then
 * RemoveNotifications, which runs the helper with -uninstall from both the current and the
 * Globals.WDDashboardFolder location. Each Task Scheduler method opens its own connection; only
 * the path and name fields are shared.
 */
using Common;
using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using Dashboard.Services.Shared;

namespace Installer.Core
{
    class DashboardNotificationManagerInstaller
    {
        private const string DashboardNotificationManagerName = "DashboardNotificationManager";
        /// <summary>
        /// Both paths are built once at construction from Globals; the second points into
        /// Globals.WDDashboardFolder and is only probed during removal.
        /// </summary>
        private string DashboardNotificationManagerPath = Globals.DashboardFolder + "\\DashboardNotificationManager\\DashboardNotificationManager.exe";
        private string DashboardNotificationManagerPathOld = Globals.WDDashboardFolder + "\\DashboardNotificationManager\\DashboardNotificationManager.exe";
        private const string DashboardNotificationManagerTaskName = "DashboardNotificationManager Task";
        private const string DashboardNotificationManagerZip = "DashboardNotificationManager.zip";

        public DashboardNotificationManagerInstaller()
        {
        }

        public void Install()
        {
            // The zip is written to disk first because ExtractOverwriting opens archives by path;
            // ExtractCopiedResourceTo then finds it by bare name, relying on the current directory
            // being Globals.DashboardFolder, which BeginInstall sets earlier.
            ResourceHelper.CopyResourceTo(DashboardNotificationManagerZip, Globals.DashboardFolder);
            ResourceHelper.ExtractCopiedResourceTo(DashboardNotificationManagerZip, Globals.DashboardFolder + DashboardNotificationManagerName);

            CreateDashboardNotificationManagerTask();
        }

        private void CreateDashboardNotificationManagerTask()
        {
            try
            {
                TaskScheduler.ITaskService taskService = new TaskScheduler.TaskScheduler();

                // Connect with no arguments binds to the local Task Scheduler as the current user.
                taskService.Connect();

                TaskScheduler.ITaskFolder taskFolder = taskService.GetFolder("\\");
                TaskScheduler.ITaskDefinition task = taskService.NewTask(0);

                task.RegistrationInfo.Author = "SelleTor";
                task.RegistrationInfo.Description = "Manages Windows notifications from Dashboard.";
                // The task runs in the logged-on user's interactive session at the limited run
                // level, so the helper does not inherit the installer's elevated rights.
                task.Principal.LogonType = TaskScheduler._TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN;
                task.Principal.RunLevel = TaskScheduler._TASK_RUNLEVEL.TASK_RUNLEVEL_LUA;
                // A missed start may run later, and clearing the battery flag lets the task start
                // on battery power.
                task.Settings.StartWhenAvailable = true;
                task.Settings.Enabled = true;
                task.Settings.Compatibility = TaskScheduler._TASK_COMPATIBILITY.TASK_COMPATIBILITY_V2_1;
                task.Settings.DisallowStartIfOnBatteries = false;

                // No user id is set on the trigger, so it fires when any user logs on.
                TaskScheduler.ILogonTrigger trigger = (TaskScheduler.ILogonTrigger)task.Triggers.Create(TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON);
                trigger.Enabled = true;

                TaskScheduler.IExecAction taskAction = (TaskScheduler.IExecAction)task.Actions.Create(TaskScheduler._TASK_ACTION_TYPE.TASK_ACTION_EXEC);
                taskAction.Path = DashboardNotificationManagerPath;
                taskAction.WorkingDirectory = Globals.DashboardFolder;
                // TASK_CREATE_OR_UPDATE replaces a task of the same name, so reinstalling does not
                // fail on an existing registration.
                taskFolder.RegisterTaskDefinition(DashboardNotificationManagerTaskName, task, (int)TaskScheduler._TASK_CREATION.TASK_CREATE_OR_UPDATE, null, null, TaskScheduler._TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN, null);
            }
            catch(Exception e)
            {
                Console.WriteLine(string.Format("Error creating {0}! {1}", DashboardNotificationManagerTaskName, e));
                throw;
            }
        }

        public void StartDashboardNotificationManagerTask()
        {
            try
            {
                TaskScheduler.ITaskService taskService = new TaskScheduler.TaskScheduler();

                taskService.Connect();

                TaskScheduler.ITaskFolder taskFolder = taskService.GetFolder("\\");
                // GetTask throws when the task is not registered; the error is logged and rethrown
                // to the caller.
                TaskScheduler.IRegisteredTask registeredTask = taskFolder.GetTask(DashboardNotificationManagerTaskName);

                // Starts the task now with no parameters and returns without waiting for the
                // helper to exit.
                registeredTask.Run(null);
            }
            catch(Exception e)
            {
                Console.WriteLine(string.Format("Error starting Dashboard Notification Manager: {0}", e));
                throw;
            }
        }

        public void DeleteDashboardNotificationManagerTask()
        {
            try
            {
                TaskScheduler.ITaskService taskService = new TaskScheduler.TaskScheduler();

                taskService.Connect();

                TaskScheduler.ITaskFolder taskFolder = taskService.GetFolder("\\");
                // Matching by name in the enumeration means a missing task is not an error:
                // nothing matches and the method returns quietly.
                TaskScheduler.IRegisteredTaskCollection tasks = taskFolder.GetTasks(0);

                foreach (TaskScheduler.IRegisteredTask task in tasks)
                {
                    if (task.Name == DashboardNotificationManagerTaskName)
                    {
                        Console.WriteLine("Task found!");
                        // The running instance is stopped before its definition is deleted.
                        task.Stop(0);
                        taskFolder.DeleteTask(DashboardNotificationManagerTaskName, 0);
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(string.Format("Error deleting Dashboard Notification Manager: {0}", e));
                throw;
            }
        }

        public void RemoveNotifications()
        {
            // Each launch returns once the process has started; disposing the Process object only
            // releases its handle and does not wait for the helper to finish.
            ProcessStartInfo procInfo = new ProcessStartInfo();
            procInfo.FileName = DashboardNotificationManagerPath;
            procInfo.Arguments = "-uninstall";

            if (File.Exists(DashboardNotificationManagerPath))
            {
                try
                {
                    using (Process proc = Process.Start(procInfo))
                    {
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            // Both locations are checked independently, so helpers present in both folders are
            // both run; a missing file is skipped without error.
            if (File.Exists(DashboardNotificationManagerPathOld))
            {
                ProcessStartInfo procInfoOld = new ProcessStartInfo();
                procInfoOld.FileName = DashboardNotificationManagerPathOld;
                procInfoOld.Arguments = "-uninstall";
                try
                {
                    using (Process proc = Process.Start(procInfoOld))
                    {
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
}
