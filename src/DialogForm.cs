using System;
using System.Drawing;
using System.Windows.Forms;


namespace MobiReg {
    /// <summary>
    /// A dialog with two soft keys: its action on the left ("OK") and "Cancel" on the right.
    /// </summary>
    abstract class DialogForm : Form {

        protected MainMenu mnu;
        protected MenuItem mnuOk;
        protected MenuItem mnuCancel;

        protected DialogForm() {
            this.mnu = new MainMenu();
            this.mnuOk = new MenuItem();
            this.mnuCancel = new MenuItem();
            this.mnu.MenuItems.Add(this.mnuOk);
            this.mnu.MenuItems.Add(this.mnuCancel);
            this.mnuOk.Text = "OK";
            this.mnuOk.Click += new EventHandler(this.mnuOk_Click);
            this.mnuCancel.Text = "Cancel";
            this.mnuCancel.Click += new EventHandler(this.mnuCancel_Click);
            this.ClientSize = new Size(176, 180);
            this.Menu = this.mnu;
        }

        /// <summary>
        /// The dialog's action; true closes it with OK.
        /// </summary>
        protected abstract bool Accept();

        private void mnuOk_Click(object sender, EventArgs e) {
            // An error is shown and the dialog stays open.
            try {
                if (this.Accept()) {
                    this.DialogResult = DialogResult.OK;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "MobiReg", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
        }

        private void mnuCancel_Click(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Adds a label and, under it, a text box as wide as the dialog.
        /// </summary>
        protected TextBox AddTextBox(string label, string name, int top) {
            Label lblText = new Label();
            lblText.Location = new Point(4, top);
            lblText.Size = new Size(168, 16);
            lblText.Text = label;
            TextBox txtText = new TextBox();
            txtText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtText.Location = new Point(4, top + 16);
            txtText.Name = name;
            txtText.Size = new Size(168, 21);
            this.Controls.Add(lblText);
            this.Controls.Add(txtText);
            return txtText;
        }

        /// <summary>
        /// Adds a Browse button under a text box that puts the file picked in the dialog there.
        /// </summary>
        protected void AddBrowseButton(TextBox txtFile, FileDialog dialog) {
            Button btnBrowse = new Button();
            btnBrowse.Location = new Point(100, txtFile.Bottom + 5);
            btnBrowse.Size = new Size(72, 22);
            btnBrowse.Text = "Browse";
            btnBrowse.Click += delegate {
                dialog.Filter = "Registration files (*.reg)|*.reg|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK) {
                    txtFile.Text = dialog.FileName;
                }
            };
            this.Controls.Add(btnBrowse);
            this.Disposed += delegate { dialog.Dispose(); };
        }

    }
}
