using System;
using System.Windows.Forms;


namespace MobiReg {
    /// <summary>
    /// Start of the program.
    /// </summary>
    static class Program {

        [STAThread]
        static void Main() {
            Application.Run(new MainForm());
        }

    }
}
