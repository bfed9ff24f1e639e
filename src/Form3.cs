using System.Drawing;
using System.Windows.Forms;

namespace EC_CALI
{
    /// <summary>
    /// Number entry. Callers set Text to their prompt and may prefill textBox1. After OK, fconst
    /// holds the number typed; text that is no number gives 0, which the callers' checks refuse.
    /// </summary>
    public class Form3 : Form
    {
        public TextBox textBox1 = new TextBox();
        public float fconst;

        public Form3()
        {
            Button ok = new Button();
            Button cancel = new Button();
            textBox1.SetBounds(12, 12, 276, 21);
            ok.SetBounds(12, 44, 130, 25);
            ok.Text = "确定";
            ok.DialogResult = DialogResult.OK;
            ok.Click += delegate { float.TryParse(textBox1.Text, out fconst); };
            cancel.SetBounds(158, 44, 130, 25);
            cancel.Text = "取消";
            cancel.DialogResult = DialogResult.Cancel;
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(300, 81);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Controls.AddRange(new Control[] { textBox1, ok, cancel });
        }
    }
}
