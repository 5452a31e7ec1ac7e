/*
 * Lets the user edit the backup jobs and remote backup destination kept by a JobManager, in a
 * Windows Forms dialog. initializeGUI must run after the constructor: it loads the job names into
 * the selector and fills the type list with Directory, one OS-dependent type and the VSS writer
 * types found on the machine. Choosing a job shows it through showJob; New switches to a mode that
 * Apply detects, and Apply validates the fields and stores the job. Every exit path goes through
 * onExit, which checks the remote address and asks for confirmation, while exitFlag stops a second
 * pass when Application.Exit raises FormClosing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;

using RalraLin.BackupAgent;
using RalraLin.BackupAgent.vss;
using RalraLin.BackupAgent.Properties;

namespace RalraLin.BackupAgent.Gui
{
    public class RalraLinAgentConfigGUI : Form
    {
        /// <summary>
        /// Pairs stored flat: each even index holds a job type's display name, with spaces where
        /// the enum name has underscores, and the next odd index holds the class id of that type's
        /// VSS writer. cmdCheck walks even indices to map a name to its id, while initializeGUI and
        /// helper_OnVssWriterFound walk odd indices to map a found writer back to its name, so
        /// entries must stay in name-then-id order.
        /// </summary>
        internal static string[] supportedVssTypes =
        {
            BACKUP_TYPE.Microsoft_Exchange.ToString().Replace('_', ' '),
            "{76FE1AC4-15F7-4BCD-987E-8E1ACB462FB7}",
            BACKUP_TYPE.MSDE.ToString().Replace('_', ' '),
            "{F8544AC1-0611-4FA5-B04B-F7EE00B03277}",
            BACKUP_TYPE.Microsoft_SQL_Server.ToString().Replace('_', ' '),
            "{A65FAA63-5EA8-4EBC-9DBD-A0C4DB26912A}",
            BACKUP_TYPE.Microsoft_SharePoint_Services.ToString().Replace('_', ' '),
            "{C2F52614-5E53-4858-A589-38EEB25C6184}"
        };

        /// <summary>
        /// Created only in initializeGUI; the handlers that load, save or delete jobs and onExit
        /// all read it, so that method must run before the form is used.
        /// </summary>
        private JobManager jobManager;
        /// <summary>
        /// When true, onExit returns true without validating or asking. Set it before calling
        /// Application.Exit, because that call raises FormClosing, whose handler runs onExit again
        /// and would otherwise prompt a second time. helper_OnError sets it too, letting the form
        /// close without the remote address check.
        /// </summary>
        private bool exitFlag;

        public RalraLinAgentConfigGUI()
        {
            InitializeComponent();

            this.FormClosing += new FormClosingEventHandler(RalraLinAgentConfigGUI_FormClosing);
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutBox1 aboutBox = new AboutBox1();
            aboutBox.ShowDialog(this);
        }

        /// <summary>
        /// Shows a VSS error to the user; the result code hr is not used.
        /// </summary>
        void agent_OnError(int hr, string message)
        {
            MessageBox.Show(this, message, "Vss enumeration failed", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void cmbJobType_SelectedIndexChanged(object sender, EventArgs e)
        {
            string type = (string)cmbJobType.SelectedItem;
            // The combo shows names with spaces, while BackupJob looks up the underscore form. No
            // selection (null) is an unknown type.
            if (type != null)
                type = type.Replace(' ', '_');

            // Only the Directory type takes source folders, so only it unlocks the source box and
            // browse button; every other type, and no selection, locks them.
            if (BackupJob.getBackupType(type) == BACKUP_TYPE.Directory)
            {
                txtSource.Enabled = true;
                cmdSourceBrowse.Enabled = true;
            }
            else
            {
                txtSource.Enabled = false;
                cmdSourceBrowse.Enabled = false;
            }
        }

        /// <summary>
        /// Choosing a job from the list loads it into the fields through showJob. A null selection,
        /// as when the list is emptied, locks the editing controls and the selector itself.
        /// </summary>
        private void cmbSelectJob_SelectedIndexChanged(object sender, EventArgs e)
        {
            string name = (string)cmbSelectJob.SelectedItem;

            if (name != null)
            {
                showJob(name);
            }
            else
            {
                this.txtJobName.Enabled = false;
                this.cmbJobType.Enabled = false;
                this.chkEnabled.Checked = false;
                this.txtSource.Enabled = false;
                this.cmdSourceBrowse.Enabled = false;

                this.cmbSelectJob.Enabled = false;
                this.cmdDelete.Enabled = false;
            }
        }

        /// <summary>
        /// Builds a BackupJob from the fields and checks name and type before touching the
        /// JobManager. It then stores the job and selects it in the list. Any exception, including
        /// the ones thrown here for bad sources, ends in a message box.
        /// </summary>
        private void cmdApply_Click(object sender, EventArgs e)
        {
            try
            {
                BackupJob job = new BackupJob();

                job.Name = txtJobName.Text.Trim();

                string jobtype = (string)cmbJobType.SelectedItem;
                if (jobtype != null)
                    jobtype = jobtype.Replace(' ', '_');
                job.Type = jobtype;
                // A name of only spaces trims to length zero and is refused here; the type check
                // below also refuses a type that BackupJob maps to UNKNOWN.
                if (job.Name.Length <= 0)
                {
                    MessageBox.Show("Please enter a valid job name", "Backup job property error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                else if (job.Type == null || job.BackupType == BACKUP_TYPE.UNKNOWN)
                {
                    MessageBox.Show("Please enter a valid job type", "Backup job property error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                job.Enabled = chkEnabled.Checked;

                if (job.BackupType == BACKUP_TYPE.Directory)
                {
                    // Sources are separated by semicolons, and showJob writes each one with a
                    // trailing semicolon. So "C:\a;D:\b;" splits into "C:\a", "D:\b" and an empty
                    // piece, and the loop below drops the empty piece to keep two folders.
                    string[] sources = txtSource.Text.Split(new char[] { ';' });
                    if (sources == null || sources.Length <= 0)
                    {
                        throw new Exception("Please select a valid directory");
                    }

                    List<string> sourcesList = new List<string>();
                    foreach (String source in sources)
                    {
                        if (source.Trim().Length > 0)
                        {
                            // The trimmed source is stored, so "C:\a; D:\b" gives two folders.
                            sourcesList.Add(source.Trim());
                        }
                    }

                    job.Sources = sourcesList;
                    // Input of only semicolons or spaces leaves the list empty and is refused
                    // here.
                    if (sourcesList.Count <= 0)
                    {
                        throw new Exception("Please select a valid directory");
                    }
                }

                string currentJob = (string)cmbSelectJob.SelectedItem;

                // cmdNew is disabled only while a new job is being entered, so an enabled cmdNew
                // means the shown job is being edited. In that case the old entry is deleted first
                // and then added again under the possibly changed name, which is how a rename
                // replaces the old job.
                if (this.cmdNew.Enabled)
                {
                    this.jobManager.deleteJob(currentJob);
                    this.cmbSelectJob.Items.Remove(currentJob);
                }

                jobManager.addJob(job.Name, job.Type, job.Sources, job.Enabled);

                cmbSelectJob.Items.Add(job.Name);

                // Selecting the new name raises SelectedIndexChanged, which reloads the job from
                // the JobManager into the fields.
                cmbSelectJob.SelectedItem = job.Name;
                cmbSelectJob.Enabled = true;

                // Leaves new-job mode by unlocking the controls that cmdNew_Click locked.
                txtRemoteAddress.Enabled = true;
                cmdRemoteAddressBrowse.Enabled = true;
                cmdNew.Enabled = true;
                cmdDelete.Enabled = true;
                cmdDone.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Backup job property error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Checks the VSS writer behind the selected type: the display name is matched against even
        /// entries of supportedVssTypes, and the following entry is parsed as the class id.
        /// Directory and the OS-dependent types find no match, so guid stays empty and an error is
        /// shown. The agent is disposed after the try and catch, so it is released whether the
        /// query succeeded or failed.
        /// </summary>
        private void cmdCheck_Click(object sender, EventArgs e)
        {
            Guid guid = Guid.Empty;
            VssWriterStatus status = null;
            VssAgent agent = null;
            try
            {
                if (cmbJobType.SelectedItem == null)
                {
                    throw new Exception("No backup type selected");
                }

                string type = (string)cmbJobType.SelectedItem;
                for (int i = 0; i < supportedVssTypes.Length; i += 2)
                {
                    if (supportedVssTypes[i].Equals(type))
                    {
                        guid = new Guid(supportedVssTypes[i + 1]);
                        break;
                    }
                }

                if (guid.Equals(Guid.Empty))
                {
                    throw new Exception(string.Format("Cannot query status for {0}", type));
                }

                agent = new VssAgent();

                agent.initialize();
                // A null status means the writer was not found on this machine, and that is
                // reported as an error.
                status = agent.queryWriterStatus(guid);
                if (status == null)
                {
                    throw new Exception(string.Format("Could not find {0}", type));
                }

                MessageBox.Show(this, string.Format("Writer Name: {0}\r\nStatus: {1}\r\nError Code: {2}", type, status.State, status.Error), "Query status succeeded", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Query status failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (agent != null)
            {
                agent.Dispose();
                agent = null;
            }
        }

        private void cmdDelete_Click(object sender, EventArgs e)
        {
            try
            {
                int selIndex = this.cmbSelectJob.SelectedIndex;

                string currentJob = (string)cmbSelectJob.SelectedItem;
                if (currentJob == null)
                {
                    throw new Exception("Please select a backup job");
                }

                this.jobManager.deleteJob(currentJob);
                cmbSelectJob.Items.Remove(currentJob);

                // After deletion the previous item is selected. Example: with A, B, C and B at
                // index 1 deleted, index 0 selects A. With A at index 0 deleted, the index becomes
                // -1 and, since B and C remain, is reset to 0, selecting B.
                selIndex--;
                if (selIndex < 0)
                {
                    // When the last job is gone, the fields are cleared and Apply and Delete are
                    // locked, since nothing is left to edit or delete.
                    if (cmbSelectJob.Items.Count == 0)
                    {
                        cmbSelectJob.SelectedText = "";
                        cmbSelectJob.Text = "";
                        txtJobName.Text = "";
                        txtSource.Text = "";
                        chkEnabled.Checked = true;
                        cmdApply.Enabled = false;
                        cmdDelete.Enabled = false;

                        selIndex = -1;
                    }
                    else
                    {
                        selIndex = 0;
                    }
                }

                // Setting the index raises SelectedIndexChanged when it changes, so the chosen job
                // is shown, or the controls are locked for -1.
                cmbSelectJob.SelectedIndex = selIndex;
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Delete error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void cmdDone_Click(object sender, EventArgs e)
        {
            try
            {
                // Cleared so that onExit always validates the remote address and asks for
                // confirmation, even if an earlier error set the flag.
                exitFlag = false;

                if (onExit())
                {
                    // Set before Application.Exit so that the FormClosing handler raised by that
                    // call passes through onExit without asking again.
                    exitFlag = true;
                    Application.Exit();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exit error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Enters new-job mode: the name is emptied, Enabled is checked, and the selector, remote
        /// address, New, Delete and Save and exit are locked until Apply or Undo ends the mode. The
        /// disabled New button is what cmdApply reads to add the job without deleting the selected
        /// one.
        /// </summary>
        private void cmdNew_Click(object sender, EventArgs e)
        {
            this.txtJobName.Enabled = true;
            this.txtJobName.Text = "";
            this.cmbJobType.Enabled = true;
            this.chkEnabled.Enabled = true;
            this.chkEnabled.Checked = true;

            cmdUndo.Enabled = true;

            cmbSelectJob.Enabled = false;

            txtRemoteAddress.Enabled = false;
            cmdRemoteAddressBrowse.Enabled = false;
            cmdNew.Enabled = false;
            cmdApply.Enabled = true;
            cmdDelete.Enabled = false;
            cmdDone.Enabled = false;
        }

        private void cmdRemoteAddressBrowse_Click(object sender, EventArgs e)
        {
            // The chosen folder replaces the text; it is validated only on exit, by onExit.
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                txtRemoteAddress.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        private void cmdSourceBrowse_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                // The picked folder replaces the whole source list, so any other
                // semicolon-separated sources already typed are dropped.
                this.txtSource.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        /// <summary>
        /// Leaves new-job mode and drops unsaved edits: the remote address is reloaded from the
        /// JobManager, and the selected job, if any, is shown again as stored.
        /// </summary>
        private void cmdUndo_Click(object sender, EventArgs e)
        {
            try
            {
                this.txtRemoteAddress.Text = this.jobManager.RemoteAddress;
                this.txtRemoteAddress.Enabled = true;
                this.cmdRemoteAddressBrowse.Enabled = true;
                this.cmbSelectJob.Enabled = true;
                this.cmdNew.Enabled = true;
                this.cmdDelete.Enabled = true;
                this.cmdDone.Enabled = true;

                string name = (string)this.cmbSelectJob.SelectedItem;
                if (name != null)
                {
                    showJob(name);
                }
                else
                {
                    cmbSelectJob.SelectedIndex = -1;
                    chkEnabled.Enabled = false;
                    txtJobName.Enabled = false;
                    cmbJobType.Enabled = false;
                    txtSource.Enabled = false;
                    cmdSourceBrowse.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Undo error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs on every close request. When onExit returns false the close is cancelled, keeping
        /// the form open after a failed check or a No answer; with exitFlag already true, onExit
        /// returns true at once.
        /// </summary>
        private void RalraLinAgentConfigGUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (onExit())
            {
                exitFlag = true;
                e.Cancel = false;
                Application.Exit();
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void RalraLinAgentConfigGUI_Load(object sender, EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                exitFlag = false;

                if (onExit())
                {
                    exitFlag = true;
                    Application.Exit();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exit error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        void helper_OnError(int hr, string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            exitFlag = true;
        }

        void helper_OnVssWriterFound(string writerName, string classId)
        {
            for (int i = 1; i < supportedVssTypes.Length; i += 2)
            {
                if (classId.Equals(supportedVssTypes[i]))
                {
                    cmbJobType.Items.Add(supportedVssTypes[i - 1]);
                    break;
                }
            }
        }

        /// <summary>
        /// Must be called after the constructor and before the form is used, as it creates the
        /// JobManager the handlers rely on. Progress is reported on the splash screen at each
        /// stage.
        /// </summary>
        public void initializeGUI(RalraLinSplashScreen splash)
        {
            splash.setStatusMessage("Loading backup jobs...");

            //load application backup jobs
            jobManager = new JobManager();
            jobManager.initialize();

            foreach (BackupJob job in jobManager.getJobs())
            {
                cmbSelectJob.Items.Add(job.Name);
            }

            //load remote address
            txtRemoteAddress.Text = jobManager.RemoteAddress;

            //load supported vss writer
            splash.setStatusMessage("Loading backup types...");
            // Directory is offered on every system, ahead of the OS-dependent and VSS types.
            cmbJobType.Items.Add(BACKUP_TYPE.Directory.ToString());

            //vista or 2008 server
            if (System.Environment.OSVersion.Version.Major >= 6)
            {
                cmbJobType.Items.Add(BACKUP_TYPE.Bare_Metal_Recovery.ToString().Replace('_', ' '));
            }
            else if (System.Environment.OSVersion.Version.Major == 5)
            {
                cmbJobType.Items.Add(BACKUP_TYPE.System_State.ToString().Replace('_', ' '));
            }

            splash.setStatusMessage("Enumerating Vss writers...");

            List<VssWriterInfo> list = null;
            try
            {
                // The using block disposes the agent as soon as the writer list is read.
                using (VssAgent agent = new VssAgent())
                {
                    agent.initialize();
                    list = agent.getAvailableWriters();
                }
            }
            catch (Exception ex)
            {
                // An enumeration failure is shown, written to the event log and rethrown wrapped,
                // so initializeGUI ends without adding VSS types or selecting a job.
                MessageBox.Show(ex.StackTrace.ToString(),  "Application close error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                logEvent(System.Diagnostics.EventLogEntryType.Error, ex.Message + "\n" + ex.StackTrace);
                throw new Exception("Failed to get Vss writers: " + ex.Message);
            }
            splash.setStatusMessage("Updating...");
            foreach (VssWriterInfo info in list)
            {
                Guid guid = info.ClassId;

                splash.setStatusMessage("checking writer " + guid);
                // Each writer's class id is compared as a Guid, not as text, so letter case in
                // either form does not matter; a match adds the paired display name to the type
                // list.
                for (int i = 1; i < supportedVssTypes.Length; i += 2)
                {
                    Guid g = new Guid(supportedVssTypes[i]);
                    if (guid.Equals(g))
                    {
                        splash.setStatusMessage("its supported");
                        cmbJobType.Items.Add(supportedVssTypes[i-1]);
                    }
                }

            }

            // Selecting the first job raises SelectedIndexChanged, which shows it through showJob.
            if (cmbSelectJob.Items.Count > 0)
            {
                this.cmbSelectJob.SelectedIndex = 0;
                cmdDelete.Enabled = true;
            }
            else
            {
                cmdDelete.Enabled = false;
            }
            splash.setStatusMessage("Updated...");
        }

        /// <summary>
        /// Returns whether the application may close. With exitFlag set it allows this at once.
        /// Otherwise the remote address must parse as a Uri that is a file path or UNC share, for
        /// example "C:\backups" or "\\server\share". A relative path makes the Uri constructor
        /// throw and an http address fails the check; either error is shown and answered with
        /// false.
        /// </summary>
        private bool onExit()
        {
            bool rc = true;

            if (!exitFlag)
            {
                try
                {
                    //check if remote address is valid
                    string remoteAddress = txtRemoteAddress.Text;
                    if (remoteAddress == null || remoteAddress.Trim().Length == 0)
                    {
                        throw new Exception("Please enter a valid remote address");
                    }

                    Uri address = new Uri(remoteAddress);
                    if (!address.IsUnc && !address.IsFile)
                    {
                        throw new Exception("Destination address [" + remoteAddress + "] is not a valid path");
                    }

                    // The address is stored in the JobManager before the question, so answering No
                    // still keeps the new address set.
                    jobManager.RemoteAddress = remoteAddress;

                    //Confirmation for exit
                    if (MessageBox.Show("Are you sure you want to exit?", "Exit confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        rc = false;
                    }
                }
                catch (Exception ex)
                {
                    rc = false;
                    MessageBox.Show(this, ex.Message, "Application close error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            return rc;
        }

        /// <summary>
        /// Loads a stored job into the fields and throws when the JobManager has no job by that
        /// name. All fields are unlocked first, and the source controls are locked again for
        /// non-Directory types.
        /// </summary>
        private void showJob(string name)
        {
            BackupJob job = jobManager.getJob(name);

            if (job == null)
            {
                throw new Exception("Job '" + name + "' was not found");
            }

            txtJobName.Enabled = true;
            cmbJobType.Enabled = true;
            chkEnabled.Enabled = true;
            txtSource.Enabled = true;
            cmdSourceBrowse.Enabled = true;

            txtJobName.Text = job.Name;

            //this will require a UI change if custom type support is added
            // A type that is not in the list, such as that of an absent writer, selects none.
            cmbJobType.SelectedIndex = cmbJobType.Items.IndexOf(job.Type.Replace('_', ' '));

            if (job.BackupType == BACKUP_TYPE.Directory)
            {
                txtSource.Enabled = true;
                cmdSourceBrowse.Enabled = true;
            }
            else
            {
                txtSource.Enabled = false;
                cmdSourceBrowse.Enabled = false;
            }

            chkEnabled.Checked = job.Enabled;

            // Each source is written with a trailing semicolon, so sources A and B become "A;B;",
            // which cmdApply splits back into the same two.
            txtSource.Clear();
            if (job.Sources != null)
            {
                foreach (String source in job.Sources)
                {
                    txtSource.AppendText(source + ";");
                }
            }

            cmdApply.Enabled = true;
        }


        /// <summary>
        /// Writes to the Windows event log under the application's source, first registering that
        /// source with the configured log if it does not exist. The entry id follows the type:
        /// Error 501, FailureAudit 502, SuccessAudit 503, Warning 504, and Information or any other
        /// type 500; the category is 1.
        /// </summary>
        public static void logEvent(EventLogEntryType type, String message)
        {
            if (!EventLog.SourceExists(Program.EVENT_APPLICATION_NAME))
            {
                EventLog.CreateEventSource(Program.EVENT_APPLICATION_NAME, Program.EVENT_LOG_CATEGORY);
            }

            int evId = 500;
            switch (type)
            {
                case EventLogEntryType.Error:
                    evId = 501;
                    break;
                case EventLogEntryType.Warning:
                    evId = 504;
                    break;
                case EventLogEntryType.Information:
                    evId = 500;
                    break;
                case EventLogEntryType.SuccessAudit:
                    evId = 503;
                    break;
                case EventLogEntryType.FailureAudit:
                    evId = 502;
                    break;
            }

            EventLog.WriteEntry(Program.EVENT_APPLICATION_NAME, message, type, evId, 1);
        }

        /// <summary>
        /// Builds the controls and wires their events. The name, type list, Enabled box, source
        /// controls and Apply start disabled, so nothing can be edited until a job is shown or New
        /// is pressed.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RalraLinAgentConfigGUI));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.chkEnabled = new System.Windows.Forms.CheckBox();
            this.cmdNew = new System.Windows.Forms.Button();
            this.cmdApply = new System.Windows.Forms.Button();
            this.cmdDelete = new System.Windows.Forms.Button();
            this.cmbJobType = new System.Windows.Forms.ComboBox();
            this.cmdSourceBrowse = new System.Windows.Forms.Button();
            this.grpJobs = new System.Windows.Forms.GroupBox();
            this.txtSource = new System.Windows.Forms.TextBox();
            this.lblSource = new System.Windows.Forms.Label();
            this.lblType = new System.Windows.Forms.Label();
            this.txtJobName = new System.Windows.Forms.TextBox();
            this.lblName = new System.Windows.Forms.Label();
            this.cmbSelectJob = new System.Windows.Forms.ComboBox();
            this.lblSelectJob = new System.Windows.Forms.Label();
            this.cmdRemoteAddressBrowse = new System.Windows.Forms.Button();
            this.cmdDone = new System.Windows.Forms.Button();
            this.cmdUndo = new System.Windows.Forms.Button();
            this.txtRemoteAddress = new System.Windows.Forms.TextBox();
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.lblRemoteAddress = new System.Windows.Forms.Label();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.cmdCheck = new System.Windows.Forms.Button();
            this.menuStrip1.SuspendLayout();
            this.grpJobs.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(526, 24);
            this.menuStrip1.TabIndex = 3;
            this.menuStrip1.Text = "Menu";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(92, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(103, 22);
            this.aboutToolStripMenuItem.Text = "&About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // chkEnabled
            // 
            this.chkEnabled.AutoSize = true;
            this.chkEnabled.Enabled = false;
            this.chkEnabled.Location = new System.Drawing.Point(328, 96);
            this.chkEnabled.Name = "chkEnabled";
            this.chkEnabled.Size = new System.Drawing.Size(65, 17);
            this.chkEnabled.TabIndex = 7;
            this.chkEnabled.Text = "Enabled";
            this.chkEnabled.UseVisualStyleBackColor = true;
            // 
            // cmdNew
            // 
            this.cmdNew.Location = new System.Drawing.Point(216, 146);
            this.cmdNew.Name = "cmdNew";
            this.cmdNew.Size = new System.Drawing.Size(75, 23);
            this.cmdNew.TabIndex = 10;
            this.cmdNew.Text = "New";
            this.cmdNew.UseVisualStyleBackColor = true;
            this.cmdNew.Click += new System.EventHandler(this.cmdNew_Click);
            // 
            // cmdApply
            // 
            this.cmdApply.Enabled = false;
            this.cmdApply.Location = new System.Drawing.Point(295, 146);
            this.cmdApply.Name = "cmdApply";
            this.cmdApply.Size = new System.Drawing.Size(75, 23);
            this.cmdApply.TabIndex = 11;
            this.cmdApply.Text = "Apply";
            this.cmdApply.UseVisualStyleBackColor = true;
            this.cmdApply.Click += new System.EventHandler(this.cmdApply_Click);
            // 
            // cmdDelete
            // 
            this.cmdDelete.Location = new System.Drawing.Point(376, 146);
            this.cmdDelete.Name = "cmdDelete";
            this.cmdDelete.Size = new System.Drawing.Size(75, 23);
            this.cmdDelete.TabIndex = 12;
            this.cmdDelete.Text = "Delete";
            this.cmdDelete.UseVisualStyleBackColor = true;
            this.cmdDelete.Click += new System.EventHandler(this.cmdDelete_Click);
            // 
            // cmbJobType
            // 
            this.cmbJobType.BackColor = System.Drawing.Color.White;
            this.cmbJobType.Enabled = false;
            this.cmbJobType.ForeColor = System.Drawing.Color.Black;
            this.cmbJobType.FormattingEnabled = true;
            this.cmbJobType.Location = new System.Drawing.Point(149, 93);
            this.cmbJobType.Name = "cmbJobType";
            this.cmbJobType.Size = new System.Drawing.Size(173, 21);
            this.cmbJobType.TabIndex = 6;
            this.cmbJobType.SelectedIndexChanged += new System.EventHandler(this.cmbJobType_SelectedIndexChanged);
            // 
            // cmdSourceBrowse
            // 
            this.cmdSourceBrowse.Enabled = false;
            this.cmdSourceBrowse.Location = new System.Drawing.Point(457, 120);
            this.cmdSourceBrowse.Name = "cmdSourceBrowse";
            this.cmdSourceBrowse.Size = new System.Drawing.Size(35, 20);
            this.cmdSourceBrowse.TabIndex = 9;
            this.cmdSourceBrowse.Text = "...";
            this.cmdSourceBrowse.UseVisualStyleBackColor = true;
            this.cmdSourceBrowse.Click += new System.EventHandler(this.cmdSourceBrowse_Click);
            // 
            // grpJobs
            // 
            this.grpJobs.Controls.Add(this.cmdCheck);
            this.grpJobs.Controls.Add(this.chkEnabled);
            this.grpJobs.Controls.Add(this.cmdNew);
            this.grpJobs.Controls.Add(this.cmdApply);
            this.grpJobs.Controls.Add(this.cmdDelete);
            this.grpJobs.Controls.Add(this.cmdSourceBrowse);
            this.grpJobs.Controls.Add(this.cmbJobType);
            this.grpJobs.Controls.Add(this.txtSource);
            this.grpJobs.Controls.Add(this.lblSource);
            this.grpJobs.Controls.Add(this.lblType);
            this.grpJobs.Controls.Add(this.txtJobName);
            this.grpJobs.Controls.Add(this.lblName);
            this.grpJobs.Controls.Add(this.cmbSelectJob);
            this.grpJobs.Controls.Add(this.lblSelectJob);
            this.grpJobs.Location = new System.Drawing.Point(15, 90);
            this.grpJobs.Name = "grpJobs";
            this.grpJobs.Size = new System.Drawing.Size(499, 179);
            this.grpJobs.TabIndex = 3;
            this.grpJobs.TabStop = false;
            this.grpJobs.Text = "Backup Job(s)";
            // 
            // txtSource
            // 
            this.txtSource.BackColor = System.Drawing.Color.White;
            this.txtSource.Enabled = false;
            this.txtSource.ForeColor = System.Drawing.Color.Black;
            this.txtSource.Location = new System.Drawing.Point(149, 120);
            this.txtSource.Name = "txtSource";
            this.txtSource.Size = new System.Drawing.Size(302, 20);
            this.txtSource.TabIndex = 8;
            // 
            // lblSource
            // 
            this.lblSource.AutoSize = true;
            this.lblSource.Location = new System.Drawing.Point(102, 123);
            this.lblSource.Name = "lblSource";
            this.lblSource.Size = new System.Drawing.Size(41, 13);
            this.lblSource.TabIndex = 6;
            this.lblSource.Text = "Source";
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(102, 97);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(31, 13);
            this.lblType.TabIndex = 4;
            this.lblType.Text = "Type";
            // 
            // txtJobName
            // 
            this.txtJobName.BackColor = System.Drawing.Color.White;
            this.txtJobName.Enabled = false;
            this.txtJobName.ForeColor = System.Drawing.Color.Black;
            this.txtJobName.Location = new System.Drawing.Point(149, 68);
            this.txtJobName.Name = "txtJobName";
            this.txtJobName.Size = new System.Drawing.Size(302, 20);
            this.txtJobName.TabIndex = 5;
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(102, 71);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(35, 13);
            this.lblName.TabIndex = 2;
            this.lblName.Text = "Name";
            // 
            // cmbSelectJob
            // 
            this.cmbSelectJob.BackColor = System.Drawing.Color.White;
            this.cmbSelectJob.ForeColor = System.Drawing.Color.Black;
            this.cmbSelectJob.FormattingEnabled = true;
            this.cmbSelectJob.Location = new System.Drawing.Point(105, 27);
            this.cmbSelectJob.Name = "cmbSelectJob";
            this.cmbSelectJob.Size = new System.Drawing.Size(279, 21);
            this.cmbSelectJob.TabIndex = 4;
            this.cmbSelectJob.SelectedIndexChanged += new System.EventHandler(this.cmbSelectJob_SelectedIndexChanged);
            // 
            // lblSelectJob
            // 
            this.lblSelectJob.AutoSize = true;
            this.lblSelectJob.Location = new System.Drawing.Point(6, 30);
            this.lblSelectJob.Name = "lblSelectJob";
            this.lblSelectJob.Size = new System.Drawing.Size(93, 13);
            this.lblSelectJob.TabIndex = 0;
            this.lblSelectJob.Text = "Select backup job";
            // 
            // cmdRemoteAddressBrowse
            // 
            this.cmdRemoteAddressBrowse.Location = new System.Drawing.Point(343, 44);
            this.cmdRemoteAddressBrowse.Name = "cmdRemoteAddressBrowse";
            this.cmdRemoteAddressBrowse.Size = new System.Drawing.Size(56, 20);
            this.cmdRemoteAddressBrowse.TabIndex = 2;
            this.cmdRemoteAddressBrowse.Text = "Browse";
            this.cmdRemoteAddressBrowse.UseVisualStyleBackColor = true;
            this.cmdRemoteAddressBrowse.Click += new System.EventHandler(this.cmdRemoteAddressBrowse_Click);
            // 
            // cmdDone
            // 
            this.cmdDone.Location = new System.Drawing.Point(231, 275);
            this.cmdDone.Name = "cmdDone";
            this.cmdDone.Size = new System.Drawing.Size(154, 23);
            this.cmdDone.TabIndex = 13;
            this.cmdDone.Text = "Save and exit";
            this.cmdDone.UseVisualStyleBackColor = true;
            this.cmdDone.Click += new System.EventHandler(this.cmdDone_Click);
            // 
            // cmdUndo
            // 
            this.cmdUndo.Location = new System.Drawing.Point(391, 275);
            this.cmdUndo.Name = "cmdUndo";
            this.cmdUndo.Size = new System.Drawing.Size(75, 23);
            this.cmdUndo.TabIndex = 14;
            this.cmdUndo.Text = "Undo";
            this.cmdUndo.UseVisualStyleBackColor = true;
            this.cmdUndo.Click += new System.EventHandler(this.cmdUndo_Click);
            // 
            // txtRemoteAddress
            // 
            this.txtRemoteAddress.BackColor = System.Drawing.Color.White;
            this.txtRemoteAddress.ForeColor = System.Drawing.Color.Black;
            this.txtRemoteAddress.Location = new System.Drawing.Point(120, 44);
            this.txtRemoteAddress.Name = "txtRemoteAddress";
            this.txtRemoteAddress.Size = new System.Drawing.Size(217, 20);
            this.txtRemoteAddress.TabIndex = 1;
            // 
            // picLogo
            // 
            this.picLogo.BackgroundImage = Resources.cs_logo_transparent;
            this.picLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.picLogo.InitialImage = null;
            this.picLogo.Location = new System.Drawing.Point(425, 27);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(101, 59);
            this.picLogo.TabIndex = 13;
            this.picLogo.TabStop = false;
            // 
            // lblRemoteAddress
            // 
            this.lblRemoteAddress.AutoSize = true;
            this.lblRemoteAddress.Location = new System.Drawing.Point(21, 47);
            this.lblRemoteAddress.Name = "lblRemoteAddress";
            this.lblRemoteAddress.Size = new System.Drawing.Size(84, 13);
            this.lblRemoteAddress.TabIndex = 14;
            this.lblRemoteAddress.Text = "Remote address";
            // 
            // cmdCheck
            // 
            this.cmdCheck.Location = new System.Drawing.Point(399, 92);
            this.cmdCheck.Name = "cmdCheck";
            this.cmdCheck.Size = new System.Drawing.Size(52, 23);
            this.cmdCheck.TabIndex = 13;
            this.cmdCheck.Text = "Check";
            this.cmdCheck.UseVisualStyleBackColor = true;
            this.cmdCheck.Click += new System.EventHandler(this.cmdCheck_Click);
            // 
            // RalraLinAgentConfigGUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(526, 305);
            this.Controls.Add(this.grpJobs);
            this.Controls.Add(this.cmdRemoteAddressBrowse);
            this.Controls.Add(this.cmdDone);
            this.Controls.Add(this.cmdUndo);
            this.Controls.Add(this.txtRemoteAddress);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.lblRemoteAddress);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.Name = "RalraLinAgentConfigGUI";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RalraLin Backup Agent";
            this.Load += new System.EventHandler(this.RalraLinAgentConfigGUI_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.grpJobs.ResumeLayout(false);
            this.grpJobs.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.CheckBox chkEnabled;
        private System.Windows.Forms.Button cmdNew;
        private System.Windows.Forms.Button cmdApply;
        private System.Windows.Forms.Button cmdDelete;
        /// <summary>
        /// Holds display names with spaces, while BackupJob uses the underscore form; reads that
        /// pass the type to BackupJob replace spaces, and showJob replaces underscores.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbJobType;
        private System.Windows.Forms.Button cmdSourceBrowse;
        private System.Windows.Forms.GroupBox grpJobs;
        private System.Windows.Forms.TextBox txtSource;
        private System.Windows.Forms.Label lblSource;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.TextBox txtJobName;
        private System.Windows.Forms.Label lblName;
        /// <summary>
        /// Holds job names; its selection drives showJob and is the job that Apply replaces and
        /// Delete removes.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbSelectJob;
        private System.Windows.Forms.Label lblSelectJob;
        private System.Windows.Forms.Button cmdRemoteAddressBrowse;
        private System.Windows.Forms.Button cmdDone;
        private System.Windows.Forms.Button cmdUndo;
        private System.Windows.Forms.TextBox txtRemoteAddress;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Label lblRemoteAddress;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Button cmdCheck;
    }
}
