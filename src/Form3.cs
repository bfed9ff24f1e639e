using System.Drawing;
using System.Windows.Forms;

namespace EC_CALI
{
    /// <summary>
    /// Number entry. Callers set Text to their prompt and may prefill textBox1. 确定 closes the
    /// dialog only when the box holds a number, so after OK fconst is that number.
    /// </summary>
    public class Form3 : Form
    {
        public TextBox textBox1 = new TextBox();
        public float fconst;

        public Form3()
        {
            textBox1.SetBounds(12, 12, 276, 21);
            Controls.Add(textBox1);
            Button ok = AddOkCancel(this, 44);
            ok.DialogResult = DialogResult.None;
            ok.Click += delegate { if (float.TryParse(textBox1.Text, out fconst)) DialogResult = DialogResult.OK; };
        }

        /// <summary>
        /// Adds 确定 and 取消 at height y, sizes the dialog to them and gives it the fixed dialog
        /// style; returns 确定.
        /// </summary>
        internal static Button AddOkCancel(Form dialog, int y)
        {
            Button ok = new Button();
            Button cancel = new Button();
            ok.SetBounds(12, y, 130, 25);
            ok.Text = "确定";
            ok.DialogResult = DialogResult.OK;
            cancel.SetBounds(158, y, 130, 25);
            cancel.Text = "取消";
            cancel.DialogResult = DialogResult.Cancel;
            dialog.Controls.Add(ok);
            dialog.Controls.Add(cancel);
            dialog.AcceptButton = ok;
            dialog.CancelButton = cancel;
            dialog.ClientSize = new Size(300, y + 37);
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.MaximizeBox = false;
            dialog.MinimizeBox = false;
            dialog.StartPosition = FormStartPosition.CenterParent;
            return ok;
        }
    }
}
