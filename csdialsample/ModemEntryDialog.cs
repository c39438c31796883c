/*
 * Lets the user fill in the data for a new modem entry and passes it to csd.createModemEntry when
 * OK is pressed. The CSDial instance arrives through the constructor and is shared with the
 * caller's form. updateModemList fills the modem list from that same instance and preselects its
 * first item. Both buttons close the form, so ShowDialog returns in every case, and the caller
 * disposes the dialog afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace csdialsample
{
    /// <summary>
    /// Collects an entry name, a modem device, login, password and phone number, and creates a
    /// modem entry through CSDial.
    /// </summary>
    class ModemEntryDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ListBox modemListBox;
        private System.Windows.Forms.Label modemLabel;
        private System.Windows.Forms.TextBox newModemEntryNameTB;
        private System.Windows.Forms.Label newModemEntryNameLabel;
        private System.Windows.Forms.TextBox loginTB;
        private System.Windows.Forms.Label loginLabel;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox passwordTB;
        private System.Windows.Forms.Label phoneLabel;
        private System.Windows.Forms.TextBox phoneTB;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;

        /// <summary>
        /// The modem list is not filled here. The caller must run updateModemList before
        /// ShowDialog.
        /// </summary>
        public ModemEntryDialog(csdialup.CSDial csd)
        {
            this.csd = csd;
            InitializeComponent();
        }

        /// <summary>
        /// The field values go to createModemEntry in this order: entry name, selected modem name,
        /// login, password and phone number.
        /// </summary>
        private void okButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                // SelectedItem is null when no modem is selected. The resulting exception is
                // caught and shown below.
                csd.createModemEntry(newModemEntryNameTB.Text, modemListBox.SelectedItem.ToString(), loginTB.Text, passwordTB.Text, phoneTB.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show("ModemEntryDialog: okButton_Click: " + ex.ToString(), "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // The dialog closes even when creation failed, so ShowDialog returns either way; Close,
            // unlike Hide, also enables the main window again under Mono.
            this.Close();
        }

        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        public void updateModemList()
        {
            // Clearing first keeps repeated calls from listing a modem twice.
            modemListBox.Items.Clear();
            try
            {
                string[] list = csd.getModemDeviceNames();
                // With no devices the list stays empty and nothing is selected.
                if (list == null || list.Length == 0) { return; }
                modemListBox.BeginUpdate();
                foreach (string modem in list)
                {
                    modemListBox.Items.Add(modem);
                }
                modemListBox.EndUpdate();
                // The first modem is preselected so the OK handler has a SelectedItem.
                modemListBox.SetSelected(0, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("ModemEntryDialog: updateModemList: " + ex.ToString(), "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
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
        /// Tab order runs through the modem list, name, login, password and phone, then OK and
        /// Cancel (TabIndex 0, 2, 4, 6, 8, 10, 11). The labels take no focus.
        /// </summary>
        private void InitializeComponent()
        {
            this.modemListBox = new System.Windows.Forms.ListBox();
            this.modemLabel = new System.Windows.Forms.Label();
            this.newModemEntryNameTB = new System.Windows.Forms.TextBox();
            this.newModemEntryNameLabel = new System.Windows.Forms.Label();
            this.loginTB = new System.Windows.Forms.TextBox();
            this.loginLabel = new System.Windows.Forms.Label();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTB = new System.Windows.Forms.TextBox();
            this.phoneLabel = new System.Windows.Forms.Label();
            this.phoneTB = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // modemListBox
            // 
            this.modemListBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.modemListBox.Location = new System.Drawing.Point(22, 30);
            this.modemListBox.Name = "modemListBox";
            this.modemListBox.Size = new System.Drawing.Size(245, 39);
            this.modemListBox.TabIndex = 0;
            // 
            // modemLabel
            // 
            this.modemLabel.AutoSize = true;
            this.modemLabel.Location = new System.Drawing.Point(18, 9);
            this.modemLabel.Name = "modemLabel";
            this.modemLabel.Size = new System.Drawing.Size(80, 13);
            this.modemLabel.TabIndex = 1;
            this.modemLabel.Text = "Choose modem";
            // 
            // newModemEntryNameTB
            // 
            this.newModemEntryNameTB.Location = new System.Drawing.Point(22, 100);
            this.newModemEntryNameTB.Name = "newModemEntryNameTB";
            this.newModemEntryNameTB.Size = new System.Drawing.Size(244, 20);
            this.newModemEntryNameTB.TabIndex = 2;
            // 
            // newModemEntryNameLabel
            // 
            this.newModemEntryNameLabel.AutoSize = true;
            this.newModemEntryNameLabel.Location = new System.Drawing.Point(18, 80);
            this.newModemEntryNameLabel.Name = "newModemEntryNameLabel";
            this.newModemEntryNameLabel.Size = new System.Drawing.Size(60, 13);
            this.newModemEntryNameLabel.TabIndex = 3;
            this.newModemEntryNameLabel.Text = "Entry name";
            // 
            // loginTB
            // 
            this.loginTB.Location = new System.Drawing.Point(24, 149);
            this.loginTB.Name = "loginTB";
            this.loginTB.Size = new System.Drawing.Size(244, 20);
            this.loginTB.TabIndex = 4;
            // 
            // loginLabel
            // 
            this.loginLabel.AutoSize = true;
            this.loginLabel.Location = new System.Drawing.Point(20, 130);
            this.loginLabel.Name = "loginLabel";
            this.loginLabel.Size = new System.Drawing.Size(33, 13);
            this.loginLabel.TabIndex = 5;
            this.loginLabel.Text = "Login";
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(22, 181);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(53, 13);
            this.passwordLabel.TabIndex = 7;
            this.passwordLabel.Text = "Password";
            // 
            // passwordTB
            // 
            this.passwordTB.Location = new System.Drawing.Point(26, 200);
            this.passwordTB.Name = "passwordTB";
            this.passwordTB.PasswordChar = '*';
            this.passwordTB.Size = new System.Drawing.Size(244, 20);
            this.passwordTB.TabIndex = 6;
            // 
            // phoneLabel
            // 
            this.phoneLabel.AutoSize = true;
            this.phoneLabel.Location = new System.Drawing.Point(22, 231);
            this.phoneLabel.Name = "phoneLabel";
            this.phoneLabel.Size = new System.Drawing.Size(48, 13);
            this.phoneLabel.TabIndex = 9;
            this.phoneLabel.Text = "Phone #";
            // 
            // phoneTB
            // 
            this.phoneTB.Location = new System.Drawing.Point(26, 250);
            this.phoneTB.Name = "phoneTB";
            this.phoneTB.Size = new System.Drawing.Size(244, 20);
            this.phoneTB.TabIndex = 8;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(26, 284);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(98, 22);
            this.okButton.TabIndex = 10;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(132, 284);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(98, 22);
            this.cancelButton.TabIndex = 11;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // ModemEntryDialog
            // 
            this.ClientSize = new System.Drawing.Size(292, 314);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.phoneLabel);
            this.Controls.Add(this.phoneTB);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.passwordTB);
            this.Controls.Add(this.loginLabel);
            this.Controls.Add(this.loginTB);
            this.Controls.Add(this.newModemEntryNameLabel);
            this.Controls.Add(this.newModemEntryNameTB);
            this.Controls.Add(this.modemLabel);
            this.Controls.Add(this.modemListBox);
            this.Name = "ModemEntryDialog";
            this.Text = "Fill in data fields";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Set only by the constructor, and read by the OK handler and updateModemList.
        /// </summary>
        private csdialup.CSDial csd = null;

    }
}
