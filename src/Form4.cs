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
            Text = title;
            Form3.AddOkCancel(this, 20 + 26 * choices.Length).Click += delegate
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
        }
    }
}
