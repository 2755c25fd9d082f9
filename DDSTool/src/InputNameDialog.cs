/*
 * Builds a modal name prompt whose text box is preset and read through InputName, using the shared
 * layout of SelectTextureDialog.LayOut.
 */
using System.Windows.Forms;

namespace SerzTools
{
    /// <summary>
    /// Asks for a texture's new name.
    /// </summary>
    public class InputNameDialog : Form
    {
        private TextBox textBox1;

        public string InputName
        {
            get { return textBox1.Text; }
            set { textBox1.Text = value; }
        }

        public InputNameDialog()
        {
            textBox1 = new TextBox();
            // The text box must exist before LayOut places it and adds it to the form.
            SelectTextureDialog.LayOut(this, PluginMain.RetreiveLangageItem(110, "Change Name"),
                PluginMain.RetreiveLangageItem(111, "Name:"), textBox1);
        }
    }
}
