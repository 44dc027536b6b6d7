/*
 * Shows the logo in a borderless 200 by 100 window until the timer, enabled in
 * InitializeComponent, ticks after SPLASH_TIME milliseconds. The tick then hides the splash, opens
 * FormMain, and closes the hidden splash once FormMain closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace F500BacNetEvaluation.Forms
{
    /// <summary>
    /// Shows the logo for a moment, then opens the main window; the program ends when the main
    /// window closes.
    /// </summary>
    public class FormSplashScreen : Form
    {
        private const int SPLASH_TIME = 2000;
        private PictureBox picLogo;
        private Timer timer;

        public FormSplashScreen()
        {
            InitializeComponent();
            this.Icon = Properties.Resources.welvirioC;
            picLogo.Image = Properties.Resources.Logo__welviRio_color_200x100;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Stopped first, because otherwise the timer would tick every 2000 ms and open another
            // FormMain each time.
            timer.Stop();
            this.Hide();
            FormMain formMain = new FormMain();
            formMain.FormClosed += (s, args) => this.Close();
            formMain.Show();
        }

        private void InitializeComponent()
        {
            this.picLogo = new PictureBox();
            this.timer = new Timer();
            this.SuspendLayout();
            // 
            // picLogo
            // 
            this.picLogo.Dock = DockStyle.Fill;
            this.picLogo.Name = "picLogo";
            this.picLogo.SizeMode = PictureBoxSizeMode.Zoom;
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = SPLASH_TIME;
            this.timer.Tick += new EventHandler(this.timer_Tick);
            // 
            // FormSplashScreen
            // 
            this.BackColor = Color.White;
            this.ClientSize = new Size(200, 100);
            this.Controls.Add(this.picLogo);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "FormSplashScreen";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Messages.APP_TITLE;
            this.ResumeLayout(false);
        }
    }
}
