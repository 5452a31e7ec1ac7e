/*
 * Shows a borderless, centred splash form with a logo and a one-line status while the caller
 * loads, and keeps track of how long it has been on screen. A Windows Forms timer adds its
 * interval to upTime on each tick, so getUpTime gives roughly the milliseconds shown, which
 * callers compare with MIN_SPLASH_TIME. setStatusMessage may be called from any thread, but
 * endSplash has to run on the form's own thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RalraLin.BackupAgent.Gui
{
    public class RalraLinSplashScreen : Form
    {
        //this is the min amount of time the splash screen will stay active
        //this is NOTE: that you still need to wait for whatever the initialzation call is
        //to complete to allow it to finish
        public const int MIN_SPLASH_TIME = 5000;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Timer splashTimer;
        private System.Windows.Forms.Label txtStatusMessage;

        /// <summary>
        /// Approximate milliseconds on screen, built up one timer interval per tick and never
        /// reset.
        /// </summary>
        private int upTime;


        public RalraLinSplashScreen()
        {
            InitializeComponent();
            // Ticks only arrive once a message loop runs this form, so upTime stays at zero until
            // Application.Run has started it.
            this.splashTimer.Start();
        }

        /// <summary>
        /// Close the splash scree
        /// NOTE: MUST be called from the same thread the splash scree was created in
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        public void endSplash(object o, EventArgs e)
        {
            // The timer is disposed first so no further tick changes upTime while the form hides
            // and closes.
            this.splashTimer.Dispose();
            this.Hide();
            this.Close();

            Console.WriteLine("BBB");
        }

        public int getUpTime()
        {
            return this.upTime;
        }

        public void setStatusMessage(string message)
        {
            // From another thread, Invoke runs the assignment on the label's own thread and blocks
            // the caller until the text is set.
            if (this.txtStatusMessage.InvokeRequired)
            {
                this.txtStatusMessage.Invoke((MethodInvoker)delegate()
                {
                    this.txtStatusMessage.Text = message;
                });
            }
            else
            {
                this.txtStatusMessage.Text = message;
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RalraLinSplashScreen));
            this.txtStatusMessage = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.splashTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // txtStatusMessage
            // 
            this.txtStatusMessage.AutoSize = true;
            this.txtStatusMessage.BackColor = System.Drawing.Color.White;
            this.txtStatusMessage.ForeColor = System.Drawing.Color.Black;
            this.txtStatusMessage.Location = new System.Drawing.Point(220, 278);
            this.txtStatusMessage.Name = "txtStatusMessage";
            this.txtStatusMessage.Size = new System.Drawing.Size(16, 13);
            this.txtStatusMessage.TabIndex = 3;
            this.txtStatusMessage.Text = "...";
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.BackColor = System.Drawing.Color.White;
            this.lblStatus.ForeColor = System.Drawing.Color.Black;
            this.lblStatus.Location = new System.Drawing.Point(179, 278);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(40, 13);
            this.lblStatus.TabIndex = 2;
            this.lblStatus.Text = "Status:";
            // 
            // splashTimer
            // 
            this.splashTimer.Enabled = true;
            this.splashTimer.Tick += new System.EventHandler(this.splashTimer_Tick_1);
            // 
            // RalraLinSplashScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::RalraLin.BackupAgent.Properties.Resources.splash_logo;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ClientSize = new System.Drawing.Size(420, 300);
            this.Controls.Add(this.txtStatusMessage);
            this.Controls.Add(this.lblStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "RalraLinSplashScreen";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RalraLin";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void splashTimer_Tick_1(object sender, EventArgs e)
        {
            // InitializeComponent never sets Interval, so the Windows Forms default of 100 ms
            // applies, and 50 ticks bring upTime to 5000, equal to MIN_SPLASH_TIME.
            this.upTime += this.splashTimer.Interval;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
