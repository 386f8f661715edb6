using System;
using System.Windows.Forms;


namespace MobiReg {
    /// <summary>
    /// Creates a key under the given hive or key.
    /// </summary>
    class NewKeyForm : DialogForm {

        private RegistryItem parent;
        private TextBox txtName;

        public NewKeyForm(RegistryItem parent) {
            InitializeComponent();

            this.parent = parent;
        }

        /// <summary>
        /// The key that was created, for MainForm to select.
        /// </summary>
        public RegistryItem NewItem { get; private set; }

        protected override bool Accept() {
            this.NewItem = this.parent.CreateNewKey(this.txtName.Text);
            return true;
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            this.txtName = this.AddTextBox("Key name:", "txtName", 4);
            this.Name = "NewKeyForm";
            this.Text = "New key";
            this.ResumeLayout(false);
        }

    }
}
