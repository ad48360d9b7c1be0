/*
 * Shows the current NOAH patient's sessions and actions in a read-only grid and lets the user
 * connect to NOAH, launch it, load a session or action, and add or update journal entries. Each
 * button handler calls into Program.Noah, then either rebuilds everything through RefreshControls
 * or only recomputes button states through UpdateEnables. The grid is bound directly to
 * Program.Doc.NoahSessionData, and SelectedRow reads the bound DataRow back from the current grid
 * row. Every control's enabled state is derived from Connected, the current selection and the
 * journal text, so UpdateEnables must run after any of these change.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace PRIBELIO
{
    /// <summary>
    /// The NOAH tab: connection to NOAH, the current patient's sessions and actions
    /// (Program.Doc.NoahSessionData), loading a session or an action, and journal entries. The
    /// page has no data of its own; RefreshControls rebuilds the list and carries out the load
    /// that PRIBELIONoah queued in newSessionData.
    /// </summary>
    internal class DrawablePage_Noah : DrawablePage
    {
        private FlowLayoutPanel toolPanel;
        private Button connectButton;
        private Button launchNoahButton;
        private Button loadSessionButton;
        private Button loadActionButton;
        private Label patientLabel;
        private DataGridView sessionGrid;
        private GroupBox journalGroupBox;
        private RichTextBox journalTextBox;
        private FlowLayoutPanel journalButtonPanel;
        private Button addJournalButton;
        private Button updateJournalButton;

        /// <summary>
        /// Guards RefreshControls against a nested call while one is running; it is cleared in the
        /// finally block.
        /// </summary>
        private bool refreshing;

        internal DrawablePage_Noah()
        {
            // This ends with UpdatePatientLabel and UpdateEnables, so a new page shows the
            // not-connected label and disabled buttons until the first refresh.
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.toolPanel = new FlowLayoutPanel();
            this.connectButton = new Button();
            this.launchNoahButton = new Button();
            this.loadSessionButton = new Button();
            this.loadActionButton = new Button();
            this.patientLabel = new Label();
            this.sessionGrid = new DataGridView();
            this.journalGroupBox = new GroupBox();
            this.journalTextBox = new RichTextBox();
            this.journalButtonPanel = new FlowLayoutPanel();
            this.addJournalButton = new Button();
            this.updateJournalButton = new Button();
            this.SuspendLayout();
            //
            // toolPanel
            //
            this.toolPanel.Dock = DockStyle.Top;
            this.toolPanel.Height = 36;
            this.toolPanel.Padding = new Padding(3);
            this.toolPanel.Controls.AddRange(new Control[] { this.connectButton, this.launchNoahButton, this.loadSessionButton, this.loadActionButton, this.patientLabel });
            this.connectButton.Text = "Connect";
            this.connectButton.AutoSize = true;
            this.connectButton.Click += new EventHandler(connectButton_Click);
            this.launchNoahButton.Text = "Launch NOAH";
            this.launchNoahButton.AutoSize = true;
            this.launchNoahButton.Click += new EventHandler(launchNoahButton_Click);
            this.loadSessionButton.Text = "Load Session";
            this.loadSessionButton.AutoSize = true;
            this.loadSessionButton.Click += new EventHandler(loadSessionButton_Click);
            this.loadActionButton.Text = "Load Action";
            this.loadActionButton.AutoSize = true;
            this.loadActionButton.Click += new EventHandler(loadActionButton_Click);
            this.patientLabel.AutoSize = true;
            this.patientLabel.Margin = new Padding(12, 9, 3, 0);
            //
            // sessionGrid
            //
            this.sessionGrid.Dock = DockStyle.Fill;
            this.sessionGrid.ReadOnly = true;
            this.sessionGrid.AllowUserToAddRows = false;
            this.sessionGrid.AllowUserToDeleteRows = false;
            this.sessionGrid.MultiSelect = false;
            this.sessionGrid.RowHeadersVisible = false;
            this.sessionGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.sessionGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.sessionGrid.BackgroundColor = Color.White;
            this.sessionGrid.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(sessionGrid_DataBindingComplete);
            this.sessionGrid.SelectionChanged += new EventHandler(sessionGrid_SelectionChanged);
            this.sessionGrid.CellClick += new DataGridViewCellEventHandler(sessionGrid_CellClick);
            this.sessionGrid.CellDoubleClick += new DataGridViewCellEventHandler(sessionGrid_CellDoubleClick);
            //
            // journalGroupBox
            //
            this.journalGroupBox.Text = "Journal";
            this.journalGroupBox.Dock = DockStyle.Bottom;
            this.journalGroupBox.Height = 160;
            this.journalTextBox.Dock = DockStyle.Fill;
            this.journalTextBox.TextChanged += new EventHandler(journalTextBox_TextChanged);
            this.journalButtonPanel.Dock = DockStyle.Right;
            this.journalButtonPanel.FlowDirection = FlowDirection.TopDown;
            this.journalButtonPanel.Width = 170;
            this.journalButtonPanel.Controls.AddRange(new Control[] { this.addJournalButton, this.updateJournalButton });
            this.addJournalButton.Text = "Add Journal Entry";
            this.addJournalButton.Width = 160;
            this.addJournalButton.Click += new EventHandler(addJournalButton_Click);
            this.updateJournalButton.Text = "Update Journal Entry";
            this.updateJournalButton.Width = 160;
            this.updateJournalButton.Click += new EventHandler(updateJournalButton_Click);
            this.journalGroupBox.Controls.Add(this.journalTextBox);
            this.journalGroupBox.Controls.Add(this.journalButtonPanel);
            //
            // DrawablePage_Noah (the Fill control is added first, so it is docked last)
            //
            this.Controls.Add(this.sessionGrid);
            this.Controls.Add(this.journalGroupBox);
            this.Controls.Add(this.toolPanel);
            this.ResumeLayout(false);
            UpdatePatientLabel();
            UpdateEnables();
        }

        private static bool Connected
        {
            get { return Program.View != null && Program.View.NoahConnected; }
        }

        /// <summary>
        /// Rebuilds the session list and carries out the load queued in newSessionData: a new
        /// patient (OldPatientSet) takes the patient's names and newest data; a launch with an
        /// action loads that action; a selected session loads that session. The queue is then
        /// emptied. Called by the view and whenever the tab becomes visible.
        /// </summary>
        internal void RefreshControls()
        {
            PRIBELIONoah noah = Program.Noah;
            // Returns before touching any control when NOAH, the view or the document is missing,
            // or when a refresh is already in progress.
            if (refreshing || noah == null || Program.View == null || Program.Doc == null)
                return;
            refreshing = true;
            try
            {
                // This runs before BindSessions, so the grid binds to whatever this call leaves in
                // NoahSessionData.
                noah.IterateThroughPatientObjects();
                BindSessions();

                int state = noah.newSessionData;
                // The queue is cleared before anything is loaded, so a queued load runs at most
                // once, and it is dropped unread when not connected.
                noah.newSessionData = -1;
                if (Connected)
                {
                    if (state == (int)NoahUpdateState.OldPatientSet)
                    {
                        noah.SetNewNoahPatientAndUser();
                        noah.DirtyPatientData = true;
                    }
                    bool loaded = false;
                    if (state == (int)NoahUpdateState.LaunchData && noah.selectedActionID != -1)
                        loaded = noah.LoadAction(noah.selectedActionID);
                    else if (state == (int)NoahUpdateState.Session && noah.selectedSessionID != -1)
                        loaded = noah.LoadSession(noah.selectedSessionID);
                    // This is the fallback. For example, OldPatientSet sets DirtyPatientData, no
                    // specific load is attempted, and the newest session is loaded. A LaunchData
                    // state with selectedActionID -1 also falls through to this point.
                    if (!loaded && noah.DirtyPatientData)
                        LoadNewestSession(noah);
                    noah.DirtyPatientData = false;
                }
            }
            finally
            {
                // This is in finally so the guard is reset and the label and buttons match the
                // final state even when a load throws.
                refreshing = false;
                UpdatePatientLabel();
                UpdateEnables();
            }
        }

        /// <summary>
        /// Loads the session of the newest audiogram or fitting (rows are sorted newest first).
        /// </summary>
        private void LoadNewestSession(PRIBELIONoah noah)
        {
            foreach (DataRow row in Program.Doc.NoahSessionData.Rows)
            {
                // A row whose Description is DBNull does not equal "Journal", so it counts as
                // loadable. If the table is empty or holds only journal rows, nothing is loaded.
                if (!"Journal".Equals(row["Description"]))
                {
                    // The method returns after the first attempt, whether or not LoadSession
                    // succeeded.
                    noah.LoadSession(Convert.ToInt32(row["SessionID"]));
                    return;
                }
            }
        }

        private void BindSessions()
        {
            // Clearing the DataSource first forces a full rebind and a new DataBindingComplete
            // event, even though the same table object is assigned again.
            sessionGrid.DataSource = null;
            sessionGrid.DataSource = Program.Doc.NoahSessionData;
        }

        private void sessionGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // Runs after each rebind. The Contains check skips any of these columns that the table
            // does not have.
            foreach (string hidden in new string[] { "SessionID", "ActionID", "ActionGroup", "JournalText" })
            {
                if (sessionGrid.Columns.Contains(hidden))
                    sessionGrid.Columns[hidden].Visible = false;
            }
        }

        private DataRow SelectedRow
        {
            get
            {
                // CurrentRow is null when the grid is empty. Bound to a DataTable, each row's
                // DataBoundItem is a DataRowView.
                DataRowView view = sessionGrid.CurrentRow == null ? null : sessionGrid.CurrentRow.DataBoundItem as DataRowView;
                return view == null ? null : view.Row;
            }
        }

        /// <summary>
        /// Only a journal entry this module wrote today may be changed (journalEditable says there
        /// is one).
        /// </summary>
        private bool SelectedJournalEditable
        {
            get
            {
                DataRow row = SelectedRow;
                // The date is compared as text with today's short date string, so the Date
                // column's text must be in that form for the entry to count as editable.
                return row != null && Program.Noah != null && Program.Noah.journalEditable && "Journal".Equals(row["Description"])
                    && Convert.ToString(row["Date"]) == DateTime.Today.ToShortDateString()
                    && Convert.ToString(row["Module"]) == Program.NoahModuleName;
            }
        }

        private void UpdateEnables()
        {
            bool connected = Connected;
            bool rowSelected = SelectedRow != null;
            connectButton.Text = connected ? "Disconnect" : "Connect";
            // Depends only on standalone mode and on no connect being in progress, not on whether
            // NOAH is connected.
            connectButton.Enabled = Program.m_bStandAloneMode && (Program.Noah == null || !Program.Noah.NoahConnectInProgress);
            launchNoahButton.Enabled = connected;
            loadSessionButton.Enabled = connected && rowSelected;
            // The rowSelected check short-circuits first, so SelectedRow is never null when its
            // Description is read.
            loadActionButton.Enabled = connected && rowSelected && !"Journal".Equals(SelectedRow["Description"]);
            addJournalButton.Enabled = connected && journalTextBox.TextLength > 0;
            // Also requires that the selected row is an editable journal entry.
            updateJournalButton.Enabled = connected && journalTextBox.TextLength > 0 && SelectedJournalEditable;
            journalTextBox.Enabled = connected;
        }

        private void UpdatePatientLabel()
        {
            string patient = "Not connected to NOAH";
            if (Connected)
            {
                Himsa.Noah.Modules.Patient p = Program.Noah.moduleAPI.CurrentPatient;
                // With an empty middle name the format leaves a trailing space, which TrimEnd
                // removes.
                patient = (p == null) ? "No patient selected in NOAH" : String.Format("Patient: {0}, {1} {2}", p.LastName, p.FirstName, p.MiddleName).TrimEnd();
            }
            patientLabel.Text = patient;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Selecting the tab refreshes it, as PRIBELIONoah expects after queuing a load.
            if (Visible)
                RefreshControls();
        }

        private void connectButton_Click(object sender, EventArgs e)
        {
            // Toggles the connection. The refresh afterwards updates the grid, the label and the
            // buttons, and it drops any queued load if the result is disconnected.
            if (Connected)
            {
                Program.Noah.DisconnectFromNoah();
            }
            else
            {
                Program.Noah.ConnectToNoah(true, true);
            }
            RefreshControls();
        }

        private void launchNoahButton_Click(object sender, EventArgs e)
        {
            Program.Noah.LaunchNOAHGUI();
            // Only the button states are updated here; any load NOAH queues is carried out by a
            // later RefreshControls.
            UpdateEnables();
        }

        private void loadSessionButton_Click(object sender, EventArgs e)
        {
            DataRow row = SelectedRow;
            // The grid is not refreshed after loading, and LoadSession's result is not checked.
            if (row != null)
                Program.Noah.LoadSession(Convert.ToInt32(row["SessionID"]));
        }

        private void loadActionButton_Click(object sender, EventArgs e)
        {
            DataRow row = SelectedRow;
            // A false result from LoadAction means nothing was loaded, and the user is told so.
            if (row != null && !Program.Noah.LoadAction(Convert.ToInt32(row["ActionID"])))
            {
                MessageBox.Show("This action holds no audiogram or fitting to load.", Program.AppName + " - NOAH", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void sessionGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A negative RowIndex is the header. Checking the button's state keeps journal rows
            // and a disconnected state from loading anything.
            if (e.RowIndex >= 0 && loadActionButton.Enabled)
                loadActionButton_Click(sender, e);
        }

        private void sessionGrid_SelectionChanged(object sender, EventArgs e)
        {
            UpdateEnables();
        }

        /// <summary>
        /// A journal row the user clicks shows its text; journal text may be RTF or plain text.
        /// </summary>
        private void sessionGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            DataRow row = SelectedRow;
            if (e.RowIndex >= 0 && row != null && "Journal".Equals(row["Description"]))
            {
                string text = Convert.ToString(row["JournalText"]);
                // Text is treated as RTF only when it starts with the RTF header; anything else is
                // shown as plain text.
                if (text.StartsWith(@"{\rtf"))
                    journalTextBox.Rtf = text;
                else
                    journalTextBox.Text = text;
            }
        }

        private void journalTextBox_TextChanged(object sender, EventArgs e)
        {
            // Typing or clearing text changes whether the journal buttons are enabled.
            UpdateEnables();
        }

        private void addJournalButton_Click(object sender, EventArgs e)
        {
            // The RTF form is always sent, even for text typed as plain. Int32.MinValue goes where
            // the update handler passes the selected row's ActionID.
            Program.Noah.AddJournalActionToNoah(journalTextBox.Rtf, Int32.MinValue);
            // Clearing the text before the refresh leaves the add button disabled until new text
            // is typed.
            journalTextBox.Clear();
            RefreshControls();
        }

        private void updateJournalButton_Click(object sender, EventArgs e)
        {
            DataRow row = SelectedRow;
            if (row == null)
                return;
            // Unlike adding, updating keeps the text in the box after the refresh.
            Program.Noah.AddJournalActionToNoah(journalTextBox.Rtf, Convert.ToInt32(row["ActionID"]));
            RefreshControls();
        }
    }
}
