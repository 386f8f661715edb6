using System;
using System.Windows.Forms;


namespace Medo.Windows.Forms {
    /// <summary>
    /// Form that hands every window message to an overridable WndProc(hWnd, msg, wParam, lParam).
    /// </summary>
    public class WndProcForm : Form {

        private IntPtr result;

        protected override void WndProc(ref Message m) {
            this.result = IntPtr.Zero;
            this.WndProc(m.HWnd, m.Msg, m.WParam, m.LParam);
            m.Result = this.result;
        }

        /// <summary>
        /// The base implementation gives the message to the form's own processing.
        /// </summary>
        protected virtual void WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam) {
            Message m = Message.Create(hWnd, msg, wParam, lParam);
            base.WndProc(ref m);
            this.result = m.Result;
        }

    }
}
