/*
 * A fixed-size About dialog that shows the application title, the version of the running assembly
 * placed into the SOFTWARE_VERSION format, and whatever baud rate text the caller passes in. Its
 * close button returns DialogResult.OK and is also triggered by the Enter key.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace F500BacNetEvaluation.Forms
{
    /// <summary>
    /// About dialog: the application title, its version and the saved baud rate.
    /// </summary>
    public class AboutForm : Form
    {
        private Label lblTitle;
        private Label lblVersion;
        private Label lblBaudRate;
        private Button btnClose;

        public AboutForm(string baudRate)
        {
            InitializeComponent();
            this.Icon = Properties.Resources.welvirioC;
            lblTitle.Text = Messages.APP_TITLE;
            // AssemblyName.Version always carries all four parts, so ToString gives text such as
            // 1.2.0.0.
            lblVersion.Text = string.Format(Messages.SOFTWARE_VERSION, Assembly.GetExecutingAssembly().GetName().Version.ToString()).Trim();
            lblBaudRate.Text = "Baud rate: " + baudRate;
        }

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.lblVersion = new Label();
            this.lblBaudRate = new Label();
            this.btnClose = new Button();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.ForeColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(159)))), ((int)(((byte)(215)))));
            this.lblTitle.Location = new Point(12, 12);
            this.lblTitle.Name = "lblTitle";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new Point(12, 40);
            this.lblVersion.Name = "lblVersion";
            // 
            // lblBaudRate
            // 
            this.lblBaudRate.AutoSize = true;
            this.lblBaudRate.Location = new Point(12, 62);
            this.lblBaudRate.Name = "lblBaudRate";
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = DialogResult.OK;
            this.btnClose.Location = new Point(197, 90);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.Text = Messages.NAME_CLOSE;
            // 
            // AboutForm
            // 
            this.AcceptButton = this.btnClose;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(284, 125);
            this.Controls.AddRange(new Control[] { this.lblTitle, this.lblVersion, this.lblBaudRate, this.btnClose });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
