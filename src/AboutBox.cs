/*
 * Shows a modal About form built in code, with a centred label giving the executing assembly's
 * name and version and the given web address, and one Close soft key.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;


namespace Medo.Windows.Forms {
    /// <summary>
    /// Modal box with the program's name and version and its web address.
    /// </summary>
    public static class AboutBox {

        public static void ShowDialog(IWin32Window owner, Uri webAddress) {
            AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();

            // The using blocks dispose the form and its menu once ShowDialog returns.
            using (Form form = new Form())
            using (MainMenu mnu = new MainMenu()) {
                Label lblText = new Label();
                lblText.Dock = DockStyle.Fill;
                lblText.Name = "lblText";
                lblText.Text = assembly.Name + "\n" + assembly.Version.ToString() + "\n\n" + webAddress.ToString();
                lblText.TextAlign = ContentAlignment.MiddleCenter;

                // Closing the form ends the ShowDialog call below.
                mnu.MenuItems.Add("Close", delegate { form.Close(); });

                form.ClientSize = new Size(176, 180);
                form.Controls.Add(lblText);
                form.Menu = mnu;
                form.Text = "About";
                // Blocks until Close is picked or the form is otherwise closed.
                form.ShowDialog(owner);
            }
        }

    }
}
