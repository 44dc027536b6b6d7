/*
 * Runs the ID assignment feature end to end against SensorSim, whose sensors file the tests read
 * back. Each test saves port and MAC range settings, then either fills the AddressChanger form and
 * clicks Start or calls SensorIdHandler directly. It then checks the messages shown, the results
 * table and the sensor line rewritten in the file. Run works on a form that Open has already shown
 * and filled, so Open comes first. The last two tests check Utils.Retry and CompareDeviceID on
 * their own, without the form.
 */
using F500BacNetEvaluation.Forms;
using F500BacNetEvaluation.Helper;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace F500BacNetEvaluation.Tests
{
    public class AddressChangerTests : SensorLineTest
    {
        /// <summary>
        /// Settings are saved before the form is created, and the form is shown before its fields
        /// are set. The search is a range from 1000 to 1100 for one sensor, with 1500 as the ID to
        /// assign.
        /// </summary>
        private AddressChanger Open(int fromMacId, int toMacId)
        {
            SaveSettings(Port, "9600", true, fromMacId, toMacId);
            AddressChanger addressChanger = new AddressChanger();
            addressChanger.Show();
            Ui.Field<TextBox>(addressChanger, "txtSensorCount").Text = "1";
            Ui.Field<RadioButton>(addressChanger, "rbSearchRange").Checked = true;
            Ui.Field<TextBox>(addressChanger, "txtSearchFrom").Text = "1000";
            Ui.Field<TextBox>(addressChanger, "txtSearchTo").Text = "1100";
            Ui.Field<TextBox>(addressChanger, "txtAssignId").Text = "1500";
            return addressChanger;
        }

        private static System.Collections.Generic.List<string> Run(AddressChanger addressChanger)
        {
            Button start = Ui.Field<Button>(addressChanger, "btnStart");
            return Ui.Answering(() =>
            {
                start.PerformClick();
                // Waiting first for Start to turn disabled and then for it to turn enabled again
                // spans the whole run, since the second wait alone could return before the click
                // had taken effect. The final 300 ms pump gives messages raised at the end of the
                // run time to appear and be collected.
                Ui.PumpUntil(() => !start.Enabled, 5000);
                Ui.PumpUntil(() => start.Enabled, 75000);
                Ui.Pump(300);
            });
        }

        [Fact]
        public void SensorFoundInTheRangeGetsTheNewId()
        {
            // The sensor on MAC 5 lies inside MACs 4 to 6, and its device ID 1001 lies inside the
            // search range 1000 to 1100. So it is the one sensor found, and its row reads MAC 5,
            // old ID 1001, new ID 1500, all as strings.
            AddressChanger addressChanger = Open(4, 6);

            var messages = Run(addressChanger);

            Assert.Equal(new[] { string.Format(Messages.FORMAT_INFO_CONNECT_SENSOR, 1), string.Format(Messages.FORMAT_INFO_LABEL_SENSOR, 1, 1500) }, messages);
            DataRow row = Ui.Field<DataTable>(addressChanger, "_results").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "5", "1001", "1500" }, row.ItemArray);
            // SensorSim rewrites a sensor line only when the present value of object 2.1 is
            // written. So this line shows that 1500 went to that object.
            Assert.Contains("sensor|5|1500", File.ReadAllLines(SensorsFile));
        }

        [Fact]
        public void SearchThatFindsNothingReportsIt()
        {
            // No sensor in the file sits on MACs 10 to 20, so the connect message is expected to
            // be followed by the find failure, with no row added.
            AddressChanger addressChanger = Open(10, 20);

            var messages = Run(addressChanger);

            Assert.Equal(new[] { string.Format(Messages.FORMAT_INFO_CONNECT_SENSOR, 1), Messages.ERR_DEVICE_FIND_FAILED }, messages);
            Assert.Equal("No device found in the MAC address range 10 && 20", Ui.Field<Label>(addressChanger, "lblStatus").Text);
            Assert.Empty(Ui.Field<DataTable>(addressChanger, "_results").Rows);
        }

        [Fact]
        public void RangeStopsOnceItsLastIdIsAssigned()
        {
            SaveSettings(Port, "9600", true, 4, 6);
            SensorIdHandler handler = new SensorIdHandler(new ProcessINIFile(), Port, 9600);
            var messages = new System.Collections.Generic.List<string>();
            // Only the message text is kept; buttons and icon are ignored.
            handler.ShowMessage += (message, buttons, icon) => messages.Add(message);
            // Two sensors are asked for, but the assign range holds only ID 1500. So after the
            // first assignment the expected messages end with the warning that the maximum is
            // assigned.
            AssignerSettings settings = new AssignerSettings { Count = 2, SearchMode = Mode.Range, SearchFrom = 1000, SearchTo = 2000, AssignMode = Mode.Range, AssignFrom = 1500, AssignTo = 1500 };

            handler.AssignRangeOfIds(settings);

            Assert.Equal(new[] { string.Format(Messages.FORMAT_INFO_CONNECT_SENSOR, 1), string.Format(Messages.FORMAT_INFO_LABEL_SENSOR, 1, 1500), Messages.WARN_MAX_SENSOR_ASSIGNED }, messages);
            Assert.Contains("sensor|5|1500", File.ReadAllLines(SensorsFile));
        }

        [Theory]
        [InlineData("", "1", "ERR_PORT_SELECTION")]
        [InlineData("/dev/ttyUSB0", "x", "ERR_INVALID_SENSOR_COUNT")]
        [InlineData("/dev/ttyUSB0", "0", "ERR_VALID_SENSOR_COUNT")]
        [InlineData("/dev/ttyUSB0", "2", "ERR_COUNT_VS_RANGE")]
        public void StartRefusesInvalidFields(string port, string count, string message)
        {
            AddressChanger addressChanger = Open(4, 6);
            Ui.Field<ComboBox>(addressChanger, "cmbUsbRs485").Text = port;
            Ui.Field<TextBox>(addressChanger, "txtSensorCount").Text = count;
            // Each row breaks one field: an empty port, a count that is not a number, a count of
            // zero, or a count of 2 against an assign range holding only ID 1500. The third column
            // names the single message expected.
            Ui.Field<RadioButton>(addressChanger, "rbAssignRange").Checked = true;
            Ui.Field<TextBox>(addressChanger, "txtAssignFrom").Text = "1500";
            Ui.Field<TextBox>(addressChanger, "txtAssignTo").Text = "1500";

            var messages = Ui.Answering(() => Ui.Field<Button>(addressChanger, "btnStart").PerformClick());

            Assert.Equal(new[] { Ui.Message(message) }, messages);
        }

        [Fact]
        public void RetryTriesAgainOnTheGivenExceptionUpToTheMaximum()
        {
            int calls = 0;
            // With a maximum of 3, the lambda throws on calls 1 and 2 and returns 7 on call 3. So
            // Retry is expected to return 7 after exactly 3 calls.
            Assert.Equal(7, Utils.Retry<CommunicationFailedException, int>(() => ++calls < 3 ? throw new CommunicationFailedException() : 7, 3, 1));
            Assert.Equal(3, calls);

            calls = 0;
            // When every attempt throws the handled exception, the test expects default(bool),
            // which is false, after 3 calls instead of an exception.
            Assert.False(Utils.Retry<CommunicationFailedException, bool>(() => { calls++; throw new CommunicationFailedException(); }, 3, 1));
            Assert.Equal(3, calls);

            // An exception of any other type is expected to pass straight out of Retry.
            Assert.Throws<InvalidOperationException>(() => Utils.Retry<CommunicationFailedException, bool>(() => throw new InvalidOperationException(), 3, 1));
        }

        /// <summary>
        /// In Single mode the ID must equal SearchId, so 1001 matches and 1000 does not. In Range
        /// mode the rows show SearchId playing no part and 1000 to 1100 accepted inclusively: 1100
        /// passes, while 1101 and 999 fail.
        /// </summary>
        [Theory]
        [InlineData(Mode.Single, 1001, 1001, true)]
        [InlineData(Mode.Single, 1000, 1001, false)]
        [InlineData(Mode.Range, 0, 1100, true)]
        [InlineData(Mode.Range, 1100, 1101, false)]
        [InlineData(Mode.Range, 1001, 999, false)]
        public void CompareDeviceIdChecksTheSearchSettings(Mode mode, int searchId, int deviceId, bool expected)
        {
            SensorIdHandler handler = new SensorIdHandler(new ProcessINIFile(), Port, 9600);
            // _deviceID is private, so reflection sets the ID that CompareDeviceID checks.
            typeof(SensorIdHandler).GetField("_deviceID", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(handler, deviceId);
            AssignerSettings settings = new AssignerSettings { SearchMode = mode, SearchId = searchId, SearchFrom = 1000, SearchTo = 1100 };

            Assert.Equal(expected, handler.CompareDeviceID(settings));
        }
    }
}
