using System;
using System.Windows.Forms;


namespace MobiReg {
    /// <summary>
    /// Shows a value read-only; Edit opens it in EditValueForm.
    /// </summary>
    class ViewValueForm : EditValueForm {

        public ViewValueForm(RegistryItem item)
            : base(item) {
            this.txtName.ReadOnly = true;
            this.txtData.ReadOnly = true;
            this.mnuOk.Text = "Edit";
            this.mnuCancel.Text = "Close";
            this.Name = "ViewValueForm";
            this.Text = "View value";
        }

        /// <summary>
        /// The view closes with OK when the editor changed the value, so MainForm refreshes.
        /// </summary>
        protected override bool Accept() {
            using (EditValueForm valueEdit = new EditValueForm(this.item)) {
                valueEdit.Owner = this;
                return valueEdit.ShowDialog() == DialogResult.OK;
            }
        }

    }
}
