/*
 * Loads a texture file through the plugin host and shows it in a tree of textures, mipmaps and
 * alpha channels beside a DDS viewer. Opening builds a DDSLoader over the host's stream and fills
 * the tree. Selecting a tree node loads the matching image into the viewer and fills currentMap
 * and the properties label; the rename button then edits that map's parent texture. Import and
 * rename set the modified flag and append "*" to the title, and save, save as, or "No" on close
 * clear them. Every command except open, save and save as does nothing until a file is open, and
 * close undoes what open set up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using SerzTools;
using SerzTools.SerzStream;
using PluginInterface;

namespace SerzTools
{
    public partial class DDSToolControl : UserControl, PluginInterface.ICommonControl
    {
        // current open stream
        private SerzData currentOpenFile = null;
        /// <summary>
        /// Index returned by the host's OpenSerzDataStream; it selects the stream from
        /// SerzDataStreams and is handed back to CloseSerzDataStream.
        /// </summary>
        private int currentOpenFileIndex = 0;
        /// <summary>
        /// Built from the open stream; the order of its Textures array gives the 1-based numbers in
        /// tree labels and the index used by export, import and the rename container update.
        /// </summary>
        private DDSLoader ddsl = null;
        /// <summary>
        /// Set by import and rename; cleared by a successful save or save as, or by answering No on
        /// close. CommandClose and PropertyIsModified read it.
        /// </summary>
        private bool modified = false;

        /// <summary>
        /// Holds the "(Open a TgPcDx file)" placeholder while a file is open, so CommandClose can
        /// put it back. It is non-null only between a successful open and the next close.
        /// </summary>
        private TreeNode defaultTreeNode;
        private string currentOpenFileName;

        /// <summary>
        /// Mipmap whose details fill label1. Set by loadMipMapDetails and cleared when a node
        /// without a mipmap is selected or on close. Rename edits its ParentTexture.
        /// </summary>
        private DDSMipMap currentMap = null;

        public bool CanSave
        {
            get { return true; }
        }

        private void commandInit()
        {
            modified = false;
        }

        /// <summary>
        /// On success the title and currentOpenFileName are set. On failure the tree and fields
        /// stay as they were.
        /// </summary>
        public void CommandOpen(string fileName)
        {
            if (loadImageDefaults(fileName))
            {
                // After loading, Nodes[0].Nodes[0] is the first texture node. Selecting it raises
                // AfterSelect, and commandTreeNodeSelected then shows that texture's first mipmap.
                treeView1.SelectedNode = treeView1.Nodes[0].Nodes[0];

                this.Text = "DDSTool - " + Path.GetFileName(fileName);
                currentOpenFileName = fileName;
            }

            enableControls();
        }


        /// <summary>
        /// Decides by node shape. A node tagged DDSMipMap shows that mipmap. An untagged alpha
        /// node, whose parent is tagged DDSMipMap, shows the parent's alpha channel. A texture node
        /// shows its first mipmap. Anything else, such as the root, clears the details. The
        /// viewer's size is unlocked while the image is cleared and replaced, then locked again.
        /// </summary>
        private void commandTreeNodeSelected(TreeNode treeNode)
        {
            if (currentOpenFile != null)
            {
                ddsViewer1.LockedSize = false;
                ddsViewer1.ClearImage();

                if (treeNode.Tag is DDSMipMap)
                    commandLoadMipMap((DDSMipMap)treeNode.Tag);
                else if (treeNode.Parent != null && treeNode.Parent.Tag is DDSMipMap)
                    commandLoadMipMapAlpha((DDSMipMap)treeNode.Parent.Tag);
                else if (treeNode.Parent != null && treeNode.Nodes.Count > 0 && treeNode.Nodes[0].Tag is DDSMipMap)
                    commandLoadMipMap((DDSMipMap)treeNode.Nodes[0].Tag);
                else
                {
                    // No mipmap is in view, so renaming is disabled and currentMap no longer
                    // points at a stale map.
                    button1.Enabled = false;
                    label1.Text = "";
                    currentMap = null;
                }

                ddsViewer1.LockedSize = true;
            }
        }

        /// <summary>
        /// Fills the details from the parent mipmap, then shows only its alpha channel from
        /// ddsl.GetImageAlpha.
        /// </summary>
        private void commandLoadMipMapAlpha(DDSMipMap mipmap)
        {
            if (mipmap == null)
                MessageBox.Show("Shouldn't see this... oh well!");

            loadMipMapDetails(mipmap);

            // When mipmap is null, the selected node's parent Tag is used in its place.
            ByteBitmap alphaChannel = ddsl.GetImageAlpha(mipmap == null ? (DDSMipMap)treeView1.SelectedNode.Parent.Tag : mipmap);

            ddsViewer1.LoadImage(alphaChannel);
            ddsViewer1.LockedSize = true;

        }

        /// <summary>
        /// Fills the details, then loads the image from ddsl.GetImage into the viewer and locks its
        /// size.
        /// </summary>
        private void commandLoadMipMap(DDSMipMap mipmap)
        {
            if (mipmap == null)
                MessageBox.Show("Shouldn't see this... oh well!");

            loadMipMapDetails(mipmap);

            ByteBitmap b = ddsl.GetImage(mipmap, false);

            ddsViewer1.LoadImage(b);
            ddsViewer1.LockedSize = true;
        }

        /// <summary>
        /// Retranslates the properties box, using items 95 and 94 with the current text as
        /// fallback. label1 is rebuilt only while a mipmap is selected. Its format table matches
        /// loadMipMapDetails, so a change to one needs the same change in the other.
        /// </summary>
        private void replacePropertiesTextLanguage()
        {
            button1.Text = PluginMain.RetreiveLangageItem(95, button1.Text);
            groupBox1.Text = PluginMain.RetreiveLangageItem(94, groupBox1.Text);

            if(currentMap != null)
            {
           		string compression = "";
             	string format = "";

             	// DXT1 for the compressed format, DXT3 for compressed with explicit alpha, and
             	// None for both 32bpp formats. Any other value shows "Error".
             	switch (currentMap.Format)
                {
                    case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED:
                        compression = "DXT1";
                        format = "RGB - DXT1";
                        break;
                    case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED_EXPL_ALPHA:
                        compression = "DXT3";
                        format = "ARGB - DXT3";
                        break;
                    case DDSFormat.HC_IMAGE_FORMAT_COL888:
                        compression = "None";
                        format = "32bpp RGB";
                        break;
                    case DDSFormat.HC_IMAGE_FORMAT_COLA8888:
                        compression = "None";
                        format = "32bpp ARGB";
                        break;
                    default:
                        compression = "Error";
                        format = "Error";
                        break;
                }

	            label1.Text = String.Format(PluginMain.RetreiveLangageItem(97, label1.Text), compression, format);

	        }
       	}

        /// <summary>
        /// Records the mipmap as currentMap and enables renaming, so any mipmap or alpha node makes
        /// rename available. For example, an HC_IMAGE_FORMAT_COMPRESSED_EXPL_ALPHA map with the
        /// default template gives "Compression: DXT3" and, on the next line, "Format: ARGB - DXT3".
        /// </summary>
        private void loadMipMapDetails(DDSMipMap mipmap)
        {
            currentMap = mipmap;
            button1.Enabled = true;

            string compression = "";
            string format = "";

            switch (mipmap.Format)
            {
                case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED:
                    compression = "DXT1";
                    format = "RGB - DXT1";
                    break;
                case DDSFormat.HC_IMAGE_FORMAT_COMPRESSED_EXPL_ALPHA:
                    compression = "DXT3";
                    format = "ARGB - DXT3";
                    break;
                case DDSFormat.HC_IMAGE_FORMAT_COL888:
                    compression = "None";
                    format = "32bpp RGB";
                    break;
                case DDSFormat.HC_IMAGE_FORMAT_COLA8888:
                    compression = "None";
                    format = "32bpp ARGB";
                    break;
                default:
                    compression = "Error";
                    format = "Error";
                    break;
            }

            // The localized item 97 must keep the {0} compression and {1} format placeholders.
            // String.Format fills them with compression and format.
            label1.Text = String.Format(PluginMain.RetreiveLangageItem(97, "Compression: {0}" + Environment.NewLine + "Format: {1}"), compression, format);



        }

        /// <summary>
        /// Asks the host to open the file for reading, then builds a three-level tree under the
        /// root. Each texture node is tagged with its Texture. Each mipmap node is tagged with its
        /// DDSMipMap. A mipmap with HasAlpha also gets an untagged "Alpha Channel" child. Returns
        /// true once the tree is built.
        /// </summary>
        private bool loadImageDefaults(string fileName)
        {
            int index = PluginMain.GlobalHost.OpenSerzDataStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            // -1 means the host could not open the file. Returning false leaves every field and
            // the tree untouched.
            if (index == -1) return false;

            // An already open file only produces a message; loading continues and the fields below
            // are replaced.
            if (currentOpenFile != null) MessageBox.Show("File attempted to open when already open!");

            currentOpenFileIndex = index;
            currentOpenFile = PluginMain.GlobalHost.SerzDataStreams[currentOpenFileIndex];

            currentOpenFile.GetContainer("cHcTextureGroup\\Texture\\cHcTexture");

            ddsl = new DDSLoader(currentOpenFile);

            // BeginUpdate and EndUpdate stop redraws while every child of the root is replaced.
            treeView1.BeginUpdate();
            // Keeps the placeholder child before Clear removes it, so CommandClose can restore it.
            defaultTreeNode = treeView1.Nodes[0].Nodes[0];
            treeView1.Nodes[0].Nodes.Clear();

            TreeNode[] nodes = new TreeNode[ddsl.Textures.Length];
            for (int z = 0; z < nodes.Length; z++)
            {
                // Numbers start at 1. The second texture named "Body" would show "Texture 2: Body"
                // with the default template.
                nodes[z] = new TreeNode(String.Format(PluginMain.RetreiveLangageItem(98, "Texture {0}: {1}"), (z + 1).ToString(), ddsl.Textures[z].Name));
                nodes[z].Tag = ddsl.Textures[z];

                TreeNode[] mipMapNodes = new TreeNode[ddsl.Textures[z].DDSMipMaps.Length];
                for (int x = 0; x < mipMapNodes.Length; x++)
                {
						// For example, a 256 by 128 mipmap whose DDSData holds 32768 bytes shows
						// "MipMap 1: 256 x 128, 32768 bytes".
						mipMapNodes[x] = new TreeNode(String.Format(PluginMain.RetreiveLangageItem(99, "MipMap {0}: {1} x {2}, {3} bytes"), (x + 1).ToString(), ddsl.Textures[z].DDSMipMaps[x].Width.ToString(), ddsl.Textures[z].DDSMipMaps[x].Height.ToString(), ddsl.Textures[z].DDSMipMaps[x].DDSData.Length));
                    mipMapNodes[x].Tag = ddsl.Textures[z].DDSMipMaps[x];

                    TreeNode node = null;
                    // The alpha node has no Tag. commandTreeNodeSelected recognises it by its
                    // parent's DDSMipMap tag instead.
                    if (ddsl.Textures[z].DDSMipMaps[x].HasAlpha)
                    {
                        node = new TreeNode(PluginMain.RetreiveLangageItem(100, "Alpha Channel"));
                        mipMapNodes[x].Nodes.Add(node);
                    }
                }

                nodes[z].Nodes.AddRange(mipMapNodes);
            }

            treeView1.Nodes[0].Nodes.AddRange(nodes);

            treeView1.EndUpdate();

            return true;
        }

        private void enableControls()
        {
        }

        private void disableControls()
        {
        }
        
        /// <summary>
        /// Forwards the zoom percentage to the viewer only while a file is open. The viewer's
        /// Resize event then recentres it through adjustDDSViewerLocation.
        /// </summary>
        public void CommandZoom(float percentage)
        {
        	if(currentOpenFile != null)
        	{
        		ddsViewer1.ZoomImage(percentage);
    		}
        }


        private void commandExit()
        {
        }

        /// <summary>
        /// Without an open file nothing happens and ce.Cancel is left alone. Otherwise any
        /// unsaved-changes prompt is handled first. Then the title, details and viewer are reset,
        /// the host stream is closed, and the placeholder tree is restored.
        /// </summary>
        public void CommandClose(CancelEventArgs ce)
        {
            if (currentOpenFile != null)
            {
                if (modified)
                {
                    // Item 20 receives the file name in quotes on a line of its own.
                    DialogResult res = MessageBox.Show(this, String.Format(PluginMain.RetreiveLangageItem(20, "Would you like to save changes to {0} before closing?")
                   , Environment.NewLine + "\"" + currentOpenFileName + "\"" + Environment.NewLine), this.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                    // Yes saves before closing, and Cancel, or a save that failed and was not
                    // retried, sets ce.Cancel so the host keeps the panel open. No drops the
                    // changes by clearing the modified flag and the trailing "*".
                    if(res == DialogResult.Yes)
                    {
                        if (!CommandSave())
                        {
                            ce.Cancel = true;
                            return;
                        }
                    }
                    else if(res == DialogResult.Cancel)
                    {
                        ce.Cancel = true;
                        return;
                    }
                    else
                    {
                        modified = false;

                        if (this.Text.EndsWith("*"))
                            this.Text = this.Text.Remove(this.Text.Length - 1);
                    }
                }

                this.Text = "DDSTool";
                label1.Text = "";
                // The closed file's mipmap can no longer be renamed.
                button1.Enabled = false;
                currentMap = null;

                // Uses the index stored by loadImageDefaults. The stream must not be used after
                // this point.
                PluginMain.GlobalHost.CloseSerzDataStream(currentOpenFileIndex);
                ddsViewer1.ClearImage();

                disableControls();

                treeView1.BeginUpdate();
                treeView1.Nodes[0].Nodes.Clear();
                // Restores the tree to how it looked before open. Clearing defaultTreeNode marks
                // that no file is open.
                treeView1.Nodes[0].Nodes.Add(defaultTreeNode);
                defaultTreeNode = null;
                treeView1.EndUpdate();

                currentOpenFile = null;
                currentOpenFileName = null;
            }
        }

        /// <summary>
        /// Writes the stream back to the file it was opened from. On failure it offers Retry, which
        /// repeats SaveFile, or Cancel. Returns true after a successful save and false on Cancel.
        /// CommandClose relies on false to keep the panel open.
        /// </summary>
        public bool CommandSave()
        {
            bool retry = true;
            // A missing or empty file name returns false before any save is attempted.
            if (String.IsNullOrEmpty(currentOpenFileName))
                return false;

            if (currentOpenFile != null)
            {
                while (retry)
                {
                    try
                    {
                        currentOpenFile.SaveFile(currentOpenFileName);

                        modified = false;

                        if (this.Text.EndsWith("*"))
                            this.Text = this.Text.Remove(this.Text.Length - 1);

                        retry = false;

                    }
                    catch (Exception e)
                    {
                        // Item 113 carries the exception message. An UnauthorizedAccessException
                        // adds the item 114 hint.
                        String er = String.Format(PluginMain.RetreiveLangageItem(113, "Save failed!" + Environment.NewLine + "{0}"), e.Message);
                        if (e is UnauthorizedAccessException)
                            er += Environment.NewLine + PluginMain.RetreiveLangageItem(114, "The file may be Read Only.");
                        DialogResult dr = MessageBox.Show(this, er, "DDSTool", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        if (dr == DialogResult.Cancel)
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same retry loop as CommandSave but to a new path, and it reports no result. Cancel
        /// leaves the old file name, the title and the modified flag as they were.
        /// </summary>
        public void CommandSaveAs(string fileName)
        {
            bool retry = true;
            if (currentOpenFile != null)
            {
                while (retry)
                {
                    try
                    {
                        currentOpenFile.SaveFile(fileName);

                        // The new name and title, rebuilt without "*", are set only after
                        // SaveFile succeeded.
                        currentOpenFileName = fileName;
                        this.Text = "DDSTool - " + Path.GetFileName(fileName);

                        modified = false;

                        if (this.Text.EndsWith("*"))
                            this.Text = this.Text.Remove(this.Text.Length - 1);

                        retry = false;
                    }
                    catch (Exception e)
                    {
                        String er = String.Format(PluginMain.RetreiveLangageItem(113, "Save failed!" + Environment.NewLine + "{0}"), e.Message);
                        if (e is UnauthorizedAccessException)
                            er += Environment.NewLine + PluginMain.RetreiveLangageItem(114, "The file may be Read Only.");
                        DialogResult dr = MessageBox.Show(this, er, "DDSTool", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        if (dr == DialogResult.Cancel)
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// With more than one texture, asks which one to export; with exactly one, index 0 is used.
        /// ExportImage runs in a Retry or Cancel loop, and the success message appears only after
        /// it completes. The modified flag is not touched.
        /// </summary>
        public void CommandExport()
        {
            if (currentOpenFile != null)
            {
                int selectedIndex = 0;

                if (ddsl.Textures.Length > 1)
                {
                    SelectTextureDialog stdlg = new SelectTextureDialog(PluginMain.RetreiveLangageItem(101, "extract"));
                    string[] ar = new string[ddsl.Textures.Length];
                    for (int x = 0; x < ar.Length; x++)
                        ar[x] = String.Format(PluginMain.RetreiveLangageItem(98, "Texture {0}: {1}"), (x + 1).ToString(), ddsl.Textures[x].Name);
                    stdlg.ComboBoxItems = ar;
                    DialogResult td = stdlg.ShowDialog(this);
                    // Closing the texture chooser without OK aborts before any file dialog is
                    // shown.
                    if (td != DialogResult.OK)
                        return;

                    selectedIndex = stdlg.GetSelectedIndex();

                }
                // The filter follows the dialog's "label|pattern" form, so only .dds files are
                // listed.
                saveFileDialog2.Filter = PluginMain.RetreiveLangageItem(102, "DDS DirectX Texture Format") + " (*.dds)|*.dds";

                if (saveFileDialog2.ShowDialog() == DialogResult.OK)
                {
                    bool retry = true;

                    while (retry)
                    {

                        try
                        {
                            ddsl.ExportImage(saveFileDialog2.FileName, selectedIndex);
                            retry = false;

                        }
                        catch (Exception e)
                        {
                            String er = String.Format(PluginMain.RetreiveLangageItem(115, "Export failed!" + Environment.NewLine + "{0}"), e.Message);
                            if (e is UnauthorizedAccessException)
                                er += Environment.NewLine + PluginMain.RetreiveLangageItem(114, "The file may be Read Only.");
                            DialogResult dr = MessageBox.Show(this, er, "DDSTool", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            if (dr == DialogResult.Cancel)
                                return;
                        }
                    }
                    
                    MessageBox.Show(PluginMain.RetreiveLangageItem(107, "Data successfully exported!"), this.Text);
                }
            }
        }

        /// <summary>
        /// Picks a texture in the same way as export, then replaces it from a .dds file with
        /// ImportImage. The viewer is refreshed and the change is marked with modified and "*". Any
        /// exception only shows its message. No retry is offered, and since the flag is set after
        /// ImportImage, a failed import leaves it unset.
        /// </summary>
        public void CommandImport()
        {
            if (currentOpenFile != null)
            {
                try
                {
                    int selectedIndex = 0;

                    if (ddsl.Textures.Length > 1)
                    {
                        SelectTextureDialog stdlg = new SelectTextureDialog(PluginMain.RetreiveLangageItem(108, "overwrite"));
                        string[] ar = new string[ddsl.Textures.Length];
                        for (int x = 0; x < ar.Length; x++)
                            ar[x] = String.Format(PluginMain.RetreiveLangageItem(98, "Texture {0}: {1}"), (x + 1).ToString(), ddsl.Textures[x].Name);
                        stdlg.ComboBoxItems = ar;
                        DialogResult td = stdlg.ShowDialog(this);
                        if (td != DialogResult.OK)
                            return;

                        selectedIndex = stdlg.GetSelectedIndex();
                    }
                    openFileDialog2.Filter = PluginMain.RetreiveLangageItem(102, "DDS DirectX Texture Format") + " (*.dds)|*.dds";
                    if (openFileDialog2.ShowDialog() == DialogResult.OK)
                    {
                        ddsl.ImportImage(openFileDialog2.FileName, selectedIndex);

                        // Refreshes whatever node is selected. A mipmap node reloads itself, an
                        // alpha node reloads its parent mipmap as a colour image, and a texture
                        // node reloads its first mipmap. With the root selected, nothing is
                        // redrawn.
                        if (treeView1.SelectedNode.Tag != null && treeView1.SelectedNode.Tag is DDSMipMap)
                        {
                            commandLoadMipMap((DDSMipMap)treeView1.SelectedNode.Tag);
                        }
                        else if (treeView1.SelectedNode.Parent != null && treeView1.SelectedNode.Parent.Tag != null && treeView1.SelectedNode.Parent.Tag is DDSMipMap)
                        {
                            commandLoadMipMap((DDSMipMap)treeView1.SelectedNode.Parent.Tag);
                        }
                        else if (treeView1.SelectedNode.Tag != null && treeView1.SelectedNode.Tag is Texture)
                        {
                            commandLoadMipMap((DDSMipMap)treeView1.SelectedNode.Nodes[0].Tag);
                        }

                        modified = true;
                        if (!this.Text.EndsWith("*"))
                            this.Text += "*";
                        MessageBox.Show(PluginMain.RetreiveLangageItem(109, "Data successfully imported!"), this.Text);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }

            }
        }


        /// <summary>
        /// Reports no standard messages, and StandardMessage ignores whatever it receives.
        /// </summary>
        public PluginInterface.StandardMessage SupportedStandardMessages
        {
            get { return PluginInterface.StandardMessage.None; }
        }

        public void StandardMessage(PluginInterface.StandardMessage msg)
        {

        }

        /// <summary>
        /// Renames the texture that owns currentMap in three places: the Texture object, the tree
        /// label and the "Name" element of its cHcTexture container. The same name returns early,
        /// so nothing is marked modified.
        /// </summary>
        private void commandOnNameChange(string text)
        {
            if (currentMap != null)
            {
                if (currentMap.ParentTexture.Name == text) return;

                currentMap.ParentTexture.Name = text;

                TreeNode node = null;
                // The texture node is found from the selected node's kind. A mipmap node uses its
                // parent, an alpha node its grandparent, and a texture node itself.
                if (treeView1.SelectedNode.Tag is DDSMipMap)
                    node = treeView1.SelectedNode.Parent;
                else if (treeView1.SelectedNode.Parent.Tag is DDSMipMap)
                    node = treeView1.SelectedNode.Parent.Parent;
                else if (treeView1.SelectedNode.Tag is Texture)
                    node = treeView1.SelectedNode;

                if (node != null)
                    node.Text = String.Format(PluginMain.RetreiveLangageItem(98, "Texture {0}: {1}"), (Array.IndexOf(ddsl.Textures, (Texture)node.Tag) + 1).ToString(), text);

                //update data
                SerzStreamContainerElement[] container = currentOpenFile.GetContainer("cHcTextureGroup\\Texture").GetChildContainers("cHcTexture");
                // The texture's position in ddsl.Textures picks the container, so the child
                // containers are taken to be in the same order as Textures.
                container[Array.IndexOf(ddsl.Textures, (Texture)node.Tag)].SetDataElement("Name", text);

                // As after an import, the file now has changes to save.
                modified = true;
                if (!this.Text.EndsWith("*"))
                    this.Text += "*";
            }
        }

        public DDSToolControl()
        {
            InitializeComponent();
            // Starts with the modified flag cleared.
            commandInit();


        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            commandExit();
        }

        /// <summary>
        /// Handles every selection change, including the one CommandOpen sets from code.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            commandTreeNodeSelected(e.Node);
        }

        private void pnlContentPanel_Resize(object sender, EventArgs e)
        {
            adjustDDSViewerLocation();
        }

        /// <summary>
        /// Centres the viewer on each axis where it is smaller than the panel's client area, and
        /// removes that side's anchor. Where it is larger, it pins the viewer to 0 and anchors it,
        /// so the auto-scrolling panel scrolls from the origin. For example, a client height of 500
        /// and a viewer height of 260 give Top = (500 - 260) / 2 = 120.
        /// </summary>
        private void adjustDDSViewerLocation()
        {
            if (ddsViewer1.Height < ddsViewer1.Parent.ClientSize.Height)
            {
                ddsViewer1.Top = (ddsViewer1.Parent.ClientSize.Height - ddsViewer1.Height) / 2;

                if ((ddsViewer1.Anchor & AnchorStyles.Top) != 0)
                    ddsViewer1.Anchor &= ~AnchorStyles.Top;
            }
            else
            {
                if ((ddsViewer1.Anchor & AnchorStyles.Top) == 0)
                {
                    // Top is reset only when the anchor is missing. Once anchored, a scrolled
                    // position is left alone.
                    ddsViewer1.Top = 0;
                    ddsViewer1.Anchor |= AnchorStyles.Top;
                }
            }

            if (ddsViewer1.Width < ddsViewer1.Parent.ClientSize.Width)
            {
                ddsViewer1.Left = (ddsViewer1.Parent.ClientSize.Width - ddsViewer1.Width) / 2;
                if ((ddsViewer1.Anchor & AnchorStyles.Left) != 0)
                    ddsViewer1.Anchor &= ~AnchorStyles.Left;
            }
            else
            {
                if ((ddsViewer1.Anchor & AnchorStyles.Left) == 0)
                {
                    ddsViewer1.Left = 0;
                    ddsViewer1.Anchor |= AnchorStyles.Left;
                }
            }
        }

        private void ddsViewer1_Resize(object sender, EventArgs e)
        {
            adjustDDSViewerLocation();
        }

        /// <summary>
        /// The dialog is prefilled with the current texture's name when a mipmap is selected. On
        /// OK, commandOnNameChange ignores the name if currentMap is null.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            InputNameDialog fd = new InputNameDialog();
            if(currentMap != null)
                fd.InputName = currentMap.ParentTexture.Name;
            if(fd.ShowDialog(this) == DialogResult.OK)
            {
                commandOnNameChange(fd.InputName);
            }
        }

        public bool PropertyIsModified
        {
            get { return modified; }
        }

        /// <summary>
        /// Retranslates the root, the held placeholder and the properties box, using each current
        /// text as fallback. Texture and mipmap labels are then rebuilt with the same templates
        /// that loadImageDefaults uses. Untagged alpha nodes keep their text.
        /// </summary>
        public void UpdateLanguageStrings()
        {
            if(treeView1.Nodes[0] != null)
            	treeView1.Nodes[0].Text = PluginMain.RetreiveLangageItem(93, treeView1.Nodes[0].Text);
            if(defaultTreeNode != null)
            	defaultTreeNode.Text = PluginMain.RetreiveLangageItem(96, defaultTreeNode.Text);
            
            replacePropertiesTextLanguage();
        	
            // The placeholder has no Tag, so the loop skips it when no file is open.
            foreach(TreeNode t in treeView1.Nodes[0].Nodes)
            {
            	if(t.Tag is Texture)
            	{
            		t.Text = String.Format(PluginMain.RetreiveLangageItem(98, "Texture {0}: {1}"), (Array.IndexOf<Texture>(ddsl.Textures, (Texture)t.Tag) + 1).ToString(), ((Texture)t.Tag).Name);	
            		
            		foreach(TreeNode l in t.Nodes)
            		{
            			if(l.Tag is DDSMipMap)
            			{            				
							// The mipmap number is its 1-based position in its parent texture's
							// DDSMipMaps array.
							l.Text = String.Format(PluginMain.RetreiveLangageItem(99, "MipMap {0}: {1} x {2}, {3} bytes"), (Array.IndexOf((Array)((Texture)t.Tag).DDSMipMaps, l.Tag) + 1).ToString(), ((DDSMipMap)l.Tag).Width.ToString(), ((DDSMipMap)l.Tag).Height.ToString(), ((DDSMipMap)l.Tag).DDSData.Length);
            			}
            		}
            	}
            }
        }
    }
    
    
}
