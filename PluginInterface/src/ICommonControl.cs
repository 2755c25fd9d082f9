using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PluginInterface
{
    /// <summary>
    /// Implemented by the control returned from IPlugin.GetControlForFileType; the host drives file
    /// commands and standard edit messages through it.
    /// </summary>
    public interface ICommonControl
    {
        /// <summary>Open and read specifiec file</summary>
        /// <param name="fileName">File to process</param>
        void CommandOpen(string fileName);

        /// <summary>Save open file</summary>
        /// <returns>Result</returns>
        Boolean CommandSave();

        /// <summary>Save open file under a specified name</summary>
        /// <param name="fileName">Filename for save</param>
        void CommandSaveAs(string fileName);

        /// <summary>Close opened file, all changes will be lost!</summary>
        /// <param name="ce">Cancel close file?</param>
        void CommandClose(CancelEventArgs ce);

        /// <summary>Is this file in a save able state or not? (including asking if needed)</summary>
        /// <returns>Can a save be done on this file or not?</returns>
        bool CanSave { get; }

        /// <summary> Signal the plugin to do an edit or some action of a standard message properly</summary>
        /// <param name="msg">The message to apply to the current plugin</param>
        void StandardMessage(StandardMessage msg);

        /// <summary> Returns a list of all the standard messages that the songcontrol can process.</summary>
        /// <remarks> When other standard commands will be added, be sure to update this property in all controls</remarks>
        StandardMessage SupportedStandardMessages { get; }

        /// <summary> Ask the plugin if the current file was modified and not yet saved</summary>
        bool PropertyIsModified { get; }

        /// <summary>
        /// Lets the control reload its texts, such as from IPluginHost.LanguageStrings, when the
        /// display language changes.
        /// </summary>
        void UpdateLanguageStrings();
    }
}
