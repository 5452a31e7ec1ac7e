/*
 * Runs the console batch inside a window. On load it routes Trace output into a read-only text box
 * through a TextBoxTraceListener and starts the batch on a background thread. When the batch
 * returns, that thread posts Close to the UI thread, and closing the form removes the listener
 * again.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace RalraLin.BackupAgent.Gui
{
    /// <summary>
    /// The batch in a window: the console batch runs on a background thread while its trace output
    /// goes to a text box, and the window closes itself when the batch ends.
    /// </summary>
    public class RalraLinBatchGui : Form
    {
        private TextBoxTraceListener traceListener;

        public RalraLinBatchGui()
        {
            InitializeComponent();
        }

        private void RalraLinBatchGui_Load(object sender, EventArgs e)
        {
            traceListener = new TextBoxTraceListener(this.txtLog);
            Trace.Listeners.Add(traceListener);

            Thread batchThread = new Thread(new ThreadStart(runBatch));
            // IsBackground keeps this thread from holding the process open once the foreground
            // threads have ended.
            batchThread.IsBackground = true;
            batchThread.Start();
        }

        private void runBatch()
        {
            new BatchConsole().runConsole();

            // A form must be closed from its own UI thread, so Close is posted with BeginInvoke
            // rather than called directly.
            this.BeginInvoke(new MethodInvoker(this.Close));
        }

        private void RalraLinBatchGui_FormClosed(object sender, FormClosedEventArgs e)
        {
            Trace.Listeners.Remove(traceListener);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txtLog = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtLog
            // 
            this.txtLog.BackColor = System.Drawing.Color.White;
            this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLog.ForeColor = System.Drawing.Color.Black;
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLog.TabIndex = 0;
            this.txtLog.WordWrap = false;
            // 
            // RalraLinBatchGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 400);
            this.Controls.Add(this.txtLog);
            this.Name = "RalraLinBatchGui";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RalraLin Backup Agent - Batch";
            this.Load += new System.EventHandler(this.RalraLinBatchGui_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RalraLinBatchGui_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox txtLog;
    }
}
