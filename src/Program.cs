/*
 * Entry point that allows one launcher at a time through a named mutex, builds the culture
 * strings, passes the command-line arguments to Install, and only then creates the forms and runs
 * the application context.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace RenroZo
{
    static class Program
    {
        /// <summary>
        /// A second launcher is refused while the first holds the named mutex.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool isCreatedNew;
            // The using block keeps the mutex open through Application.Run, so a second start is
            // refused until this launcher's message loop ends.
            using (Mutex mutex = new Mutex(true, RobLauncherStringBundle.LauncherProcessName, out isCreatedNew))
            {
                if (false == isCreatedNew)
                {
                    RobLauncherMgmt.Instance.CloseApplication_ByError(StringIds.AlreadyRunningProcess);
                    return;
                }

                if (false == RobLauncherStringBundle.BuildCultureInfo())
                {
                    RobLauncherMgmt.Instance.CloseApplication_ByError(StringIds.FailCultureInfo);
                    return;
                }

                // When Install returns false, Main returns without a form or message loop.
                if (RobLauncherMgmt.Instance.Install(args))
                {
                    RobLauncherMgmt.Instance.CreateForm();
                    Application.Run(RobLauncherMgmt.Instance.AppContext);
                }
            }
        }
    }
}
