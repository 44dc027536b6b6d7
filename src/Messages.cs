/*
 * Holds the application's two enumerations, its user-facing strings and three static helpers.
 * Every enum member carries a DescriptionAttribute, and GetDescription and GetValueFromDescription
 * convert between a member and that text by reflection, so display text and enum value are paired
 * in one place. Show wraps MessageBox.Show, supplying MESSAGE_HEADER as the title when none is
 * given and an error icon by default. The string fields are plain static values read by forms such
 * as PrintForm. Several of them are composite format patterns whose numbered placeholders must be
 * filled before display.
 */
using System;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;

namespace F500BacNetEvaluation
{
    /// <summary>
    /// Messages - class to hold all constants
    /// <note>
    /// Messages class group all the constants and messages with
    /// themselves, it also contains enum to group enum constants
    /// </note>
    /// </summary>
    internal static class Messages
    {
        #region Enumeration

        /// <summary>
        /// Members are numbered from 1, so default(BAUDRATE), which is 0, matches no member, and
        /// GetDescription throws on it rather than returning text. Each description is the rate as
        /// decimal text; for example, BAUD_57600 gives "57600".
        /// </summary>
        public enum BAUDRATE
        {
            [Description("9600")]
            BAUD_9600 = 1,

            [Description("19200")]
            BAUD_19200 = 2,

            [Description("38400")]
            BAUD_38400 = 3,

            [Description("57600")]
            BAUD_57600 = 4,

            [Description("76800")]
            BAUD_76800 = 5,

            [Description("115200")]
            BAUD_115200 = 6
        }

        /// <summary>
        /// Also numbered from 1, here through 14, and each member has a different description.
        /// Because of that, GetValueFromDescription maps any of these texts back to exactly one
        /// member; for example, "Sample Time" gives SAMPLE_TIME.
        /// </summary>
        public enum DEVICE_OBJECTS
        {
            [Description("Velocity")]
            VELOCITY = 1,

            [Description("Sample Time")]
            SAMPLE_TIME = 2,

            [Description("BACNet baud")]
            BAUDRATE = 3,

            [Description("Smart Avg")]
            SMART_AVG = 4,

            [Description("Serial Number")]
            SERIAL_NUMBER = 5,

            [Description("Calibration Date")]
            CALIB_DATE = 6,

            [Description("Velocity Low Range")]
            VELOCITY_LOW = 7,

            [Description("Velocity High Range")]
            VELOCITY_HIGH = 8,

            [Description("Firmware Version")]
            FIRMWARE = 9,

            [Description("Status")]
            STATUS = 10,

            [Description("TAmb Average")]
            AMBIENT_TEMP = 11,

            [Description("TFlow Temp")]
            BEAD_TEMP = 12,

            [Description("power Average")]
            BEAD_POWER = 13,

            [Description("MAC address")]
            MAC_ADDRESS = 14
        }

        #endregion

        #region Constants
        public static string APP_TITLE = "F500 BACnet® Client Application";        
        /// <summary>
        /// Starts with a space and holds one placeholder, so once {0} is filled it can be appended
        /// directly after another string such as APP_TITLE.
        /// </summary>
        public static string SOFTWARE_VERSION = " (Version: {0})";
        /// <summary>
        /// Both are relative paths with backslash separators and share the same folder part.
        /// LOG_PATH ends in a separator so that a file name can be appended to it directly.
        /// </summary>
        public static string INI_PATH = "F500BACnet\\Settings.ini";
        public static string LOG_PATH = "F500BACnet\\";
        public static string MESSAGE_HEADER = "F500 BACnet® Client Application ";
        public static string BUTTON_CONNECT = "Find connected sensors";
        public static string BUTTON_CONNECTING = "Connecting";
        public static string BUTTON_DISCONNECT = "Disconnect";
        public static string BUTTON_DISCONNECTING = "Disconnecting";
        public static string FAILED_FIND_F500 = "Failed to find F500 BACnet device. Please confirm network settings and that the device has power.";
        public static string OBJECT_BAUDRATE = "Baudrate";
        public static string OBJECT_SMARTAVG = "Smart Avg";
        public static string OBJECT_QUICK_AVG = "Quick Averaging";
        public static string OBJECT_MACADDR = "MAC Address";
        public static string OBJECT_AVG_TIME = "Averaging Time";
        public static string OBJECT_SAMPLE_TIME = "Sample Time";
        public static string OBJECT_BEAD_TEMP = "Flow Bead Temperature (°C)";
        public static string OBJECT_AMB_TEMP = "Ambient Temperature (°C)";
        public static string OBJECT_BEAD_PWR = "Power Average (W)";
        public static string OBJECT_FIRMWARE = "Firmware";
        public static string OBJECT_CURR_VELOCITY = "Current Velocity";
        public static string OBJECT_MAC_ID = "MAC ID";
        public static string SMARTAVG_OFF = "OFF";
        public static string SMARTAVG_ON = "ON";
        public static string NO_VALID_COMPORT = "Please enter a valid COM Port";
        public static string NO_VALID_BAUD = "Please enter a valid baudrate value";
        public static string NO_VALID_MACID = "Please enter a valid MAC ID";
        public static string NO_VALID_NUMERIC_MACID = "Please enter a valid numeric value for MAC ID";
        public static string NO_VALID_FROM_MACID = "Please enter a valid FROM MAC ID";
        public static string NO_VALID_TO_MACID = "Please enter a valid TO MAC ID";
        public static string NO_VALID_NUMERIC_FROM_MACID = "Please enter a valid numeric value for FROM MAC ID";
        public static string NO_VALID_NUMERIC_TO_MACID = "Please enter a valid numeric value for TO MAC ID";
        public static string FROM_MACID_MUST_BE_LESS_THAN_TO_MACID = "FROM MAC ID must be less than TO MAC ID.";
        public static string NO_VALID_DEVICEID = "Failed to get Device ID";
        public static string NO_VALID_OBJECTNAME = "Failed to get Object Name";
        public static string NO_VALID_OBJECTVALUE = "Please enter a valid Object Value";
        public static string NO_VALID_OBJECTID = "Failed to get BACnet object id";
        public static string CONTROL_INITIALISATION_FAILED = "Failed to initialise control";
        public static string OJECT_INITIALISATION_FAILED = "Failed to initialise BACnet object";
        /// <summary>
        /// Takes one argument. The pattern below takes two, {0} inside the sentence and {1} in the
        /// trailing parentheses; formatting a two-placeholder pattern with only one argument throws
        /// FormatException.
        /// </summary>
        public static string CHECKING_BACNET_DEVICE = "Checking {0} to find the F500 BACnet device, Please wait...";
        public static string CHECKING_BACNET_DEVICE_IN_COMPORT = "Searching for BACnet devices in {0}. Please wait…({1})";
        public static string TAG_DEVICE = "Device";
        public static string STRING_DEVICE_ID = "Device ID: {0}";
        public static string STRING_MAC_ID = "MAC ID: {0}";
        public static string TAG_WRITE = "Write";
        public static string STRING_WRITE = "Sensor readings";
        public static string TAG_READ = "Read";
        public static string STRING_READ = "Sensor configurations";
        public static string WRITING_OBJECT_VALUE = "Writing {0} to object {1}";
        public static string WRITING_OBJECT_VALUE_SUCCESS = "Successfully updated the value";
        public static string WRITING_OBJECT_VALUE_FAILED = "Failed to write Data.";
        /// <summary>
        /// Two placeholders as well: {0} names the device and {1} fills the parentheses.
        /// </summary>
        public static string DISCOVERING_POINTS = "Discovering points in device {0}, Please wait... ({1})";
        public static string DISCONNECT_BACNET_DEVICE = "Disconnect the BACnet devices before closing the application.";        
        public static string SETTINGS_DATA_SAVE_SUCCESS = "Settings data saved successfully";
        public static string SETTINGS_DATA_SAVE_FAILED = "Failed to save data.";
        public static string SETTINGS_DATA_READ_FAILED = "Failed to read settings data.";
        public static string FAILED_SET_CNTRL_DATA = "Failed to set data to controls.";
        public static string NO_COMPORTS_SELECTED = "No comports selected. Do you want to continue?";
        public static string INFO_POWER_STATION = "Power the USB to RS-485 Converter using 24VAC/DC and connect it to the PC.";

        public static string NAME_COL_MAC_ADDRESS = "MAC Address";
        public static string NAME_COL_OLD_ADDRESS = "Old Device ID";
        public static string NAME_COL_NEW_ADDRESS = "New Device ID";
        /// <summary>
        /// Holds the same text as FAILED_FIND_F500, but the two are separate fields, so rewording
        /// one leaves the other unchanged.
        /// </summary>
        public static string ERR_DEVICE_FIND_FAILED = "Failed to find F500 BACnet device. Please confirm network settings and that the device has power.";
        public static string ERR_INVALID_SENSOR_COUNT = "Invalid sensor count";
        public static string ERR_INVALID_DEVICE_ID = "Invalid device id";
        public static string ERR_INVALID_DEVICE_ID_RANGE = "Invalid device id Range";
        public static string ERR_INVALID_ASSIGN_ID = "Invalid assign id";
        public static string ERR_INVALID_ASSIGN_ID_RANGE = "Invalid assign id Range";
        public static string FORMAT_INFO_LABEL_SENSOR = "Label sensor {0} with device address {1}";
        public static string FORMAT_ERR_ASSIGN_FAILED = "Failed to assign address {0} for sensor {1}";
        public static string FORMAT_INFO_CONNECT_SENSOR = "Connect sensor {0} on addressing station and then press 'OK'";
        public static string WARN_MAX_SENSOR_ASSIGNED = "Sensor count reached";
        public static string SETTING_SMART_AVERAGE = "Setting smart average to {0}";
        public static string SMART_AVERAGE_CHANGE_SUCCESS = "Smart averaging changed successfully";
        public static string SMART_AVERAGE_CHANGE_FAILED = "Failed to change smart averaging";
        public static string FORMAT_SEARCH_DEVICE = "Searching for sensor {0}";
        /// <summary>
        /// A static field initializer runs once, when the Messages type is initialized, so every
        /// save in one run of the program is offered the same name. The parts are not zero-padded,
        /// so a minute value of 5 appears as "5" and not "05".
        /// </summary>
        public static string NAME_SAVE_FILE = "F500BACNet Report_" + DateTime.Now.Month.ToString() + "_" + DateTime.Now.Day.ToString() + "_" + DateTime.Now.Year.ToString() + "_" + DateTime.Now.Hour.ToString() + "_" + DateTime.Now.Minute.ToString() + "_" + DateTime.Now.Second.ToString() + ".csv";
        public static string ERR_SAVE_FILE = "Failed to save file";
        public static string FILE_SAVE_SUCCESS = "File saved successfully";
        public static string NAME_CLOSE = "Close";
        public static string ERR_FAILED_FIND_DEVICE = "Failed to find the device. Make sure the MAC address and Device ID are correct.";
        public static string INFO_WAIT_TO_FINISH = "Please wait to finish the current task";
        /// <summary>
        /// Uses SaveFileDialog filter syntax: the text before the bar is shown to the user and the
        /// pattern after it limits the listed files. PrintForm's save button assigns it as the
        /// dialog's Filter.
        /// </summary>
        public static string FORMAT_LOG_FILE = "CSV (*.csv)|*.csv";
        public static string NO_SAVE_DATA = "No data to save";
        public static string PRINT_PAGE_HEADER = "F500 sensors summary";
        public static string PRINT_FAILED = "Failed to print data";
        public static string ERR_PORT_SELECTION = "Please select USB-RS485 Converter COMPort";

        public static string TOOLTIP_NODE_SMART_AVG = "The sensor output will be\u00A0averaged";
        public static string TOOLTIP_NODE_MAC_ADDRESS = "MAC address of the sensor";
        public static string TOOLTIP_NODE_SAMPLE_TIME = "Average time";
        public static string TOOLTIP_NODE_DATE_CAL = "Date of calibration";
        public static string TOOLTIP_NODE_FLOW_BEAD_TEMP = "Temperature of the flow thermistor";
        public static string TOOLTIP_NODE_AMB_TEMP = "Ambient temperature measured from the last conversion cycle";
        public static string TOOLTIP_NODE_POWER = "Calculated power to maintain Tflow setpoint.";
        public static string TOOLTIP_NODEFW_REV = "Current firmware revision of the sensor";
        public static string TOOLTIP_NODE_SERAIL_SENSOR = "Serial number of the sensor";
        public static string TOOLTIP_NODE_VELOCITY = "Measured velocity";
        public static string TOOLTIP_NODE_VEL_HIGH = "Upper limit of calibrated velocity range";
        public static string TOOLTIP_NODE_VEL_LOW = "Starting point of calibrated velocity range";
        /// <summary>
        /// The embedded \n characters put the normal-state note and each bit entry on separate
        /// tooltip lines.
        /// </summary>
        public static string TOOLTIP_NODE_STATUS = "0 indicates a normal state for the sensor.\nA nonzero value indicates a sensor issue.\nStatus is represented as decimal.\nBit 1:  Flow Bead Control Error\nBit 3:  Ambient Temperature Sensor Error\nBit 4:  Airflow Temperature Sensor Error";
        public static string TOOLTIP_NODE_BAUD_RATE = "Sensor baudrate";

        public static string LIMIT_VALIDATION_BYTE = "Please enter a value between 1 to 255";
        public static string ERR_VALID_SENSOR_COUNT = "Please enter a valid count";
        public static string NAME_NEXT= "Next>>";
        public static string ERR_COUNT_VS_RANGE = "Number of sensor count and ID range to re assign are not matching";

        public static string BUTTON_TOOLTIP_DISCONNECT = "Disconnect from sensors";
        public static string BUTTON_TOOLTIP_CONNECT = "Find connected F500 BACNet Sensors";
        #endregion

        #region Functions

        /// <summary>
        /// Show - shows the passed in message in dialog box
        /// </summary>
        /// <param name="message">message to be displayed</param>
        /// <param name="buttons">buttons to be displayed along with message</param>
        /// <param name="icon">icon to be displayed</param>
        /// <param name="header">string to display in title bar</param>
        public static DialogResult Show(string message, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Error, string header = null )
        {
            // Callers that pass no header, or an explicit null, get MESSAGE_HEADER in the title
            // bar. A call with only a message therefore shows an OK button, an error icon and that
            // default title.
            if (header == null)
            {
                header = MESSAGE_HEADER;
            }
            // The DialogResult is returned so that a caller which passes YesNo or OKCancel buttons
            // can act on the answer; with the default OK button it is always OK.
            return MessageBox.Show(message, header, buttons, icon);
        }

        /// <summary>
        /// GetDescription - get the description from enum constants
        /// </summary>
        /// <param name="value">enum value</param>
        public static string GetDescription(this Enum value)
        {
            // The public static fields of an enum type are its members. Single picks the one whose
            // value equals the argument, and that field's DescriptionAttribute text is returned,
            // or the member name if it has no description. For example, BAUDRATE.BAUD_19200 gives
            // "19200". A value that matches no member, such as (BAUDRATE)7, makes Single throw
            // InvalidOperationException.
            return value.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Single(x => x.GetValue(null).Equals(value)).GetCustomAttributes(typeof(DescriptionAttribute), false).SingleOrDefault() is DescriptionAttribute description ? description.Description : value.ToString();
        }

        /// <summary>
        /// GetValueFromDescription - get the value for the given description
        /// </summary>
        /// <param name="description"></param>
        /// <returns></returns>
        public static T GetValueFromDescription<T>(string description) where T : Enum
        {
            // GetFields() without binding flags also returns the enum's public instance field
            // value__ alongside the members. That field has no description, so it takes the
            // name-comparison branch and does not match ordinary description text.
            foreach (var field in typeof(T).GetFields())
            {
                if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    // The comparison is exact and case-sensitive: "38400" gives BAUD_38400, but
                    // "38400 " or "sample time" match nothing.
                    if (attribute.Description == description)
                        return (T)field.GetValue(null);
                }
                else
                {
                    // Only fields without a description are matched by name. A member that has a
                    // description, which is every member of both enums shown here, cannot be found
                    // by its name; "BAUD_38400" falls through to the exception.
                    if (field.Name == description)
                        return (T)field.GetValue(null);
                }
            }
            // Reaching this line means no field matched. Callers receive an ArgumentException that
            // names the description parameter, instead of a default enum value.
            throw new ArgumentException("Not found.", "description");
        }
        #endregion

    }
}
