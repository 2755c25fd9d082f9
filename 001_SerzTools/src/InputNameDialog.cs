using System.Drawing;
using System.Windows.Forms;

namespace SerzTools
{
    /// <summary>
    /// Asks for a texture's new name.
    /// </summary>
    public class InputNameDialog : Form
    {
        private Label label1;
        private TextBox textBox1;
        private Button btnOK;
        private Button btnCancel;

        public string InputName
        {
            get { return textBox1.Text; }
            set { textBox1.Text = value; }
        }

        public InputNameDialog()
        {
            label1 = new Label();
            label1.AutoSize = true;
            label1.Location = new Point(12, 12);
            label1.Text = PluginMain.RetreiveLangageItem(111, "Name:");

            textBox1 = new TextBox();
            textBox1.Location = new Point(12, 34);
            textBox1.Size = new Size(290, 20);

            btnOK = new Button();
            btnOK.Location = new Point(146, 68);
            btnOK.Text = PluginMain.RetreiveLangageItem(105, "OK");
            btnOK.DialogResult = DialogResult.OK;

            btnCancel = new Button();
            btnCancel.Location = new Point(227, 68);
            btnCancel.Text = PluginMain.RetreiveLangageItem(106, "Cancel");
            btnCancel.DialogResult = DialogResult.Cancel;

            this.Text = PluginMain.RetreiveLangageItem(110, "Change Name");
            this.ClientSize = new Size(314, 103);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
            this.Controls.AddRange(new Control[] { label1, textBox1, btnOK, btnCancel });
        }
    }
}
