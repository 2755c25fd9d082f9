/*
 * Drives the host program in-process. Each test starts the main form through TestFiles.StartHost,
 * works its menus, toolbar and child forms, and closes it in finally so the next test in the Host
 * collection starts clean. The tests cover plugin loading and unloading, and the New, Open, Save
 * and Close commands the main form hands to each child's ICommonControl. They also check how Edit
 * and plugin commands follow the active child, language switching, and the stream tables the host
 * API shares. Dialogs are answered ahead of time through TestFiles.Answer, and tests that change
 * saved settings restore them before returning.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PluginInterface;
using RSBinTool;
using SerzTools;
using Global = RSBinTool.Global;
using Xunit;

namespace Tests
{
    /// <summary> The host program, as Program.Main starts it. </summary>
    [Collection("Host")]
    public class HostTests
    {
        private static string Texture()
        {
            // One texture named red with a single 8 by 8 DXT1 level, 0xF800 being pure red in
            // 5:6:5.
            return TestFiles.TextureFile(TestFiles.Tex("red", "HC_IMAGE_FORMAT_COMPRESSED", new[] { 8 }, s => TestFiles.Dxt1(s, 0xF800)));
        }

        private static FileType Type(string extension)
        {
            // First throws when no registered file type has the extension, so asking for TgPcDx
            // fails at once while the plugin is unloaded.
            return Global.FileTypes.First(ft => ft.NewFileExtension == extension);
        }

        private static ToolStripItem Item(MainFormNew main, string path)
        {
            ToolStripItem item = null;
            // Each '>'-separated text must match an item exactly, mnemonic ampersands included.
            // The first is matched against the top-level menu, each later one in the previous
            // item's drop-down, and First throws on a missing item.
            foreach (string text in path.Split('>'))
            {
                ToolStripItemCollection items = item == null ? main.MainMenuStrip.Items : ((ToolStripMenuItem)item).DropDownItems;
                item = items.Cast<ToolStripItem>().First(i => i.Text == text);
            }
            return item;
        }

        private static ToolStrip Toolbar(MainFormNew main)
        {
            return main.Controls.OfType<ToolStrip>().First(t => t.Name == "StandardToolbar");
        }

        private static T Find<T>(Control parent) where T : Control
        {
            // Depth first: each child is tested before its own descendants, and the earliest match
            // in Controls order wins when several controls share the type.
            foreach (Control c in parent.Controls)
            {
                T found = c as T ?? Find<T>(c);
                if (found != null)
                    return found;
            }
            // null when no control in the tree has the type.
            return null;
        }

        [Fact]
        public void StartLoadsLanguagesPluginsAndTheirCommands()
        {
            MainFormNew main = TestFiles.StartHost();
            try
            {
                Assert.Same(main, Global.MainForm);
                // Only the English language file is present when the host starts here.
                Assert.Equal(new[] { "English" }, Global.AvailableLanguages);
                AvailablePlugin ap = Global.PluginManager.AvailablePlugins.Single();
                Assert.True(ap.IsLoaded);
                Assert.Equal("DDS Tool", ap.Plugin.Name);
                // XML comes first, then the texture type the plugin adds; unloading the plugin
                // removes the latter.
                Assert.Equal(new[] { "xml", "TgPcDx" }, Global.FileTypes.Select(ft => ft.NewFileExtension));

                // The plugin's menu takes index 3, after the host's three menus.
                Assert.Equal("&DDSTool", main.MainMenuStrip.Items[3].Text);
                Assert.Equal(new[] { "&Export DDS Data", "&Import DDS Data" },
                    ((ToolStripMenuItem)main.MainMenuStrip.Items[3]).DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                ToolStripComboBox zoom = Toolbar(main).Items.OfType<ToolStripComboBox>().Single();
                Assert.Equal("100%", zoom.SelectedItem);
                Assert.Equal(7, zoom.Items.Count);
                Assert.Contains(Toolbar(main).Items.OfType<ToolStripLabel>(), l => l.Text == "Zoom:");
                // no texture open: the plugin's commands are off
                Assert.False(main.MainMenuStrip.Items[3].Enabled);
                Assert.False(zoom.Enabled);
                // The toolbar shows the plugin's own fifth command item, not a copy of it.
                Assert.Same(zoom, ((PluginMain)ap.Plugin).Commands[4].ToolStripItem);
            }
            finally { main.Close(); }
        }

        [Fact]
        public void NewOpenSaveAndCloseGoThroughTheFileTypesControls()
        {
            MainFormNew main = TestFiles.StartHost();
            try
            {
                ToolStripMenuItem newMenu = (ToolStripMenuItem)Item(main, "&File>&New");
                // New offers only the XML type; the texture type has no New entry.
                Assert.Equal(new[] { "Serz Compatible XML File" }, newMenu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                newMenu.DropDownItems[0].PerformClick();
                ChildForm xml = main.ActiveChild;
                Assert.IsType<XmlEditorControl>(xml.Control);
                Assert.Equal("Untitled", xml.Text);
                // A new file has no path yet, so Save has nowhere to write and returns false.
                Assert.False(xml.CommonControl.CommandSave());

                Find<RichTextBox>(xml).Text = "<a>1</a>";
                // An edit marks the title with a trailing asterisk.
                Assert.Equal("Untitled*", xml.Text);
                string path = TestFiles.Temp(".xml");
                xml.CommonControl.CommandSaveAs(path);
                // Save As titles the child with its file name and clears the mark.
                Assert.Equal(Path.GetFileName(path), xml.Text);
                Find<RichTextBox>(xml).Text = "<a>2</a>";
                // Save now writes to the path Save As set.
                Assert.True(main.Save(xml));
                Assert.Equal("<a>2</a>", File.ReadAllText(path));
                xml.Close();
                Assert.True(xml.IsDisposed);

                System.Collections.Generic.List<FileType> typeOfEntry = new System.Collections.Generic.List<FileType>();
                // The list is filled in the order of the filter entries, so the nth filter pair
                // matches the nth FileType.
                Assert.Equal("XML File (*.xml)|*.xml|RS Texture File (*.TgPcDx)|*.TgPcDx", main.GetOpenFilter(typeOfEntry));
                Assert.Equal(new[] { Type("xml"), Type("TgPcDx") }, typeOfEntry);

                ChildForm reopened = main.OpenFile(typeOfEntry[0], path);
                Assert.Equal("<a>2</a>", Find<RichTextBox>(reopened).Text);
                ChildForm tex = main.OpenFile(typeOfEntry[1], Texture());
                Assert.IsType<DDSToolControl>(tex.Control);
                Assert.StartsWith("DDSTool - rsbt_", tex.Text);
                // A root node holds the textures, numbered from 1.
                Assert.Equal("Texture 1: red", Find<TreeView>(tex).Nodes[0].Nodes[0].Text);
                Assert.Same(tex.Control, Global.PluginManager.ActivePluginControl);
                Assert.Same(tex, Global.PluginManager.GetOwnerAvailablePlugin(tex).CurrentComponents.Single());
                // A plugin that still owns an open child may not be unloaded.
                Assert.False(Global.PluginManager.IsPluginSafeToUnload(tex.Plugin));

                // Exit closes every child and then every file
                main.Close();
                Assert.True(tex.IsDisposed && reopened.IsDisposed);
                Assert.Empty(Global.FileManager.SerzFiles);
                // Only after its children are gone may the plugin be unloaded.
                Assert.True(Global.PluginManager.IsPluginSafeToUnload(tex.Plugin));
            }
            finally { main.Close(); }
        }

        /// <summary> A control whose file refuses to close, as one whose user picks Cancel. </summary>
        private class RefusingControl : XmlEditorControl, ICommonControl
        {
            /// <summary>
            /// While true, every close request is cancelled.
            /// </summary>
            public bool Refuse = true;
            public int Asked;
            /// <summary>
            /// The explicit re-implementation replaces XmlEditorControl's CommandClose for calls
            /// made through ICommonControl, which is how the host asks, as Asked shows.
            /// </summary>
            void ICommonControl.CommandClose(CancelEventArgs ce) { Asked++; ce.Cancel = Refuse; }
        }

        [Fact]
        public void ACancelledCloseKeepsTheChildAndStopsExit()
        {
            MainFormNew main = TestFiles.StartHost();
            RefusingControl control = new RefusingControl();
            // The child is built by hand around the refusing control and shown inside the main
            // form.
            ChildForm cf = new ChildForm(Type("xml"), control);
            cf.MdiParent = main;
            cf.Show();

            // File>Close asks the active child's control once, and its refusal keeps the child.
            Item(main, "&File>&Close").PerformClick();
            Assert.False(cf.IsDisposed);
            Assert.Equal(1, control.Asked);
            // Closing the main form asks again, and one refusal stops the whole exit with the form
            // left open.
            main.Close();
            Assert.Equal(2, control.Asked);
            Assert.False(main.IsDisposed);
            Assert.False(cf.IsDisposed);

            control.Refuse = false;
            // With the refusal lifted, the same close goes through.
            main.Close();
            Assert.True(main.IsDisposed);
        }

        [Fact]
        public void AFileThatFailsToOpenIsLetGoAndHasNothingToSave()
        {
            MainFormNew main = TestFiles.StartHost();
            try
            {
                // A document with a wrong magic number, which the loader cannot read.
                string bad = new SerzWriter(0x12345678).Open("Doc").Close("Doc").Save(".TgPcDx");
                // Cancel answers the dialog the failed open brings up.
                TestFiles.Answer(f => DialogResult.Cancel);
                // OpenFile still returns a child for the failed file.
                ChildForm tex = main.OpenFile(Type("TgPcDx"), bad);

                // Opening the file with no sharing succeeds only if the host holds no handle on
                // it.
                new FileStream(bad, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
                // With nothing loaded there is nothing to save.
                Assert.False(tex.CommonControl.CommandSave());
            }
            finally { main.Close(); }
        }

        [Fact]
        public void ARenameAsksToBeSavedAndAFailedSaveKeepsTheTextureOpen()
        {
            MainFormNew main = TestFiles.StartHost();
            try
            {
                string path = Texture();
                ChildForm tex = main.OpenFile(Type("TgPcDx"), path);
                // The name dialog is answered with blue and OK.
                TestFiles.Answer(f => { ((InputNameDialog)f).InputName = "blue"; return DialogResult.OK; });
                // Clicking the child's first button brings up the name dialog answered above;
                // afterwards the title carries the unsaved mark.
                Find<Button>(tex).PerformClick();
                Assert.EndsWith("*", tex.Text);

                // a folder where the file was: Yes to saving, then Cancel to the failed save
                File.Delete(path);
                // A directory at the file's path makes the save fail.
                Directory.CreateDirectory(path);
                TestFiles.Answer(f => DialogResult.Yes, f => DialogResult.Cancel);
                // The failed save refuses the close, so the child stays open and still marked.
                tex.Close();
                Assert.False(tex.IsDisposed);
                Assert.EndsWith("*", tex.Text);

                // the host closes the file, as Exit does with the other children still to ask
                Directory.Delete(path);
                TestFiles.Answer(f => DialogResult.Yes);
                // Calling CommandClose directly with fresh CancelEventArgs goes through the same
                // save prompt; Yes now saves, and a fresh read of the file shows the new name.
                tex.CommonControl.CommandClose(new CancelEventArgs());
                Assert.Equal("blue", new DDSLoader(TestFiles.Read(path)).Textures[0].Name);
                // After the close the child's button is disabled.
                Assert.False(Find<Button>(tex).Enabled);
            }
            finally { main.Close(); }
        }

        [Fact]
        public void EditCommandsFollowTheActiveControl()
        {
            MainFormNew main = TestFiles.StartHost();
            try
            {
                ChildForm xml = main.NewFile(Type("xml"));
                RichTextBox box = Find<RichTextBox>(xml);
                box.Text = "hello";
                xml.CommonControl.CommandSaveAs(TestFiles.Temp(".xml"));
                // With the text editor active, every Edit item is enabled.
                Assert.All(((ToolStripMenuItem)Item(main, "&Edit")).DropDownItems.OfType<ToolStripMenuItem>(), i => Assert.True(i.Enabled));
                Item(main, "&Edit>Select &All").PerformClick();
                // Select All selects the five characters of hello.
                Assert.Equal(5, box.SelectionLength);

                main.OpenFile(Type("TgPcDx"), Texture());
                // With the texture child active, every Edit item is off and the plugin menu is on.
                Assert.All(((ToolStripMenuItem)Item(main, "&Edit")).DropDownItems.OfType<ToolStripMenuItem>(), i => Assert.False(i.Enabled));
                Assert.True(main.MainMenuStrip.Items[3].Enabled);
                // Clicking the disabled Select All must not throw while a texture child is active.
                Item(main, "&Edit>Select &All").PerformClick();
            }
            finally { main.Close(); }
        }

        [Fact]
        public void PluginCommandsReachOnlyThePluginOfTheActiveChild()
        {
            MainFormNew main = TestFiles.StartHost();
            try
            {
                ChildForm tex = main.OpenFile(Type("TgPcDx"), Texture());
                DDSViewer viewer = Find<DDSViewer>(tex);
                ToolStripComboBox zoom = Toolbar(main).Items.OfType<ToolStripComboBox>().Single();
                // At 100% the viewer is the texture's 8 pixels wide; the last of the seven zoom
                // entries doubles it to 16.
                Assert.Equal(8, viewer.Width);
                zoom.SelectedIndex = 6;
                Assert.Equal(16, viewer.Width);

                // with the XML editor active the texture plugin hears nothing
                main.NewFile(Type("xml"));
                // Once the new XML child is active, the active plugin control is no longer the
                // texture control.
                Assert.Null(Global.PluginManager.ActivePluginControl as DDSToolControl);
                // The combo box is forced on so an entry can still be picked; the viewer must keep
                // its width of 16.
                zoom.Enabled = true;
                zoom.SelectedIndex = 0;
                Assert.Equal(16, viewer.Width);
                Assert.False(main.MainMenuStrip.Items[3].Enabled);
            }
            finally { main.Close(); }
        }

        [Fact]
        public void PluginManagerUnloadsLoadsAndRemembersForTheNextStart()
        {
            MainFormNew main = TestFiles.StartHost();
            try
            {
                AvailablePlugin ap = Global.PluginManager.AvailablePlugins.Single();
                PluginManagerForm form = new PluginManagerForm();
                ListView list = Find<ListView>(form);
                // A row lists a plugin's name, version, author, description and file name.
                Assert.Equal(new[] { "DDS Tool", "0.9.0.0", "Jane Doe (Example)", "Allows manipulation of Rail Simulator texture files", "DDSTool.dll" },
                    list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));

                // Unchecking the row unloads the plugin at once and records its file name in
                // DoNotLoadPlugins.
                list.Items[0].Checked = false;
                Assert.False(ap.IsLoaded);
                Assert.Equal("DDSTool.dll", RSBinTool.Properties.Settings.Default.DoNotLoadPlugins);
                // Its menu, its toolbar items and its file type go with it.
                Assert.Equal(3, main.MainMenuStrip.Items.Count);
                Assert.Empty(Toolbar(main).Items);
                Assert.Equal("XML File (*.xml)|*.xml", main.GetOpenFilter(new System.Collections.Generic.List<FileType>()));
                main.Close();

                // the next start lists it and leaves it unloaded
                main = TestFiles.StartHost();
                ap = Global.PluginManager.AvailablePlugins.Single();
                Assert.False(ap.IsLoaded);
                Assert.Equal(3, main.MainMenuStrip.Items.Count);

                // A new manager form shows the current state; checking the row loads the plugin
                // again and empties the setting.
                Find<ListView>(new PluginManagerForm()).Items[0].Checked = true;
                Assert.True(ap.IsLoaded);
                Assert.Equal("", RSBinTool.Properties.Settings.Default.DoNotLoadPlugins);
                Assert.Equal("&DDSTool", main.MainMenuStrip.Items[3].Text);
            }
            finally
            {
                // The setting outlives the form, as the restart shows, so it is emptied here for
                // later tests to start with the plugin loaded.
                RSBinTool.Properties.Settings.Default.DoNotLoadPlugins = "";
                main.Close();
            }
        }

        [Fact]
        public void PickingALanguageReloadsEveryText()
        {
            // The language file is written before the host starts, so the start lists it.
            string second = Path.Combine(Application.StartupPath, "Languages", "Second.xml");
            // It defines only keys 1, 77 and 93, which the assertions below match to the File
            // menu, the plugin's export item and the texture tree's root node.
            File.WriteAllText(second, "<?xml version=\"1.0\"?>\n<language name=\"Second\">\n  <string key=\"1\">Fichier</string>\n"
                + "  <string key=\"77\">Exporter</string>\n  <string key=\"93\">Cartes</string>\n</language>\n");
            MainFormNew main = TestFiles.StartHost();
            try
            {
                Assert.Equal(new[] { "English", "Second" }, Global.AvailableLanguages.OrderBy(l => l));
                ChildForm tex = main.OpenFile(Type("TgPcDx"), Texture());

                ((ToolStripMenuItem)Item(main, "&Tools>&Language")).DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Second").PerformClick();
                // Picking a language stores it in the settings.
                Assert.Equal("Second", RSBinTool.Properties.Settings.Default.Language);
                Assert.Equal("Fichier", main.MainMenuStrip.Items[0].Text);
                // Keys the language does not define keep their English text.
                Assert.Equal("&Edit", main.MainMenuStrip.Items[1].Text);
                Assert.Equal("Exporter", ((ToolStripMenuItem)main.MainMenuStrip.Items[3]).DropDownItems[0].Text);
                Assert.Equal("Cartes", Find<TreeView>(tex).Nodes[0].Text);
                // RetreiveLangageItem gives the current language's string for a key, or the given
                // default when the key is missing, as 78 is.
                Assert.Equal("Exporter", PluginMain.RetreiveLangageItem(77, "&Export DDS Data"));
                Assert.Equal("&Import DDS Data", PluginMain.RetreiveLangageItem(78, "&Import DDS Data"));

                ((ToolStripMenuItem)Item(main, "&Tools>&Language")).DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "English").PerformClick();
                Assert.Equal("&File", main.MainMenuStrip.Items[0].Text);
                Assert.Equal("Maps", Find<TreeView>(tex).Nodes[0].Text);
                Assert.Equal("&Export DDS Data", ((ToolStripMenuItem)main.MainMenuStrip.Items[3]).DropDownItems[0].Text);
            }
            finally
            {
                // The setting, the extra language file and the global strings are all reset so
                // later tests see English.
                RSBinTool.Properties.Settings.Default.Language = "English";
                main.Close();
                File.Delete(second);
                Global.LoadLanguage("English");
            }
        }

        [Fact]
        public void HostApiSharesStreamsByIndexAndKeepsLaterIndexesValid()
        {
            // No main form is started here, so there is no active plugin control at the end.
            Global.InitializeSettings();
            IPluginHost host = Global.PluginManager;
            string a = TestFiles.Temp(".bin"), b = TestFiles.Temp(".bin");
            File.WriteAllText(a, "a");
            File.WriteAllText(b, "b");

            int first = host.OpenFileStream(a, FileMode.Open, FileAccess.Read);
            int second = host.OpenFileStream(b, FileMode.Open, FileAccess.Read);
            // Indexes are handed out from 0 in opening order.
            Assert.Equal(new[] { 0, 1 }, new[] { first, second });
            // Closing the first keeps its slot, so the list still counts two and the second index
            // still names b's stream.
            host.CloseFileStream(first);
            Assert.Equal(2, host.FileStreams.Count);
            Assert.Equal(b, host.FileStreams[second].Name);
            // Once the last open stream closes, the list is empty again.
            host.CloseFileStream(second);
            Assert.Empty(host.FileStreams);

            // SerzData streams follow the same scheme, and the loader reads straight from the
            // shared SerzData.
            int serz = host.OpenSerzDataStream(Texture(), FileMode.Open, FileAccess.Read);
            Assert.Equal("red", new DDSLoader(host.SerzDataStreams[serz]).Textures[0].Name);
            host.CloseSerzDataStream(serz);
            Assert.Empty(host.SerzDataStreams);

            Assert.Equal(new Version(0, 9, 0, 0), host.GetProgramVersion());
            Assert.Same(Global.LanguageStrings, host.LanguageStrings);
            Assert.Null(host.ActivePluginControl);
        }
    }
}
