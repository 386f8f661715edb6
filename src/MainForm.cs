/*
 * Implements the main window of a registry browser: a list of the registry items under one current
 * parent, with an optional preview line of the selected value beneath it. Navigation state lives
 * in currentParent, and almost every action ends by calling RefreshItems, which reloads the
 * children of currentParent and reselects a given item. Handlers descend into items with subitems,
 * go back up by key, hotkey or menu, and open modal dialogs to view, edit, create, rename, delete,
 * import or export items. The Exit entry and the preview label depend on Settings and are
 * reapplied at load time and after the options dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.ComponentModel;


namespace MobiReg {
    /// <summary>
    /// Main application form.
    /// </summary>
    class MainForm : Medo.Windows.Forms.WndProcForm {

        private IContainer components;
        private MainMenu mnu;
        private MenuItem mnuRefresh;
        private MenuItem mnuMenu;
        private MenuItem mnu0;
        private MenuItem mnuAbout;
        private MenuItem mnuOptions;
        private MenuItem mnuNew;
        private MenuItem mnuNewKey;
        private MenuItem mnuNew0;
        private MenuItem mnuNewString;
        private MenuItem mnuNewBinary;
        private MenuItem mnuNewDWord;
        private MenuItem mnuNewQWord;
        private MenuItem mnuNewMultiString;
        private MenuItem mnuNewExpandableString;
        private MenuItem mnuDelete;
        private MenuItem mnuImport;
        private MenuItem mnuExport;
        private MenuItem mnuAdvanced0;
        private ListView list;
        private ImageList images;
        private ColumnHeader list_colText;
        private MenuItem mnuProperties;
        private Label lblPreview;
        private MenuItem mnuUp;
        private MenuItem mnu1;
        private MenuItem mnuRename;
        private MenuItem mnuAdvanced;
        private MenuItem mnuSearchFind;

        /// <summary>
        /// The item whose children the list shows; it starts at RootItem and changes only when an
        /// item with subitems is activated or GoBack moves to the parent.
        /// </summary>
        private RegistryItem currentParent = RegistryItem.RootItem;

        /// <summary>
        /// Constructor.
        /// </summary>
        public MainForm() {
            InitializeComponent();

            // The Exit entries are built here rather than in InitializeComponent, so CheckMenuExit
            // can attach them to the menu or detach them at run time.
            this.mnuExitSep.Text = "-";
            this.mnuExit.Text = "Exit";
            this.mnuExit.Click += new EventHandler(mnuExit_Click);

        }

        private void MainForm_Load(object sender, EventArgs e) {

            // The Exit entry and the layout must match Settings before the first refresh; Resize
            // is called directly because no resize event has fired yet.
            CheckMenuExit();

            this.RefreshItems(null);
            this.MainForm_Resize(null, null);
        }

        private void mnuExit_Click(object sender, EventArgs e) {
            Close();
        }


        private void mnuAbout_Click(object sender, EventArgs e) {
            Medo.Windows.Forms.AboutBox.ShowDialog(this, new Uri("http://www.mobile-tools.example/"));
        }

        private void mnuOptions_Click(object sender, EventArgs e) {
            using (MobiReg.OptionsForm form = new OptionsForm()) {
                form.Owner = this;

                // Only an OK result reapplies ShowExit and ShowPreview, since those are the two
                // settings this form reads when laying itself out.
                if (form.ShowDialog() == DialogResult.OK) {
                    CheckMenuExit();
                    this.MainForm_Resize(null, null);
                }
            }
        }

        /// <summary>
        /// Kept as fields so one pair of instances can be added to and removed from mnuMenu
        /// repeatedly.
        /// </summary>
        MenuItem mnuExitSep = new MenuItem();
        MenuItem mnuExit = new MenuItem();

        private void CheckMenuExit() {
            // The Contains check keeps the separator and Exit from being appended twice when the
            // options are saved again with ShowExit still on; both items are always added or
            // removed together, after About.
            if ((Settings.ShowExit) && (mnuMenu.MenuItems.Contains(mnuExit) == false)) {
                mnuMenu.MenuItems.Add(mnuExitSep);
                mnuMenu.MenuItems.Add(mnuExit);
            } else if ((Settings.ShowExit == false) && (mnuMenu.MenuItems.Contains(mnuExit) == true)) {
                mnuMenu.MenuItems.Remove(mnuExitSep);
                mnuMenu.MenuItems.Remove(mnuExit);
            }
        }

        private void mnuRefresh_Click(object sender, EventArgs e) {
            if (this.list.SelectedIndices.Count > 0) {
                // Passing the selected item makes RefreshItems reselect the matching entry in the
                // reloaded list; with no selection the first entry is selected instead.
                RegistryItem sel = (RegistryItem)this.list.Items[this.list.SelectedIndices[0]];
                this.RefreshItems(sel);

            } else {
                this.RefreshItems(null);
            }
        }


        private void MainForm_Resize(object sender, EventArgs e) {
            this.list.Location = new Point(0, 0);

            if (Settings.ShowPreview) {
                // The list takes the full width and gives up the label's height at the bottom, so
                // the label sits just below list.Bottom and is inset by one pixel on each side.
                this.list.Size = new Size(this.ClientRectangle.Width, this.ClientRectangle.Height - this.lblPreview.Height);
                this.lblPreview.Visible = true;
                this.lblPreview.Location = new Point(1, this.list.Bottom);
                this.lblPreview.Size = new Size(this.ClientRectangle.Width - 2, this.lblPreview.Size.Height);
            } else {
                this.lblPreview.Visible = false;
                this.list.Size = this.ClientRectangle.Size;
            }

            // The single text column is the list width minus one default vertical scroll bar width
            // and 4 more, so the text fits beside a scroll bar.
            this.list_colText.Width = this.list.Width - (new VScrollBar()).Width - 4;
            if (this.list.SelectedIndices.Count > 0) {
                // After the size changes, scrolling to the first selected entry keeps it on
                // screen.
                this.list.EnsureVisible(this.list.SelectedIndices[0]);
            }
        }

        private void MainForm_KeyDown(object sender, KeyEventArgs e) {
            // KeyPreview is set, so the form sees these keys before the list; Back and Escape are
            // marked handled so the list does not process them as well.
            if ((e.KeyCode == Keys.Back) || (e.KeyCode == Keys.Escape)) {
                e.Handled = true;
                GoBack();
            }

            if (e.KeyCode == Keys.Delete) {
                // Delete reuses the menu handler, with its confirmation for keys, and is not
                // marked handled.
                this.mnuDelete_Click(null, null);
            }

            if (e.KeyCode == Keys.F8) {
                e.Handled = true;
                this.list.BeginUpdate();

                // Indices are cleared from the end, because deselecting an item removes it from
                // SelectedIndices and would shift later positions.
                for (int i = this.list.SelectedIndices.Count - 1; i >= 0; i--) {
                    this.list.Items[this.list.SelectedIndices[i]].Selected = false;
                }

                // F8 moves the selection to the first key or hive in the list; if there is none,
                // the list is left with no selection.
                for (int i = 0; i < list.Items.Count; i++) {
                    RegistryItem item = (RegistryItem)this.list.Items[i];

                    if (item.IsKey || item.IsHive) {
                        this.list.Items[i].Selected = true;
                        this.list.Items[i].Focused = true;
                        this.list.EnsureVisible(i);
                        break;
                    }
                }

                list.EndUpdate();
            }

            if (e.KeyCode == Keys.F9) {
                e.Handled = true;
                this.list.BeginUpdate();

                for (int i = list.SelectedIndices.Count - 1; i >= 0; i--) {
                    this.list.Items[this.list.SelectedIndices[i]].Selected = false;
                }

                // F9 does the same for the first value name.
                for (int i = 0; i < list.Items.Count; i++) {
                    RegistryItem item = (RegistryItem)this.list.Items[i];

                    if (item.IsValueName) {
                        this.list.Items[i].Selected = true;
                        this.list.Items[i].Focused = true;
                        this.list.EnsureVisible(i);
                        break;
                    }
                }

                list.EndUpdate();
            }
        }


        private void GoBack() {
            // At the top level Parent is null and nothing happens.
            if (currentParent.Parent != null) {
                // The key being left is passed to RefreshItems so it is highlighted in its
                // parent's list, e.g. going back from a subkey leaves that subkey selected.
                RegistryItem toSelect = currentParent;
                currentParent = currentParent.Parent;
                this.RefreshItems(toSelect);
            }

        }




        /// <summary>
        /// Refreshes actual contents of all items.
        /// </summary>
        internal void RefreshItems(RegistryItem selectedItem) {
            // The list is cleared before the wait cursor and BeginUpdate; items are RegistryItem
            // objects added directly, which the handlers later cast back.
            this.list.Items.Clear();
            Cursor.Current = Cursors.WaitCursor;

            RegistryItem[] items = currentParent.GetSubitems();
            this.list.BeginUpdate();

            for (int i = 0; i < items.Length; i++) {
                this.list.Items.Add(items[i]);
                // Matching uses Equals, so a freshly loaded item can match an earlier instance
                // passed in; when nothing matches, such as after a delete, no entry is selected.
                if (selectedItem != null && items[i].Equals(selectedItem)) {
                    items[i].Selected = true;
                    items[i].Focused = true;
                }

            }
            // Only a null argument falls back to selecting the first entry.
            if ((selectedItem == null) && (this.list.Items.Count > 0)) {
                list.Items[0].Selected = true;
                this.list.Items[0].Focused = true;
            }
            if (list.SelectedIndices.Count > 0) {
                this.list.EnsureVisible(list.SelectedIndices[0]);
            }
            this.list.EndUpdate();

            // Up, New and Export are turned off at the root, since there is no parent to return to
            // or key to create or export in.
            this.mnuUp.Enabled = !currentParent.IsRoot;

            this.mnuNew.Enabled = !currentParent.IsRoot;
            // Rename depends on the argument, not on what ended up selected, and is off for
            // default values; list_SelectedIndexChanged sets it again when the selection changes.
            this.mnuRename.Enabled = (selectedItem != null) && selectedItem.IsValueName && !selectedItem.IsDefaultValueName;

            this.mnuExport.Enabled = !currentParent.IsRoot;

            Cursor.Current = Cursors.Default;
        }


        private void mnuDelete_Click(object sender, EventArgs e) {

            try {
                if (this.list.SelectedIndices.Count > 0) {
                    RegistryItem item = (MobiReg.RegistryItem)this.list.Items[this.list.SelectedIndices[0]];

                    // Deleting a key asks first, with No as the default button, since the prompt
                    // says subkeys go too; value names are deleted without asking, and other kinds
                    // of item are ignored.
                    if (item.IsKey) {
                        if (MessageBox.Show("This will delete this key and all subkeys. Do you want to continue?", "MobiReg", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
                            item.Delete();
                            // The deleted item is passed in, so the list is reloaded at the same
                            // level.
                            this.RefreshItems(item);
                        }
                    } else if (item.IsValueName) {
                        item.Delete();
                        this.RefreshItems(item);
                    }

                }

            } catch (Exception ex) {
                // Any failure from Delete or the refresh is reported in a message box, so the form
                // stays open.
                MessageBox.Show(ex.Message, "MobiReg", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
        }

        private void list_ItemActivate(object sender, EventArgs e) {
            if (this.list.SelectedIndices.Count > 0) {
                RegistryItem item = (MobiReg.RegistryItem)this.list.Items[this.list.SelectedIndices[0]];

                // Items with subitems become the new parent and the list starts at its first
                // entry.
                if (item.HasSubitems) {
                    currentParent = item;
                    this.RefreshItems(null);

                } else if (item.IsValueName) {
                    // Settings.AlwaysEdit chooses between the edit dialog and the view dialog;
                    // either way the list reloads only on OK, keeping the item selected.
                    if (Settings.AlwaysEdit) {
                        using (MobiReg.EditValueForm valueEdit = new MobiReg.EditValueForm(item)) {
                            valueEdit.Owner = this;

                            if (valueEdit.ShowDialog() == DialogResult.OK) {
                                RefreshItems(item);
                            }

                        }
                    } else {
                        using (MobiReg.ViewValueForm valueEdit = new MobiReg.ViewValueForm(item)) {
                            valueEdit.Owner = this;

                            if (valueEdit.ShowDialog() == DialogResult.OK) {
                                RefreshItems(item);
                            }

                        }
                    }

                }
            }
        }

        private void list_SelectedIndexChanged(object sender, EventArgs e) {
            // Rename is switched off first, so it stays off unless a non-default value name is
            // selected.
            this.mnuRename.Enabled = false;

            if (this.list.SelectedIndices.Count > 0) {
                RegistryItem item = (MobiReg.RegistryItem)list.Items[this.list.SelectedIndices[0]];
                if (item.IsValueName) {
                    if (!item.IsDefaultValueName) {
                        this.mnuRename.Enabled = true;
                    }

                    try {
                        // A value that cannot be turned into text gives an empty preview, not an
                        // error.
                        this.lblPreview.Text = item.GetValueAsString();
                    } catch {
                        this.lblPreview.Text = string.Empty;
                    }
                } else {
                    this.lblPreview.Text = string.Empty;
                }

            } else {
                this.lblPreview.Text = string.Empty;
            }
        }



        private void MainForm_Paint(object sender, PaintEventArgs e) {
            using (Pen pen = new Pen(SystemColors.WindowFrame)) {
                // Width and height are one less because DrawRectangle covers width plus one
                // pixels; for a 176 by 180 client area the frame spans x 0 to 175 and y 0 to 179.
                e.Graphics.DrawRectangle(pen, this.ClientRectangle.Left, this.ClientRectangle.Top, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1);
            }
        }

        private void mnuProperties_Click(object sender, EventArgs e) {
            if (this.list.SelectedIndices.Count > 0) {
                RegistryItem item = (MobiReg.RegistryItem)this.list.Items[this.list.SelectedIndices[0]];

                using (MobiReg.PropertiesForm properties = new MobiReg.PropertiesForm(item)) {
                    properties.Owner = this;
                    properties.ShowDialog();
                }


            }
        }

        private void mnuNewString_Click(object sender, EventArgs e) {
            // The six New value handlers differ only in the RegistryValueKind passed here; the
            // item goes to the edit dialog, and the list is reloaded with it selected only after
            // OK.
            RegistryItem item = currentParent.CreateNewValueDeferred(RegistryValueKind.String);

            using (MobiReg.EditValueForm valueEdit = new MobiReg.EditValueForm(item)) {
                valueEdit.Owner = this;

                if (valueEdit.ShowDialog() == DialogResult.OK) {
                    RefreshItems(item);
                }
            }
        }

        private void mnuNewBinary_Click(object sender, EventArgs e) {
            RegistryItem item = currentParent.CreateNewValueDeferred(RegistryValueKind.Binary);

            using (MobiReg.EditValueForm valueEdit = new MobiReg.EditValueForm(item)) {
                valueEdit.Owner = this;

                if (valueEdit.ShowDialog() == DialogResult.OK) {
                    this.RefreshItems(item);
                }
            }
        }

        private void mnuNewDWord_Click(object sender, EventArgs e) {
            RegistryItem item = currentParent.CreateNewValueDeferred(RegistryValueKind.DWord);

            using (MobiReg.EditValueForm valueEdit = new MobiReg.EditValueForm(item)) {
                valueEdit.Owner = this;

                if (valueEdit.ShowDialog() == DialogResult.OK) {
                    this.RefreshItems(item);
                }
            }
        }

        private void mnuNewQWord_Click(object sender, EventArgs e) {
            RegistryItem item = currentParent.CreateNewValueDeferred(RegistryValueKind.QWord);

            using (MobiReg.EditValueForm valueEdit = new MobiReg.EditValueForm(item)) {
                valueEdit.Owner = this;

                if (valueEdit.ShowDialog() == DialogResult.OK) {
                    this.RefreshItems(item);
                }
            }
        }

        private void mnuNewMultiString_Click(object sender, EventArgs e) {
            RegistryItem item = currentParent.CreateNewValueDeferred(RegistryValueKind.MultiString);

            using (MobiReg.EditValueForm valueEdit = new MobiReg.EditValueForm(item)) {
                valueEdit.Owner = this;

                if (valueEdit.ShowDialog() == DialogResult.OK) {
                    this.RefreshItems(item);
                }
            }
        }

        private void mnuNewExpandableString_Click(object sender, EventArgs e) {
            RegistryItem item = currentParent.CreateNewValueDeferred(RegistryValueKind.ExpandString);

            using (MobiReg.EditValueForm valueEdit = new MobiReg.EditValueForm(item)) {
                valueEdit.Owner = this;

                if (valueEdit.ShowDialog() == DialogResult.OK) {
                    this.RefreshItems(item);
                }
            }
        }



        private void mnuNewKey_Click(object sender, EventArgs e) {
            // The new key dialog gets currentParent, and its NewItem becomes the selection after
            // OK.
            using (MobiReg.NewKeyForm newKey = new MobiReg.NewKeyForm(currentParent)) {
                newKey.Owner = this;

                if (newKey.ShowDialog() == DialogResult.OK) {
                    RefreshItems(newKey.NewItem);
                }
            }
        }

        private void mnuImport_Click(object sender, EventArgs e) {
            using (Form form = new MobiReg.ImportForm()) {
                form.Owner = this;

                if (form.ShowDialog() == DialogResult.OK) {
                    // Import can change any part of the registry, so the current level is reloaded
                    // while keeping the present selection.
                    if (this.list.SelectedIndices.Count > 0) {
                        RefreshItems((RegistryItem)this.list.Items[this.list.SelectedIndices[0]]);
                    } else {
                        RefreshItems(null);
                    }
                }
            }
        }

        private void mnuExport_Click(object sender, EventArgs e) {
            // Export works on currentParent; an OK result also reloads the list and keeps the
            // selection.
            using (Form form = new MobiReg.ExportForm(currentParent)) {
                form.Owner = this;

                if (form.ShowDialog() == DialogResult.OK) {
                    if (this.list.SelectedIndices.Count > 0) {
                        RefreshItems((RegistryItem)this.list.Items[this.list.SelectedIndices[0]]);
                    } else {
                        RefreshItems(null);
                    }
                }
            }
        }

        /// <summary>
        /// Win32 values used by WndProc: the Escape virtual key, the key-up modifier flag and the
        /// WM_HOTKEY message.
        /// </summary>
        private static class NativeMethods {
            internal const int VK_TBACK = 27;
            internal const int VK_ESCAPE = 27;
            internal const int MOD_KEYUP = 4096;
            internal const int WM_HOTKEY = 786;
        }

        protected override void WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam) {
            if (msg == NativeMethods.WM_HOTKEY) {
                // For WM_HOTKEY, lParam carries the virtual key in its high word and the modifier
                // flags in its low word; lParam 0x001B1000 gives HiWord 27 and LoWord 4096, an
                // Escape key-up.
                int HiWord = (short)((lParam.ToInt32() & unchecked((int)0xFFFF0000)) >> 16);
                int LoWord = (short)(lParam.ToInt32() & unchecked((int)0xFFFF));

                // Only the key-up hotkey is acted on, and only below the root; every other
                // message, including Escape at the root, goes to the base handler.
                if (HiWord == NativeMethods.VK_ESCAPE && (LoWord & NativeMethods.MOD_KEYUP) != 0) {
                    if (currentParent.Parent != null) {
                        GoBack();
                        // Returning here keeps the base handler from also processing the message
                        // it consumed.
                        return;
                    }
                }
            }
            base.WndProc(hWnd, msg, wParam, lParam);
        }

        private void mnuUp_Click(object sender, EventArgs e) {
            // Same guard as in GoBack; mnuUp is also disabled at the root by RefreshItems.
            if (currentParent.Parent != null) {
                GoBack();
            }
        }

        private void mnuRename_Click(object sender, EventArgs e) {
            if (this.list.SelectedIndices.Count > 0) {
                RegistryItem item = (MobiReg.RegistryItem)this.list.Items[this.list.SelectedIndices[0]];
                using (MobiReg.RenameForm renameForm = new MobiReg.RenameForm(item)) {
                    renameForm.Owner = this;

                    if (renameForm.ShowDialog() == DialogResult.OK) {
                        // The dialog's Item is passed on, so the renamed entry is the one
                        // reselected.
                        RefreshItems(renameForm.Item);
                    }

                }

            }
        }

        private void mnuSearchFind_Click(object sender, EventArgs e) {
            using (MobiReg.FindForm findForm = new MobiReg.FindForm()) {
                // The find dialog is shown modally and the list is not reloaded afterwards.
                findForm.ShowDialog();
            }
        }


        protected override void Dispose(bool disposing) {
            // components is never assigned in InitializeComponent, so this check is what keeps
            // Dispose from failing on null.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a menu bar with Up and Menu; Menu holds New, Rename, Delete, Properties,
        /// Advanced, Refresh, Find and About, with Exit appended later by CheckMenuExit. The list
        /// shows a single headerless column in details view, and its layout is reset by
        /// MainForm_Resize.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.mnu = new MainMenu();
            this.mnuUp = new MenuItem();
            this.mnuMenu = new MenuItem();
            this.mnuNew = new MenuItem();
            this.mnuNewKey = new MenuItem();
            this.mnuNew0 = new MenuItem();
            this.mnuNewString = new MenuItem();
            this.mnuNewBinary = new MenuItem();
            this.mnuNewDWord = new MenuItem();
            this.mnuNewQWord = new MenuItem();
            this.mnuNewMultiString = new MenuItem();
            this.mnuNewExpandableString = new MenuItem();
            this.mnuRename = new MenuItem();
            this.mnuDelete = new MenuItem();
            this.mnuProperties = new MenuItem();
            this.mnu0 = new MenuItem();
            this.mnuAdvanced = new MenuItem();
            this.mnuImport = new MenuItem();
            this.mnuExport = new MenuItem();
            this.mnuAdvanced0 = new MenuItem();
            this.mnuOptions = new MenuItem();
            this.mnuRefresh = new MenuItem();
            this.mnuSearchFind = new MenuItem();
            this.mnu1 = new MenuItem();
            this.mnuAbout = new MenuItem();
            this.list = new ListView();
            this.list_colText = new ColumnHeader();
            this.images = new ImageList();
            this.lblPreview = new Label();
            this.SuspendLayout();
            // 
            // mnu
            // 
            this.mnu.MenuItems.Add(this.mnuUp);
            this.mnu.MenuItems.Add(this.mnuMenu);
            // 
            // mnuUp
            // 
            this.mnuUp.Text = "Up";
            this.mnuUp.Click += new EventHandler(this.mnuUp_Click);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuNew);
            this.mnuMenu.MenuItems.Add(this.mnuRename);
            this.mnuMenu.MenuItems.Add(this.mnuDelete);
            this.mnuMenu.MenuItems.Add(this.mnuProperties);
            this.mnuMenu.MenuItems.Add(this.mnu0);
            this.mnuMenu.MenuItems.Add(this.mnuAdvanced);
            this.mnuMenu.MenuItems.Add(this.mnuRefresh);
            this.mnuMenu.MenuItems.Add(this.mnuSearchFind);
            this.mnuMenu.MenuItems.Add(this.mnu1);
            this.mnuMenu.MenuItems.Add(this.mnuAbout);
            this.mnuMenu.Text = "Menu";
            // 
            // mnuNew
            // 
            this.mnuNew.MenuItems.Add(this.mnuNewKey);
            this.mnuNew.MenuItems.Add(this.mnuNew0);
            this.mnuNew.MenuItems.Add(this.mnuNewString);
            this.mnuNew.MenuItems.Add(this.mnuNewBinary);
            this.mnuNew.MenuItems.Add(this.mnuNewDWord);
            this.mnuNew.MenuItems.Add(this.mnuNewQWord);
            this.mnuNew.MenuItems.Add(this.mnuNewMultiString);
            this.mnuNew.MenuItems.Add(this.mnuNewExpandableString);
            this.mnuNew.Text = "New";
            // 
            // mnuNewKey
            // 
            this.mnuNewKey.Text = "Key";
            this.mnuNewKey.Click += new EventHandler(this.mnuNewKey_Click);
            // 
            // mnuNew0
            // 
            this.mnuNew0.Text = "-";
            // 
            // mnuNewString
            // 
            this.mnuNewString.Text = "String value";
            this.mnuNewString.Click += new EventHandler(this.mnuNewString_Click);
            // 
            // mnuNewBinary
            // 
            this.mnuNewBinary.Text = "Binary value";
            this.mnuNewBinary.Click += new EventHandler(this.mnuNewBinary_Click);
            // 
            // mnuNewDWord
            // 
            this.mnuNewDWord.Text = "DWORD (32-bit) value";
            this.mnuNewDWord.Click += new EventHandler(this.mnuNewDWord_Click);
            // 
            // mnuNewQWord
            // 
            this.mnuNewQWord.Text = "QWORD (64-bit) value";
            this.mnuNewQWord.Click += new EventHandler(this.mnuNewQWord_Click);
            // 
            // mnuNewMultiString
            // 
            this.mnuNewMultiString.Text = "Multi-string value";
            this.mnuNewMultiString.Click += new EventHandler(this.mnuNewMultiString_Click);
            // 
            // mnuNewExpandableString
            // 
            this.mnuNewExpandableString.Text = "Expandable string value";
            this.mnuNewExpandableString.Click += new EventHandler(this.mnuNewExpandableString_Click);
            // 
            // mnuRename
            // 
            this.mnuRename.Text = "Rename";
            this.mnuRename.Click += new EventHandler(this.mnuRename_Click);
            // 
            // mnuDelete
            // 
            this.mnuDelete.Text = "Delete";
            this.mnuDelete.Click += new EventHandler(this.mnuDelete_Click);
            // 
            // mnuProperties
            // 
            this.mnuProperties.Text = "Properties";
            this.mnuProperties.Click += new EventHandler(this.mnuProperties_Click);
            // 
            // mnu0
            // 
            this.mnu0.Text = "-";
            // 
            // mnuAdvanced
            // 
            this.mnuAdvanced.MenuItems.Add(this.mnuImport);
            this.mnuAdvanced.MenuItems.Add(this.mnuExport);
            this.mnuAdvanced.MenuItems.Add(this.mnuAdvanced0);
            this.mnuAdvanced.MenuItems.Add(this.mnuOptions);
            this.mnuAdvanced.Text = "Advanced";
            // 
            // mnuImport
            // 
            this.mnuImport.Text = "Import";
            this.mnuImport.Click += new EventHandler(this.mnuImport_Click);
            // 
            // mnuExport
            // 
            this.mnuExport.Text = "Export";
            this.mnuExport.Click += new EventHandler(this.mnuExport_Click);
            // 
            // mnuAdvanced0
            // 
            this.mnuAdvanced0.Text = "-";
            // 
            // mnuOptions
            // 
            this.mnuOptions.Text = "Options";
            this.mnuOptions.Click += new EventHandler(this.mnuOptions_Click);
            // 
            // mnuRefresh
            // 
            this.mnuRefresh.Text = "Refresh";
            this.mnuRefresh.Click += new EventHandler(this.mnuRefresh_Click);
            // 
            // mnuSearchFind
            // 
            this.mnuSearchFind.Text = "Find";
            this.mnuSearchFind.Click += new EventHandler(this.mnuSearchFind_Click);
            // 
            // mnu1
            // 
            this.mnu1.Text = "-";
            // 
            // mnuAbout
            // 
            this.mnuAbout.Text = "About";
            this.mnuAbout.Click += new EventHandler(this.mnuAbout_Click);
            // 
            // list
            // 
            this.list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.list.Columns.Add(this.list_colText);
            this.list.FullRowSelect = true;
            this.list.HeaderStyle = ColumnHeaderStyle.None;
            this.list.Location = new Point(0, -2);
            this.list.Name = "list";
            this.list.Size = new Size(176, 166);
            this.list.SmallImageList = this.images;
            this.list.TabIndex = 0;
            this.list.View = View.Details;
            this.list.ItemActivate += new EventHandler(this.list_ItemActivate);
            this.list.SelectedIndexChanged += new EventHandler(this.list_SelectedIndexChanged);
            // 
            // list_colText
            // 
            this.list_colText.Text = "Text";
            this.list_colText.Width = 60;
            // 
            // images
            // 
            this.images.Images.Clear();
            this.images.Images.Add((Icon)resources.GetObject("resource"));
            this.images.Images.Add((Icon)resources.GetObject("resource1"));
            this.images.Images.Add((Icon)resources.GetObject("resource2"));
            this.images.Images.Add((Icon)resources.GetObject("resource3"));
            this.images.Images.Add((Icon)resources.GetObject("resource4"));
            this.images.Images.Add((Icon)resources.GetObject("resource5"));
            this.images.Images.Add((Icon)resources.GetObject("resource6"));
            // 
            // lblPreview
            // 
            this.lblPreview.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblPreview.Font = new Font("Nina", 10F, FontStyle.Regular);
            this.lblPreview.Location = new Point(0, 164);
            this.lblPreview.Name = "lblPreview";
            this.lblPreview.Size = new Size(176, 16);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new Size(176, 180);
            this.Controls.Add(this.lblPreview);
            this.Controls.Add(this.list);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.KeyPreview = true;
            this.Menu = this.mnu;
            this.Name = "MainForm";
            this.Text = "Mobile Registry Editor";
            this.Paint += new PaintEventHandler(this.MainForm_Paint);
            this.KeyDown += new KeyEventHandler(this.MainForm_KeyDown);
            this.Resize += new EventHandler(this.MainForm_Resize);
            this.Load += new EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
        }

    }

}
