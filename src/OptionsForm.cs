/*
 * Edits three boolean options. The constructor loads each check box from Settings, and Accept
 * writes all three back, each write going to the registry through Settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace MobiReg {
    /// <summary>
    /// Edits the options kept in Settings.
    /// </summary>
    class OptionsForm : DialogForm {

        private CheckBox chbShowExit;
        private CheckBox chbShowPreview;
        private CheckBox chbAlwaysEdit;

        public OptionsForm() {
            InitializeComponent();

            // Each Settings read opens the registry anew.
            this.chbShowExit.Checked = Settings.ShowExit;
            this.chbShowPreview.Checked = Settings.ShowPreview;
            this.chbAlwaysEdit.Checked = Settings.AlwaysEdit;
        }

        protected override bool Accept() {
            Settings.ShowExit = this.chbShowExit.Checked;
            Settings.ShowPreview = this.chbShowPreview.Checked;
            Settings.AlwaysEdit = this.chbAlwaysEdit.Checked;
            // Returning true closes the dialog with OK.
            return true;
        }

        private void InitializeComponent() {
            this.chbShowExit = new CheckBox();
            this.chbShowPreview = new CheckBox();
            this.chbAlwaysEdit = new CheckBox();
            this.SuspendLayout();
            // 
            // chbShowExit
            // 
            this.chbShowExit.Location = new Point(4, 4);
            this.chbShowExit.Name = "chbShowExit";
            this.chbShowExit.Size = new Size(168, 20);
            this.chbShowExit.Text = "Show Exit in menu";
            // 
            // chbShowPreview
            // 
            this.chbShowPreview.Location = new Point(4, 28);
            this.chbShowPreview.Name = "chbShowPreview";
            this.chbShowPreview.Size = new Size(168, 20);
            this.chbShowPreview.Text = "Show value preview";
            // 
            // chbAlwaysEdit
            // 
            this.chbAlwaysEdit.Location = new Point(4, 52);
            this.chbAlwaysEdit.Name = "chbAlwaysEdit";
            this.chbAlwaysEdit.Size = new Size(168, 20);
            this.chbAlwaysEdit.Text = "Always open editor";
            // 
            // OptionsForm
            // 
            this.Controls.Add(this.chbShowExit);
            this.Controls.Add(this.chbShowPreview);
            this.Controls.Add(this.chbAlwaysEdit);
            this.Name = "OptionsForm";
            this.Text = "Options";
            this.ResumeLayout(false);
        }

    }
}
