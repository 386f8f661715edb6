using System;
using System.Windows.Forms;


namespace MobiReg {
    /// <summary>
    /// Renames a named value: its kind and data move to a value of the new name.
    /// </summary>
    class RenameForm : DialogForm {

        private TextBox txtName;

        public RenameForm(RegistryItem item) {
            InitializeComponent();

            this.Item = item;
            this.txtName.Text = item.ValueName;
        }

        /// <summary>
        /// The value under its new name, for MainForm to select.
        /// </summary>
        public RegistryItem Item { get; private set; }

        /// <summary>
        /// SetValueName only relabels an item, so the value is written anew under the new name and
        /// the old one deleted. An unchanged name leaves the value as it is.
        /// </summary>
        protected override bool Accept() {
            if (this.txtName.Text != this.Item.ValueName) {
                RegistryItem renamed = this.Item.Parent.CreateNewValueDeferred(this.Item.ValueKind);
                renamed.SetValueName(this.txtName.Text);
                renamed.Value = this.Item.Value;
                this.Item.Delete();
                this.Item = renamed;
            }
            return true;
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            this.txtName = this.AddTextBox("New name:", "txtName", 4);
            this.Name = "RenameForm";
            this.Text = "Rename";
            this.ResumeLayout(false);
        }

    }
}
