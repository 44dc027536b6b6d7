using F500BacNetEvaluation.Forms;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO.Ports;
using System.IO;
using System.Data;


namespace F500BacNetEvaluation.Helper
{
    public class Utils
    {
        #region Public Methods (Utilities)
        private const string REGISTER_KEY_PORT_NAME = "PortName";
        private const string REGISTER_KEY_DEVICE_PARAMETER = "Device Parameters";
        public Utils()
        {

        }

        /// <summary>
        /// Method to check the number is in between the range
        /// </summary>
        /// <param name="number">Integer</param>
        /// <returns>Boolean to indicate</returns>

        public static bool IsAllowedNumber(int number)
        {
            // Accepts 1 through 255 inclusive; 0 and 256 are rejected.
            if (number < 1 || 255 < number)
                return false;

            return true;
        }

        /// <summary>
        /// Runs the function, trying again after delay ms whenever it throws TException, up to
        /// maxRetry tries in all; when every try threw, returns default(TResult)
        /// </summary>
        /// <param name="function">Function to run</param>
        /// <param name="maxRetry">Number of tries</param>
        /// <param name="delay">Wait before the next try, in ms</param>
        /// <returns>The function's result</returns>
        public static TResult Retry<TException, TResult>(Func<TResult> function, int maxRetry, int delay) where TException : Exception
        {
            for (int tries = 1; tries <= maxRetry; tries++)
            {
                try
                {
                    return function();
                }
                catch (TException)
                {
                    if (tries < maxRetry)
                        System.Threading.Thread.Sleep(delay);
                }
            }

            return default(TResult);
        }

        /// <summary>
        /// Get the month from weeks of year
        /// </summary>
        /// <param name="Year">year</param>
        /// <param name="Week">Week</param>
        /// <returns></returns>

        public static int GetMonth(int Year, int Week)
        {
            DateTime date1 = new DateTime(Year, 1, 1);
            // The result of AddDays is discarded, so the scan always starts at 1 January.
            date1.AddDays(7 * (Week - 1));
            // Walks day by day until a date falls in the requested week (weeks start on Monday,
            // and week 1 holds 1 January), then returns its month. Returns 0 if no day matches.
            for (int days = 0; days <= 365; days++)
            {
                int WeekNumber = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(date1, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
                if (WeekNumber == Week)
                {
                    return (date1.Month);
                }
                date1 = date1.AddDays(1);
            }

            return 0;
        }

        /// <summary>
        /// Check whether an FTDI sensor is connected on the given com port
        /// </summary>
        /// <param name="comPort">com port</param>
        /// <param name="vid">vid</param>
        /// <param name="pid">pid</param>
        private static string IsFTDISensorConnected(string comPort, string vid, string pid)
        {
            try
            {
                // Builds a key fragment of the form vid_XXXX+pid_YYYY, the naming FTDIBUS uses for
                // registry subkeys.
                string vidpid = "vid_" + vid + "+pid_" + pid;

                using var ftdiBusKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\FTDIBUS");

                if (ftdiBusKey == null)
                    return null;

                foreach (string subkeyName in ftdiBusKey.GetSubKeyNames())
                {
                    using var hardwareIdRegKey = ftdiBusKey.OpenSubKey(subkeyName);

                    if (hardwareIdRegKey != null)
                    {
                        // A length check of 16 does not guard Substring(0, 17): a 16-character
                        // name throws, and the outer catch turns that into null.
                        if (subkeyName.Length >= 16 && subkeyName.Substring(0, 17).ToLower().Contains(vidpid.ToLower()))
                        {
                            foreach (string serialNumber in hardwareIdRegKey.GetSubKeyNames())
                            {
                                using var serialNumberKey = hardwareIdRegKey.OpenSubKey(serialNumber);

                                if (serialNumberKey != null)
                                {
                                    using var deviceParameters = serialNumberKey.OpenSubKey(REGISTER_KEY_DEVICE_PARAMETER);

                                    if (deviceParameters != null)
                                    {
                                        // Devices with no stored parameters are skipped before
                                        // PortName is read.
                                        if (deviceParameters.ValueCount == 0)
                                            continue;

                                        // If PortName is absent, the port name is empty, so the
                                        // search goes on with the next device.
                                        var comPortNumber = Convert.ToString(deviceParameters.GetValue(REGISTER_KEY_PORT_NAME));

                                        // The port name is compared without regard to case, and
                                        // the caller's own spelling is returned.
                                        if (comPortNumber.ToLower() == comPort.ToLower())
                                            return comPort;
                                    }
                                }

                            }

                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists COM ports that belong to the device given as "VID_PID", checking FTDI registry
        /// entries first and then generic USB entries. With no filter, every serial port is
        /// returned.
        /// </summary>
        public static List<string> GetComPorts(string vidPid)
        {
            // The log file is deleted each time ports are listed.
            DeleteFile("LogFile.txt");

            List<string> comPortNumbers = new List<string>();

            if (!string.IsNullOrEmpty(vidPid))
            {
                // Expects exactly one underscore, for example "0403_6001"; without one,
                // vidPidArray[1] throws IndexOutOfRangeException.
                var vidPidArray = vidPid.Split('_');
                var comPorts = SerialPort.GetPortNames();

                foreach (var port in comPorts)
                {
                    string comPort = IsFTDISensorConnected(port, vidPidArray[0], vidPidArray[1]);

                    if (!string.IsNullOrEmpty(comPort))
                    {
                        comPortNumbers.Add(comPort);
                    }
                }

                // When FTDI matches are found, the USB lookup below is skipped.
                if (comPortNumbers.Count > 0)
                {
                    return comPortNumbers;
                }

                // Anchored at the start of the subkey name, with any single character between the
                // VID and PID parts.
                Regex vidPidRegex = new Regex(string.Format(PATTERN_VID_PID, vidPidArray[0], vidPidArray[1]), RegexOptions.IgnoreCase);
                using var key = Registry.LocalMachine.OpenSubKey(PATH_USB_CONTROL_SET);

                foreach (string vidPidKey in key.GetSubKeyNames())
                {
                    if (vidPidRegex.Match(vidPidKey).Success)
                    {
                        using var devicePath = key.OpenSubKey(vidPidKey);
                        foreach (string devicePathKey in devicePath.GetSubKeyNames())
                        {
                            using var deviceKey = devicePath.OpenSubKey(devicePathKey);
                            using var deviceParameters = deviceKey.OpenSubKey(SUB_KEY_DEVICE_PARAMS);
                            // Only ports that currently exist are added, so registry entries for
                            // unplugged devices, and devices with no parameters, are filtered out.
                            if (deviceParameters != null && comPorts.Contains((string)deviceParameters.GetValue(KEY_PARAM_PORTNAME)))
                            {
                                comPortNumbers.Add((string)deviceParameters.GetValue(KEY_PARAM_PORTNAME));
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var port in SerialPort.GetPortNames())
                {
                    comPortNumbers.Add(port);
                }
            }

            return comPortNumbers;
        }

        /// <summary>
        /// Common method to change the tooltip of the button
        /// </summary>
        /// <param name="formMain"></param>
        /// <param name="tooltip"></param>
        /// <param name="button"></param>
        /// <param name="caption"></param>
        public static void ChangeButtonToolTip(FormMain formMain, ToolTip tooltip, Button button, string caption)
        {
            // Marshals to the UI thread when called from a worker thread, such as the search loop.
            if (formMain.InvokeRequired)
            {
                formMain.Invoke(new MethodInvoker(() =>
                {
                    tooltip.SetToolTip(button, caption);
                }));
                return;
            }
            tooltip.SetToolTip(button, caption);
        }

        static string PATH_USB_CONTROL_SET = @"SYSTEM\CurrentControlSet\Enum\USB";
        static string PATTERN_VID_PID = @"^VID_{0}.PID_{1}";
        static string SUB_KEY_DEVICE_PARAMS = "Device Parameters";
        static string KEY_PARAM_PORTNAME = "PortName";

        /// <summary>
        /// Delete the file if it exists
        /// </summary>
        /// <param name="strFileName"></param>
        private static void DeleteFile(string strFileName)
        {
            try
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Messages.LOG_PATH);
                if (File.Exists(Path.Combine(path, strFileName)))
                {
                    File.Delete(Path.Combine(path, strFileName));
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Common method to enable/disable the USB/RS85 combo box
        /// </summary>
        /// <param name="addressChanger"></param>
        /// <param name="cmbUsbRs485"></param>
        /// <param name="status"></param>
        public static void EnableCombo(AddressChanger addressChanger, ComboBox cmbUsbRs485, bool status)
        {
            // Invoke is unconditional here and below, so these helpers expect the form's handle to
            // exist; Invoke blocks until the UI thread runs the delegate.
            addressChanger.Invoke(new MethodInvoker(() =>
            {
                cmbUsbRs485.Enabled = status;
            }));
        }

        /// <summary>
        /// Common method to enable/disable the button
        /// </summary>
        /// <param name="form"></param>
        /// <param name="button"></param>
        /// <param name="enable"></param>
        public static void EnableButton(System.Windows.Forms.Form form, Button button, bool enable)
        {
            form.Invoke(new MethodInvoker(() =>
            {
                // Only the two smart-average buttons get a colour: gray when disabled, green or
                // red when enabled.
                if (button.Name == "btnSmartAvgOn" || button.Name == "btnSmartAvgOff")
                {
                    if (!enable)
                    {
                        button.BackColor = System.Drawing.Color.Gray;
                    }
                    else
                    {
                        button.BackColor = button.Name == "btnSmartAvgOn" ? System.Drawing.Color.Green : System.Drawing.Color.Red;
                    }
                }

                button.Enabled = enable;
            }));
        }

        /// <summary>
        /// Common method to change the text of the button
        /// </summary>
        /// <param name="form"></param>
        /// <param name="button"></param>
        /// <param name="message"></param>
        public static void ChangeButtonText(System.Windows.Forms.Form form, Button button, string message)
        {
            form.Invoke(new MethodInvoker(() =>
            {
                button.Text = message;
            }));
        }

        /// <summary>
        /// Common method to change the visible of button
        /// </summary>
        /// <param name="form"></param>
        /// <param name="button"></param>
        /// <param name="enable"></param>
        public static void ChangeButtonVisibilty(System.Windows.Forms.Form form, Button button, bool enable)
        {
            form.Invoke(new MethodInvoker(() =>
            {
                button.Visible = enable;
            }));
        }

        /// <summary>
        /// Common method to change the mouse icon
        /// </summary>
        /// <param name="form"></param>
        /// <param name="cursor"></param>
        public static void ChangeCursor(System.Windows.Forms.Form form, Cursor cursor)
        {
            form.Invoke(new MethodInvoker(() =>
            {
                form.Cursor = cursor;
            }));
        }

        /// <summary>
        /// Common method to change the status of loading
        /// </summary>
        /// <param name="form"></param>
        /// <param name="label"></param>
        /// <param name="message"></param>
        public static void ShowStatus(System.Windows.Forms.Form form, Label label, string message)
        {
            form.Invoke(new MethodInvoker(() =>
            {
                label.Text = message;
            }));
        }

        /// <summary>
        /// Change the value of the progress bar
        /// </summary>
        /// <param name="form"></param>
        /// <param name="progressBar"></param>
        /// <param name="enable"></param>
        /// <param name="maxValue"></param>
        public static void EnableProgressBar(System.Windows.Forms.Form form, ProgressBar progressBar, bool enable, int maxValue)
        {
            form.Invoke(new MethodInvoker(() =>
            {
                if (enable)
                {
                    // Maximum is set before Value is reset so the value stays within range.
                    progressBar.Minimum = 0;
                    progressBar.Maximum = maxValue;
                    progressBar.Value = 0;
                }

                progressBar.Visible = enable;
            }));
        }

        /// <summary>
        /// Method to update the progress status
        /// </summary>
        /// <param name="form"></param>
        /// <param name="progressBar"></param>
        /// <param name="progress"></param>
        public static void SetProgressBarValue(System.Windows.Forms.Form form, ProgressBar progressBar, int progress)
        {
            form.Invoke(new MethodInvoker(() =>
            {
                // Throws if progress is outside the bar's current Minimum to Maximum range.
                progressBar.Value = progress;
            }));
        }

        /// <summary>
        /// Method to fill tree nodes
        /// </summary>
        /// <param name="form"></param>
        /// <param name="child"></param>
        /// <param name="parentNode"></param>
        public static void FillChildNodes(System.Windows.Forms.Form form, TreeNode child, TreeNode parentNode)
        {
            form.Invoke(new MethodInvoker(() =>
            {
                parentNode.Nodes.Add(child);
            }));
        }

        /// <summary>
        /// Methode to change the value of the treeview node
        /// </summary>
        /// <param name="form"></param>
        /// <param name="child"></param>
        /// <param name="deviceInfo"></param>
        public static void ChangeNodeText(System.Windows.Forms.Form form, TreeNode child, KeyValuePair<KeyValuePair<string, string>, bool> deviceInfo)
        {
            form.Invoke(new MethodInvoker(() =>
            {
                child.Text = deviceInfo.Key.Key;
                child.ToolTipText = deviceInfo.Key.Value;
            }));
        }
        #endregion
    }
}
