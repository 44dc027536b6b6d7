/*
 * Finds a sensor on a BACnet serial link, shows its objects in a tree, and keeps re-reading their
 * present values until the user disconnects. Connect checks the INI settings, then a task opens
 * the BACnet client and waits up to 60 seconds for the device alert that supplies the device id
 * and object list. It then builds the tree from one read of each object. A BackgroundWorker loops
 * FillTree, which reads each leaf's object id from its Tag and rewrites its text through
 * GetDeviceItems, with control changes marshalled through Invoke. The flags _stopPolling and
 * _pausePolling coordinate that worker with disconnect, form closing and the smart averaging
 * write.
 */
using F500BacNetEvaluation.Forms;
using F500BacNetEvaluation.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.BACnet;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace F500BacNetEvaluation
{
    public class FormMain : Form
    {
        /// <summary>
        /// Source of every setting read here: the COM port, baud rate and MAC id range are fetched
        /// by section and key constants.
        /// </summary>
        private ProcessINIFile _processINIFile;
        /// <summary>
        /// These four are filled by ValidateDeviceSettings before each search; -1 stands for a baud
        /// rate or MAC id that was never read, and a stored -1 is rejected as invalid.
        /// </summary>
        private string _comport = string.Empty;
        private int _baudrate = -1;
        private int _fromMACId = -1;
        private int _toMACId = -1;
        private bool _isMACIdRange;
        /// <summary>
        /// Set by the device alert callback of the BACnet client; SearchF500Device checks it once
        /// per second while waiting.
        /// </summary>
        private bool _isDeviceFound;
        /// <summary>
        /// True whenever no polling loop should run; it starts true so the form may close before
        /// any connection is made. The worker loop and FillTree both stop when it turns true.
        /// </summary>
        private bool _stopPolling;
        /// <summary>
        /// Device id taken from the alert; it is used for every read and for the root node's text.
        /// </summary>
        private int _deviceID;
        /// <summary>
        /// Object list taken from the alert; DiscoverPoints casts each entry's Value to a
        /// BacnetObjectId, and its count sizes the progress bar.
        /// </summary>
        IList<BacnetValue> _objectList;
        /// <summary>
        /// A single settings dialog instance is reused for every ShowDialog call.
        /// </summary>
        formSettings _formSettings;
        TreeNode _selectedNode;
        /// <summary>
        /// While true, the polling worker waits in 200 ms steps before it starts its next sweep;
        /// TurnSmartAverage raises it around its write.
        /// </summary>
        bool _pausePolling;
        /// <summary>
        /// Created anew by each search and closed when polling completes, when a search fails, on a
        /// connect error, or when the form closes.
        /// </summary>
        BACnet _bACnet;
        /// <summary>
        /// Instance number of the binary value object that TurnSmartAverage writes.
        /// </summary>
        private const int BINARY_VALUE_SMART_AVG = 0;

        private IContainer components;
        private TreeView treeDisplay;
        private Button btnSettings;
        private ProgressBar pbarSearch;
        private Label lblDecsription;
        private Button btnHelp;
        private GroupBox groupBox1;
        private Button btnSmartAvgOn;
        private Button btnSmartAvgOff;
        private Label label1;
        private ToolTip toolTip;
        private Button btnConnect;

        public FormMain()
        {
            _processINIFile = new ProcessINIFile();
            _formSettings = new formSettings();
            _stopPolling = true;

            InitializeComponent();

            // With no COM port stored, the settings dialog opens modally before the main window
            // appears, and it is told to close itself once the user saves.
            _comport = _processINIFile.ReadValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_COM_PORT);
            if (string.IsNullOrWhiteSpace(_comport))
            {
                _formSettings.NeedCloseAfterSave = true;
                _formSettings.ShowDialog();
            }

            btnSettings.BackgroundImage = Properties.Resources.settings;
            btnHelp.BackgroundImage = Properties.Resources.info;
            Utils.ChangeButtonToolTip(this, toolTip, btnConnect, Messages.BUTTON_TOOLTIP_CONNECT);
        }

        /// <summary>
        /// The button text doubles as the connection state: text equal to BUTTON_CONNECT starts a
        /// search, and any other text is taken as a disconnect request.
        /// </summary>
        private async void btnConnect_Click(object sender, EventArgs e)
        {
            try
            {
                if (btnConnect.Text == Messages.BUTTON_CONNECT)//Connect
                {
                    // ValidateDeviceSettings has already shown the first problem it found; the
                    // settings dialog opens so the user can correct it and click again.
                    if (!ValidateDeviceSettings())
                    {
                        _formSettings.ShowDialog();
                        return;
                    }

                    //Clear tree display
                    treeDisplay.Nodes.Clear();
                    // Connect and Settings are disabled for the whole search, so a second click
                    // cannot start a second search while the port is in use.
                    Utils.ChangeButtonText(this, btnConnect, Messages.BUTTON_CONNECTING);
                    Utils.EnableButton(this, btnConnect, false);
                    this.Cursor = Cursors.WaitCursor;

                    Utils.EnableButton(this, btnSettings, false);
                    btnSettings.BackgroundImage = Properties.Resources.settings_disable;

                    //Discover device
                    Task<bool> task = new Task<bool>(SearchF500Device);
                    // SearchF500Device runs on a thread-pool thread. The await resumes here on the
                    // UI thread, so the controls below can be set directly.
                    task.Start();
                    // On failure the buttons and cursor are restored first. The throw then sends
                    // control to the catch below, which shows the message naming the COM port.
                    if (!await task)
                    {
                        Utils.ChangeButtonText(this, btnConnect, Messages.BUTTON_CONNECT);
                        this.Cursor = Cursors.Default;
                        Utils.EnableButton(this, btnConnect, true);
                        Utils.EnableButton(this, btnSettings, true);
                        btnSettings.BackgroundImage = Properties.Resources.settings;
                        throw new Exception(string.Format(Messages.FAILED_FIND_F500, _comport));
                    }

                    Utils.EnableButton(this, btnConnect, true);
                    Utils.ChangeButtonText(this, btnConnect, Messages.BUTTON_DISCONNECT);
                    Utils.ChangeButtonToolTip(this, toolTip, btnConnect, Messages.BUTTON_TOOLTIP_DISCONNECT);
                    this.Cursor = Cursors.Default;

                    //Start polling the vales from device
                    _stopPolling = false;
                    // A new worker is made for each connection; _stopPolling was cleared on the
                    // line before so that its loop is entered at all.
                    BackgroundWorker PollSensorWorker = new BackgroundWorker();
                    PollSensorWorker.WorkerSupportsCancellation = true;
                    PollSensorWorker.DoWork += new DoWorkEventHandler(PollSensorWorker_DoWork);
                    PollSensorWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(PollSensorWorker_RunWorkerCompleted);
                    PollSensorWorker.RunWorkerAsync();                    
                }
                else//Disconnect
                {
                    // Disconnect only raises the flag. The worker stops after its current read,
                    // and its completion handler restores the button and closes the port. Until
                    // then the button stays disabled with the disconnecting text, which
                    // FormClosing checks.
                    _stopPolling = true;
                    Utils.ChangeButtonText(this, btnConnect, Messages.BUTTON_DISCONNECTING);
                    Utils.EnableButton(this, btnConnect, false);
                    Utils.ChangeButtonToolTip(this, toolTip, btnConnect, Messages.BUTTON_TOOLTIP_CONNECT);
                }
            }
            catch (Exception ex)
            {
                // Any failure during connect leaves no open client behind before the error is
                // shown.
                if (_bACnet != null)
                    _bACnet.Close();

                Messages.Show(ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs on the UI thread once the polling loop ends, also when it ended with an error,
        /// which is then shown. This is the normal place where the port is closed after polling.
        /// </summary>
        private void PollSensorWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Also set here so that closing is allowed when the loop ended through an exception
            // rather than through a disconnect.
            _stopPolling = true;
            Utils.ChangeButtonText(this, btnConnect, Messages.BUTTON_CONNECT);
            Utils.EnableButton(this, btnSettings, true);
            btnSettings.BackgroundImage = Properties.Resources.settings;
            Utils.EnableButton(this, btnConnect, true);
            // Smart averaging needs a live connection, so both of its buttons stay off until the
            // next successful connect.
            Utils.EnableButton(this, btnSmartAvgOn, false);
            Utils.EnableButton(this, btnSmartAvgOff, false);

            if (_bACnet != null)
                _bACnet.Close();

            // e.Error carries any exception thrown inside DoWork, such as a failed read during
            // FillTree.
            if (e.Error != null)
                Messages.Show(e.Error.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Each outer pass is one full FillTree sweep with no delay between sweeps beyond the reads
        /// themselves. The pause check runs only before a sweep, and _stopPolling is not looked at
        /// while paused, so a disconnect during a pause takes effect after the pause ends.
        /// </summary>
        private void PollSensorWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Utils.EnableButton(this, btnSmartAvgOn, true);
            Utils.EnableButton(this, btnSmartAvgOff, true);
            while (!_stopPolling)
            {
                while (_pausePolling)
                {
                    Thread.Sleep(200);
                }

                FillTree();
            }
        }

        /// <summary>
        /// Walks three levels: device roots, group nodes and leaves, where each leaf's Tag holds
        /// its BacnetObjectId. Each leaf gets one present-value read and a text update, and each
        /// group node is coloured blue once it is reached. The check after each read means a
        /// disconnect waits for at most one read.
        /// </summary>
        private void FillTree()
        {
            for (int i = 0; i < treeDisplay.Nodes.Count; i++)
            {
                for (int j = 0; j < treeDisplay.Nodes[i].Nodes.Count; j++)
                {
                    //Color read nodes alone
                    this.Invoke((MethodInvoker)(() => treeDisplay.Nodes[i].Nodes[j].ForeColor = Color.Blue));

                    for (int k = 0; k < treeDisplay.Nodes[i].Nodes[j].Nodes.Count; k++)
                    {
                        BacReply bacnetValue;
                        BacnetObjectId bacnetObjectID = (BacnetObjectId)treeDisplay.Nodes[i].Nodes[j].Nodes[k].Tag;
                        _bACnet.ReadScalarValue(_deviceID, bacnetObjectID, BacnetPropertyIds.PROP_PRESENT_VALUE, out bacnetValue);

                        // Only the display text (Key.Key) is refreshed; the tooltip keeps the
                        // value set at discovery. A name GetDeviceItems cannot map yields empty
                        // text.
                        ChangeNodeText(treeDisplay.Nodes[i].Nodes[j].Nodes[k], GetDeviceItems(bacnetValue).Key.Key);
                        if (_stopPolling) return;
                    }
                }
            }
        }

        /// <summary>
        /// Invoke runs the change on the UI thread and returns only after it is done, so successive
        /// updates stay in order.
        /// </summary>
        private void ChangeNodeText(TreeNode child, string text)
        {
            this.Invoke((MethodInvoker)(() =>
            {
                child.Text = text;
            }));
        }

        /// <summary>
        /// Loads the settings into the fields and stops at the first bad one: each check throws
        /// into the catch, which shows that one message and returns false. For example, a stored
        /// baud rate of "abc" fails TryParse and reports NO_VALID_BAUD.
        /// </summary>
        private bool ValidateDeviceSettings()
        {
            try
            {
                _comport = _processINIFile.ReadValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_COM_PORT);
                if (string.IsNullOrWhiteSpace(_comport))
                    throw new Exception(Messages.NO_VALID_COMPORT);
                if (!int.TryParse(_processINIFile.ReadValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_BAUDRATE), out _baudrate))
                    throw new Exception(Messages.NO_VALID_BAUD);
                if (_baudrate == -1)
                    throw new Exception(Messages.NO_VALID_BAUD);
                // The parse result is ignored; when the text does not parse, TryParse leaves the
                // flag false.
                bool.TryParse(_processINIFile.ReadValue(ProcessINIFile.SECTION_DEVICE_SETTINGS, ProcessINIFile.KEY_IS_MACID_RANGE), out _isMACIdRange);
                if (!int.TryParse(_processINIFile.ReadValue(ProcessINIFile.SECTION_DEVICE_SETTINGS, ProcessINIFile.KEY_FROM_MACID), out _fromMACId))
                    throw new Exception(Messages.NO_VALID_MACID);
                if (_fromMACId == -1)
                    throw new Exception(Messages.NO_VALID_MACID);
                if (!int.TryParse(_processINIFile.ReadValue(ProcessINIFile.SECTION_DEVICE_SETTINGS, ProcessINIFile.KEY_TO_MACID), out _toMACId))
                    throw new Exception(Messages.NO_VALID_MACID);
                if (_toMACId == -1)
                    throw new Exception(Messages.NO_VALID_MACID);
                return true;
            }
            catch (Exception ex)
            {
                Messages.Show(ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Runs on the task thread; every control access goes through the Utils helpers that take
        /// this form. It returns true only after the device answered and the tree was built. Every
        /// failure, including the timeout, goes through the catch, which closes the client and
        /// returns false.
        /// </summary>
        private bool SearchF500Device()
        {
            try
            {
                // The lower MAC bound is passed one below the stored value; a stored range of 1 to
                // 5 reaches the constructor as 0 and 5.
                _bACnet = new BACnet(_comport, _baudrate, _fromMACId - 1, _toMACId);
                // The handler is attached before SetBACnet is called, so an alert raised during
                // setup still reaches _bACnet__deviceAlert.
                _bACnet._deviceAlert += _bACnet__deviceAlert;
                _isDeviceFound = false;
                Utils.ShowStatus(this, lblDecsription, string.Format(Messages.CHECKING_BACNET_DEVICE, _comport));
                _bACnet.SetBACnet();

                // Waits in one-second steps up to 60 seconds. The progress bar (maximum 60) shows
                // elapsed seconds and the status shows what remains; after 15 seconds the bar is
                // at 15 and the status shows 45.
                int maxTime = 60 * 1000;
                int currentTime = 0;
                Utils.EnableProgressBar(this, pbarSearch, true, 60);
                while (!_isDeviceFound)
                {
                    Thread.Sleep(1000);
                    currentTime = currentTime + (1 * 1000);
                    // The bare exception only serves to reach the catch, which closes the client
                    // and returns false; the caller builds its own message.
                    if (currentTime >= maxTime) throw new Exception();
                    Utils.SetProgressBarValue(this, pbarSearch, (currentTime / 1000));
                    Utils.ShowStatus(this, lblDecsription, string.Format(Messages.CHECKING_BACNET_DEVICE_IN_COMPORT, _comport, (maxTime - currentTime) / 1000));
                }

                if (!_isDeviceFound)
                    return false;

                // The bar is re-ranged to the object count plus one for the discovery pass, where
                // DiscoverPoints advances it once per object that is not skipped.
                Utils.EnableProgressBar(this, pbarSearch, true, _objectList.Count + 1);
                DiscoverPoints();
                return true;
            }
            catch (Exception)
            {
                if (_bACnet != null)
                    _bACnet.Close();

                return false;
            }
            finally
            {
                // Runs on success and failure alike, so the bar is hidden and the status cleared
                // before the caller updates the button.
                Utils.EnableProgressBar(this, pbarSearch, false, 0);
                Utils.ShowStatus(this, lblDecsription, string.Empty);
            }
        }

        /// <summary>
        /// Raised by the BACnet client when a device answers. The parameter shadows the field,
        /// hence the this. qualifier; addr is not stored.
        /// </summary>
        private void _bACnet__deviceAlert(int id, IList<BacnetValue> _objectList, int addr)
        {
            _isDeviceFound = true;
            this._objectList = _objectList;
            _deviceID = id;
        }

        /// <summary>
        /// Rebuilds the tree: a root node titled with the device id and two group nodes under it.
        /// Objects whose GetDeviceItems flag is true go under the first group, added with
        /// TAG_WRITE, and all others under the second, added with TAG_READ. The node variables are
        /// assigned inside synchronous Invoke calls, so each later line sees the node just created.
        /// </summary>
        private void DiscoverPoints()
        {
            TreeNode parentNode = new TreeNode();
            this.Invoke((MethodInvoker)(() =>
            {
                //Clear tree display
                treeDisplay.Nodes.Clear();
            }));

            this.Invoke((MethodInvoker)(() =>
            {
                parentNode = treeDisplay.Nodes.Add(Messages.TAG_DEVICE, string.Format(Messages.STRING_DEVICE_ID, _deviceID));
            }));

            TreeNode readingNode = new TreeNode();
            this.Invoke((MethodInvoker)(() =>
            {
                readingNode = parentNode.Nodes.Add(Messages.TAG_WRITE, Messages.STRING_WRITE);
            }));

            TreeNode configNode = new TreeNode();
            this.Invoke((MethodInvoker)(() =>
            {
                configNode = parentNode.Nodes.Add(Messages.TAG_READ, Messages.STRING_READ);
            }));

            int counter = 0;
            BacReply bacnetValue;
            foreach (BacnetValue value in _objectList)
            {
                BacnetObjectId id = (BacnetObjectId)value.Value;
                // The device object itself is skipped before any read.
                if (id.type == BacnetObjectTypes.OBJECT_DEVICE)
                    continue;

                // The status shows the counter before the increment and the bar the value after
                // it, so the first object shows 0 in the status and 1 on the bar.
                Utils.ShowStatus(this, lblDecsription, string.Format(Messages.DISCOVERING_POINTS, _deviceID, counter++));
                Utils.SetProgressBarValue(this, pbarSearch, counter);

                // One read returns both the object name and its value; the name decides below
                // whether the object is hidden and how it is formatted.
                _bACnet.ReadScalarValue(_deviceID, id, BacnetPropertyIds.PROP_PRESENT_VALUE, out bacnetValue);

                // The MAC id, sample time and smart averaging objects are read here but never
                // placed in the tree, so FillTree never polls them.
                if (bacnetValue.ObjectName.ToString() == Messages.OBJECT_MAC_ID)
                    continue;

                if (bacnetValue.ObjectName.ToString() == Messages.OBJECT_SAMPLE_TIME)
                    continue;

                if (bacnetValue.ObjectName.ToString() == Messages.OBJECT_SMARTAVG)
                    continue;

                KeyValuePair<KeyValuePair<string, string>, bool> deviceItems = GetDeviceItems(bacnetValue);

                TreeNode child = new TreeNode();
                // The object id in Tag is what FillTree casts back to read this node on each
                // sweep.
                child.Tag = id;
                child.Text = deviceItems.Key.Key;
                child.ToolTipText = deviceItems.Key.Value;
                if (deviceItems.Value)
                {
                    // The root and first group are expanded so that items placed there are visible
                    // without a click.
                    this.Invoke((MethodInvoker)(() =>
                    {
                        parentNode.Expand();
                        readingNode.Expand();
                    }));
                    FillChildNodes(child, readingNode);
                }
                else
                {
                    FillChildNodes(child, configNode);
                }
            }
        }

        /// <summary>
        /// The node is added through Invoke because this is called from the search task, not from
        /// the UI thread.
        /// </summary>
        private void FillChildNodes(TreeNode child, TreeNode parentNode)
        {
            this.Invoke((MethodInvoker)(() =>
            {
                parentNode.Nodes.Add(child);
            }));
        }

        /// <summary>
        /// Returns ((display text, tooltip), flag). The flag is true for bead and ambient
        /// temperature, bead power, velocity, velocity high and low, and status, which
        /// DiscoverPoints places under the first group. An empty or unmapped object name yields
        /// ("", "", false). Any exception, such as a failed name lookup or a non-numeric baud code,
        /// is swallowed and the last assigned pair is returned.
        /// </summary>
        private KeyValuePair<KeyValuePair<string, string>, bool> GetDeviceItems(BacReply bacnetValue)
        {
            KeyValuePair<KeyValuePair<string, string>, bool> deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>("", ""), false);

            try
            {
                string text = string.Empty;
                if (bacnetValue.ObjectName.ToString() == null || string.IsNullOrEmpty(bacnetValue.ObjectName.ToString()))
                    return deviceItems;

                // The object name is matched against the description texts of DEVICE_OBJECTS to
                // pick the case.
                switch (Messages.GetValueFromDescription<Messages.DEVICE_OBJECTS>(bacnetValue.ObjectName.ToString()))
                {
                    case Messages.DEVICE_OBJECTS.BAUDRATE:
                        // Codes 1 to 6 map to the six listed rates; any other number keeps the
                        // label with an empty value, and a non-numeric value throws into the outer
                        // catch.
                        switch (Convert.ToInt32(bacnetValue.ObjectValue.ToString()))
                        {
                            case 1:
                                text = Messages.OBJECT_BAUDRATE + ":" + Messages.GetDescription(Messages.BAUDRATE.BAUD_9600);
                                deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_BAUD_RATE), false);
                                break;
                            case 2:
                                text = Messages.OBJECT_BAUDRATE + ":" + Messages.GetDescription(Messages.BAUDRATE.BAUD_19200);
                                deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_BAUD_RATE), false);
                                break;
                            case 3:
                                text = Messages.OBJECT_BAUDRATE + ":" + Messages.GetDescription(Messages.BAUDRATE.BAUD_38400);
                                deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_BAUD_RATE), false);
                                break;
                            case 4:
                                text = Messages.OBJECT_BAUDRATE + ":" + Messages.GetDescription(Messages.BAUDRATE.BAUD_57600);
                                deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_BAUD_RATE), false);
                                break;
                            case 5:
                                text = Messages.OBJECT_BAUDRATE + ":" + Messages.GetDescription(Messages.BAUDRATE.BAUD_76800);
                                deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_BAUD_RATE), false);
                                break;
                            case 6:
                                text = Messages.OBJECT_BAUDRATE + ":" + Messages.GetDescription(Messages.BAUDRATE.BAUD_115200);
                                deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_BAUD_RATE), false);
                                break;
                            default:
                                text = Messages.OBJECT_BAUDRATE + ":" + string.Empty;
                                deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_BAUD_RATE), false);
                                break;
                        }

                        break;
                    case Messages.DEVICE_OBJECTS.SMART_AVG:
                        // Only the exact string "0" counts as off; any other value is shown as on.
                        string avgMode = bacnetValue.ObjectValue.ToString() == "0" ? Messages.SMARTAVG_OFF : Messages.SMARTAVG_ON;
                        text = Messages.OBJECT_QUICK_AVG + ":" + avgMode;
                        deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_SMART_AVG), false);
                        break;
                    case Messages.DEVICE_OBJECTS.MAC_ADDRESS:
                        text = Messages.OBJECT_MACADDR + ":" + bacnetValue.ObjectValue.ToString();
                        deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_MAC_ADDRESS), false);
                        break;
                    case Messages.DEVICE_OBJECTS.SAMPLE_TIME:
                        text = Messages.OBJECT_AVG_TIME + ":" + bacnetValue.ObjectValue.ToString();
                        deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_SAMPLE_TIME), false);
                        break;
                    // The value is read as two year digits followed by two week digits, so "2315"
                    // shows as 2023/15. A string shorter than four characters throws in Substring,
                    // and both parts then show "---".
                    case Messages.DEVICE_OBJECTS.CALIB_DATE:
                        string calYear = string.Empty;
                        string calWeek = "---";
                        string calYr = "---";
                        try
                        {
                            string vale = bacnetValue.ObjectValue.ToString();
                            calYr = vale.Substring(0, 2);
                            calWeek = vale.Substring(2, 2);
                            calYear = "20" + calYr;
                        }
                        catch (Exception)
                        {
                            calYear = "---";
                            calWeek = "---";
                            calYr = "---";
                        }
                        text = Messages.GetDescription(Messages.DEVICE_OBJECTS.CALIB_DATE) + "(Year/Week):" + calYear + "/" + calWeek;
                        deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_DATE_CAL), false);
                        break;
                    case Messages.DEVICE_OBJECTS.BEAD_TEMP:
                        float beadTemp = 0.0f;
                        try
                        {
                            // The raw value is scaled down by 100, so 2345 displays as 23.45; text
                            // that does not parse as a float displays as 0.
                            beadTemp = float.Parse(bacnetValue.ObjectValue.ToString());
                            beadTemp = (beadTemp / 100);
                        }
                        catch (Exception)
                        {
                            beadTemp = 0.0f;
                        }
                        text = Messages.OBJECT_BEAD_TEMP + ":" + beadTemp.ToString();
                        deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_FLOW_BEAD_TEMP), true);
                        break;
                    case Messages.DEVICE_OBJECTS.AMBIENT_TEMP:
                        float ambieTemp = 0.0f;
                        try
                        {
                            ambieTemp = float.Parse(bacnetValue.ObjectValue.ToString());
                            ambieTemp = (ambieTemp / 100);
                        }
                        catch (Exception)
                        {
                            ambieTemp = 0.0f;
                        }
                        text = Messages.OBJECT_AMB_TEMP + ":" + ambieTemp.ToString();
                        deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_AMB_TEMP), true);
                        break;
                    case Messages.DEVICE_OBJECTS.BEAD_POWER:
                        float beadPower = 0.0f;
                        try
                        {
                            // Scaled down by 100 and then by 1000, so a raw 150000 becomes 1500
                            // and then about 1.5.
                            beadPower = float.Parse(bacnetValue.ObjectValue.ToString());
                            beadPower = (beadPower / 100);
                            beadPower *= 0.001f;
                        }
                        catch (Exception)
                        {
                            beadPower = 0.0f;
                        }
                        text = Messages.OBJECT_BEAD_PWR + ":" + beadPower.ToString();
                        deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_POWER), true);
                        break;
                    case Messages.DEVICE_OBJECTS.FIRMWARE:
                        text = Messages.OBJECT_FIRMWARE + ":" + bacnetValue.ObjectValue.ToString();
                        deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODEFW_REV), false);
                        break;
                    case Messages.DEVICE_OBJECTS.SERIAL_NUMBER:
                        text = Messages.GetDescription(Messages.DEVICE_OBJECTS.SERIAL_NUMBER) + ":" + bacnetValue.ObjectValue.ToString();
                        deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_SERAIL_SENSOR), false);
                        break;
                    case Messages.DEVICE_OBJECTS.VELOCITY:
                        float velc = 0.0f;
                        try
                        {
                            // Scaled down by 1000 to match the m/s label, so a raw 2500 displays
                            // as 2.5.
                            velc = float.Parse(bacnetValue.ObjectValue.ToString());
                            velc = velc / 1000;
                        }
                        catch (Exception)
                        {
                            velc = 0.0f;
                        }
                        text = Messages.OBJECT_CURR_VELOCITY + "(m/s):" + velc.ToString();
                        deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_VELOCITY), true);
                        break;
                    case Messages.DEVICE_OBJECTS.VELOCITY_HIGH:
                        // The high and low velocity values are shown unscaled under a mm/s label,
                        // unlike the current velocity above.
                        text = Messages.GetDescription(Messages.DEVICE_OBJECTS.VELOCITY_HIGH) + "(mm/s):" + bacnetValue.ObjectValue.ToString();
                        deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_VEL_HIGH), true);
                        break;
                    case Messages.DEVICE_OBJECTS.VELOCITY_LOW:
                        text = Messages.GetDescription(Messages.DEVICE_OBJECTS.VELOCITY_LOW) + "(mm/s):" + bacnetValue.ObjectValue.ToString();
                        deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_VEL_LOW), true);
                        break;
                    case Messages.DEVICE_OBJECTS.STATUS:
                        text = Messages.GetDescription(Messages.DEVICE_OBJECTS.STATUS) + ":" + bacnetValue.ObjectValue.ToString();
                        deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(text, Messages.TOOLTIP_NODE_STATUS), true);
                        break;
                    default:
                        deviceItems = new KeyValuePair<KeyValuePair<string, string>, bool>(new KeyValuePair<string, string>(string.Empty, string.Empty), false);
                        break;
                }
            }
            catch (Exception)
            {

            }
            return deviceItems;
        }

        private void btnSettings_Click(object sender, EventArgs e)
        {
            _formSettings.ShowDialog();
        }

        private void treeDisplay_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            _selectedNode = e.Node;
        }

        private void formMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while polling runs, and while a disconnect waits for the worker's
            // current read, so the worker never touches a disposed form.
            if (!_stopPolling || btnConnect.Text == Messages.BUTTON_DISCONNECTING)
            {
                Messages.Show(Messages.DISCONNECT_BACNET_DEVICE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
                return;
            }

            if (_bACnet != null)
                _bACnet.Close();
            e.Cancel = false;
        }

        private void formMain_Load(object sender, EventArgs e)
        {
            // The title is composed with the executing assembly's version, so it changes with each
            // build.
            this.Text = Messages.APP_TITLE + string.Format(Messages.SOFTWARE_VERSION, Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        /// <summary>
        /// Shared by the On and Off buttons. The sender's text is upper-cased and compared with
        /// SMARTAVG_ON; any text that does not match means off.
        /// </summary>
        private async void btnSmartAvg_Click(object sender, EventArgs e)
        {
            bool smartAvgOperation;

            try
            {
                string operationText = (sender as Button).Text;
                smartAvgOperation = operationText.ToUpper() == Messages.SMARTAVG_ON;

                // All four buttons stay disabled during the write, and the finally block
                // re-enables them whatever the outcome.
                Utils.EnableButton(this, btnConnect, false);
                Utils.EnableButton(this, btnSettings, false);
                Utils.EnableButton(this, btnSmartAvgOn, false);
                Utils.EnableButton(this, btnSmartAvgOff, false);
                this.Cursor = Cursors.WaitCursor;

                // The lambda captures the chosen operation so the task can run TurnSmartAverage
                // with it on a thread-pool thread.
                Task<bool> task = new Task<bool>(() => TurnSmartAverage(smartAvgOperation));
                task.Start();
                if (!await task)
                    throw new Exception(Messages.SMART_AVERAGE_CHANGE_FAILED);

                _stopPolling = false;
            }
            catch (Exception ex)
            {
                Messages.Show(ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Utils.EnableButton(this, btnConnect, true);
                Utils.EnableButton(this, btnSettings, true);
                Utils.EnableButton(this, btnSmartAvgOn, true);
                Utils.EnableButton(this, btnSmartAvgOff, true);
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Runs on the task thread and writes 1 (on) or 0 (off) to the present value of binary
        /// value instance 0 on the client's DeviceID, once for each top-level tree node. Polling is
        /// paused first, but the worker only sees the flag before its next sweep, so a sweep
        /// already running goes on. The finally block waits 300 ms, then lifts the pause and clears
        /// the status on success and failure alike.
        /// </summary>
        private bool TurnSmartAverage(bool isON)
        {
            try
            {
                Utils.ShowStatus(this, lblDecsription, string.Format(Messages.SETTING_SMART_AVERAGE, (isON ? Messages.SMARTAVG_ON : Messages.SMARTAVG_OFF)));

                if (_bACnet != null)
                {
                    int value = isON ? 1 : 0;
                    _pausePolling = true;
                    for (int i = 0; i < treeDisplay.Nodes.Count; i++)
                    {
                        // Expects the root text to contain a colon; text without one makes the
                        // index throw, and the catch then reports failure.
                        string deviceID = treeDisplay.Nodes[i].Text.Split(':')[1].Trim();
                        _bACnet.WriteValue(_bACnet.DeviceID, new BacnetObjectId(BacnetObjectTypes.OBJECT_BINARY_VALUE, BINARY_VALUE_SMART_AVG), BacnetPropertyIds.PROP_PRESENT_VALUE, value);
                    }
                }

                Utils.ShowStatus(this, lblDecsription, Messages.SMART_AVERAGE_CHANGE_SUCCESS);
                return true;
            }
            catch (Exception)
            {
                // The failure text is replaced by the empty status in the finally block 300 ms
                // later.
                Utils.ShowStatus(this, lblDecsription, Messages.SMART_AVERAGE_CHANGE_FAILED);
                _pausePolling = false;
                return false;
            }
            finally
            {
                Thread.Sleep(300);
                _pausePolling = false;
                Utils.ShowStatus(this, lblDecsription, string.Empty);
            }
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            try
            {
                // The baud rate is read from the INI file again rather than taken from the last
                // connect, and it is shown in the about dialog. A missing or invalid value shows
                // an error instead of the dialog.
                if (!int.TryParse(_processINIFile.ReadValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_BAUDRATE), out _baudrate))
                    throw new Exception(Messages.NO_VALID_BAUD);
                if (_baudrate == -1)
                    throw new Exception(Messages.NO_VALID_BAUD);

                AboutForm form = new AboutForm((_baudrate == -1) ? "....." : _baudrate.ToString());
                form.ShowDialog();
            }
            catch (Exception ex)
            {
                Messages.Show(ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout and wires the events. The smart averaging group box and its
        /// explanatory label start hidden and their buttons disabled, and setting the minimum and
        /// maximum size to the same value fixes the window at 470 by 515.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMain));
            this.treeDisplay = new TreeView();
            this.pbarSearch = new ProgressBar();
            this.lblDecsription = new Label();
            this.btnHelp = new Button();
            this.groupBox1 = new GroupBox();
            this.btnSmartAvgOff = new Button();
            this.btnSmartAvgOn = new Button();
            this.label1 = new Label();
            this.btnSettings = new Button();
            this.toolTip = new ToolTip(this.components);
            this.btnConnect = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeDisplay
            // 
            this.treeDisplay.BorderStyle = BorderStyle.FixedSingle;
            this.treeDisplay.ForeColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(159)))), ((int)(((byte)(215)))));
            this.treeDisplay.HideSelection = false;
            this.treeDisplay.LineColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(159)))), ((int)(((byte)(215)))));
            this.treeDisplay.Location = new Point(3, 7);
            this.treeDisplay.Name = "treeDisplay";
            this.treeDisplay.ShowNodeToolTips = true;
            this.treeDisplay.Size = new Size(448, 414);
            this.treeDisplay.TabIndex = 0;
            this.treeDisplay.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.treeDisplay_NodeMouseClick);
            // 
            // pbarSearch
            // 
            this.pbarSearch.Enabled = false;
            this.pbarSearch.Location = new Point(76, 447);
            this.pbarSearch.Name = "pbarSearch";
            this.pbarSearch.Size = new Size(236, 22);
            this.pbarSearch.TabIndex = 3;
            this.pbarSearch.Visible = false;
            // 
            // lblDecsription
            // 
            this.lblDecsription.AutoSize = true;
            this.lblDecsription.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblDecsription.ForeColor = Color.Red;
            this.lblDecsription.Location = new Point(69, 426);
            this.lblDecsription.Name = "lblDecsription";
            this.lblDecsription.Size = new Size(0, 13);
            this.lblDecsription.TabIndex = 4;
            // 
            // btnHelp
            // 
            this.btnHelp.BackgroundImage = ((Image)(resources.GetObject("btnHelp.BackgroundImage")));
            this.btnHelp.BackgroundImageLayout = ImageLayout.Zoom;
            this.btnHelp.FlatAppearance.BorderSize = 0;
            this.btnHelp.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.btnHelp.FlatStyle = FlatStyle.Flat;
            this.btnHelp.Font = new Font("Microsoft Sans Serif", 23F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnHelp.ForeColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(159)))), ((int)(((byte)(215)))));
            this.btnHelp.Location = new Point(37, 442);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new Size(32, 32);
            this.btnHelp.TabIndex = 1;
            this.btnHelp.TabStop = false;
            this.toolTip.SetToolTip(this.btnHelp, "About the F500 BACnet® Client Application");
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new EventHandler(this.btnHelp_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnSmartAvgOff);
            this.groupBox1.Controls.Add(this.btnSmartAvgOn);
            this.groupBox1.Font = new Font("Segoe UI Semibold", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.ForeColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(159)))), ((int)(((byte)(215)))));
            this.groupBox1.Location = new Point(511, 1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(116, 55);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Smart Averaging";
            this.groupBox1.Visible = false;
            // 
            // btnSmartAvgOff
            // 
            this.btnSmartAvgOff.BackColor = Color.White;
            this.btnSmartAvgOff.Enabled = false;
            this.btnSmartAvgOff.Font = new Font("Segoe UI Semibold", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnSmartAvgOff.ForeColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(159)))), ((int)(((byte)(215)))));
            this.btnSmartAvgOff.Location = new Point(61, 20);
            this.btnSmartAvgOff.Name = "btnSmartAvgOff";
            this.btnSmartAvgOff.Size = new Size(49, 23);
            this.btnSmartAvgOff.TabIndex = 0;
            this.btnSmartAvgOff.Text = "Off";
            this.toolTip.SetToolTip(this.btnSmartAvgOff, "Disable smart averaging");
            this.btnSmartAvgOff.UseVisualStyleBackColor = false;
            this.btnSmartAvgOff.Click += new EventHandler(this.btnSmartAvg_Click);
            // 
            // btnSmartAvgOn
            // 
            this.btnSmartAvgOn.BackColor = Color.White;
            this.btnSmartAvgOn.Enabled = false;
            this.btnSmartAvgOn.Font = new Font("Segoe UI Semibold", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnSmartAvgOn.ForeColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(159)))), ((int)(((byte)(215)))));
            this.btnSmartAvgOn.Location = new Point(7, 20);
            this.btnSmartAvgOn.Name = "btnSmartAvgOn";
            this.btnSmartAvgOn.Size = new Size(49, 23);
            this.btnSmartAvgOn.TabIndex = 0;
            this.btnSmartAvgOn.Text = "On";
            this.toolTip.SetToolTip(this.btnSmartAvgOn, "Enable smart averaging");
            this.btnSmartAvgOn.UseVisualStyleBackColor = false;
            this.btnSmartAvgOn.Click += new EventHandler(this.btnSmartAvg_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Segoe UI Semibold", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(159)))), ((int)(((byte)(215)))));
            this.label1.Location = new Point(513, 68);
            this.label1.Name = "label1";
            this.label1.Size = new Size(422, 52);
            this.label1.TabIndex = 6;
            this.label1.Text = resources.GetString("label1.Text");
            this.label1.Visible = false;
            // 
            // btnSettings
            // 
            this.btnSettings.BackgroundImage = ((Image)(resources.GetObject("btnSettings.BackgroundImage")));
            this.btnSettings.BackgroundImageLayout = ImageLayout.Zoom;
            this.btnSettings.FlatAppearance.BorderSize = 0;
            this.btnSettings.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.btnSettings.FlatStyle = FlatStyle.Flat;
            this.btnSettings.ForeColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(159)))), ((int)(((byte)(215)))));
            this.btnSettings.Location = new Point(3, 442);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Size = new Size(32, 32);
            this.btnSettings.TabIndex = 1;
            this.btnSettings.TabStop = false;
            this.toolTip.SetToolTip(this.btnSettings, "Communication settings and re assign device id");
            this.btnSettings.UseVisualStyleBackColor = true;
            this.btnSettings.Click += new EventHandler(this.btnSettings_Click);
            // 
            // btnConnect
            // 
            this.btnConnect.BackColor = Color.White;
            this.btnConnect.FlatAppearance.BorderSize = 0;
            this.btnConnect.Font = new Font("Segoe UI Semibold", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnConnect.ForeColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(159)))), ((int)(((byte)(215)))));
            this.btnConnect.Location = new Point(317, 442);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new Size(134, 32);
            this.btnConnect.TabIndex = 7;
            this.btnConnect.Text = "Find connected sensors";
            this.toolTip.SetToolTip(this.btnConnect, "Find connected F500 BACNet Sensors");
            this.btnConnect.UseVisualStyleBackColor = false;
            this.btnConnect.Click += new EventHandler(this.btnConnect_Click);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(454, 476);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.treeDisplay);
            this.Controls.Add(this.lblDecsription);
            this.Controls.Add(this.pbarSearch);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnSettings);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new Size(470, 515);
            this.MinimumSize = new Size(470, 515);
            this.Name = "FormMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "...";
            this.FormClosing += new FormClosingEventHandler(this.formMain_FormClosing);
            this.Load += new EventHandler(this.formMain_Load);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
