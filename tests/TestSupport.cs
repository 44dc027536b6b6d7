/*
 * Drives the forms on the test thread. Ui pumps the message loop, answers message boxes from a
 * timer, hands other modal dialogs to the test and reaches private members by reflection.
 * SettingsTest points the static INI path at a new temporary folder per test and disposes every
 * open form afterwards. SensorLineTest adds a socat pseudo-terminal pair whose far end a
 * background thread serves. Tests run one at a time, as the INI path and the open form list are
 * shared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace F500BacNetEvaluation.Tests
{
    /// <summary>
    /// Runs the forms as a user would: pumps the message loop, answers message boxes and hands
    /// other dialogs to the test.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Polls done, processing pending window messages and sleeping 20 ms between checks, and
        /// throws once timeoutMs, 20 s by default, has passed.
        /// </summary>
        public static void PumpUntil(Func<bool> done, int timeoutMs = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    throw new TimeoutException("The form did not reach the expected state");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The timeout is a second longer than the wait, so Pump(500) returns after about 500
            // ms instead of throwing.
            PumpUntil(() => watch.ElapsedMilliseconds >= milliseconds, milliseconds + 1000);
        }

        /// <summary>
        /// Runs the action while every message box is answered with OK and its text recorded;
        /// each other modal dialog is handed once to onDialog.
        /// </summary>
        public static List<string> Answering(Action action, Action<Form> onDialog = null)
        {
            var texts = new List<string>();
            var handled = new HashSet<Form>();
            // A forms timer ticks on this thread even inside the modal loop of a box or dialog the
            // action opened, which is how such forms get answered.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // Copied first, since answering and opening forms changes OpenForms during the
                // loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    // A hidden form is skipped without being recorded, so it is handled once
                    // visible; a recorded form is never handled again.
                    if (!form.Visible || !handled.Add(form))
                        continue;
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        texts.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                        Button ok = form.Controls.OfType<Button>().FirstOrDefault(button => button.Text == "OK");
                        // Posted, so the box closes after this tick returns; a box without an OK
                        // button is closed instead.
                        form.BeginInvoke(ok != null ? ok.PerformClick : (MethodInvoker)form.Close);
                    }
                    else if (form.Modal && onDialog != null)
                    {
                        // A visible non-modal form is recorded and left alone.
                        onDialog(form);
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Stopped even if the action throws, so the timer answers nothing afterwards.
                timer.Stop();
                timer.Dispose();
            }
            return texts;
        }

        public static T Field<T>(object target, string name)
        {
            // A name not found on the runtime type makes GetValue throw a NullReferenceException.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args);
        }

        public static void Click(Form form, string button)
        {
            Button target = Field<Button>(form, button);
            // Posting lets the caller, often an onDialog handler inside a tick, return before the
            // button's handler runs.
            form.BeginInvoke((MethodInvoker)target.PerformClick);
        }

        public static string Message(string name)
        {
            // Reads a public static field of Messages by name, such as NO_VALID_MACID.
            return (string)typeof(Messages).GetField(name).GetValue(null);
        }
    }

    /// <summary>
    /// Each test gets its own Settings.ini: Messages.INI_PATH is pointed at a fresh folder.
    /// </summary>
    public abstract class SettingsTest : IDisposable
    {
        protected readonly string Folder;
        protected readonly string IniFile;

        protected SettingsTest()
        {
            Folder = Path.Combine(Path.GetTempPath(), "f500-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            IniFile = Path.Combine(Folder, "Settings.ini");
            Messages.INI_PATH = IniFile;
        }

        protected void SaveSettings(string comPort, string baudRate, bool isRange, int fromMacId, int toMacId)
        {
            ProcessINIFile ini = new ProcessINIFile();
            ini.WriteValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_COM_PORT, comPort);
            // A null baud rate leaves that key unwritten.
            if (baudRate != null)
                ini.WriteValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_BAUDRATE, baudRate);
            ini.WriteValue(ProcessINIFile.SECTION_DEVICE_SETTINGS, ProcessINIFile.KEY_IS_MACID_RANGE, isRange.ToString());
            ini.WriteValue(ProcessINIFile.SECTION_DEVICE_SETTINGS, ProcessINIFile.KEY_FROM_MACID, fromMacId.ToString());
            ini.WriteValue(ProcessINIFile.SECTION_DEVICE_SETTINGS, ProcessINIFile.KEY_TO_MACID, toMacId.ToString());
        }

        public virtual void Dispose()
        {
            // Copied first, since disposing a form removes it from OpenForms.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// A socat pty pair with the sensor stand-in on the far end, serving a copy of the sample
    /// sensors file; Port is the program's end.
    /// </summary>
    public abstract class SensorLineTest : SettingsTest
    {
        protected readonly string Port;
        protected readonly string SensorsFile;
        private readonly Process _socat;

        protected SensorLineTest()
        {
            Port = Path.Combine(Folder, "ttyUSB0");
            string sensorEnd = Path.Combine(Folder, "sensor-end");
            SensorsFile = Path.Combine(Folder, "sensors.txt");
            // The sample beside the test assembly is copied, so a test may change its copy.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sensors.txt"), SensorsFile);
            // socat links two raw pseudo-terminals without echo and puts symlinks to them at Port
            // and sensor-end.
            _socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + sensorEnd) { UseShellExecute = false });
            // Both links must exist before the serving thread opens its end; the wait throws after
            // 5 s.
            Ui.PumpUntil(() => File.Exists(Port) && File.Exists(sensorEnd), 5000);
            new Thread(() => SensorSim.Program.Serve(sensorEnd, SensorsFile)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// True while this process holds the program's end of the line open.
        /// </summary>
        protected bool PortIsOpen()
        {
            // The fd links of this process end in the pty that Port links to when the port is open.
            string command = "ls -l /proc/" + Process.GetCurrentProcess().Id + "/fd | grep -q -- \"-> $(readlink " + Port + ")$\"";
            // grep -q exits with 0 on a match, so the exit code is the answer.
            Process check = Process.Start(new ProcessStartInfo("bash", "-c '" + command + "'") { UseShellExecute = false });
            check.WaitForExit();
            return check.ExitCode == 0;
        }

        public override void Dispose()
        {
            // socat is stopped before the folder holding its links is deleted.
            _socat.Kill();
            _socat.WaitForExit();
            base.Dispose();
        }
    }
}
