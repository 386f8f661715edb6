using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// The forms share one display and the settings one registry: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobiReg.Tests {
    /// <summary>
    /// Each test gets a key of its own under HKEY_CURRENT_USER\software, deleted afterwards.
    /// </summary>
    public abstract class TestKeyBase : IDisposable {

        internal readonly RegistryItem Key;

        protected TestKeyBase() {
            RegistryItem software = RegistryItem.RootItem.GetSubitems()[1].CreateNewKey("software");
            this.Key = software.CreateNewKey("mobireg-test-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        }

        public void Dispose() {
            this.Key.Delete();
        }

        internal static RegistryItem SetValue(RegistryItem key, string name, RegistryValueKind kind, object value) {
            RegistryItem item = key.CreateNewValueDeferred(kind);
            item.SetValueName(name);
            item.Value = value;
            return item;
        }

        internal static RegistryItem Find(RegistryItem key, string text) {
            return key.GetSubitems().FirstOrDefault(item => item.Text == text);
        }

        /// <summary>
        /// MainForm, started as Program starts it, at the test's key.
        /// </summary>
        internal MainForm StartAtKey() {
            MainForm form = Start();
            Open(form, "HKEY_CURRENT_USER", "software", this.Key.Text);
            return form;
        }

        internal static MainForm Start() {
            MainForm form = new MainForm();
            form.Show();
            return form;
        }

        internal static T Get<T>(object target, string field) {
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        internal static void Call(object target, string method, params object[] args) {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        internal static RegistryItem Select(MainForm form, string text) {
            ListView list = Get<ListView>(form, "list");
            foreach (ListViewItem item in list.Items) {
                item.Selected = (item.Text == text);
            }
            return Selected(form);
        }

        internal static RegistryItem Selected(MainForm form) {
            return (RegistryItem)Get<ListView>(form, "list").SelectedItems.Cast<ListViewItem>().SingleOrDefault();
        }

        internal static string[] Texts(MainForm form) {
            return Get<ListView>(form, "list").Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
        }

        /// <summary>
        /// Opens each named item in turn, as Enter or a double-click does.
        /// </summary>
        internal static void Open(MainForm form, params string[] texts) {
            foreach (string text in texts) {
                Select(form, text);
                Call(form, "list_ItemActivate", null, EventArgs.Empty);
            }
        }

        internal static Control Control(Form form, string name) {
            return form.Controls.Find(name, true).Single();
        }

        internal static void Click(Form form, int softKey) {
            form.Menu.MenuItems[softKey].PerformClick();
        }

        /// <summary>
        /// Acts on the first form of the given type that a modal call opens; dispose after the call.
        /// </summary>
        internal static IDisposable OnDialog(string typeName, Action<Form> act) {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate {
                Form found = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.GetType().Name == typeName && form.Visible);
                if (found != null) {
                    timer.Stop();
                    act(found);
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Gives the text of the message box that a call shows, and answers it.
        /// </summary>
        internal static IDisposable OnMessageBox(Action<string> seen, DialogResult answer) {
            return OnDialog("MessageBoxForm", form => {
                seen((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                form.DialogResult = answer;
            });
        }

    }
}
