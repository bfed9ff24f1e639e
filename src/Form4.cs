using System.Drawing;
using System.Windows.Forms;

namespace EC_CALI
{
    /// <summary>
    /// pH buffer choice. After OK, count is how many were ticked (at most three, in rising pH),
    /// value their pH and mv their mV at 25 ℃, (7 - pH) × 59.16.
    /// </summary>
    public class Form4 : Form
    {
        public int count;
        public double[] value = new double[3];
        public double[] mv = new double[3];

        public Form4() : this("选择pH标液（最多3个）", new double[] { 1.68, 4.00, 6.86, 7.00, 9.18, 10.01, 12.45 }, "F2")
        {
        }

        protected Form4(string title, double[] choices, string format)
        {
            CheckBox[] boxes = new CheckBox[choices.Length];
            for (int i = 0; i < choices.Length; i++)
            {
                boxes[i] = new CheckBox();
                boxes[i].SetBounds(12, 12 + 26 * i, 200, 21);
                boxes[i].Text = choices[i].ToString(format);
                Controls.Add(boxes[i]);
            }
            Button ok = new Button();
            Button cancel = new Button();
            int y = 20 + 26 * choices.Length;
            ok.SetBounds(12, y, 130, 25);
            ok.Text = "确定";
            ok.DialogResult = DialogResult.OK;
            ok.Click += delegate
            {
                count = 0;
                for (int i = 0; i < choices.Length; i++)
                    if (boxes[i].Checked && (count < value.Length))
                    {
                        value[count] = choices[i];
                        mv[count] = (7 - choices[i]) * 59.16;
                        count++;
                    }
            };
            cancel.SetBounds(158, y, 130, 25);
            cancel.Text = "取消";
            cancel.DialogResult = DialogResult.Cancel;
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Text = title;
            ClientSize = new Size(300, y + 37);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
        }
    }
}
