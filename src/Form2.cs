using System.Drawing;
using System.Windows.Forms;

namespace EC_CALI
{
    /// <summary>
    /// Compensation mode: 自动 or 手动; for 手动, fconst is the temperature typed in the box.
    /// </summary>
    public class Form2 : Form3
    {
        public RadioButton radioButton1 = new RadioButton();
        public RadioButton radioButton2 = new RadioButton();

        public Form2()
        {
            Text = "温度补偿（手动时输入温度）";
            foreach (Control c in Controls)
                c.Top += 30;
            radioButton1.SetBounds(12, 12, 130, 21);
            radioButton1.Text = "自动";
            radioButton1.Checked = true;
            radioButton2.SetBounds(158, 12, 130, 21);
            radioButton2.Text = "手动";
            textBox1.Text = "25.0";
            ClientSize = new Size(300, 111);
            Controls.Add(radioButton1);
            Controls.Add(radioButton2);
        }
    }
}
