/*
 * Turns start-at-logon on and off by two means: a LorbeRel value under the current user's Run
 * registry key, and a Task Scheduler task named by TASK_NAME. The registry key is opened with
 * write access on first use and kept in Reg. The task methods first check that the Schedule
 * service is running, and when it is not they return false without touching any task.
 */
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using System.ServiceProcess;
using System.Windows;

using FenroZo.Code.Handlers;
using FenroZo.Code.DataTypes;

namespace FenroZo.Code.Helpers
{
    public static class AutoRun
    {
        private static RegistryKey Reg;

        private const string TASK_NAME = "LorbeRel Client auto-start";

        #region Classic Software\Microsoft\Windows\CurrentVersion\Run
        private static void OpenKey()
        {
            Reg = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
        }
        /// <summary>
        /// Opens the key on first use and returns true when a LorbeRel value of any content exists.
        /// </summary>
        public static bool Check()
        {
            if (Reg == null)
                OpenKey();

            return Reg.GetValue("LorbeRel") != null;
        }
        /// <summary>
        /// Enabling stores the AppDataExe path. Disabling passes false, so a missing value raises
        /// no error.
        /// </summary>
        public static void Set(bool enabled)
        {
            Log.Add(LogType.EventFyi, "AutoRun::Set( !~Green~{0} )", enabled);
            if (Reg == null)
                OpenKey();

            if (enabled)
                Reg.SetValue("LorbeRel", Configuration.AppDataExe);
            else
                Reg.DeleteValue("LorbeRel", false);
        }
        /// <summary>
        /// Reads Reg without opening it, so Check or Set must have run first. With no LorbeRel
        /// value, GetValue returns null and ToString throws.
        /// </summary>
        public static string Get()
        {
            return Reg.GetValue("LorbeRel").ToString();
        }
        #endregion

        #region Task scheduler for Vista or higher
        /// <summary>
        /// FindTask also searches subfolders. A task that exists but is disabled counts as not set.
        /// </summary>
        public static bool AutoStartTaskIsSet()
        {
            if (GetTaskSchedulerStatus() != ServiceControllerStatus.Running)
            {
                Log.Add(LogType.EventFyi, "'Task scheduler' service is not running - defaulting Setting's auto-start to 'false'..");
                return false;
            }

            using (TaskService ts = new TaskService())
            {
                Task lorberel_task = ts.FindTask(TASK_NAME, true);
                if (lorberel_task != null && lorberel_task.IsActive)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Returns true once the definition is registered. If the service is stopped it returns
        /// false and, when asked, tells the user in a message box.
        /// </summary>
        public static bool CreateAutoStartTask(bool showMessageDialogToUser = false)
        {
            Log.Add(LogType.EventFyi, "AutoRun::CreateAutoStartTask()");
            if (GetTaskSchedulerStatus() != ServiceControllerStatus.Running)
            {
                Log.Add(LogType.EventFyi, "'Task scheduler' service is not running - unable to create a task for auto-start..");

                if (showMessageDialogToUser)
                    MessageBox.Show("Unable to create an auto-start task!\nPlease, make sure 'Task Scheduler' service is running!");

                return false;
            }

            using (TaskService ts = new TaskService())
            {
                // Need to delete a task with the same name first.
                ts.RootFolder.DeleteTask(TASK_NAME, false);

                TaskDefinition td = ts.NewTask();
                td.RegistrationInfo.Description = TASK_NAME;

                // The following task causes length of boot time to feel-shorter as the app launches right after logging in - before Explorer.
                td.Triggers.Add(new LogonTrigger());
				td.Actions.Add(new ExecAction(Configuration.AppDataExe));

                // Don't stop task if laptop goes on battery power.
                td.Settings.StopIfGoingOnBatteries = false;

                // Priority is high as it goes before everything else / most of other tasks / explorer on boot.
                td.Settings.Priority = System.Diagnostics.ProcessPriorityClass.High;

                // Run with admin rights
                if (Utilities.IsVistaOrHigher())
                    td.Principal.RunLevel = TaskRunLevel.Highest;

                // Allow the task to start on battery power.
                td.Settings.DisallowStartIfOnBatteries = false;

                // Registration follows the delete above, so repeated calls leave one task holding
                // the current settings.
                ts.RootFolder.RegisterTaskDefinition(TASK_NAME, td);
            }

            return true;
        }
        /// <summary>
        /// Deleting with false raises no error when the task does not exist, so removing twice
        /// still returns true.
        /// </summary>
        public static bool RemoveAutoStartTask(bool showMessageDialogToUser = false)
        {
            Log.Add(LogType.EventFyi, "AutoRun::RemoveAutoStartTask()");
            if (GetTaskSchedulerStatus() != ServiceControllerStatus.Running)
            {
                Log.Add(LogType.EventFyi, "'Task scheduler' service is not running - unable to delete the task for auto-start..");

                if (showMessageDialogToUser)
                    MessageBox.Show("Unable to remove the auto-start task!\nPlease, make sure 'Task Scheduler' service is running!");

                return false;
            }

            using (TaskService ts = new TaskService())
            {
                ts.RootFolder.DeleteTask(TASK_NAME, false);
            }

            return true;
        }
        /// <summary>
        /// Schedule is the Windows service name of Task Scheduler. Other statuses, such as Stopped
        /// or StartPending, count as not running.
        /// </summary>
        private static ServiceControllerStatus GetTaskSchedulerStatus()
        {
            using (ServiceController sc = new ServiceController("Schedule"))
                return sc.Status;
        }
        #endregion
    }
};
