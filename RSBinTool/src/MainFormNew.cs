/*
 * Builds the MDI main window with File, Edit and Tools menus and a toolbar, loads plugins from the
 * Plugins folder under the start-up path, and turns the loaded plugins' commands into menus, menu
 * items, buttons, labels and combo boxes. Each child window holds one file of a FileType: the
 * host's own type has no plugin and gets XmlEditorControl, other types get a control from their
 * plugin. The active child decides which Edit and plugin items are enabled and which plugin hears
 * its commands, so updateActiveCommands runs whenever the active child, the plugin set or the
 * language changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PluginInterface;

namespace RSBinTool
{
    /// <summary>
    /// The MDI main window: the host's File, Edit and Tools menus, the standard toolbar, and the
    /// commands of every loaded plugin, routed to the plugin while one of its files is active.
    /// </summary>
    public class MainFormNew : Form
    {
        #region Declarations
        private MenuStrip menuStrip1;
        private ToolStrip toolStrip1;
        private ToolStripMenuItem fileToolStripMenuItem, newToolStripMenuItem, openToolStripMenuItem, saveToolStripMenuItem,
            saveAsToolStripMenuItem, closeToolStripMenuItem, exitToolStripMenuItem;
        private ToolStripMenuItem editToolStripMenuItem, undoToolStripMenuItem, redoToolStripMenuItem, cutToolStripMenuItem,
            copyToolStripMenuItem, pasteToolStripMenuItem, selectAllToolStripMenuItem;
        private ToolStripMenuItem toolsToolStripMenuItem, pluginManagerToolStripMenuItem, languageToolStripMenuItem;
        /// <summary>
        /// Every item built from a plugin command, with the plugin that owns it in its Tag.
        /// </summary>
        private List<ToolStripItem> pluginItems = new List<ToolStripItem>();
        #endregion

        #region Properties
        /// <summary>
        /// Null when no child is open or the active MDI child is not a ChildForm.
        /// </summary>
        public ChildForm ActiveChild { get { return ActiveMdiChild as ChildForm; } }
        #endregion

        public MainFormNew()
        {
            // Registered first, so Global holds this window before plugins are loaded and any
            // child is created.
            Global.SetForm(this);
            IsMdiContainer = true;
            Size = new System.Drawing.Size(1000, 720);

            fileToolStripMenuItem = new ToolStripMenuItem();
            newToolStripMenuItem = new ToolStripMenuItem();
            // This constructor binds the click handler and shortcut; captions are filled in later
            // by updateLanguageStrings.
            openToolStripMenuItem = new ToolStripMenuItem(null, null, openToolStripMenuItem_Click, Keys.Control | Keys.O);
            saveToolStripMenuItem = new ToolStripMenuItem(null, null, saveToolStripMenuItem_Click, Keys.Control | Keys.S);
            saveAsToolStripMenuItem = new ToolStripMenuItem(null, null, saveAsToolStripMenuItem_Click);
            closeToolStripMenuItem = new ToolStripMenuItem(null, null, closeToolStripMenuItem_Click);
            exitToolStripMenuItem = new ToolStripMenuItem(null, null, exitToolStripMenuItem_Click);
            fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { newToolStripMenuItem, openToolStripMenuItem,
                saveToolStripMenuItem, saveAsToolStripMenuItem, closeToolStripMenuItem, new ToolStripSeparator(), exitToolStripMenuItem });

            editToolStripMenuItem = new ToolStripMenuItem();
            // Each Edit item carries its StandardMessage in Tag, which the shared click handler
            // and updateActiveCommands read back.
            undoToolStripMenuItem = editItem(StandardMessage.Undo, Keys.Control | Keys.Z);
            redoToolStripMenuItem = editItem(StandardMessage.Redo, Keys.Control | Keys.Y);
            cutToolStripMenuItem = editItem(StandardMessage.Cut, Keys.Control | Keys.X);
            copyToolStripMenuItem = editItem(StandardMessage.Copy, Keys.Control | Keys.C);
            pasteToolStripMenuItem = editItem(StandardMessage.Paste, Keys.Control | Keys.V);
            selectAllToolStripMenuItem = editItem(StandardMessage.SelectAll, Keys.Control | Keys.A);
            editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { undoToolStripMenuItem, redoToolStripMenuItem,
                new ToolStripSeparator(), cutToolStripMenuItem, copyToolStripMenuItem, pasteToolStripMenuItem,
                new ToolStripSeparator(), selectAllToolStripMenuItem });

            toolsToolStripMenuItem = new ToolStripMenuItem();
            // Opens the plugin manager with this window as its owner.
            pluginManagerToolStripMenuItem = new ToolStripMenuItem(null, null, delegate { Global.PluginManager.Show(this); });
            languageToolStripMenuItem = new ToolStripMenuItem();
            // One item per available language, with the one saved in the settings checked.
            foreach (string language in Global.AvailableLanguages)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(language, null, languageToolStripMenuItem_Click);
                item.Checked = language == Properties.Settings.Default.Language;
                languageToolStripMenuItem.DropDownItems.Add(item);
            }
            toolsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { pluginManagerToolStripMenuItem, languageToolStripMenuItem });

            menuStrip1 = new MenuStrip();
            menuStrip1.Items.AddRange(new ToolStripItem[] { fileToolStripMenuItem, editToolStripMenuItem, toolsToolStripMenuItem });
            toolStrip1 = new ToolStrip();
            toolStrip1.Name = "StandardToolbar";
            // Both strips dock to the top and the control added last is docked first, so adding
            // the toolbar before the menu strip puts the menu above it.
            Controls.Add(toolStrip1);
            Controls.Add(menuStrip1);
            MainMenuStrip = menuStrip1;

            // Plugins are loaded before buildCommands, which reads their load state and their
            // Commands.
            updateLanguageStrings();
            Global.PluginManager.LoadPluginsFromFolder(Path.Combine(Application.StartupPath, "Plugins"));
            buildCommands();

            // Hooked after the first build; OnFormClosed unhooks the two handlers on Global and
            // its plugin manager.
            Global.LanguageChanged += Global_LanguageChanged;
            Global.PluginManager.RefreshControls += PluginManager_RefreshControls;
            // Switching children reroutes the Edit items and plugin commands to the newly active
            // one.
            MdiChildActivate += delegate { updateActiveCommands(); };
        }

        #region Functions
        private ToolStripMenuItem editItem(StandardMessage msg, Keys keys)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(null, null, editToolStripMenuItem_Click, keys);
            item.Tag = msg;
            return item;
        }

        private void updateLanguageStrings()
        {
            Text = Global.RetreiveLangageItem(19, "RSBinTool");
            fileToolStripMenuItem.Text = Global.RetreiveLangageItem(1, "&File");
            newToolStripMenuItem.Text = Global.RetreiveLangageItem(2, "&New");
            openToolStripMenuItem.Text = Global.RetreiveLangageItem(3, "&Open...");
            saveToolStripMenuItem.Text = Global.RetreiveLangageItem(4, "&Save");
            saveAsToolStripMenuItem.Text = Global.RetreiveLangageItem(5, "Save &As...");
            closeToolStripMenuItem.Text = Global.RetreiveLangageItem(6, "&Close");
            exitToolStripMenuItem.Text = Global.RetreiveLangageItem(7, "E&xit");
            editToolStripMenuItem.Text = Global.RetreiveLangageItem(8, "&Edit");
            undoToolStripMenuItem.Text = Global.RetreiveLangageItem(9, "&Undo");
            redoToolStripMenuItem.Text = Global.RetreiveLangageItem(10, "&Redo");
            cutToolStripMenuItem.Text = Global.RetreiveLangageItem(11, "Cu&t");
            copyToolStripMenuItem.Text = Global.RetreiveLangageItem(12, "&Copy");
            pasteToolStripMenuItem.Text = Global.RetreiveLangageItem(13, "&Paste");
            selectAllToolStripMenuItem.Text = Global.RetreiveLangageItem(14, "Select &All");
            toolsToolStripMenuItem.Text = Global.RetreiveLangageItem(15, "&Tools");
            pluginManagerToolStripMenuItem.Text = Global.RetreiveLangageItem(16, "&Plugin Manager...");
            languageToolStripMenuItem.Text = Global.RetreiveLangageItem(17, "&Language");
        }

        /// <summary>
        /// The file types of the host and of the loaded plugins.
        /// </summary>
        private List<FileType> availableFileTypes()
        {
            // Types without a plugin belong to the host and are always listed; plugin types only
            // while their plugin is loaded.
            List<FileType> types = new List<FileType>();
            foreach (FileType ft in Global.FileTypes)
                if (ft.Plugin == null || Global.PluginManager.IsPluginLoaded(ft.Plugin))
                    types.Add(ft);
            return types;
        }

        /// <summary>
        /// The open filters of the available types joined with '|', and for each of its entries
        /// the type it belongs to.
        /// </summary>
        internal string GetOpenFilter(List<FileType> typeOfEntry)
        {
            StringBuilder filter = new StringBuilder();
            foreach (FileType ft in availableFileTypes())
            {
                string f = ft.Plugin == null ? ft.OpenFilter : ft.Plugin.RetrieveFileTypeOpenFilter(ft);
                // A filter holds description and pattern pairs, so its entry count is half its
                // '|'-separated parts: "XML (*.xml)|*.xml|All (*.*)|*.*" has four parts and adds
                // the type twice, keeping typeOfEntry in step with the dialog's filter entries.
                for (int i = 0; i < f.Split('|').Length / 2; i++)
                    typeOfEntry.Add(ft);
                // A '|' goes between the filters of two types but not before the first one.
                filter.Append(filter.Length > 0 ? "|" : "").Append(f);
            }
            return filter.ToString();
        }

        /// <summary>
        /// Rebuilds File > New and the plugin commands: at start, after a plugin is loaded or
        /// unloaded, and when the language changes.
        /// </summary>
        private void buildCommands()
        {
            // File > New is emptied and refilled with the available types that can create new
            // files.
            newToolStripMenuItem.DropDownItems.Clear();
            foreach (FileType ft in availableFileTypes())
            {
                if (!ft.CanCreateNew)
                    continue;
                // Each delegate captures its own copy, so every New item creates the type it
                // names.
                FileType type = ft;
                newToolStripMenuItem.DropDownItems.Add(ft.Plugin == null ? ft.NewName : ft.Plugin.RetrieveFileTypeNewName(ft),
                    null, delegate { NewFile(type); });
            }

            // Old plugin items are taken out of whatever strip or menu holds them; a plugin menu
            // is itself in pluginItems, so it leaves the menu strip with its items.
            foreach (ToolStripItem item in pluginItems)
            {
                if (item.Owner != null)
                    item.Owner.Items.Remove(item);
            }
            pluginItems.Clear();

            // Commands sharing an ItemPath go into one menu, created for the first command with
            // that path; commands with any other path get an item that is placed nowhere.
            Dictionary<string, ToolStripMenuItem> menus = new Dictionary<string, ToolStripMenuItem>();
            foreach (AvailablePlugin ap in Global.PluginManager.AvailablePlugins)
            {
                // Unloaded plugins and plugins without commands add nothing.
                if (!ap.IsLoaded || ap.Plugin.Commands == null)
                    continue;
                foreach (RSBinToolControl control in ap.Plugin.Commands)
                {
                    ToolStripItem item = createItem(control);
                    // This path targets toolStrip1, the strip named with the same string.
                    if (control.ItemPath == "StandardToolbar")
                        toolStrip1.Items.Add(item);
                    else if (control.ItemPath != null && control.ItemPath.StartsWith("StandardMenu:"))
                    {
                        ToolStripMenuItem menu;
                        if (!menus.TryGetValue(control.ItemPath, out menu))
                            menus.Add(control.ItemPath, menu = createMenu(control));
                        menu.DropDownItems.Add(item);
                    }
                }
            }
            // New items start enabled, so the enable rule is applied again for the current child.
            updateActiveCommands();
        }

        /// <summary>
        /// "StandardMenu:{group}Caption@N" gives a top-level menu "Caption" at index N.
        /// </summary>
        private ToolStripMenuItem createMenu(RSBinToolControl control)
        {
            string caption = control.ItemPath.Substring("StandardMenu:".Length);
            // For "StandardMenu:{g}Mesh@1" the prefix and the braced part are dropped, leaving
            // "Mesh@1", which becomes a menu "Mesh" at index 1; without '@' the menu is appended
            // at the end.
            if (caption.StartsWith("{"))
                caption = caption.Substring(caption.IndexOf('}') + 1);
            int index = menuStrip1.Items.Count;
            int at = caption.LastIndexOf('@');
            if (at != -1)
            {
                // The requested index is capped at the current item count, so a larger number just
                // appends.
                index = Math.Min(index, Convert.ToInt32(caption.Substring(at + 1)));
                caption = caption.Substring(0, at);
            }
            ToolStripMenuItem menu = new ToolStripMenuItem(caption);
            // Tag holds the owning plugin, so updateActiveCommands enables the menu only while one
            // of that plugin's files is active.
            menu.Tag = control.Plugin;
            // The commands on this path are gathered once, and every opening of the menu sends
            // each of them BeforeDisplay.
            List<RSBinToolControl> controls = new List<RSBinToolControl>();
            foreach (RSBinToolControl c in control.Plugin.Commands)
                if (c.ItemPath == control.ItemPath)
                    controls.Add(c);
            menu.DropDownOpening += delegate
            {
                foreach (RSBinToolControl c in controls)
                    pluginCommand(c, CommandType.BeforeDisplay);
            };
            menuStrip1.Items.Insert(index, menu);
            pluginItems.Add(menu);
            return menu;
        }

        private ToolStripItem createItem(RSBinToolControl control)
        {
            // The name returned by the plugin is used when present; the command's own Text is the
            // fallback for null or empty.
            string text = control.Plugin.RetrieveControlName(control);
            if (String.IsNullOrEmpty(text))
                text = control.Text;

            ToolStripItem item;
            if (control.IsSeparator)
                item = new ToolStripSeparator();
            else if (control.IsLabel)
                item = new ToolStripLabel(text, control.Icon);
            else if (control.IsComboBox)
            {
                // "N:item|item|..." where N is the index selected at first.
                ToolStripComboBox cb = new ToolStripComboBox();
                // The text before the first colon is the starting index: "1:Low|High" gives the
                // items "Low" and "High" with "High" selected.
                int colon = text.IndexOf(':');
                cb.Items.AddRange(text.Substring(colon + 1).Split('|'));
                cb.SelectedIndex = Convert.ToInt32(text.Substring(0, colon));
                // Both selection and typing reach the plugin only through pluginCommand's
                // active-plugin check.
                cb.SelectedIndexChanged += delegate { pluginCommand(control, CommandType.SelectedIndexChanged); };
                cb.TextUpdate += delegate { pluginCommand(control, CommandType.TextModified); };
                item = cb;
            }
            else if (control.ItemPath == "StandardToolbar")
                item = new ToolStripButton(text, control.Icon, delegate { pluginCommand(control, CommandType.Pressed); });
            else
                item = new ToolStripMenuItem(text, control.Icon, delegate { pluginCommand(control, CommandType.Pressed); });

            // Tag records the owning plugin for the enable rule, and the command keeps a reference
            // to the item built for it.
            item.Tag = control.Plugin;
            control.ToolStripItem = item;
            pluginItems.Add(item);
            return item;
        }

        /// <summary>
        /// A plugin hears its commands only while one of its own files is the active child.
        /// </summary>
        private void pluginCommand(RSBinToolControl control, CommandType command)
        {
            // Commands from a plugin whose files are not active, or with no child open, are
            // dropped.
            if (ActiveChild != null && ActiveChild.Plugin == control.Plugin)
                control.Plugin.OnCommand(control, command);
        }

        /// <summary>
        /// Hands the active control to the plugins and enables the Edit items and plugin commands
        /// that apply to it.
        /// </summary>
        private void updateActiveCommands()
        {
            ChildForm child = ActiveChild;
            Global.PluginManager.ActivePluginControl = child == null ? null : child.Control;

            // Edit items are enabled by flag test: an item is on when its StandardMessage bit is
            // among the active control's supported messages.
            StandardMessage supported = child == null ? StandardMessage.None : child.CommonControl.SupportedStandardMessages;
            foreach (ToolStripItem item in editToolStripMenuItem.DropDownItems)
                if (item.Tag is StandardMessage)
                    item.Enabled = (supported & (StandardMessage)item.Tag) != 0;

            // A plugin item is enabled only when the active child belongs to the plugin in its
            // Tag, so with no child or a host XML child every plugin item is disabled.
            foreach (ToolStripItem item in pluginItems)
                item.Enabled = child != null && child.Plugin != null && item.Tag == child.Plugin;
        }

        internal ChildForm NewFile(FileType ft)
        {
            // The host type gets XmlEditorControl; any other type gets the control its plugin
            // builds for it.
            Control control = ft.Plugin == null ? new XmlEditorControl() : ft.Plugin.GetControlForFileType(ft);
            ChildForm cf = new ChildForm(ft, control);
            // MdiParent is set before Show so the form opens inside the main window.
            cf.MdiParent = this;
            // Mono activates the next child before the closed one leaves, so the commands are
            // brought up to date once the close is over.
            cf.FormClosed += delegate { BeginInvoke(new MethodInvoker(updateActiveCommands)); };
            // Showing the child makes it the active MDI child, which runs updateActiveCommands
            // through MdiChildActivate.
            cf.Show();
            return cf;
        }

        internal ChildForm OpenFile(FileType ft, string fileName)
        {
            // The child is shown empty first, then loads the file, and its language-dependent
            // captions are refreshed after the load.
            ChildForm cf = NewFile(ft);
            cf.CommonControl.CommandOpen(fileName);
            cf.CommonControl.UpdateLanguageStrings();
            return cf;
        }

        /// <summary>
        /// Saves under the file's own name, or asks for one when the control cannot.
        /// </summary>
        internal bool Save(ChildForm cf)
        {
            // A control that cannot save reports failure without offering Save As.
            if (!cf.CommonControl.CanSave)
                return false;
            // When CommandSave returns false, for example an XML document that has no file name
            // yet, the Save As dialog is offered instead.
            return cf.CommonControl.CommandSave() || SaveAs(cf);
        }

        internal bool SaveAs(ChildForm cf)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            // The host type keeps its SaveFilter on the FileType; a plugin type asks its plugin.
            sfd.Filter = cf.Plugin == null ? cf.FileType.SaveFilter : cf.Plugin.RetrieveFileTypeSaveFilter(cf.FileType);
            if (sfd.ShowDialog(this) != DialogResult.OK)
                return false;
            // True here means a name was chosen and handed to the control; CommandSaveAs gives no
            // result back.
            cf.CommonControl.CommandSaveAs(sfd.FileName);
            return true;
        }
        #endregion

        #region Events
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // GetOpenFilter fills typeOfEntry alongside the filter text, one entry per filter
            // entry.
            List<FileType> typeOfEntry = new List<FileType>();
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = GetOpenFilter(typeOfEntry);
            // FilterIndex counts from 1, so the chosen filter entry n maps to typeOfEntry[n - 1].
            if (ofd.ShowDialog(this) == DialogResult.OK)
                OpenFile(typeOfEntry[ofd.FilterIndex - 1], ofd.FileName);
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ActiveChild != null)
                Save(ActiveChild);
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ActiveChild != null)
                SaveAs(ActiveChild);
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Close goes through ChildForm.OnFormClosing, so the control can still refuse.
            if (ActiveChild != null)
                ActiveChild.Close();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void editToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The support check repeats updateActiveCommands' rule, so a message reaches the
            // control only if it declares support for it.
            StandardMessage msg = (StandardMessage)((ToolStripItem)sender).Tag;
            if (ActiveChild != null && (ActiveChild.CommonControl.SupportedStandardMessages & msg) != 0)
                ActiveChild.CommonControl.StandardMessage(msg);
        }

        private void languageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem picked = (ToolStripMenuItem)sender;
            // The item's Text is the language name; it is loaded, saved as the setting, and
            // becomes the only checked item.
            Global.LoadLanguage(picked.Text);
            Properties.Settings.Default.Language = picked.Text;
            Properties.Settings.Default.Save();
            foreach (ToolStripMenuItem item in languageToolStripMenuItem.DropDownItems)
                item.Checked = item == picked;
        }

        private void Global_LanguageChanged(object sender, EventArgs e)
        {
            // buildCommands runs again because the File > New names and plugin command names are
            // fetched anew from the types and plugins.
            updateLanguageStrings();
            buildCommands();
            foreach (Form child in MdiChildren)
                ((ChildForm)child).CommonControl.UpdateLanguageStrings();
        }

        private void PluginManager_RefreshControls(object sender, EventArgs e)
        {
            // A plugin load or unload changes which types and commands exist, so everything built
            // from plugins is rebuilt.
            buildCommands();
        }

        /// <summary>
        /// Every child is asked to close once: the framework asks each one first, and a refusal there
        /// arrives as e.Cancel; else each is closed here. One that stays open stops the exit.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A child that already refused during the framework's round stops the exit before any
            // child is closed here.
            if (e.Cancel)
                return;
            foreach (Form child in MdiChildren)
            {
                child.Close();
                // A child whose close was canceled is not disposed, so the exit is canceled and
                // the remaining children stay open.
                if (!child.IsDisposed)
                {
                    e.Cancel = true;
                    return;
                }
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The handlers are removed before the file manager closes its remaining files and the
            // settings are written.
            Global.LanguageChanged -= Global_LanguageChanged;
            Global.PluginManager.RefreshControls -= PluginManager_RefreshControls;
            Global.FileManager.CloseAllFiles();
            Properties.Settings.Default.Save();
            base.OnFormClosed(e);
        }
        #endregion
    }
}
