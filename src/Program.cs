/*
 * Runs one copy of the application per machine. A named mutex with the Global prefix is claimed
 * without waiting, and a second copy shows a notice and exits. The first copy enables visual
 * styles and runs the splash screen form as its message loop, inside the using block, so the mutex
 * stays held while the application runs.
 */
using F500BacNetEvaluation.Forms;
using System;
using System.Threading;
using System.Windows.Forms;

namespace F500BacNetEvaluation
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            using (Mutex mutex = new Mutex(false, "Global\\" + "29faebf8-cf15-4c70-92cf-a8788a53407e"))
            {
                if (!mutex.WaitOne(0, false))
                {
                    MessageBox.Show("Software already running", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                // Any exception escaping the UI loop is shown before the process ends.
                try
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new FormSplashScreen());
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
