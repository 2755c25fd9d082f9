using System;

using System.ComponentModel;
using System.Windows.Forms;

namespace PluginInterface
{
    /// <summary>
    /// Passed with each OnCommand call, so one RSBinToolControl can raise several kinds of event;
    /// the handler must branch on both.
    /// </summary>
    public enum CommandType : int { Pressed, SelectedIndexChanged, TextModified, BeforeDisplay };

    /// <summary>
    /// IPlugin is the interface that every plugin for RockSmithBinTool must implement.
    /// The main work of the plugins are done in the GetControlForFileType and OnCommand functions.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Gets the name of the plugin.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets a decription or instructions of the plugin.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the command list of this plugin.
        /// Use the RSBinToolControl class to create new commands
        /// </summary>
        RSBinToolControl[] Commands { get; }

        /// <summary>
        /// Gets the suported FileTypes of this plugin. You have to make your own FileType class.
        /// </summary>
        FileType[] FileTypes { get; }

        /// <summary>
        /// Gets The version of the plugin.
        /// </summary>
        Version Version { get; }

        /// <summary>
        /// Gets Who wrote this plugin.
        /// </summary>
        string Author { get; }

        /// <summary>
        /// Gets the version of RSBinTool this plugin was compiled under.
        /// </summary>
        Version RSBinToolStartCompatibility { get; }

        /// <summary>
        /// This method gets called when the plugin is loaded for the first time in a RSBinTool session.
        /// </summary>
        /// <param name="host">A reference the the manager of plugins. Normally only used once to store it in a local variable for quick access.</param>
        /// <returns></returns>
        bool Load(IPluginHost host);

        /// <summary>
        /// This method gets called when the plugin is getting removed from memory to free ressources.
        /// </summary>
        /// <param name="cancel">This variable is set to false. Set it to true to cancel the close or add a reason for it.</param>
        void Unload(CancelUnloadArgs cancel);

        /// <summary>
        /// This methode gets called when the user made a command to one of the controls you set with the GetControlForFileType function. Normally this is a very loooong 'swith' statement.
        /// </summary>
        /// <param name="control">The Command that caused the OnCommand call 'recognised' by this object</param>
        /// <param name="commands">The command type that caused the OnCommand call</param>
        void OnCommand(RSBinToolControl control, CommandType commands);

        /// <summary>
        /// Return a control that operates the file in the streams. This is also the object that handles all the commands for this FileType.
        /// </summary>
        /// <param name="fileType">The FileType that the control must operate.</param>
        /// <returns>A control used to operate the specified type of file.</returns>
        Control GetControlForFileType(FileType fileType);

        /// <summary>
        /// These Retrieve methods return display text for a command or file type, so text can
        /// differ from the stored Text, NewName and filter values.
        /// </summary>
        string RetrieveControlName(RSBinToolControl control);

        string RetrieveFileTypeNewName(FileType ft);
        /// <summary>
        /// The returned string must use the "Description|pattern" pairs described for FileType
        /// filters, since it feeds a file dialog.
        /// </summary>
        string RetrieveFileTypeOpenFilter(FileType ft);
        string RetrieveFileTypeSaveFilter(FileType ft);
    }
}
