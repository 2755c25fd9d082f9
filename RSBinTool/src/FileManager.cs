/*
 * Keeps the program's open file streams and Serz data objects in two lists and hands out positions
 * in those lists as handles. An open call adds an entry and returns its index, or -1 when the user
 * gives up in the error box. A close call records the index as closed, then drops only closed
 * entries from the end of the list, so the handles of entries still open never shift.
 * CloseAllFiles empties everything at once, which ends every handle given out so far.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using SerzTools.SerzStream;

namespace RSBinTool
{
    public class FileManager
    {
        #region Declarations
        /// <summary>
        /// Handles given to callers are indices into this list, so entries are only ever removed
        /// from the end.
        /// </summary>
        private List<FileStream> baseFiles;
        private List<SerzData> serzFiles;

        /// <summary>
        /// Indices that are closed but still hold a slot because an entry after them is not yet
        /// closed.
        /// </summary>
        private List<int> closedBaseFiles;
        private List<int> closedSerzFiles;
        #endregion

        #region Properties
        public List<FileStream> BaseFiles { get { return baseFiles; } set { baseFiles = value; } }
        public List<SerzData> SerzFiles { get { return serzFiles; } set { serzFiles = value; } }
        #endregion
        public FileManager()
        {
            baseFiles = new List<FileStream>();
            serzFiles = new List<SerzData>();

            closedBaseFiles = new List<int>();
            closedSerzFiles = new List<int>();
        }
        #region Functions
        /// <summary>
        /// Opens a stream and returns its index in baseFiles. On any exception a Retry/Cancel box
        /// shows the message. Retry attempts the same open again and Cancel returns -1, so callers
        /// must check for -1 before using the index.
        /// </summary>
        public int OpenFile(string fileName, FileMode fileMode, FileAccess fileAccess)
        {
            bool success = false;
            while (!success)
            {
                // Assume this attempt ends the loop; only a Retry answer below sets it back to
                // false.
                success = true;
                try
                {
                    FileStream fs = new FileStream(fileName, fileMode, fileAccess);
                    baseFiles.Add(fs);
                    // The stream was just appended, so this is the last index, for example 2 when
                    // two entries already existed.
                    return baseFiles.IndexOf(fs);
                }
                catch (Exception ex)
                {
                    string errorDescription = ex.Message;
                    // Access denials get an extra translated hint from language item 63, with the
                    // English text as fallback.
                    if (ex is UnauthorizedAccessException)
                        errorDescription += Environment.NewLine + Global.RetreiveLangageItem(63, "Check the file is not set to 'Read Only'");

                    // The box is owned by the first open form when there is one; otherwise it has
                    // no owner and the caption falls back to RSBinTool.
                    if (MessageBox.Show(Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null,
                        errorDescription, Application.OpenForms.Count > 0 ? Application.OpenForms[0].Text : "RSBinTool",
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation,
                        MessageBoxDefaultButton.Button1) == DialogResult.Retry)
                        success = false;
                    else
                        return -1;
                }
            }
            return -1;
        }
        public int OpenFile(string fileName, FileMode fileMode)
        {
            // Same as the three-argument overload, with read and write access.
            return OpenFile(fileName, fileMode, FileAccess.ReadWrite);
        }
        /// <summary>
        /// Uses the same retry loop as OpenFile, but wraps the stream in a SerzData and returns the
        /// index in serzFiles.
        /// </summary>
        public int OpenSerzFile(string fileName, FileMode fileMode, FileAccess fileAccess)
        {
            bool success = false;
            while (!success)
            {
                success = true;
                FileStream fs = null;
                try
                {
                    fs = new FileStream(fileName, fileMode, fileAccess);
                    // If the SerzData constructor throws, the stream is closed and the error goes
                    // through the same Retry box as a failed open.
                    SerzData sd = new SerzData(fs);
                    serzFiles.Add(sd);
                    return serzFiles.IndexOf(sd);
                }
                catch (Exception ex)
                {
                    // fs is null when the FileStream constructor itself failed. Otherwise the
                    // stream opened but was never stored in a list, so it is closed here.
                    if (fs != null)
                        fs.Close();
                    string errorDescription = ex.Message;
                    if (ex is UnauthorizedAccessException)
                        errorDescription += Environment.NewLine + Global.RetreiveLangageItem(63, "Check the file is not set to 'Read Only'");

                    if (MessageBox.Show(Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null,
                        errorDescription, Application.OpenForms.Count > 0 ? Application.OpenForms[0].Text : "RSBinTool",
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation,
                        MessageBoxDefaultButton.Button1) == DialogResult.Retry)
                        success = false;
                    else
                        return -1;
                }
            }
            return -1;
        }
        /// <summary>
        /// Because of the finally block, the index is registered and trimming runs even if Close
        /// throws.
        /// </summary>
        public void CloseFile(int index)
        {
            try
            {
                baseFiles[index].Close();
            }
            finally
            {
                closedBaseFiles.Add(index);
                cleanUpBaseFilesMinor();
            }
        }
        /// <summary>
        /// Only registers the index and trims the list; nothing is called on the SerzData object
        /// itself.
        /// </summary>
        public void CloseSerzFile(int index)
        {
            closedSerzFiles.Add(index);
            cleanUpSerzFilesMinor();
        }
        private void cleanUpBaseFilesMinor()
        {
            //Each time a file is closed and removed, try to find if any closed
            //files are at the end of the list and remove them, in addition, 
            //remove that file from the register of closed files in
            //closedBaseFiles.
            bool success = false;
            while (!success)
            {
                // Example: entries 0, 1 and 2 with 1 already closed. Closing 2 removes 2, then 1
                // is last and also registered, so it goes too, leaving only 0.
                int lastIndex = baseFiles.Count - 1;
                if (closedBaseFiles.IndexOf(lastIndex) > -1)
                {
                    baseFiles.RemoveAt(lastIndex);
                    closedBaseFiles.Remove(lastIndex);
                }
                else
                {
                    success = true;
                }
            }
        }
        private void cleanUpSerzFilesMinor()
        {
            //Each time a file is closed and removed, try to find if any closed
            //files are at the end of the list and remove them, in addition, 
            //remove that file from the register of closed files in
            //closedSerzFiles.
            bool success = false;
            while (!success)
            {
                // Same trailing trim as for base files, applied to the Serz list.
                int lastIndex = serzFiles.Count - 1;
                if (closedSerzFiles.IndexOf(lastIndex) > -1)
                {
                    serzFiles.RemoveAt(lastIndex);
                    closedSerzFiles.Remove(lastIndex);
                }
                else
                {
                    success = true;
                }
            }
        }
        /// <summary>
        /// Closes every base stream not already closed through CloseFile, then resets all four
        /// lists, which invalidates every index handed out so far.
        /// </summary>
        public void CloseAllFiles()
        { 
            for (int i = 0; i < baseFiles.Count; i++)
            {
                if (closedBaseFiles.IndexOf(i) == -1)
                {
                    baseFiles[i].Close();
                }
            }
            baseFiles.Clear();
            closedBaseFiles.Clear();
            // Serz entries are dropped from the list without any call on them.
            serzFiles.Clear();
            closedSerzFiles.Clear();
        }
        #endregion
    }
}
