/*
 * Runs the application's forms against each test's own settings file. It covers the splash and
 * first-start paths into FormMain, the settings dialog's refusal of each bad field and the INI
 * reader's handling of inline comments. It also covers the port list past a registry entry without
 * parameters and the baud rate in the About dialog.
 */
using F500BacNetEvaluation.Forms;
using Microsoft.Win32;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace F500BacNetEvaluation.Tests
{
    public class StartAndSettingsTests : SettingsTest
    {
        [Fact]
        public void SplashScreenLeadsToTheMainWindowAndEndsWithIt()
        {
            // Saved first, since FormMain without settings opens the settings dialog, as the next
            // test shows.
            SaveSettings("/dev/ttyUSB0", "9600", false, 5, 5);
            FormSplashScreen splash = new FormSplashScreen();
            splash.Show();

            Ui.PumpUntil(() => Application.OpenForms.OfType<FormMain>().Any(form => form.Visible));
            Assert.False(splash.Visible);

            Application.OpenForms.OfType<FormMain>().Single().Close();
            // Closing the main window must also dispose the hidden splash screen.
            Ui.PumpUntil(() => splash.IsDisposed);
        }

        [Fact]
        public void FirstStartOpensSettingsAndMainWindowReadsWhatWasSaved()
        {
            FormMain formMain = null;
            // With no settings file, constructing FormMain opens the settings dialog modally; the
            // handler fills it in from the timer tick and posts Save.
            var messages = Ui.Answering(() => formMain = new FormMain(), dialog =>
            {
                Assert.IsType<formSettings>(dialog);
                Ui.Field<ComboBox>(dialog, "cmbComPort").Text = "/dev/ttyUSB0";
                Ui.Field<ComboBox>(dialog, "cmbBaudRate").SelectedItem = "19200";
                Ui.Field<CheckBox>(dialog, "chkMacIdRange").Checked = true;
                Ui.Field<TextBox>(dialog, "txtFromMacId").Text = "3";
                Ui.Field<TextBox>(dialog, "txtToMacId").Text = "9";
                Ui.Click(dialog, "btnSave");
            });

            Assert.Equal(new[] { Messages.SETTINGS_DATA_SAVE_SUCCESS }, messages);
            // The private ValidateDeviceSettings must return true with no message box; the fields
            // then hold what was saved, with the baud rate parsed to an int.
            Assert.Empty(Ui.Answering(() => Assert.True((bool)Ui.Call(formMain, "ValidateDeviceSettings"))));
            Assert.Equal("/dev/ttyUSB0", Ui.Field<string>(formMain, "_comport"));
            Assert.Equal(19200, Ui.Field<int>(formMain, "_baudrate"));
            Assert.True(Ui.Field<bool>(formMain, "_isMACIdRange"));
            Assert.Equal(3, Ui.Field<int>(formMain, "_fromMACId"));
            Assert.Equal(9, Ui.Field<int>(formMain, "_toMACId"));
        }

        /// <summary>
        /// Each row leaves one thing wrong and names the Messages field expected: an empty port; an
        /// empty, non-numeric or too large single MAC ID, 256 being one past a byte's 255; or, with
        /// the range checked, a missing or non-numeric bound, or from 9 above to 3.
        /// </summary>
        [Theory]
        [InlineData("", false, "5", "", "", "ERR_PORT_SELECTION")]
        [InlineData("/dev/ttyUSB0", false, "", "", "", "NO_VALID_MACID")]
        [InlineData("/dev/ttyUSB0", false, "x", "", "", "NO_VALID_NUMERIC_MACID")]
        [InlineData("/dev/ttyUSB0", false, "256", "", "", "LIMIT_VALIDATION_BYTE")]
        [InlineData("/dev/ttyUSB0", true, "", "", "9", "NO_VALID_FROM_MACID")]
        [InlineData("/dev/ttyUSB0", true, "", "3", "", "NO_VALID_TO_MACID")]
        [InlineData("/dev/ttyUSB0", true, "", "a", "9", "NO_VALID_NUMERIC_FROM_MACID")]
        [InlineData("/dev/ttyUSB0", true, "", "3", "b", "NO_VALID_NUMERIC_TO_MACID")]
        [InlineData("/dev/ttyUSB0", true, "", "9", "3", "FROM_MACID_MUST_BE_LESS_THAN_TO_MACID")]
        public void SettingsSaveRefusesInvalidFields(string port, bool isRange, string macId, string from, string to, string message)
        {
            formSettings dialog = new formSettings();
            dialog.Show();
            Ui.Field<ComboBox>(dialog, "cmbComPort").Text = port;
            // A valid baud rate, so it is never the field refused.
            Ui.Field<ComboBox>(dialog, "cmbBaudRate").SelectedItem = "9600";
            Ui.Field<CheckBox>(dialog, "chkMacIdRange").Checked = isRange;
            Ui.Field<TextBox>(dialog, "txtMacId").Text = macId;
            Ui.Field<TextBox>(dialog, "txtFromMacId").Text = from;
            Ui.Field<TextBox>(dialog, "txtToMacId").Text = to;

            var messages = Ui.Answering(() => Ui.Field<Button>(dialog, "btnSave").PerformClick());

            Assert.Equal(new[] { Ui.Message(message) }, messages);
            // A refused save writes no settings file.
            Assert.False(File.Exists(IniFile));
        }

        [Theory]
        [InlineData("9600// baud")]
        [InlineData("// baud")]
        public void SettingsValuesAreReadWithoutTheirInlineComment(string value)
        {
            File.WriteAllText(IniFile, "[settings]\nbaudrate=" + value + "\n");
            ProcessINIFile ini = new ProcessINIFile();
            // Text from // on is dropped and the rest trimmed: 9600// baud gives 9600, and // baud
            // gives an empty string.
            string expected = value.Substring(0, value.IndexOf("//")).Trim();

            Assert.Equal(expected, ini.ReadValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_BAUDRATE));
            // Even with a default given, an empty value left after stripping is returned as it is.
            Assert.Equal(expected, ini.ReadValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_BAUDRATE, "9600"));
        }

        [Fact]
        public void SettingsListPortsPastAUsbDeviceWithoutParameters()
        {
            SaveSettings("/dev/ttyUSB0", "9600", false, 5, 5);
            // The saved value carries the same VID and PID as the registry key below, whose one
            // subkey is created empty.
            new ProcessINIFile().WriteValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_VID_PID, "0403_6001");
            const string device = @"SYSTEM\CurrentControlSet\Enum\USB\VID_0403&PID_6001";
            Registry.LocalMachine.CreateSubKey(device + @"\F500TEST").Dispose();
            try
            {
                formSettings dialog = new formSettings();

                // No message box may appear and no port is listed.
                Assert.Empty(Ui.Answering(dialog.Show));
                Assert.Empty(Ui.Field<ComboBox>(dialog, "cmbComPort").Items);
            }
            finally
            {
                // Removed even when an assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree(device);
            }
        }

        [Fact]
        public void AboutShowsTheSavedBaudRate()
        {
            SaveSettings("/dev/ttyUSB0", "38400", false, 5, 5);
            FormMain formMain = new FormMain();
            formMain.Show();
            string baudRate = null;

            var messages = Ui.Answering(() => Ui.Field<Button>(formMain, "btnHelp").PerformClick(), dialog =>
            {
                Assert.IsType<AboutForm>(dialog);
                baudRate = Ui.Field<Label>(dialog, "lblBaudRate").Text;
                // Posted, so the dialog closes from its own loop after the label was read.
                Ui.Click(dialog, "btnClose");
            });

            Assert.Empty(messages);
            Assert.Equal("Baud rate: 38400", baudRate);
        }

        [Fact]
        public void AboutWithoutSavedBaudRateShowsItsMessage()
        {
            // A null baud rate leaves the key out of the file, so no About dialog may open.
            SaveSettings("/dev/ttyUSB0", null, false, 5, 5);
            FormMain formMain = new FormMain();
            formMain.Show();

            var messages = Ui.Answering(() => Ui.Field<Button>(formMain, "btnHelp").PerformClick(), dialog => Assert.Fail("No dialog expected"));

            Assert.Equal(new[] { Messages.NO_VALID_BAUD }, messages);
        }
    }
}
