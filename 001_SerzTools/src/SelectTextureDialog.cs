using System;
using System.Drawing;
using System.Windows.Forms;

namespace SerzTools
{
    /// <summary>
    /// Asks which texture of the file to act on; the action word ("extract", "overwrite") is put
    /// into the prompt.
    /// </summary>
    public class SelectTextureDialog : Form
    {
        private Label label1;
        private ComboBox comboBox1;
        private Button btnOK;
        private Button btnCancel;

        public string[] ComboBoxItems
        {
            set
            {
                comboBox1.Items.Clear();
                comboBox1.Items.AddRange(value);
                if (comboBox1.Items.Count > 0)
                    comboBox1.SelectedIndex = 0;
            }
        }

        public int GetSelectedIndex()
        {
            return comboBox1.SelectedIndex;
        }

        public SelectTextureDialog(string action)
        {
            label1 = new Label();
            label1.AutoSize = true;
            label1.Location = new Point(12, 12);
            label1.Text = String.Format(PluginMain.RetreiveLangageItem(104, "Select the texture to {0}:"), action);

            comboBox1 = new ComboBox();
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.Location = new Point(12, 34);
            comboBox1.Size = new Size(290, 21);

            btnOK = new Button();
            btnOK.Location = new Point(146, 68);
            btnOK.Text = PluginMain.RetreiveLangageItem(105, "OK");
            btnOK.DialogResult = DialogResult.OK;

            btnCancel = new Button();
            btnCancel.Location = new Point(227, 68);
            btnCancel.Text = PluginMain.RetreiveLangageItem(106, "Cancel");
            btnCancel.DialogResult = DialogResult.Cancel;

            this.Text = PluginMain.RetreiveLangageItem(103, "Select Texture");
            this.ClientSize = new Size(314, 103);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
            this.Controls.AddRange(new Control[] { label1, comboBox1, btnOK, btnCancel });
        }
    }
}
