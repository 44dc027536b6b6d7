/*
 * Finds sensors one at a time over a BACnet serial link and writes a new ID into each. For every
 * sensor, AssignRangeOfIds or AssignGivenID prompts through ShowMessage, runs SearchDevice on the
 * thread pool and blocks for its result. SearchDevice reads the MAC range from the INI file, opens
 * a fresh BACnet connection and polls a flag that the device-detected callback sets. The callback
 * stores the device ID and MAC address in fields that CompareDeviceID, the grid row and the
 * getters read afterwards, so these fields describe only the most recent detection. Each iteration
 * closes the connection in finally before the next sensor, and results reach the UI through
 * events.
 */
using System;
using System.Collections.Generic;
using System.IO.BACnet;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace F500BacNetEvaluation.Helper
{
    public class SensorIdHandler
    {
        #region Delegate
        /// <summary>
        /// Raised with the row to show for a sensor: MAC address, previous device ID and new ID, or
        /// "----" placeholders in all three on failure.
        /// </summary>
        public delegate void GridHandler(string macID, string oldAddress, string newAdress);
        public event GridHandler AddGridRowData;

        /// <summary>
        /// Raised by ShowAlert and Alert on the thread running the Assign loop, for prompts,
        /// results and errors.
        /// </summary>
        public delegate void MessagePopup(string message, MessageBoxButtons button, MessageBoxIcon icon);
        public event MessagePopup ShowMessage;

        public delegate void GetDevice(string warningMessage, bool disableButton, Cursor cursor);
        public event GetDevice SearchingDevice;

        /// <summary>
        /// Receives the per-second countdown text from SearchDevice, which runs inside Task.Run, so
        /// handlers are called on a thread-pool thread and must marshal any control updates.
        /// </summary>
        public delegate void CountTimer(string message);
        public event CountTimer searchCounter;
        #endregion

        #region Private Members
        /// <summary>
        /// Holds -1 until a detection callback arrives, then the found device's ID, which
        /// CompareDeviceID checks and GetOldAddressOfDevice returns.
        /// </summary>
        private int _deviceID = -1;
        /// <summary>
        /// MAC address reported with the last detection; -1 before any.
        /// </summary>
        private int _macAddress = -1;
        /// <summary>
        /// Lower and upper MAC bounds, read from the INI file by CollectSettings, which rejects -1
        /// as invalid.
        /// </summary>
        private int _fromMACId = -1;
        private int _toMACId = -1;
        /// <summary>
        /// The port and baud rate from the constructor; the Assign loops pass them to SearchDevice
        /// for every sensor.
        /// </summary>
        private string _comPort = string.Empty;
        private int _baudRate = -1;
        /// <summary>
        /// Created anew by each OpenCommunication; Assign writes through it, so Assign must follow
        /// a successful search.
        /// </summary>
        private BACnet _bACnet;
        /// <summary>
        /// Cleared by OpenCommunication and set by the detection callback; SearchDevice polls it
        /// once a second.
        /// </summary>
        private bool _isDeviceFound;
        private IList<BacnetValue> _objectList;
        private ProcessINIFile _processINIFile;
        /// <summary>
        /// When false, messages name only the lower MAC id; a missing or unparsable INI value
        /// leaves it false.
        /// </summary>
        private bool _isMACIdRange;

        /// <summary>
        /// Const - Delay each retry while writing data
        /// </summary>
        private const int DELAY_EACH_RETRY = 100;
        /// <summary>
        /// Const - Location for dip switch start address
        /// </summary>
        private const int ANALOG_VALUE_MAC_ADDRESS = 0;
        /// <summary>
        /// Const - Location for dip switch mac address
        /// </summary>
        private const int ANALOG_VALUE_MAC_ID = 1;
        /// <summary>
        /// Const - Max number of times sensor returns exception while writing data to controller
        /// </summary>
        private const int MAX_RETRY = 3;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of <see cref="SensorIdHandler"/>
        /// </summary>
        /// <param name="processINIFile">Settings file</param>
        /// <param name="port"></param>
        /// <param name="baudRate"></param>
        public SensorIdHandler(ProcessINIFile processINIFile, string port, int baudRate)
        {
            _processINIFile = processINIFile;
            _comPort = port;
            _baudRate = baudRate;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Assign given ID for the sensor
        /// </summary>
        /// <param name="id">ID to be kept</param>
        /// <returns>Boolean - successfully assigned or not</returns>
        public bool Assign(int id)
        {
            // Writes id to the present value of analog value object ANALOG_VALUE_MAC_ID on the
            // connected device. Utils.Retry makes up to MAX_RETRY (3) tries, sleeping
            // DELAY_EACH_RETRY (100 ms) after each of the first two failures, and retries only on
            // CommunicationFailedException. If all three tries throw it, the result is
            // default(bool), false. Other exceptions propagate to the caller.
            return Utils.Retry<CommunicationFailedException, bool>(() => _bACnet.WriteValue(
                                                  _bACnet.DeviceID,
                                                  new BacnetObjectId(BacnetObjectTypes.OBJECT_ANALOG_VALUE, ANALOG_VALUE_MAC_ID),
                                                  BacnetPropertyIds.PROP_PRESENT_VALUE, id), MAX_RETRY, DELAY_EACH_RETRY);
        }

        /// <summary>
        /// Open bacnet communication and search for the sensor
        /// </summary>
        /// <param name="settings">Setting of the dropdown</param>
        /// <returns>Task</returns>
        public async Task<bool> SearchDevice(AssignerSettings settings, string comPort, int baudRate, int sensorIndex)
        {
            try
            {
                // Throws on a missing, unparsable or -1 MAC bound; the catch below turns that into
                // a false result.
                CollectSettings();

                // Closes any connection left from a previous sensor before a new BACnet object
                // replaces it.
                CloseCommunication();

                OpenCommunication(comPort, baudRate);

                // The loop ticks once a second. After the first tick 1000 ms have elapsed and the
                // countdown shows (60000 - 1000) / 1000 = 59. On the 60th tick elapsed reaches
                // 60000 and the timeout branch runs.
                int TotalSearchDuration = 60 * 1000; // 60 seconds wait for the controller to search
                int ElapsedMilliseconds = 0;

                while (_isDeviceFound == false)
                {
                    // Blocks the calling thread, so each Assign loop waits on task.Result for up
                    // to about a minute per sensor.
                    Thread.Sleep(1000);

                    ElapsedMilliseconds = ElapsedMilliseconds + 1000;

                    if (TotalSearchDuration <= ElapsedMilliseconds)
                    {
                        if (searchCounter != null)
                        {
                            var message = string.Empty;

                            if (_isMACIdRange)
                            {
                                message = "No device found in the MAC address range " + _fromMACId.ToString() + " && " + _toMACId.ToString();
                            }
                            else
                            {
                                message = "No device found with MAC address " + _fromMACId.ToString();
                            }

                            searchCounter.Invoke(message);
                        }

                        // Leaves through the catch, which closes the connection and returns false.
                        throw (new Exception());
                    }
                    else
                    {
                        if (searchCounter != null)
                        {
                            string message = string.Empty;

                            if (_isMACIdRange)
                            {
                                message = "Seaching sensor " + sensorIndex.ToString() + "\nMAC address range : " + _fromMACId.ToString() + " to " + _toMACId.ToString();
                            }
                            else
                            {
                                message = "Seaching sensor " + sensorIndex.ToString() + "\nMAC address : " + _fromMACId.ToString();
                            }

                            searchCounter.Invoke(message + "\nWaiting for device to respond....(" + ((TotalSearchDuration - ElapsedMilliseconds) / 1000).ToString() + ")");
                        }
                    }
                }

                if (_isDeviceFound == false)
                {
                    return await Task.FromResult(false);
                }
                else
                {
                    // An empty message is sent once the device has answered, after the last
                    // countdown text.
                    if (searchCounter != null)
                    {
                        searchCounter.Invoke(string.Empty);
                    }

                    return await Task.FromResult(true);
                }
            }
            catch (Exception)
            {
                // Every failure, whether an INI error, a connection error or the timeout, ends
                // here with the connection closed and false returned.
                if (_bACnet != null)
                {
                    _bACnet.Close();
                }

                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Collect the settings from the ini file
        /// </summary>
        private void CollectSettings()
        {
            // A missing or unparsable range flag leaves _isMACIdRange false instead of throwing.
            bool.TryParse(_processINIFile.ReadValue(ProcessINIFile.SECTION_DEVICE_SETTINGS, ProcessINIFile.KEY_IS_MACID_RANGE), out _isMACIdRange);
            // Both bounds must parse and must not be -1, or the search fails with NO_VALID_MACID.
            if (int.TryParse(_processINIFile.ReadValue(ProcessINIFile.SECTION_DEVICE_SETTINGS, ProcessINIFile.KEY_FROM_MACID), out _fromMACId) == false)
            {
                throw new Exception(Messages.NO_VALID_MACID);
            }

            if (_fromMACId == -1)
            {
                throw new Exception(Messages.NO_VALID_MACID);
            }

            if (int.TryParse(_processINIFile.ReadValue(ProcessINIFile.SECTION_DEVICE_SETTINGS, ProcessINIFile.KEY_TO_MACID), out _toMACId) == false)
            {
                throw new Exception(Messages.NO_VALID_MACID);
            }

            if (_toMACId == -1)
            {
                throw new Exception(Messages.NO_VALID_MACID);
            }
        }

        /// <summary>
        /// Initiate communication with the controller and sensor
        /// </summary>
        private void OpenCommunication(string comPort, int baudRate)
        {
            // The BACnet object receives one less than the lower MAC id together with the upper
            // one, so with from 5 and to 10 it gets 4 and 10.
            _bACnet = new BACnet(comPort, baudRate, this._fromMACId - 1, this._toMACId);
            _bACnet._deviceAlert += new BACnet.DeviceDetected(_bACnet__deviceAlert);
            // Reset after the handler is attached and before SetBACnet starts the link, so the
            // search waits for a detection on this connection.
            this._isDeviceFound = false;
            _bACnet.SetBACnet();
        }

        /// <summary>
        /// Device detected alert from the controller
        /// </summary>
        /// <param name="id">Device ID</param>
        /// <param name="_objectList">Object List</param>
        private void _bACnet__deviceAlert(int id, IList<BacnetValue> _objectList, int addr)
        {
            // Called by the BACnet object on detection: it records the device ID, object list and
            // MAC address, and the flag ends SearchDevice's wait. A later detection on the same
            // connection overwrites these values.
            _isDeviceFound = true;
            this._objectList = _objectList;
            this._deviceID = id;
            this._macAddress = addr;
        }

        /// <summary>
        /// To compare the device ID with search settings of assigner
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public bool CompareDeviceID(AssignerSettings settings)
        {
            // Single mode needs an exact match with SearchId. Every other mode uses the inclusive
            // range SearchFrom to SearchTo, so with 5 and 10 a device ID of 10 matches and 11 does
            // not.
            if (settings.SearchMode == Mode.Single)
            {
                if (settings.SearchId == _deviceID)
                    return true;
                return false;
            }
            else
            {
                if (_deviceID >= settings.SearchFrom && _deviceID <= settings.SearchTo)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Assign Range of Ids as per the settings
        /// </summary>
        /// <param name="settings">Settings</param>
        public void AssignRangeOfIds(AssignerSettings settings)
        {
            // The ID advances in finally for every sensor, found or not, so a failed sensor uses
            // up its ID: with AssignFrom 10, if sensor 2 is not found, sensor 3 gets 12.
            int assignId = settings.AssignFrom;

            // sensorCount runs from 1 to Count and appears in prompts and countdown text; with a
            // Count of 0 or less, no sensor is handled.
            for (int sensorCount = 1; sensorCount <= settings.Count; sensorCount++)
            {
                try
                {
                    ShowAlert(string.Format(Messages.FORMAT_INFO_CONNECT_SENSOR, sensorCount), MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // SearchDevice runs on a thread-pool thread while this thread blocks on
                    // Result, so sensors are handled strictly one after another.
                    Task<bool> task = Task.Run(async () => await SearchDevice(settings, _comPort, _baudRate, sensorCount));

                    bool found = task.Result;
                    // A device found outside the search settings counts as not found and is not
                    // written.
                    if (CompareDeviceID(settings) == false)
                        found = false;

                    if (found == true)
                    {
                        // A false result after the retries gives an error alert naming the ID and
                        // sensor, but no grid row.
                        if (Assign(assignId))
                        {
                            // Both values come from the latest detection callback and are read
                            // after the write succeeded.
                            int macID = this.GetMACIdOfDevice();
                            int oldAddress = this.GetOldAddressOfDevice();
                            AddGridData(macID.ToString(), oldAddress.ToString(), assignId.ToString());

                            ShowAlert(string.Format(Messages.FORMAT_INFO_LABEL_SENSOR, sensorCount, assignId), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            Alert(string.Format(Messages.FORMAT_ERR_ASSIGN_FAILED, assignId, sensorCount));
                        }
                    }
                    else
                    {
                        // No grid row is added when the device is missing or fails the ID check.
                        Alert(Messages.ERR_DEVICE_FIND_FAILED);
                    }
                    // Once AssignTo has been used, the sensors left are not searched or written,
                    // so no address above AssignTo is assigned. For example, AssignFrom 10,
                    // AssignTo 12 and Count 4 stops after the third sensor.
                    if (assignId >= settings.AssignTo && sensorCount < settings.Count)
                    {
                        Alert(Messages.WARN_MAX_SENSOR_ASSIGNED);
                        // Breaking out still runs the finally block, so the connection is closed.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the prompt, search or write gives a placeholder row, and
                    // the next sensor is still tried.
                    AddGridData("----", "----", "----");
                }
                finally
                {
                    // Closing here frees the port for the next SearchDevice, which opens a new
                    // connection.
                    CloseCommunication();
                    assignId++;
                }
            }
        }

        /// <summary>
        /// Assign id to the device with given 
        /// </summary>
        /// <param name="settings"></param>
        public void AssignGivenID(AssignerSettings settings)
        {
            // Starts at AssignId and adds one per sensor with no upper limit, so three sensors
            // from AssignId 20 get 20, 21 and 22; a failed sensor still uses up its ID.
            var id = settings.AssignId;

            for (int sensorCount = 1; sensorCount <= settings.Count; sensorCount++)
            {
                try
                {
                    ShowAlert(string.Format(Messages.FORMAT_INFO_CONNECT_SENSOR, sensorCount), MessageBoxButtons.OK, MessageBoxIcon.Information);

                    Task<bool> task = Task.Run(async () => await SearchDevice(settings, _comPort, _baudRate, sensorCount));
                    bool found = task.Result;

                    if (CompareDeviceID(settings) == false)
                        found = false;

                    if (found == true)
                    {
                        if (Assign(id))
                        {
                            int macID = this.GetMACIdOfDevice();
                            int oldAddress = this.GetOldAddressOfDevice();
                            AddGridData(macID.ToString(), oldAddress.ToString(), id.ToString());
                            ShowAlert(string.Format(Messages.FORMAT_INFO_LABEL_SENSOR, sensorCount, id), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            // Unlike AssignRangeOfIds, a failed write here also adds a placeholder
                            // row.
                            AddGridData("----", "----", "----");
                            Alert(string.Format(Messages.FORMAT_ERR_ASSIGN_FAILED, id, sensorCount));
                        }
                    }
                    else
                    {
                        Alert(Messages.ERR_DEVICE_FIND_FAILED);
                    }
                }
                catch (Exception ex)
                {
                    AddGridData("----", "----", "----");
                }
                finally
                {
                    // The ID advances even when this sensor failed.
                    id++;
                    CloseCommunication();
                }
            }
        }

        /// <summary>
        /// Method to search alert which is occured
        /// </summary>
        /// <param name="message"></param>
        /// <param name="value"></param>
        /// <param name="waitCursor"></param>
        private void SearchAlert(string message, bool value, Cursor waitCursor)
        {
            // Raises SearchingDevice only when a handler is attached; with none, the call does
            // nothing.
            if (SearchingDevice != null)
            {
                SearchingDevice.Invoke(message, value, waitCursor);
            }
        }

        /// <summary>
        /// Method to show alert message 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        private void ShowAlert(string message, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Error)
        {
            // Defaults to an OK button and an error icon; the Assign loops pass Information for
            // prompts and results.
            if (ShowMessage != null)
            {
                ShowMessage.Invoke(message, buttons, icon);
            }
        }

        /// <summary>
        /// Get the Old address of device
        /// </summary>
        /// <returns></returns>
        public int GetOldAddressOfDevice()
        {
            // The device ID from the last detection, -1 before any; the grid shows it as the old
            // address.
            return this._deviceID;
        }

        /// <summary>
        /// Get Mac ID of the device
        /// </summary>
        /// <returns></returns>
        public int GetMACIdOfDevice()
        {
            // The MAC address from the last detection, -1 before any.
            return this._macAddress;
        }

        /// <summary>
        /// Method to alert message
        /// </summary>
        /// <param name="message"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <param name="header"></param>
        private void Alert(string message, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Error, string header = null)
        {
            // Raises ShowMessage just as ShowAlert does; the Assign loops use it for failures and
            // the limit warning.
            if (ShowMessage != null)
            {
                ShowMessage.Invoke(message, buttons, icon);
            }
        }

        /// <summary>
        /// Method to add data to gridview
        /// </summary>
        /// <param name="macID"></param>
        /// <param name="oldAddress"></param>
        /// <param name="assignId"></param>
        private void AddGridData(string macID, string oldAddress, string assignId)
        {
            if (AddGridRowData != null)
            {
                AddGridRowData.Invoke(macID, oldAddress, assignId);
            }
        }

        /// <summary>
        /// Close communication
        /// </summary>
        public void CloseCommunication()
        {
            // Exceptions from Close are swallowed so this can run in finally blocks and before
            // each new connection. The field keeps the closed object, so a second call closes it
            // again.
            try
            {
                if (_bACnet != null)
                {
                    _bACnet.Close();
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion
    }
}
