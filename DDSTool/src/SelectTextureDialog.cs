/*
 * Builds a modal dialog that offers texture names in a drop-down list and reports the chosen
 * position. Callers fill the list through ComboBoxItems before showing it and read
 * GetSelectedIndex afterwards. The static LayOut gives this dialog and InputNameDialog the same
 * fixed frame: a prompt label, one input control, and OK and Cancel buttons that close the dialog
 * with their DialogResult.
 */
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
        private ComboBox comboBox1;

        public string[] ComboBoxItems
        {
            set
            {
                // Replacing the items selects the first one when there is any, so the dialog opens
                // with a texture already chosen; an empty array leaves the index at -1.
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
            comboBox1 = new ComboBox();
            // DropDownList allows no typed text, so the selected index always refers to one of the
            // names passed in.
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            LayOut(this, PluginMain.RetreiveLangageItem(103, "Select Texture"),
                String.Format(PluginMain.RetreiveLangageItem(104, "Select the texture to {0}:"), action), comboBox1);
        }

        /// <summary>
        /// Lays out a texture dialog: a prompt and its input above the OK and Cancel buttons.
        /// </summary>
        internal static void LayOut(Form dialog, string title, string prompt, Control input)
        {
            Label label1 = new Label();
            label1.AutoSize = true;
            label1.Location = new Point(12, 12);
            label1.Text = prompt;

            // Fixed pixel layout: the input sits under the label at y 34 and spans 290 of the
            // 314-pixel client width, leaving a 12-pixel margin on each side.
            input.Location = new Point(12, 34);
            input.Size = new Size(290, 21);

            Button btnOK = new Button();
            btnOK.Location = new Point(146, 68);
            btnOK.Text = PluginMain.RetreiveLangageItem(105, "OK");
            btnOK.DialogResult = DialogResult.OK;

            Button btnCancel = new Button();
            btnCancel.Location = new Point(227, 68);
            btnCancel.Text = PluginMain.RetreiveLangageItem(106, "Cancel");
            btnCancel.DialogResult = DialogResult.Cancel;

            dialog.Text = title;
            dialog.ClientSize = new Size(314, 103);
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.MaximizeBox = false;
            dialog.MinimizeBox = false;
            dialog.ShowInTaskbar = false;
            dialog.StartPosition = FormStartPosition.CenterParent;
            // Enter and Escape press these buttons, which close the dialog with OK or Cancel
            // through their DialogResult.
            dialog.AcceptButton = btnOK;
            dialog.CancelButton = btnCancel;
            dialog.Controls.AddRange(new Control[] { label1, input, btnOK, btnCancel });
        }
    }
}
