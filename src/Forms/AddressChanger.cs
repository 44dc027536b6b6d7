/*
 * Collects a COM port, a sensor count, and a search choice and an assign choice (each one ID or a
 * From/To range), checks them into AssignerSettings, then runs SensorIdHandler's single or range
 * assignment on a worker task. The handler reports back through three events: status text goes to
 * lblStatus, each re-addressed sensor becomes a row of the shared _results table, and messages are
 * shown modally, the last two marshalled through Invoke. While the task runs, _isRunning stops the
 * form from closing and the port, start and print controls are disabled. The finally block
 * restores them even when the handler throws.
 */
using F500BacNetEvaluation.Helper;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace F500BacNetEvaluation.Forms
{
    /// <summary>
    /// Re-assigns the device IDs of sensors put one at a time on the addressing station, through
    /// SensorIdHandler, and lists the results.
    /// </summary>
    public class AddressChanger : Form
    {
        /// <summary>
        /// Read for the VID/PID filter, COM port and baud rate, and handed to each SensorIdHandler.
        /// </summary>
        private ProcessINIFile _processINIFile;
        /// <summary>
        /// Bound to dgResults, and rows are added only on the UI thread. Nothing here clears it, so
        /// rows from earlier runs stay until the form closes.
        /// </summary>
        private DataTable _results;
        /// <summary>
        /// Set and cleared on the UI thread around the awaited task.
        /// </summary>
        private bool _isRunning;

        private Label lblInfo;
        private Label lblUsbRs485;
        private ComboBox cmbUsbRs485;
        private Label lblSensorCount;
        private TextBox txtSensorCount;
        private GroupBox grpSearch;
        private RadioButton rbSearchSingle;
        private RadioButton rbSearchRange;
        private TextBox txtSearchId;
        private TextBox txtSearchFrom;
        private TextBox txtSearchTo;
        private GroupBox grpAssign;
        private RadioButton rbAssignSingle;
        private RadioButton rbAssignRange;
        private TextBox txtAssignId;
        private TextBox txtAssignFrom;
        private TextBox txtAssignTo;
        private Label lblStatus;
        private DataGridView dgResults;
        private Button btnStart;
        private Button btnPrint;

        public AddressChanger()
        {
            _processINIFile = new ProcessINIFile();
            InitializeComponent();
            this.Icon = Properties.Resources.welvirioC;
            lblInfo.Text = Messages.INFO_POWER_STATION;

            _results = new DataTable();
            _results.Columns.Add(Messages.NAME_COL_MAC_ADDRESS);
            _results.Columns.Add(Messages.NAME_COL_OLD_ADDRESS);
            _results.Columns.Add(Messages.NAME_COL_NEW_ADDRESS);
            dgResults.DataSource = _results;

            // Only ports matched by the stored VID/PID filter are listed. The stored port is still
            // put in the text, since a DropDown combo box accepts any text.
            foreach (string port in Utils.GetComPorts(_processINIFile.ReadValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_VID_PID)))
                cmbUsbRs485.Items.Add(port);
            cmbUsbRs485.Text = _processINIFile.ReadValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_COM_PORT);
            // Checked is set in InitializeComponent before the handlers are attached, so this call
            // sets the starting state: single-ID boxes on, range boxes off.
            Mode_CheckedChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shared by all four radio buttons. The boxes of the mode not chosen are disabled but keep
        /// their text.
        /// </summary>
        private void Mode_CheckedChanged(object sender, EventArgs e)
        {
            txtSearchId.Enabled = rbSearchSingle.Checked;
            txtSearchFrom.Enabled = txtSearchTo.Enabled = rbSearchRange.Checked;
            txtAssignId.Enabled = rbAssignSingle.Checked;
            txtAssignFrom.Enabled = txtAssignTo.Enabled = rbAssignRange.Checked;
        }

        /// <summary>
        /// The text is trimmed first; empty, non-numeric, negative or out-of-int-range text throws
        /// the given message. For example, " 12 " gives 12, while "-3" and "12a" throw.
        /// </summary>
        private static int ReadNumber(TextBox textBox, string message)
        {
            if (!int.TryParse(textBox.Text.Trim(), out int number) || number < 0)
                throw new Exception(message);
            return number;
        }

        /// <summary>
        /// Builds the assigner settings from the fields; throws the message of the first field
        /// that is not valid.
        /// </summary>
        private AssignerSettings ReadSettings()
        {
            AssignerSettings settings = new AssignerSettings();
            if (string.IsNullOrWhiteSpace(cmbUsbRs485.Text))
                throw new Exception(Messages.ERR_PORT_SELECTION);
            settings.Count = ReadNumber(txtSensorCount, Messages.ERR_INVALID_SENSOR_COUNT);
            // Zero passes ReadNumber but gets its own message, so Count is at least 1.
            if (settings.Count == 0)
                throw new Exception(Messages.ERR_VALID_SENSOR_COUNT);

            settings.SearchMode = rbSearchSingle.Checked ? Mode.Single : Mode.Range;
            if (settings.SearchMode == Mode.Single)
            {
                settings.SearchId = ReadNumber(txtSearchId, Messages.ERR_INVALID_DEVICE_ID);
            }
            else
            {
                settings.SearchFrom = ReadNumber(txtSearchFrom, Messages.ERR_INVALID_DEVICE_ID_RANGE);
                settings.SearchTo = ReadNumber(txtSearchTo, Messages.ERR_INVALID_DEVICE_ID_RANGE);
                // From equal to To is allowed, giving a range of one ID; the search range is not
                // checked against Count.
                if (settings.SearchFrom > settings.SearchTo)
                    throw new Exception(Messages.ERR_INVALID_DEVICE_ID_RANGE);
            }

            settings.AssignMode = rbAssignSingle.Checked ? Mode.Single : Mode.Range;
            if (settings.AssignMode == Mode.Single)
            {
                settings.AssignId = ReadNumber(txtAssignId, Messages.ERR_INVALID_ASSIGN_ID);
            }
            else
            {
                settings.AssignFrom = ReadNumber(txtAssignFrom, Messages.ERR_INVALID_ASSIGN_ID_RANGE);
                settings.AssignTo = ReadNumber(txtAssignTo, Messages.ERR_INVALID_ASSIGN_ID_RANGE);
                if (settings.AssignFrom > settings.AssignTo)
                    throw new Exception(Messages.ERR_INVALID_ASSIGN_ID_RANGE);
                // The assign range must hold exactly Count IDs. For example, From 10 To 14 gives
                // 14 - 10 + 1 = 5, so Count must be 5; single assign mode has no such check.
                if (settings.AssignTo - settings.AssignFrom + 1 != settings.Count)
                    throw new Exception(Messages.ERR_COUNT_VS_RANGE);
            }
            return settings;
        }

        private async void btnStart_Click(object sender, EventArgs e)
        {
            AssignerSettings settings;
            int baudRate;
            try
            {
                settings = ReadSettings();
                // The baud rate comes from Settings.ini, not from this form, and a missing or
                // non-numeric value stops here before any handler is created.
                if (!int.TryParse(_processINIFile.ReadValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_BAUDRATE), out baudRate))
                    throw new Exception(Messages.NO_VALID_BAUD);
            }
            catch (Exception ex)
            {
                Messages.Show(ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A new handler for each run, given the trimmed port text as typed and the stored baud
            // rate.
            SensorIdHandler sensorIdHandler = new SensorIdHandler(_processINIFile, cmbUsbRs485.Text.Trim(), baudRate);
            sensorIdHandler.searchCounter += (message) => Utils.ShowStatus(this, lblStatus, message);
            // Raised on the worker, so the row is added through Invoke, because the bound table
            // drives the grid, which must change on the UI thread.
            sensorIdHandler.AddGridRowData += (macID, oldAddress, newAddress) => this.Invoke((MethodInvoker)(() => _results.Rows.Add(macID, oldAddress, newAddress)));
            // Invoke waits for the message box, so the worker goes on only after 'OK'.
            sensorIdHandler.ShowMessage += (message, buttons, icon) => this.Invoke((MethodInvoker)(() => Messages.Show(message, buttons, icon)));

            // The controls are locked before the await, so a second Start click cannot begin
            // another run meanwhile.
            _isRunning = true;
            Utils.EnableCombo(this, cmbUsbRs485, false);
            Utils.EnableButton(this, btnStart, false);
            Utils.EnableButton(this, btnPrint, false);
            Utils.ChangeCursor(this, Cursors.WaitCursor);
            try
            {
                // Settings were read on the UI thread above, and this lambda itself touches no
                // control. An exception from the handler passes through finally and out of this
                // async void handler.
                await Task.Run(() =>
                {
                    if (settings.AssignMode == Mode.Single)
                        sensorIdHandler.AssignGivenID(settings);
                    else
                        sensorIdHandler.AssignRangeOfIds(settings);
                });
            }
            finally
            {
                _isRunning = false;
                Utils.EnableCombo(this, cmbUsbRs485, true);
                Utils.EnableButton(this, btnStart, true);
                Utils.EnableButton(this, btnPrint, true);
                Utils.ChangeCursor(this, Cursors.Default);
            }
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            // PrintForm gets the live table and grid columns and is disposed when its dialog
            // closes.
            using (PrintForm printForm = new PrintForm(_results, dgResults.Columns))
            {
                printForm.ShowDialog(this);
            }
        }

        private void AddressChanger_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_isRunning)
            {
                Messages.Show(Messages.INFO_WAIT_TO_FINISH, MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Keeps the form alive while the worker can still raise events that call Invoke on
                // it.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Each count and ID box is 60 by 20; inside a group box the location is relative to the
        /// group.
        /// </summary>
        private static TextBox NewTextBox(string name, int x, int y)
        {
            return new TextBox { Name = name, Location = new Point(x, y), Size = new Size(60, 20) };
        }

        private void InitializeComponent()
        {
            this.lblInfo = new Label();
            this.lblUsbRs485 = new Label();
            this.cmbUsbRs485 = new ComboBox();
            this.lblSensorCount = new Label();
            this.txtSensorCount = NewTextBox("txtSensorCount", 130, 72);
            this.grpSearch = new GroupBox();
            this.rbSearchSingle = new RadioButton();
            this.rbSearchRange = new RadioButton();
            this.txtSearchId = NewTextBox("txtSearchId", 100, 20);
            this.txtSearchFrom = NewTextBox("txtSearchFrom", 100, 46);
            this.txtSearchTo = NewTextBox("txtSearchTo", 170, 46);
            this.grpAssign = new GroupBox();
            this.rbAssignSingle = new RadioButton();
            this.rbAssignRange = new RadioButton();
            this.txtAssignId = NewTextBox("txtAssignId", 100, 20);
            this.txtAssignFrom = NewTextBox("txtAssignFrom", 100, 46);
            this.txtAssignTo = NewTextBox("txtAssignTo", 170, 46);
            this.lblStatus = new Label();
            this.dgResults = new DataGridView();
            this.btnStart = new Button();
            this.btnPrint = new Button();
            ((ISupportInitialize)(this.dgResults)).BeginInit();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.ForeColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(159)))), ((int)(((byte)(215)))));
            this.lblInfo.Location = new Point(12, 9);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new Size(510, 28);
            // 
            // lblUsbRs485 and cmbUsbRs485
            // 
            this.lblUsbRs485.AutoSize = true;
            this.lblUsbRs485.Location = new Point(12, 48);
            this.lblUsbRs485.Text = "USB-RS485 COM Port";
            this.cmbUsbRs485.Location = new Point(130, 45);
            this.cmbUsbRs485.Name = "cmbUsbRs485";
            this.cmbUsbRs485.Size = new Size(150, 21);
            // 
            // lblSensorCount
            // 
            this.lblSensorCount.AutoSize = true;
            this.lblSensorCount.Location = new Point(12, 75);
            this.lblSensorCount.Text = "Sensor count";
            // 
            // grpSearch
            // 
            this.rbSearchSingle.Checked = true;
            this.rbSearchSingle.Location = new Point(10, 20);
            this.rbSearchSingle.Name = "rbSearchSingle";
            this.rbSearchSingle.Size = new Size(85, 20);
            this.rbSearchSingle.Text = "Device ID";
            this.rbSearchSingle.CheckedChanged += new EventHandler(this.Mode_CheckedChanged);
            this.rbSearchRange.Location = new Point(10, 46);
            this.rbSearchRange.Name = "rbSearchRange";
            this.rbSearchRange.Size = new Size(85, 20);
            this.rbSearchRange.Text = "Range";
            this.rbSearchRange.CheckedChanged += new EventHandler(this.Mode_CheckedChanged);
            this.grpSearch.Controls.AddRange(new Control[] { this.rbSearchSingle, this.txtSearchId, this.rbSearchRange, this.txtSearchFrom, this.txtSearchTo });
            this.grpSearch.Location = new Point(12, 102);
            this.grpSearch.Name = "grpSearch";
            this.grpSearch.Size = new Size(250, 76);
            this.grpSearch.Text = "Search device ID";
            // 
            // grpAssign
            // 
            this.rbAssignSingle.Checked = true;
            this.rbAssignSingle.Location = new Point(10, 20);
            this.rbAssignSingle.Name = "rbAssignSingle";
            this.rbAssignSingle.Size = new Size(85, 20);
            this.rbAssignSingle.Text = "Device ID";
            this.rbAssignSingle.CheckedChanged += new EventHandler(this.Mode_CheckedChanged);
            this.rbAssignRange.Location = new Point(10, 46);
            this.rbAssignRange.Name = "rbAssignRange";
            this.rbAssignRange.Size = new Size(85, 20);
            this.rbAssignRange.Text = "Range";
            this.rbAssignRange.CheckedChanged += new EventHandler(this.Mode_CheckedChanged);
            this.grpAssign.Controls.AddRange(new Control[] { this.rbAssignSingle, this.txtAssignId, this.rbAssignRange, this.txtAssignFrom, this.txtAssignTo });
            this.grpAssign.Location = new Point(272, 102);
            this.grpAssign.Name = "grpAssign";
            this.grpAssign.Size = new Size(250, 76);
            this.grpAssign.Text = "Assign device ID";
            // 
            // lblStatus
            // 
            this.lblStatus.ForeColor = Color.Red;
            this.lblStatus.Location = new Point(12, 185);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(510, 45);
            // 
            // dgResults
            // 
            this.dgResults.AllowUserToAddRows = false;
            this.dgResults.AllowUserToDeleteRows = false;
            this.dgResults.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dgResults.BackgroundColor = Color.White;
            this.dgResults.Location = new Point(12, 235);
            this.dgResults.Name = "dgResults";
            this.dgResults.ReadOnly = true;
            this.dgResults.RowHeadersVisible = false;
            this.dgResults.Size = new Size(510, 180);
            // 
            // btnStart
            // 
            this.btnStart.Location = new Point(447, 425);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new Size(75, 23);
            this.btnStart.Text = "Start";
            this.btnStart.Click += new EventHandler(this.btnStart_Click);
            // 
            // btnPrint
            // 
            this.btnPrint.Location = new Point(352, 425);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new Size(85, 23);
            this.btnPrint.Text = "Save / Print";
            this.btnPrint.Click += new EventHandler(this.btnPrint_Click);
            // 
            // AddressChanger
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(534, 460);
            this.Controls.AddRange(new Control[] { this.lblInfo, this.lblUsbRs485, this.cmbUsbRs485, this.lblSensorCount, this.txtSensorCount, this.grpSearch, this.grpAssign, this.lblStatus, this.dgResults, this.btnPrint, this.btnStart });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddressChanger";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Re assign device ID";
            this.FormClosing += new FormClosingEventHandler(this.AddressChanger_FormClosing);
            ((ISupportInitialize)(this.dgResults)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
