using System.ComponentModel;
using System.Windows.Forms;
using PluginInterface;

namespace RSBinTool
{
    /// <summary>
    /// An MDI child holding the control that operates one file of one FileType. Its caption follows
    /// the control's Text, and closing it asks the control first.
    /// </summary>
    public class ChildForm : Form
    {
        #region Declarations
        private FileType fileType;
        private Control control;
        private AvailablePlugin owner;
        #endregion

        #region Properties
        public FileType FileType { get { return fileType; } }
        /// <summary> The plugin of the file type; null for the built-in XML type. </summary>
        public IPlugin Plugin { get { return fileType.Plugin; } }
        public Control Control { get { return control; } }
        public ICommonControl CommonControl { get { return (ICommonControl)control; } }
        #endregion

        public ChildForm(FileType fileType, Control control)
        {
            this.fileType = fileType;
            this.control = control;
            control.Dock = DockStyle.Fill;
            Controls.Add(control);
            Text = control.Text;
            control.TextChanged += delegate
            {
                Text = control.Text;
                // Mono draws an MDI child's caption again only when the child's size changes.
                Width++;
                Width--;
            };
            Size = new System.Drawing.Size(760, 560);

            owner = Global.PluginManager.GetOwnerAvailablePlugin(this);
            if (owner != null)
                owner.CurrentComponents.Add(this);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            CancelEventArgs ce = new CancelEventArgs();
            CommonControl.CommandClose(ce);
            e.Cancel = ce.Cancel;
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (owner != null)
                owner.CurrentComponents.Remove(this);
            base.OnFormClosed(e);
        }
    }
}
