/*
 * Implements the host's plain-text editor for its built-in XML type: a monospaced RichTextBox
 * whose contents are read from and written to files opened through Global.FileManager by index. A
 * file name and a modified flag drive the control's Text, which ChildForm shows as its caption.
 * Open, save, save-as and close arrive from the main window through ICommonControl, and closing
 * with changes asks whether to save, calling back into MainFormNew.Save for the parent ChildForm.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using PluginInterface;

namespace RSBinTool
{
    /// <summary>
    /// The host's own control for the built-in "Serz Compatible XML File" type: a plain text
    /// editor that reads and writes its file through Global.FileManager.
    /// </summary>
    public class XmlEditorControl : UserControl, ICommonControl
    {
        #region Declarations
        private RichTextBox textBox1;
        private string fileName;
        private bool modified;
        /// <summary>
        /// Set while file text is put into the box, so the TextChanged that raises is not counted
        /// as an edit.
        /// </summary>
        private bool loading;
        #endregion

        public XmlEditorControl()
        {
            textBox1 = new RichTextBox();
            textBox1.Dock = DockStyle.Fill;
            textBox1.AcceptsTab = true;
            textBox1.WordWrap = false;
            textBox1.DetectUrls = false;
            textBox1.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
            textBox1.TextChanged += textBox1_TextChanged;
            Controls.Add(textBox1);
            // Sets the first caption, the "Untitled" one, since no file is open yet.
            updateText();
        }

        #region Functions
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            if (loading)
                return;
            modified = true;
            updateText();
        }

        /// <summary>
        /// The file name, or "Untitled" while there is none, with a trailing "*" while modified.
        /// </summary>
        private void updateText()
        {
            // For the file "maps\a.xml" with unsaved changes the caption is "a.xml*".
            Text = (fileName == null ? Global.RetreiveLangageItem(18, "Untitled") : Path.GetFileName(fileName)) + (modified ? "*" : "");
        }
        #endregion

        #region ICommonControl Members
        public void CommandOpen(string fileName)
        {
            int index = Global.FileManager.OpenFile(fileName, FileMode.Open, FileAccess.Read);
            // When the file manager cannot open the file it returns -1, and the editor keeps its
            // current text and name.
            if (index == -1)
                return;
            loading = true;
            // The file's stream is read to the end and handed back to the file manager by index;
            // the name is taken only after the read.
            textBox1.Text = new StreamReader(Global.FileManager.BaseFiles[index]).ReadToEnd();
            loading = false;
            Global.FileManager.CloseFile(index);

            this.fileName = fileName;
            // Freshly loaded text counts as unmodified.
            modified = false;
            updateText();
        }

        /// <summary>
        /// False while the document has no file yet, or when the file could not be opened.
        /// </summary>
        public bool CommandSave()
        {
            if (fileName == null)
                return false;
            // FileMode.Create empties an existing file, so the whole text replaces its old
            // contents.
            int index = Global.FileManager.OpenFile(fileName, FileMode.Create, FileAccess.Write);
            if (index == -1)
                return false;
            StreamWriter sw = new StreamWriter(Global.FileManager.BaseFiles[index]);
            sw.Write(textBox1.Text);
            // Flush pushes the buffered text into the stream before the file manager closes it.
            sw.Flush();
            Global.FileManager.CloseFile(index);

            modified = false;
            updateText();
            return true;
        }

        public void CommandSaveAs(string fileName)
        {
            // The name is set first so CommandSave writes to the new file.
            this.fileName = fileName;
            CommandSave();
        }

        /// <summary>
        /// Yes saves (asking for a name when there is none), Cancel or a failed save keeps the
        /// document open, No drops the changes.
        /// </summary>
        public void CommandClose(CancelEventArgs ce)
        {
            if (!modified)
                return;
            // The prompt shows the caption without its trailing '*', on a line of its own.
            DialogResult res = MessageBox.Show(this, String.Format(Global.RetreiveLangageItem(20, "Would you like to save changes to {0} before closing?"),
                Environment.NewLine + "\"" + Text.TrimEnd('*') + "\"" + Environment.NewLine), "RSBinTool", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            // Parent is the ChildForm holding this control, as ChildForm adds it to its Controls;
            // No clears the modified flag, so a later close request does not ask again.
            if (res == DialogResult.Yes)
                ce.Cancel = !Global.MainForm.Save((ChildForm)Parent);
            else if (res == DialogResult.Cancel)
                ce.Cancel = true;
            else
                modified = false;
        }

        /// <summary>
        /// Always true, so for this control Save never stops at the CanSave check and falls back to
        /// Save As when there is no name yet.
        /// </summary>
        public bool CanSave { get { return true; } }

        public void StandardMessage(StandardMessage msg)
        {
            switch (msg)
            {
                case PluginInterface.StandardMessage.Undo: textBox1.Undo(); break;
                case PluginInterface.StandardMessage.Redo: textBox1.Redo(); break;
                case PluginInterface.StandardMessage.Cut: textBox1.Cut(); break;
                case PluginInterface.StandardMessage.Copy: textBox1.Copy(); break;
                case PluginInterface.StandardMessage.Paste: textBox1.Paste(); break;
                case PluginInterface.StandardMessage.SelectAll: textBox1.SelectAll(); break;
            }
        }

        /// <summary>
        /// All six Edit messages, matching the cases StandardMessage handles, so every Edit item is
        /// enabled while an XML child is active.
        /// </summary>
        public StandardMessage SupportedStandardMessages
        {
            get
            {
                return PluginInterface.StandardMessage.Undo | PluginInterface.StandardMessage.Redo | PluginInterface.StandardMessage.Cut
                    | PluginInterface.StandardMessage.Copy | PluginInterface.StandardMessage.Paste | PluginInterface.StandardMessage.SelectAll;
            }
        }

        public bool PropertyIsModified { get { return modified; } }

        /// <summary>
        /// Only the caption depends on the language, through the "Untitled" text.
        /// </summary>
        public void UpdateLanguageStrings()
        {
            updateText();
        }
        #endregion
    }
}
