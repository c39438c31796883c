/*
 * Runs a Windows Forms window that manages the dial-up entries a csdialup.CSDial object reports,
 * and dials or hangs them up. The constructor builds the controls and creates that CSDial with
 * SampleNotify as its callback, which writes one line per notification into the read-only state
 * box. Main fills the entry list and then starts the message loop. Each button handler works on
 * the listbox's current selection and calls CSDial inside a try block that shows any exception in
 * a message box. The handlers that change entries then rebuild the list through updateList.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace csdialsample
{
    public class CSDialSample : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button createModemEntry;
        private System.Windows.Forms.Button createEntry;
        private System.Windows.Forms.Button editEntry;
        private System.Windows.Forms.Button renameEntry;
        private System.Windows.Forms.Button deleteEntry;
        private System.Windows.Forms.Button updateEntry;
        private System.Windows.Forms.RichTextBox stateBox;
        private System.Windows.Forms.Button connect;
        private System.Windows.Forms.Button hangup;
        private System.Windows.Forms.ListBox entryListBox;

        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Stays null when the constructor's CSDial creation throws. Every later call through it
        /// then raises a NullReferenceException inside the caller's try block, which reports it in
        /// a message box.
        /// </summary>
        private csdialup.CSDial csd = null;
        private csdialup.CSDial.Notify snf = null;

        public CSDialSample()
        {
            InitializeComponent();

            // The form is shown before it is positioned, and Application.Run later displays this
            // same instance.
            this.Visible = true;

            // Centering uses the first screen's working area. For example, a 1920-wide area and a
            // 457-wide form give X = (1920 - 457) / 2 = 731, with integer division.
            int workingAreaWidth = System.Windows.Forms.Screen.AllScreens[0].WorkingArea.Width;
            int workingAreaHeight = System.Windows.Forms.Screen.AllScreens[0].WorkingArea.Height;

            this.Location = new Point((workingAreaWidth - this.Width) / 2,
                (workingAreaHeight - this.Height) / 2);
            try
            {
                // The delegate is kept in a field as well as passed to CSDial, so it stays
                // reachable for the form's lifetime.
                snf = new csdialup.CSDial.Notify(SampleNotify);
                csd = new csdialup.CSDial(snf);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error: " + e);
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls are placed at fixed pixel positions. The right-hand button column sits at X 313
        /// with a 28 px step (12, 40, 68, 96, 124) and a wider gap before Update Entries at 163.
        /// MultiExtended lets the user pick several entries with Shift and Ctrl, which is why every
        /// entry handler loops over the selection.
        /// </summary>
        private void InitializeComponent()
        {
            this.createModemEntry = new System.Windows.Forms.Button();
            this.createEntry = new System.Windows.Forms.Button();
            this.editEntry = new System.Windows.Forms.Button();
            this.renameEntry = new System.Windows.Forms.Button();
            this.deleteEntry = new System.Windows.Forms.Button();
            this.updateEntry = new System.Windows.Forms.Button();
            this.stateBox = new System.Windows.Forms.RichTextBox();
            this.connect = new System.Windows.Forms.Button();
            this.hangup = new System.Windows.Forms.Button();
            this.entryListBox = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // createModemEntry
            // 
            this.createModemEntry.Location = new System.Drawing.Point(313, 12);
            this.createModemEntry.Name = "createModemEntry";
            this.createModemEntry.Size = new System.Drawing.Size(116, 22);
            this.createModemEntry.TabIndex = 1;
            this.createModemEntry.Text = "Create Modem Entry";
            this.createModemEntry.Click += new System.EventHandler(this.createModemEntry_Click);
            // 
            // createEntry
            // 
            this.createEntry.Location = new System.Drawing.Point(313, 40);
            this.createEntry.Name = "createEntry";
            this.createEntry.Size = new System.Drawing.Size(116, 22);
            this.createEntry.TabIndex = 2;
            this.createEntry.Text = "Create Entry";
            this.createEntry.Click += new System.EventHandler(this.createEntry_Click);
            // 
            // editEntry
            // 
            this.editEntry.Location = new System.Drawing.Point(313, 68);
            this.editEntry.Name = "editEntry";
            this.editEntry.Size = new System.Drawing.Size(116, 22);
            this.editEntry.TabIndex = 3;
            this.editEntry.Text = "Edit Entry";
            this.editEntry.Click += new System.EventHandler(this.editEntry_Click);
            // 
            // renameEntry
            // 
            this.renameEntry.Location = new System.Drawing.Point(313, 96);
            this.renameEntry.Name = "renameEntry";
            this.renameEntry.Size = new System.Drawing.Size(116, 22);
            this.renameEntry.TabIndex = 4;
            this.renameEntry.Text = "Rename Entry";
            this.renameEntry.Click += new System.EventHandler(this.renameEntry_Click);
            // 
            // deleteEntry
            // 
            this.deleteEntry.Location = new System.Drawing.Point(313, 124);
            this.deleteEntry.Name = "deleteEntry";
            this.deleteEntry.Size = new System.Drawing.Size(116, 22);
            this.deleteEntry.TabIndex = 5;
            this.deleteEntry.Text = "Delete Entry";
            this.deleteEntry.Click += new System.EventHandler(this.deleteEntry_Click);
            // 
            // updateEntry
            // 
            this.updateEntry.Location = new System.Drawing.Point(313, 163);
            this.updateEntry.Name = "updateEntry";
            this.updateEntry.Size = new System.Drawing.Size(116, 22);
            this.updateEntry.TabIndex = 6;
            this.updateEntry.Text = "Update Entries";
            this.updateEntry.Click += new System.EventHandler(this.updateEntry_Click);
            // 
            // stateBox
            // 
            this.stateBox.Location = new System.Drawing.Point(12, 163);
            this.stateBox.Name = "stateBox";
            this.stateBox.ReadOnly = true;
            this.stateBox.Size = new System.Drawing.Size(288, 137);
            this.stateBox.TabIndex = 7;
            this.stateBox.Text = "";
            // 
            // connect
            // 
            this.connect.Location = new System.Drawing.Point(12, 312);
            this.connect.Name = "connect";
            this.connect.Size = new System.Drawing.Size(116, 22);
            this.connect.TabIndex = 8;
            this.connect.Text = "Connect";
            this.connect.Click += new System.EventHandler(this.connect_Click);
            // 
            // hangup
            // 
            this.hangup.Location = new System.Drawing.Point(140, 312);
            this.hangup.Name = "hangup";
            this.hangup.Size = new System.Drawing.Size(116, 22);
            this.hangup.TabIndex = 9;
            this.hangup.Text = "Hang Up";
            this.hangup.Click += new System.EventHandler(this.hangup_Click);
            // 
            // entryListBox
            // 
            this.entryListBox.Location = new System.Drawing.Point(12, 12);
            this.entryListBox.Name = "entryListBox";
            this.entryListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.entryListBox.Size = new System.Drawing.Size(288, 134);
            this.entryListBox.TabIndex = 10;
            // 
            // CSDialSample
            // 
            this.ClientSize = new System.Drawing.Size(441, 346);
            this.Controls.Add(this.entryListBox);
            this.Controls.Add(this.hangup);
            this.Controls.Add(this.connect);
            this.Controls.Add(this.stateBox);
            this.Controls.Add(this.updateEntry);
            this.Controls.Add(this.deleteEntry);
            this.Controls.Add(this.renameEntry);
            this.Controls.Add(this.editEntry);
            this.Controls.Add(this.createEntry);
            this.Controls.Add(this.createModemEntry);
            this.Name = "CSDialSample";
            this.Text = "CSDial Sample";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread for its dialogs and
        /// COM-based controls.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                CSDialSample form = new CSDialSample();
                // The entry list is filled before the message loop starts, so the first view
                // already shows the entries.
                form.updateList();
                System.Windows.Forms.Application.Run(form);
            }

            catch (Exception e)
            {
                // This covers exceptions that escape the constructor, updateList or
                // Application.Run, since each of those handles only its own failures.
                MessageBox.Show("CSDialSample: Main: " + e.ToString(), "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        private void createModemEntry_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The dialog needs at least one modem, because its OK handler reads the selected
                // modem.
                if (csd.getModemDeviceNames() == null || csd.getModemDeviceNames().Length == 0)
                {
                    MessageBox.Show("There are no modem devices", "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                ModemEntryDialog medlg = new ModemEntryDialog(csd);
                // The dialog is placed 50 px right of and below this form without being shown
                // first: under Mono a form once shown stays open, and ShowDialog disables it too.
                medlg.StartPosition = FormStartPosition.Manual;
                medlg.SetDesktopLocation(this.Location.X + 50, this.Location.Y + 50);
                // Without this call the dialog's list stays empty and nothing is selected, so its
                // OK handler would have no SelectedItem to read.
                medlg.updateModemList();
                medlg.ShowDialog();
                // A form shown with ShowDialog is not disposed when it closes, so it is released
                // here once it is no longer needed.
                medlg.Dispose();
                updateList();
            }
            catch (Exception ex)
            {
                MessageBox.Show("CSDialSample: createModemEntry_Click: " + ex.ToString(), "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // This refresh runs after the catch too, so the list is rebuilt even when a step
            // failed.
            updateList();
        }

        private void createEntry_Click(object sender, System.EventArgs e)
        {
            try { csd.showCreateEntryDialog(); }
            catch (Exception ex)
            {
                MessageBox.Show("CSDialSample: createEntry_Click: " + ex.ToString(), "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            updateList();
        }

        /// <summary>
        /// The try wraps the whole loop, so an exception for one entry ends the loop and the
        /// remaining selected entries are skipped. With nothing selected, the loop does not run and
        /// only the refresh happens.
        /// </summary>
        private void editEntry_Click(object sender, System.EventArgs e)
        {
            try
            {
                // SelectedIndices and SelectedItems have the same count. Each selected entry gets
                // its own dialog, one after another.
                for (int i = 0; i < entryListBox.SelectedIndices.Count; i++)
                {
                    string selectedEntry = entryListBox.SelectedItems[i].ToString();
                    csd.showEditEntryDialog(selectedEntry);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("CSDialSample: editEntry_Click: " + ex.ToString(), "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            updateList();
        }

        private void renameEntry_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The listbox is not rebuilt until after the loop, so SelectedItems keeps the old
                // names throughout. For example, with A and B selected, renaming A to C still
                // leaves B as the next item.
                for (int i = 0; i < entryListBox.SelectedIndices.Count; i++)
                {
                    string selectedEntry = entryListBox.SelectedItems[i].ToString();

                    // A null result means Cancel, so that entry keeps its name and the loop
                    // continues.
                    string input = InputDialog.showInputDialog(" New Entry Name", selectedEntry, "Ok", "Cancel", this);

                    if (input != null)
                    {
                        csd.renameEntry(selectedEntry, input);
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("CSDialSample: renameEntry_Click: " + ex.ToString(), "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            updateList();
        }

        private void deleteEntry_Click(object sender, System.EventArgs e)
        {
            try
            {
                // As with renaming, deleted entries stay in the listbox until updateList runs
                // after the loop, so index i keeps pointing at the remaining selected names.
                for (int i = 0; i < entryListBox.SelectedIndices.Count; i++)
                {
                    string selectedEntry = entryListBox.SelectedItems[i].ToString();
                    // Each selected entry is confirmed separately. Answering No skips only that
                    // entry.
                    DialogResult answer = MessageBox.Show(this, "Delete " + selectedEntry + " ?", "Message", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (answer == DialogResult.Yes)
                    {
                        csd.deleteEntry(selectedEntry);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("CSDialSample: deleteEntry_Click: " + ex.ToString(), "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            updateList();
        }

        /// <summary>
        /// updateList already catches its own fetch errors, so this handler only sees exceptions
        /// raised outside that try, such as from Items.Clear or SetSelected.
        /// </summary>
        private void updateEntry_Click(object sender, System.EventArgs e)
        {
            try
            {
                updateList();
            }
            catch (Exception ex)
            {
                MessageBox.Show("CSDialSample: updateEntry_Click: " + ex.ToString(), "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Unlike the entry-changing handlers, dialing does not refresh the list, so the user's
        /// selection stays in place.
        /// </summary>
        private void connect_Click(object sender, System.EventArgs e)
        {
            try
            {
                // SelectedIndex is the first selected index, or -1 when nothing is selected. It is
                // selected again after dialing. In MultiExtended mode SetSelected adds to the
                // selection rather than replacing it.
                int tempSelectedIndex = entryListBox.SelectedIndex;
                for (int i = 0; i < entryListBox.SelectedIndices.Count; i++)
                {
                    string selectedEntry = entryListBox.SelectedItems[i].ToString();
                    // A call is made for each selected entry, so several entries can be dialed
                    // from one click.
                    csd.dialAsyncProcess(selectedEntry);
                }

                if (tempSelectedIndex >= 0)
                {
                    entryListBox.SetSelected(tempSelectedIndex, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("CSDialSample: connect_Click: " + ex.ToString(), "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Mirrors connect_Click: it calls hangUp once per selected entry and then reselects the
        /// first of them.
        /// </summary>
        private void hangup_Click(object sender, System.EventArgs e)
        {
            try
            {
                int tempSelectedIndex = entryListBox.SelectedIndex;
                for (int i = 0; i < entryListBox.SelectedIndices.Count; i++)
                {
                    string selectedEntry = entryListBox.SelectedItems[i].ToString();
                    csd.hangUp(selectedEntry);
                }

                if (tempSelectedIndex >= 0)
                {
                    entryListBox.SetSelected(tempSelectedIndex, true);
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show("CSDialSample: hangup_Click: " + ex.ToString(), "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Public so that Main can fill the list before Application.Run. Every handler that changes
        /// entries calls it afterwards, and it leaves item 0 selected whenever there are entries.
        /// </summary>
        public void updateList()
        {
            // The list is cleared before fetching, so a failed fetch leaves it empty rather than
            // stale.
            entryListBox.Items.Clear();
            try
            {
                string[] list = csd.getEntries();
                // Returning here also skips BeginUpdate and EndUpdate, which are only needed while
                // items are being added.
                if (list == null || list.Length == 0) { return; }
                // BeginUpdate holds off repainting until EndUpdate, so a long list is drawn once
                // rather than after each Add.
                entryListBox.BeginUpdate();
                foreach (string entry in list)
                {

                    entryListBox.Items.Add(entry);
                }
                entryListBox.EndUpdate();
            }
            catch (Exception ex)
            {
                MessageBox.Show("CSDialSample: updateList: " + ex.ToString(), "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // A failed fetch leaves the list empty, with nothing to select.
            if (entryListBox.Items.Count > 0)
            {
                // The list was just cleared, so this leaves only the first entry selected, and
                // Connect works on it without the user picking one. For example, entries A, B and
                // C after a refresh give a selection of A alone.
                entryListBox.SetSelected(0, true);
            }

        }

        #region CSDial.Notify Method

        /// <summary>
        /// Builds one log line per notification from CSDial.
        /// </summary>
        public void SampleNotify(String entry, int state, uint error)
        {
            String str = null;
            // DIAL_TIME_OUT is logged with a fixed text instead of a library state string.
            if (state == csdialup.CSDial.DIAL_TIME_OUT)
            {
                str = entry + ": state[" + state + "] --> DIAL TIMEOUT";
            }
            else
            {
                // For entry E with state 2 and error 0, this yields "E: state[2] --> " followed by
                // the library's text for state 2.
                str = entry + ": state[" + state + "] --> " + csdialup.CSDial.getStateString(state);
            }
            // A nonzero error replaces the state line, so only the error is logged for that
            // notification.
            if (error != 0)
            {
                // The uint is cast to int unchecked, so values above int.MaxValue arrive negative.
                str = entry + ": error[" + error + "] --> " + csdialup.CSDial.getErrorMessage((int)error);
            }
            // Each notification's line ends with "\r\n", so every notification appears on its own
            // line in the box.
            stateBox.AppendText(str + "\r\n");
        }

        #endregion

    }
}
