/*
 * Exercises the main window and the BACnet link against SensorSim on the test line. The tests edit
 * the sensors file to change what it reports and read the file back to see what was written.
 * Window tests connect, wait on the connect button's text and disconnect at the end. Link tests
 * open BACnet directly and collect device alerts, and the last theory calls GetDeviceItems on a
 * form that never connects. Values in the file are raw numbers that the window scales for display,
 * so Velocity 2500 shows as 2.5.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.BACnet;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace F500BacNetEvaluation.Tests
{
    public class FindSensorsTests : SensorLineTest
    {
        /// <summary>
        /// Saves the MAC range 5 to 5, which holds the one sensor with device 1001. It then treats
        /// the button reading Disconnect as the sign that the connection is up.
        /// </summary>
        private FormMain Connect()
        {
            SaveSettings(Port, "9600", false, 5, 5);
            FormMain formMain = new FormMain();
            formMain.Show();
            Ui.Field<Button>(formMain, "btnConnect").PerformClick();
            Ui.PumpUntil(() => Ui.Field<Button>(formMain, "btnConnect").Text == Messages.BUTTON_DISCONNECT);
            return formMain;
        }

        private static void Disconnect(FormMain formMain)
        {
            Ui.Field<Button>(formMain, "btnConnect").PerformClick();
            Ui.PumpUntil(() => Ui.Field<Button>(formMain, "btnConnect").Text == Messages.BUTTON_CONNECT);
        }

        private static List<string> Texts(TreeNode node)
        {
            return node.Nodes.Cast<TreeNode>().Select(child => child.Text).ToList();
        }

        [Fact]
        public void FindConnectedSensorsFillsTheTree()
        {
            FormMain formMain = Connect();

            TreeView tree = Ui.Field<TreeView>(formMain, "treeDisplay");
            // A single device node is expected, with readings as its first child and
            // configurations as its second. Later tests reach the readings through
            // Nodes[0].Nodes[0] on that order.
            TreeNode device = tree.Nodes.Cast<TreeNode>().Single();
            Assert.Equal("Device ID: 1001", device.Text);
            Assert.Equal(new[] { "Sensor readings", "Sensor configurations" }, Texts(device));
            Assert.Contains("Current Velocity(m/s):2.5", Texts(device.Nodes[0]));
            Assert.Contains("Ambient Temperature (°C):21.5", Texts(device.Nodes[0]));
            Assert.Contains("Velocity High Range(mm/s):10000", Texts(device.Nodes[0]));
            Assert.Contains("Baudrate:38400", Texts(device.Nodes[1]));
            Assert.Contains("Calibration Date(Year/Week):2023/14", Texts(device.Nodes[1]));
            Assert.Contains("Serial Number:F500-10234", Texts(device.Nodes[1]));
            Assert.DoesNotContain(Texts(device.Nodes[1]), text => text.StartsWith(Messages.OBJECT_QUICK_AVG));
            Disconnect(formMain);
        }

        [Fact]
        public void PollingShowsChangedValuesUntilDisconnect()
        {
            FormMain formMain = Connect();
            TreeNode readings = Ui.Field<TreeView>(formMain, "treeDisplay").Nodes[0].Nodes[0];

            // After this edit, the next poll should show 3.1, since 3100 is scaled by 1000.
            File.WriteAllText(SensorsFile, File.ReadAllText(SensorsFile).Replace("object|0|0|Velocity|real|2500", "object|0|0|Velocity|real|3100"));
            Ui.PumpUntil(() => Texts(readings).Contains("Current Velocity(m/s):3.1"));

            // Closing while connected is expected to be refused with one message and to leave the
            // window visible.
            var refused = Ui.Answering(() => formMain.Close());
            Assert.Equal(new[] { Messages.DISCONNECT_BACNET_DEVICE }, refused);
            Assert.True(formMain.Visible);

            Disconnect(formMain);
            Assert.True(Ui.Field<Button>(formMain, "btnSettings").Enabled);
            Assert.False(PortIsOpen());
            // This replace only matches because the earlier edit left 3100 in the file. After 1.5
            // s the tree must still show 3.1, which shows that polling ended with the disconnect.
            File.WriteAllText(SensorsFile, File.ReadAllText(SensorsFile).Replace("object|0|0|Velocity|real|3100", "object|0|0|Velocity|real|4200"));
            Ui.Pump(1500);
            Assert.Contains("Current Velocity(m/s):3.1", Texts(readings));
        }

        [Fact]
        public void SmartAveragingWritesBinaryValueZero()
        {
            FormMain formMain = Connect();

            var messages = Ui.Answering(() =>
            {
                Ui.Call(formMain, "btnSmartAvg_Click", Ui.Field<Button>(formMain, "btnSmartAvgOn"), System.EventArgs.Empty);
                // The wait needs both the written value in the file and the connect button enabled
                // again, so the write has finished before the messages are checked.
                Ui.PumpUntil(() => File.ReadAllLines(SensorsFile).Contains("object|5|0|Smart Avg|enumerated|1") && Ui.Field<Button>(formMain, "btnConnect").Enabled);
            });

            Assert.Empty(messages);
            // SensorSim keeps the first five columns and replaces only the value, so the line must
            // read enumerated|1 after the write.
            Assert.Equal("object|5|0|Smart Avg|enumerated|1", File.ReadAllLines(SensorsFile).First(line => line.Contains("Smart Avg")));
            Disconnect(formMain);
        }

        [Fact]
        public void NoSensorInTheMacRangeEndsInTheFailureMessage()
        {
            // No sensor has a MAC from 10 to 20, so connecting is expected to give up within the
            // 75 s allowed and show only the failure message naming the port.
            SaveSettings(Port, "9600", true, 10, 20);
            FormMain formMain = new FormMain();
            formMain.Show();
            Button connect = Ui.Field<Button>(formMain, "btnConnect");

            var messages = Ui.Answering(() =>
            {
                connect.PerformClick();
                Ui.PumpUntil(() => connect.Enabled && connect.Text == Messages.BUTTON_CONNECT, 75000);
                Ui.Pump(500);
            });

            Assert.Equal(new[] { string.Format(Messages.FAILED_FIND_F500, Port) }, messages);
            // After the failure, the settings button must be usable again and the port closed.
            Assert.True(Ui.Field<Button>(formMain, "btnSettings").Enabled);
            Assert.False(PortIsOpen());
        }

        [Fact]
        public void PollingErrorIsShownAndTheWindowCanThenClose()
        {
            FormMain formMain = Connect();
            TreeNode readings = Ui.Field<TreeView>(formMain, "treeDisplay").Nodes[0].Nodes[0];

            var messages = Ui.Answering(() =>
            {
                // A reading that names no object makes the polling worker throw.
                readings.Nodes[0].Tag = null;
                // The worker's failure is expected to end the connection by itself and turn the
                // button back to Connect. The extra 500 ms gives the error message time to appear.
                Ui.PumpUntil(() => Ui.Field<Button>(formMain, "btnConnect").Text == Messages.BUTTON_CONNECT);
                Ui.Pump(500);
            });

            Assert.Single(messages);
            Assert.False(PortIsOpen());
            // Once the error has disconnected it, closing must show no message and hide the
            // window.
            Assert.Empty(Ui.Answering(formMain.Close));
            Assert.False(formMain.Visible);
        }

        /// <summary>
        /// A BACnet link on the test's line for the MAC IDs from..to, recording each device alert.
        /// </summary>
        private BACnet Open(int fromMacId, int toMacId, List<KeyValuePair<int, IList<BacnetValue>>> alerts)
        {
            // SensorSim answers Who-Is for MACs above the source and up to the max master. If
            // these arguments reach it in that role, passing fromMacId - 1 makes fromMacId itself
            // answer, so Open(5, 7) covers MACs 5, 6 and 7.
            BACnet bacnet = new BACnet(Port, 9600, fromMacId - 1, toMacId);
            // Adds under a lock on the list itself, keeping only the device ID and the object
            // list; the MAC argument is dropped.
            bacnet._deviceAlert += (id, objectList, mac) => { lock (alerts) alerts.Add(new KeyValuePair<int, IList<BacnetValue>>(id, objectList)); };
            bacnet.SetBACnet();
            return bacnet;
        }

        [Fact]
        public void SensorsAnsweringTogetherAreReportedWithTheirOwnObjectsAndTakeBinaryStates()
        {
            var alerts = new List<KeyValuePair<int, IList<BacnetValue>>>();
            BACnet bacnet = Open(5, 7, alerts);
            // Two sensors answer in MACs 5 to 7, and both must be reported before the checks.
            Ui.PumpUntil(() => alerts.Count == 2);

            foreach (var alert in alerts)
                Assert.Equal(new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, (uint)alert.Key), alert.Value[0].Value);
            // Binary value 0 of device 1001 is the Smart Avg object, which the file stores as
            // enumerated, so writing true must leave 1 in its value column.
            Assert.True(bacnet.WriteScalarValue(1001, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_VALUE, 0), BacnetPropertyIds.PROP_PRESENT_VALUE, true));
            Assert.Equal("object|5|0|Smart Avg|enumerated|1", File.ReadAllLines(SensorsFile).First(line => line.Contains("Smart Avg")));
            bacnet.Close();
        }

        [Fact]
        public void SensorWhoseObjectListWasNotReadIsReportedOnItsNextIAm()
        {
            var alerts = new List<KeyValuePair<int, IList<BacnetValue>>>();
            string sensors = File.ReadAllText(SensorsFile);
            BACnet bacnet = Open(5, 5, alerts);
            Ui.PumpUntil(() => bacnet._deviceFound);

            // The sensor leaves the bus before its object list is read, so the read times out.
            File.WriteAllText(SensorsFile, sensors.Replace("sensor|5|1001", "sensor|6|1001"));
            Ui.Pump(5000);
            // Five seconds without an alert shows that a device whose object list could not be
            // read is not reported.
            Assert.Empty(alerts);
            File.WriteAllText(SensorsFile, sensors);

            // With the file restored, a fresh Who-Is must bring the sensor back and this time give
            // the full report for 1001 within 5 s.
            bacnet._bacnetClient.WhoIs();
            Ui.PumpUntil(() => alerts.Count == 1, 5000);
            Assert.Equal(1001, alerts[0].Key);
            bacnet.Close();
        }

        /// <summary>
        /// The rows fix the scaling: Velocity 2500 gives 2.5 (divided by 1000), TFlow Temp 4520
        /// gives 45.2 (divided by 100) and power Average 250000 gives 2.5 (divided by 100000),
        /// while Velocity Low Range 150 stays 150. Baud code 3 maps to 38400 and code 9 to no
        /// value, and calibration 2314 reads as 2023/14 while a short 23 reads as ---/---. An
        /// unknown name gives empty text.
        /// </summary>
        [Theory]
        [InlineData("BACNet baud", 3u, "Baudrate:38400", false)]
        [InlineData("BACNet baud", 9u, "Baudrate:", false)]
        [InlineData("Calibration Date", "2314", "Calibration Date(Year/Week):2023/14", false)]
        [InlineData("Calibration Date", "23", "Calibration Date(Year/Week):---/---", false)]
        [InlineData("Velocity", 2500f, "Current Velocity(m/s):2.5", true)]
        [InlineData("TFlow Temp", 4520f, "Flow Bead Temperature (°C):45.2", true)]
        [InlineData("power Average", 250000f, "Power Average (W):2.5", true)]
        [InlineData("Smart Avg", 0u, "Quick Averaging:OFF", false)]
        [InlineData("Smart Avg", 1u, "Quick Averaging:ON", false)]
        [InlineData("Velocity Low Range", 150f, "Velocity Low Range(mm/s):150", true)]
        [InlineData("Unknown", 1f, "", false)]
        public void DeviceItemsAreFormattedByObjectName(string name, object value, string text, bool isReading)
        {
            // The form is created but never shown or connected; only GetDeviceItems is called on
            // it.
            SaveSettings("/dev/ttyUSB0", "9600", false, 5, 5);
            FormMain formMain = new FormMain();
            // The tag follows the value's runtime type: a string gives character string, a uint
            // gives unsigned and anything else gives real.
            BacnetApplicationTags tag = value is string ? BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING
                : value is uint ? BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT : BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL;
            BacReply reply = new BacReply(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING, name), new BacnetValue(tag, value));

            // Key.Key of the result is the display text, and Value tells whether the item counts
            // as a reading.
            var item = (KeyValuePair<KeyValuePair<string, string>, bool>)Ui.Call(formMain, "GetDeviceItems", reply);

            Assert.Equal(text, item.Key.Key);
            Assert.Equal(isReading, item.Value);
        }
    }
}
