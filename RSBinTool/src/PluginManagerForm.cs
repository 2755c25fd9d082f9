/*
 * Shows a checklist of the plugins the plugin manager found, with name, version, author,
 * description and file name, and turns each check change into a load or an unload. An unload goes
 * ahead only when IsPluginSafeToUnload agrees and the plugin's own Unload does not cancel; a
 * refused change is undone by restoring the check. After a change that takes effect, the load
 * choices are saved and the plugin manager's RefreshCommands is called.
 */
using System;
using System.Windows.Forms;
using PluginInterface;

namespace RSBinTool
{
    /// <summary>
    /// Lists the plugins found at start; checking one loads it, unchecking unloads it when none of
    /// its files is open and the plugin agrees. The choice is kept for the next start.
    /// </summary>
    public class PluginManagerForm : Form
    {
        #region Declarations
        private ListView listView1;
        private Button btnClose;
        /// <summary>
        /// True while the rows are added, so setting Checked from IsLoaded does not load or unload
        /// anything.
        /// </summary>
        private bool filling;
        #endregion

        public PluginManagerForm()
        {
            listView1 = new ListView();
            listView1.Dock = DockStyle.Fill;
            listView1.View = View.Details;
            listView1.CheckBoxes = true;
            listView1.FullRowSelect = true;
            listView1.Columns.Add(Global.RetreiveLangageItem(22, "Name"), 140);
            listView1.Columns.Add(Global.RetreiveLangageItem(23, "Version"), 70);
            listView1.Columns.Add(Global.RetreiveLangageItem(24, "Author"), 130);
            listView1.Columns.Add(Global.RetreiveLangageItem(25, "Description"), 300);
            listView1.Columns.Add(Global.RetreiveLangageItem(26, "File"), 120);
            listView1.ItemCheck += listView1_ItemCheck;

            btnClose = new Button();
            btnClose.Text = Global.RetreiveLangageItem(27, "Close");
            btnClose.Dock = DockStyle.Bottom;
            btnClose.Click += delegate { Close(); };

            Text = Global.RetreiveLangageItem(21, "Plugin Manager");
            Size = new System.Drawing.Size(800, 300);
            ShowInTaskbar = false;
            CancelButton = btnClose;
            Controls.Add(listView1);
            Controls.Add(btnClose);

            filling = true;
            foreach (AvailablePlugin ap in Global.PluginManager.AvailablePlugins)
            {
                ListViewItem item = new ListViewItem(new string[] { ap.Plugin.Name, ap.Plugin.Version.ToString(), ap.Plugin.Author,
                    ap.Plugin.Description, System.IO.Path.GetFileName(ap.Path) });
                item.Checked = ap.IsLoaded;
                // Tag keeps the AvailablePlugin, so the check handler finds it from the row index.
                item.Tag = ap;
                listView1.Items.Add(item);
            }
            filling = false;
        }

        #region Events
        private void listView1_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (filling)
                return;
            AvailablePlugin ap = (AvailablePlugin)listView1.Items[e.Index].Tag;
            if (e.NewValue == CheckState.Unchecked && ap.IsLoaded)
            {
                if (!Global.PluginManager.IsPluginSafeToUnload(ap.Plugin))
                {
                    MessageBox.Show(this, Global.RetreiveLangageItem(28, "Close the files this plugin has open before unloading it."), Text);
                    // ItemCheck fires before the change lands, so putting NewValue back to
                    // CurrentValue leaves the box as it was.
                    e.NewValue = e.CurrentValue;
                    return;
                }
                CancelUnloadArgs cancel = new CancelUnloadArgs();
                ap.Plugin.Unload(cancel);
                // The plugin may refuse and give a Reason, which is shown to the user and keeps
                // the plugin loaded.
                if (cancel.Cancel)
                {
                    MessageBox.Show(this, cancel.Reason, Text);
                    e.NewValue = e.CurrentValue;
                    return;
                }
                ap.IsLoaded = false;
            }
            else if (e.NewValue == CheckState.Checked && !ap.IsLoaded)
            {
                ap.Plugin.Load(Global.PluginManager);
                ap.IsLoaded = true;
            }
            else
                return;

            // Reached only after a real load or unload; a check that already matches IsLoaded
            // returns above without saving or refreshing.
            Global.PluginManager.SaveSettings();
            Global.PluginManager.RefreshCommands();
        }
        #endregion
    }
}
