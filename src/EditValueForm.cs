using System;
using System.Drawing;
using System.Windows.Forms;


namespace MobiReg {
    /// <summary>
    /// Edits a value's data as text, and the name of a new value.
    /// </summary>
    class EditValueForm : DialogForm {

        protected RegistryItem item;
        protected TextBox txtName;
        protected TextBox txtData;

        public EditValueForm(RegistryItem item) {
            InitializeComponent();

            this.item = item;
            // Only a new value can still be named.
            this.txtName.Text = item.IsNewValue ? string.Empty : item.Text;
            this.txtName.ReadOnly = !item.IsNewValue;
            this.txtData.Text = item.GetValueAsString();
        }

        /// <summary>
        /// Data that can't be read throws before anything is written.
        /// </summary>
        protected override bool Accept() {
            if (this.item.IsNewValue) {
                this.item.SetValueName(this.txtName.Text);
            }
            this.item.SetValueAsString(this.txtData.Text);
            return true;
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            this.txtName = this.AddTextBox("Name:", "txtName", 4);
            this.txtData = this.AddTextBox("Data:", "txtData", 46);
            // One line a string of a multi-string value.
            this.txtData.AcceptsReturn = true;
            this.txtData.Anchor |= AnchorStyles.Bottom;
            this.txtData.Multiline = true;
            this.txtData.ScrollBars = ScrollBars.Vertical;
            this.txtData.Size = new Size(168, 114);
            this.Name = "EditValueForm";
            this.Text = "Edit value";
            this.ResumeLayout(false);
        }

    }
}
