/*
 * Loads the COM port, baud rate and MAC ID settings from the INI file each time the dialog is
 * shown, and writes them back on Save only after every field has passed its checks. The baud rate
 * choices are the descriptions of the BAUDRATE enum values, and the stored value is matched
 * against those strings. A single MAC ID is stored as equal From and To values with the range flag
 * false, so both keys are always written. One ProcessINIFile instance serves both reading and
 * writing, and errors in either are reported in a message box rather than thrown.
 */
using F500BacNetEvaluation.Helper;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace F500BacNetEvaluation.Forms
{
    /// <summary>
    /// Communication settings: COM port, baud rate and one MAC ID or a MAC ID range, kept in
    /// Settings.ini. It also opens the address changer.
    /// </summary>
    public class formSettings : Form
    {
        private ProcessINIFile _processINIFile;

        private ComboBox cmbComPort;
        private ComboBox cmbBaudRate;
        private CheckBox chkMacIdRange;
        private TextBox txtMacId;
        private TextBox txtFromMacId;
        private TextBox txtToMacId;
        private Label lblComPort;
        private Label lblBaudRate;
        private Label lblMacId;
        private Label lblFromMacId;
        private Label lblToMacId;
        private Button btnSave;
        private Button btnAddressChanger;

        /// <summary>
        /// When set, a successful save closes the dialog.
        /// </summary>
        public bool NeedCloseAfterSave { get; set; }

        public formSettings()
        {
            _processINIFile = new ProcessINIFile();
            InitializeComponent();
            this.Icon = Properties.Resources.welvirioC;
            // Filled once; these description strings are what Save writes and what loading selects
            // by.
            foreach (Messages.BAUDRATE baudRate in Enum.GetValues(typeof(Messages.BAUDRATE)))
                cmbBaudRate.Items.Add(Messages.GetDescription(baudRate));
        }

        /// <summary>
        /// Shows the saved values each time the dialog opens.
        /// </summary>
        private void formSettings_VisibleChanged(object sender, EventArgs e)
        {
            // VisibleChanged also fires when the dialog is hidden. Only showing it reloads the
            // fields, so edits that were not saved are replaced on the next open.
            if (!Visible)
                return;

            try
            {
                // Cleared first so reopening does not list the ports twice.
                cmbComPort.Items.Clear();
                foreach (string port in Utils.GetComPorts(_processINIFile.ReadValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_VID_PID)))
                    cmbComPort.Items.Add(port);
                cmbComPort.Text = _processINIFile.ReadValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_COM_PORT);
                // SelectedItem selects only an item already in the list, so a stored rate matching
                // no description selects nothing new, and Save then asks for a baud rate.
                cmbBaudRate.SelectedItem = _processINIFile.ReadValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_BAUDRATE);
                // A missing or unreadable flag parses as false, which gives single-ID mode.
                bool.TryParse(_processINIFile.ReadValue(ProcessINIFile.SECTION_DEVICE_SETTINGS, ProcessINIFile.KEY_IS_MACID_RANGE), out bool isMacIdRange);
                chkMacIdRange.Checked = isMacIdRange;
                txtFromMacId.Text = _processINIFile.ReadValue(ProcessINIFile.SECTION_DEVICE_SETTINGS, ProcessINIFile.KEY_FROM_MACID);
                txtToMacId.Text = _processINIFile.ReadValue(ProcessINIFile.SECTION_DEVICE_SETTINGS, ProcessINIFile.KEY_TO_MACID);
                // The single-ID box shows the stored From value, which single mode saves as both
                // From and To.
                txtMacId.Text = txtFromMacId.Text;
                // Called directly because assigning Checked its current value raises no
                // CheckedChanged, which would leave the boxes' enabled state unset.
                chkMacIdRange_CheckedChanged(this, EventArgs.Empty);
            }
            catch (Exception)
            {
                Messages.Show(Messages.SETTINGS_DATA_READ_FAILED, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void chkMacIdRange_CheckedChanged(object sender, EventArgs e)
        {
            txtMacId.Enabled = !chkMacIdRange.Checked;
            txtFromMacId.Enabled = chkMacIdRange.Checked;
            txtToMacId.Enabled = chkMacIdRange.Checked;
        }

        /// <summary>
        /// Reads one MAC ID field; throws the given message for an empty or non-numeric value and
        /// LIMIT_VALIDATION_BYTE for one outside 1 to 255.
        /// </summary>
        private static int ReadMacId(TextBox textBox, string emptyMessage, string numericMessage)
        {
            if (string.IsNullOrWhiteSpace(textBox.Text))
                throw new Exception(emptyMessage);
            if (!int.TryParse(textBox.Text.Trim(), out int macId))
                throw new Exception(numericMessage);
            if (!Utils.IsAllowedNumber(macId))
                throw new Exception(Messages.LIMIT_VALIDATION_BYTE);
            return macId;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            int fromMacId, toMacId;
            try
            {
                if (string.IsNullOrWhiteSpace(cmbComPort.Text))
                    throw new Exception(Messages.ERR_PORT_SELECTION);
                // The list is a DropDownList, so only a listed rate can be chosen; if none is
                // chosen, Save stops here.
                if (cmbBaudRate.SelectedItem == null)
                    throw new Exception(Messages.NO_VALID_BAUD);

                if (chkMacIdRange.Checked)
                {
                    fromMacId = ReadMacId(txtFromMacId, Messages.NO_VALID_FROM_MACID, Messages.NO_VALID_NUMERIC_FROM_MACID);
                    toMacId = ReadMacId(txtToMacId, Messages.NO_VALID_TO_MACID, Messages.NO_VALID_NUMERIC_TO_MACID);
                    // From must be strictly below To, so a range holds at least two IDs. For
                    // example, 5 to 5 is refused, and one ID uses single mode.
                    if (fromMacId >= toMacId)
                        throw new Exception(Messages.FROM_MACID_MUST_BE_LESS_THAN_TO_MACID);
                }
                else
                {
                    // Single mode stores the same ID as both ends of the range.
                    fromMacId = toMacId = ReadMacId(txtMacId, Messages.NO_VALID_MACID, Messages.NO_VALID_NUMERIC_MACID);
                }
            }
            catch (Exception ex)
            {
                Messages.Show(ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                // Keys are written one at a time, and if one write throws, the keys written before
                // it keep their new values.
                _processINIFile.WriteValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_COM_PORT, cmbComPort.Text.Trim());
                _processINIFile.WriteValue(ProcessINIFile.SECTION_SETTINGS, ProcessINIFile.KEY_BAUDRATE, cmbBaudRate.SelectedItem.ToString());
                // bool.ToString gives True or False, which bool.TryParse reads back on the next
                // load.
                _processINIFile.WriteValue(ProcessINIFile.SECTION_DEVICE_SETTINGS, ProcessINIFile.KEY_IS_MACID_RANGE, chkMacIdRange.Checked.ToString());
                _processINIFile.WriteValue(ProcessINIFile.SECTION_DEVICE_SETTINGS, ProcessINIFile.KEY_FROM_MACID, fromMacId.ToString());
                _processINIFile.WriteValue(ProcessINIFile.SECTION_DEVICE_SETTINGS, ProcessINIFile.KEY_TO_MACID, toMacId.ToString());
            }
            catch (Exception)
            {
                Messages.Show(Messages.SETTINGS_DATA_SAVE_FAILED, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Messages.Show(Messages.SETTINGS_DATA_SAVE_SUCCESS, MessageBoxButtons.OK, MessageBoxIcon.Information);
            if (NeedCloseAfterSave)
                this.Close();
        }

        private void btnAddressChanger_Click(object sender, EventArgs e)
        {
            // Modal over this dialog and disposed on close. It reads the port and baud rate from
            // the INI file itself, so edits here reach it only once saved.
            using (AddressChanger addressChanger = new AddressChanger())
            {
                addressChanger.ShowDialog(this);
            }
        }

        private void InitializeComponent()
        {
            this.cmbComPort = new ComboBox();
            this.cmbBaudRate = new ComboBox();
            this.chkMacIdRange = new CheckBox();
            this.txtMacId = new TextBox();
            this.txtFromMacId = new TextBox();
            this.txtToMacId = new TextBox();
            this.lblComPort = new Label();
            this.lblBaudRate = new Label();
            this.lblMacId = new Label();
            this.lblFromMacId = new Label();
            this.lblToMacId = new Label();
            this.btnSave = new Button();
            this.btnAddressChanger = new Button();
            this.SuspendLayout();
            // 
            // labels
            // 
            this.lblComPort.AutoSize = true;
            this.lblComPort.Location = new Point(12, 15);
            this.lblComPort.Text = "COM Port";
            this.lblBaudRate.AutoSize = true;
            this.lblBaudRate.Location = new Point(12, 45);
            this.lblBaudRate.Text = "Baud rate";
            this.lblMacId.AutoSize = true;
            this.lblMacId.Location = new Point(12, 105);
            this.lblMacId.Text = "MAC ID";
            this.lblFromMacId.AutoSize = true;
            this.lblFromMacId.Location = new Point(12, 135);
            this.lblFromMacId.Text = "From MAC ID";
            this.lblToMacId.AutoSize = true;
            this.lblToMacId.Location = new Point(12, 165);
            this.lblToMacId.Text = "To MAC ID";
            // 
            // cmbComPort
            // 
            this.cmbComPort.Location = new Point(110, 12);
            this.cmbComPort.Name = "cmbComPort";
            this.cmbComPort.Size = new Size(150, 21);
            this.cmbComPort.TabIndex = 0;
            // 
            // cmbBaudRate
            // 
            this.cmbBaudRate.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbBaudRate.Location = new Point(110, 42);
            this.cmbBaudRate.Name = "cmbBaudRate";
            this.cmbBaudRate.Size = new Size(150, 21);
            this.cmbBaudRate.TabIndex = 1;
            // 
            // chkMacIdRange
            // 
            this.chkMacIdRange.AutoSize = true;
            this.chkMacIdRange.Location = new Point(110, 74);
            this.chkMacIdRange.Name = "chkMacIdRange";
            this.chkMacIdRange.TabIndex = 2;
            this.chkMacIdRange.Text = "MAC ID range";
            this.chkMacIdRange.CheckedChanged += new EventHandler(this.chkMacIdRange_CheckedChanged);
            // 
            // MAC ID text boxes
            // 
            this.txtMacId.Location = new Point(110, 102);
            this.txtMacId.Name = "txtMacId";
            this.txtMacId.Size = new Size(150, 20);
            this.txtMacId.TabIndex = 3;
            this.txtFromMacId.Location = new Point(110, 132);
            this.txtFromMacId.Name = "txtFromMacId";
            this.txtFromMacId.Size = new Size(150, 20);
            this.txtFromMacId.TabIndex = 4;
            this.txtToMacId.Location = new Point(110, 162);
            this.txtToMacId.Name = "txtToMacId";
            this.txtToMacId.Size = new Size(150, 20);
            this.txtToMacId.TabIndex = 5;
            // 
            // btnSave
            // 
            this.btnSave.Location = new Point(185, 200);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(75, 23);
            this.btnSave.TabIndex = 6;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // btnAddressChanger
            // 
            this.btnAddressChanger.Location = new Point(12, 200);
            this.btnAddressChanger.Name = "btnAddressChanger";
            this.btnAddressChanger.Size = new Size(150, 23);
            this.btnAddressChanger.TabIndex = 7;
            this.btnAddressChanger.Text = "Re assign device id";
            this.btnAddressChanger.Click += new EventHandler(this.btnAddressChanger_Click);
            // 
            // formSettings
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(275, 235);
            this.Controls.AddRange(new Control[] { this.lblComPort, this.cmbComPort, this.lblBaudRate, this.cmbBaudRate, this.chkMacIdRange, this.lblMacId, this.txtMacId, this.lblFromMacId, this.txtFromMacId, this.lblToMacId, this.txtToMacId, this.btnAddressChanger, this.btnSave });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formSettings";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Communication settings";
            this.VisibleChanged += new EventHandler(this.formSettings_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
