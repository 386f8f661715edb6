/*
 * Shows a read-only, multi-line summary of a registry item's name, type and location, with a
 * single Close soft key.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace MobiReg {
    /// <summary>
    /// Shows what a hive, key or value is and where it is.
    /// </summary>
    class PropertiesForm : Form {

        private MainMenu mnu;
        private MenuItem mnuClose;
        private TextBox txtProperties;

        public PropertiesForm(RegistryItem item) {
            InitializeComponent();

            string kind, location;
            // A value's type comes from its value kind and its location is its parent key's path.
            // A hive or key uses its own path.
            if (item.IsValueName) {
                kind = item.ValueKind.ToString();
                location = item.Parent.FullKeyPath;
            } else {
                kind = item.IsHive ? "Hive" : "Key";
                location = item.FullKeyPath;
            }
            // The \r\n pairs make the line breaks in the multi-line text box.
            this.txtProperties.Text = String.Format("Name:\r\n{0}\r\n\r\nType:\r\n{1}\r\n\r\nLocation:\r\n{2}", item.Text, kind, location);
        }

        private void mnuClose_Click(object sender, EventArgs e) {
            this.Close();
        }

        private void InitializeComponent() {
            this.mnu = new MainMenu();
            this.mnuClose = new MenuItem();
            this.txtProperties = new TextBox();
            this.SuspendLayout();
            // 
            // mnu
            // 
            this.mnu.MenuItems.Add(this.mnuClose);
            this.mnuClose.Text = "Close";
            this.mnuClose.Click += new EventHandler(this.mnuClose_Click);
            // 
            // txtProperties
            // 
            this.txtProperties.Dock = DockStyle.Fill;
            this.txtProperties.Multiline = true;
            this.txtProperties.Name = "txtProperties";
            this.txtProperties.ReadOnly = true;
            this.txtProperties.ScrollBars = ScrollBars.Vertical;
            // 
            // PropertiesForm
            // 
            this.ClientSize = new Size(176, 180);
            this.Controls.Add(this.txtProperties);
            this.Menu = this.mnu;
            this.Name = "PropertiesForm";
            this.Text = "Properties";
            this.ResumeLayout(false);
        }

    }
}
