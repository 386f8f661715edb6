/*
 * Searches the whole registry tree below RegistryItem.RootItem for keys and values whose names
 * hold the typed text, and fills a list box instead of closing. Accept uppercases the text once,
 * and Find recurses and compares uppercased names against it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace MobiReg {
    /// <summary>
    /// Lists every key and value whose name holds the given text, ignoring case.
    /// </summary>
    class FindForm : DialogForm {

        private TextBox txtFind;
        private ListBox lsbResults;

        public FindForm() {
            InitializeComponent();
        }

        /// <summary>
        /// Walks the registry from the root down; the form stays open with the results.
        /// </summary>
        protected override bool Accept() {
            // Repainting is held while many items are added. The finally block makes EndUpdate run
            // even if the walk throws.
            this.lsbResults.BeginUpdate();
            this.lsbResults.Items.Clear();
            try {
                // Empty text matches every name, since Contains("") is true.
                Find(RegistryItem.RootItem, this.txtFind.Text.ToUpperInvariant());
            } finally {
                this.lsbResults.EndUpdate();
            }
            // Returning false keeps the dialog open with its results.
            return false;
        }

        private void Find(RegistryItem parent, string text) {
            foreach (RegistryItem item in parent.GetSubitems()) {
                if (item.IsValueName) {
                    if (item.ValueName.ToUpperInvariant().Contains(text)) {
                        // A value is listed as its parent key's path followed by its own name.
                        this.lsbResults.Items.Add(parent.FullKeyPath + "\\" + item.ValueName);
                    }
                } else {
                    // Every item that isn't a value is searched below, matched or not, but only
                    // keys are listed.
                    if (item.IsKey && item.Text.ToUpperInvariant().Contains(text)) {
                        this.lsbResults.Items.Add(item.FullKeyPath);
                    }
                    Find(item, text);
                }
            }
        }

        private void InitializeComponent() {
            this.lsbResults = new ListBox();
            this.SuspendLayout();
            this.mnuOk.Text = "Find";
            this.mnuCancel.Text = "Close";
            this.txtFind = this.AddTextBox("Find:", "txtFind", 4);
            // 
            // lsbResults
            // 
            this.lsbResults.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lsbResults.HorizontalScrollbar = true;
            this.lsbResults.Location = new Point(4, 46);
            this.lsbResults.Name = "lsbResults";
            this.lsbResults.Size = new Size(168, 130);
            this.Controls.Add(this.lsbResults);
            this.Name = "FindForm";
            this.Text = "Find";
            this.ResumeLayout(false);
        }

    }
}
