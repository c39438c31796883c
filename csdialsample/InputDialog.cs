/*
 * Builds a small modal dialog in code that asks for one line of text. The static helper creates
 * it, places it 50 pixels right of and below the parent, and blocks in ShowDialog. It then returns
 * the typed text, or null when Cancel was pressed. The two button handlers share the okFlag field
 * with that helper, which reads it after the dialog closes.
 */
using System;
using System.Windows.Forms;

namespace csdialsample
{
    public class InputDialog : Form

    {
        private TextBox txtUser;
        private Button btnOK, btnCancel;
        private bool okFlag;
        public InputDialog(string title, string defaultText, string btnOkText, string btnCancelText)
        {
            // The flag starts true and only Cancel clears it, so closing the window any other way
            // still returns the text.
            okFlag = true;
            this.Text = title;

            txtUser = new TextBox();
            txtUser.Location = new System.Drawing.Point(30, 15);
            txtUser.Size = new System.Drawing.Size(250, 20);
            txtUser.Text = defaultText;

            txtUser.Name = "txtUser";
            this.Controls.Add(txtUser);

            btnOK = new System.Windows.Forms.Button();

            // The button is placed one button height below the text box's bottom edge (15 + 20 +
            // button height).
            btnOK.Location = new System.Drawing.Point(40, txtUser.Location.Y + txtUser.Size.Height + btnOK.Size.Height);
            btnOK.Text = btnOkText;
            btnOK.Name = btnOkText;
            this.Controls.Add(btnOK);

            btnCancel = new System.Windows.Forms.Button();

            // Uses the form's width before the resize below, putting Cancel 40 pixels from the
            // right edge.
            btnCancel.Location = new System.Drawing.Point(this.Size.Width - btnCancel.Size.Width - 40, txtUser.Location.Y + txtUser.Size.Height + btnOK.Size.Height);
            btnCancel.Text = btnCancelText;
            btnCancel.Name = btnCancelText;

            this.Controls.Add(btnCancel);

            // Only the height changes: Cancel's bottom edge plus a 60-pixel margin.
            this.Size = new System.Drawing.Size(this.Size.Width, btnCancel.Location.Y + btnCancel.Size.Height + 60);


            btnCancel.Click += new System.EventHandler(this.btnCancelHandler);
            btnOK.Click += new System.EventHandler(this.btnOKHandler);
        }
        void btnOKHandler(object sender, System.EventArgs e)
        {
            this.Close();
        }
        void btnCancelHandler(object sender, System.EventArgs e)
        {
            okFlag = false;
            this.Close();
        }
        public static string showInputDialog(string title, string defaultText, string btnOkText, string btnCancelText, System.Windows.Forms.Form parent)
        {
            InputDialog dialog = new InputDialog(title, defaultText, btnOkText, btnCancelText);
            // The form is positioned without being shown first: under Mono a form once shown
            // stays open, and ShowDialog disables it too.
            dialog.StartPosition = FormStartPosition.Manual;
            dialog.SetDesktopLocation(parent.Location.X + 50, parent.Location.Y + 50);
            dialog.ShowDialog();
            String input = null;

            // The flag and text are read after ShowDialog returns but before Dispose.
            if (dialog.okFlag)
            {
                input = dialog.txtUser.Text;
            }
            dialog.Dispose();
            return input;
        }
    }
}
