using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace F500BacNetEvaluation
{
    /// <summary>
    /// Class to read and write .ini files
    /// </summary>
    public class ProcessINIFile
    {
        #region Members

        /// <summary>
        /// Section and key names are public static fields rather than constants, so callers may
        /// reassign them; every later ReadValue and WriteValue uses whatever value they hold then.
        /// </summary>
        public static string SECTION_SETTINGS = "settings";
        public static string SECTION_DEVICE_SETTINGS = "device_settings";
        public static string KEY_COM_PORT = "comport";
        public static string KEY_BAUDRATE = "baudrate";
        public static string KEY_FROM_MACID = "from_macid";
        public static string KEY_TO_MACID = "to_macid";
        public static string KEY_IS_MACID_RANGE = "is_macid_range";
        public static string KEY_VID_PID = "vid_pid";
        /// <summary>
        /// Kept with a leading backslash, so Path.Combine would treat it as rooted and drop any
        /// folder before it.
        /// </summary>
        private const string SETTINGS_FILE = @"\Settings.ini";
        private string _iniFilePath = string.Empty;
        #endregion

        #region Constructor

        /// <summary>
        /// Intializes a new instance of ProcessINIFile
        /// </summary>
        public ProcessINIFile()
        {
            // The file lives under the all-users application data folder, joined with
            // Messages.INI_PATH, not beside the executable.
            _iniFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Messages.INI_PATH);

            // The result of this existence check is discarded; a missing file is not reported
            // here, and later reads fall back to their defaults.
            File.Exists(_iniFilePath);
        }

        #endregion

        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        /// <param name="section"></param>
        /// Section name
        /// <param name="key"></param>
        /// Key Name
        /// <param name="val"></param>
        /// Value Name
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,
            string key, string val, string filePath);

        /// <summary>
        /// Get Key Value from the given Section
        /// </summary>
        /// <param name="section"></param>
        /// Section Name
        /// <param name="key"></param>
        /// Key Name
        /// <param name="def"></param>
        /// <param name="retVal"></param>
        /// <param name="size"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
             string key, string def, StringBuilder retVal,
        int size, string filePath);

        /// <summary>
        /// This overload takes a plain string as the return buffer, so the characters written by
        /// the native call never become visible to managed code.
        /// </summary>
        [DllImport("KERNEL32.DLL", SetLastError = true, ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "GetPrivateProfileStringW")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, string lpReturnString, int nSize, string lpFilename);

        /// <summary>
        /// To Write Data to the ini File
        /// </summary>
        /// <param name="section"></param>
        /// Section Name
        /// <param name="key"></param>
        /// Key Name
        /// <param name="value"></param>
        /// Controlvalue Name
        public void WriteValue(string section, string key, string value)
        {
            // Rethrowing with "throw ex" resets the stack trace to this method.
            try
            {
                WritePrivateProfileString(section, key, value, this._iniFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Get Value from the INI File
        /// </summary>
        /// <param name="Section"></param>
        /// Section Name
        /// <param name="key"></param>
        /// Key Name
        /// <returns></returns>
        public string ReadValue(string Section, string key, string defaultvalue)
        {
            try
            {
                // Values longer than 254 characters are truncated, because the buffer holds 255
                // characters including the terminator.
                StringBuilder temp = new StringBuilder(255);
                GetPrivateProfileString(Section, key, defaultvalue, temp,
                                                            255, this._iniFilePath);
                // An inline "//" comment is stripped from the value before it is returned.
                if (temp.ToString().Contains("//"))
                {
                    int newComment = temp.ToString().IndexOf("//");
                    // Everything before the "//" is kept and trimmed, so "9600 // baud" and
                    // "9600// baud" both yield "9600", and a value that is only a comment is empty.
                    return (temp.ToString().Substring(0, newComment).Trim());
                }
                return temp.ToString().Trim();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        [DllImport(@"kernel32.dll", EntryPoint = "GetPrivateProfileSection")]
        /// <summary>
        /// Get Key Value from the given Section
        /// </summary>
        /// <param name="lpAppName"></param>
        /// <param name="lpszReturnBuffer"></param>
        /// <param name="nSize"></param>
        /// <param name="lpFileName"></param>
        /// <returns></returns>
        private static extern int GetPrivateProfileSection(string lpAppName,
                                               byte[] lpszReturnBuffer,
                                               int nSize,
                                               string lpFileName);

        /// <summary>
        /// Returns the raw "key=value" lines of a section, split on NUL characters.
        /// </summary>
        public string[] GetKeysAndValues(string category)
        {
            // Sections longer than 2048 bytes are cut off, and the last line may then be partial.
            byte[] ArrayChars = new byte[2048];
            GetPrivateProfileSection(category, ArrayChars, 2048, this._iniFilePath);
            // Trimming NULs first removes the unused tail of the buffer, so no empty trailing
            // entries come from it. An empty or missing section yields one empty string, not an
            // empty array. Bytes are decoded as ASCII, so non-ASCII characters become '?'.
            return Encoding.ASCII.GetString(ArrayChars).Trim(new Char()).Split(new Char());
        }

        /// <summary>
        /// Get Key Value from the given section
        /// </summary>
        /// <param name="Section"></param>
        /// Section Name
        /// <param name="Key"></param>
        /// Key Name
        /// <returns></returns>
        public string ReadValue(string Section, string Key)
        {
            // Same 255-character limit as the three-argument overload, with an empty string as the
            // default.
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, this._iniFilePath);
            if (temp.ToString().Contains("//"))
            {
                // Every character before "//" is kept and trimmed, so "9600 // baud" returns
                // "9600".
                int intValueEndPoint = temp.ToString().IndexOf("//");
                var readData = temp.ToString().Substring(0, intValueEndPoint).Trim();
                return readData;
            }
            return temp.ToString().Trim();
        }
    }
}
