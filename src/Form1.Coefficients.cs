/*
 * Handles the buttons, menus and label double-clicks of a calibration window. The handlers read
 * values from labels or from small input dialogs, work out linear calibration coefficients, and
 * send them to the device at slave_adress over serialPort1 through mod1's write_16_float_modbus
 * and write_06_int_modbus. Most handlers run in the same order: disable timer1, confirm or collect
 * input, check ranges, write a register, then re-enable timer1. Capture buttons copy a live
 * reading from label16 or label47 into a point label, and double-click handlers let the user
 * overwrite point labels by hand. Compute buttons parse those labels back with float.Parse, so bad
 * text is caught only when a compute button is pressed. Several registers are shared between
 * handlers: 12 is written by four of them, and 8, 14, 16 and 28 by more than one each.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports; // SerialPort类的支持
using System.Threading; // Thread类的支持

namespace EC_CALI
{
    public partial class Form1 : Form
    {

        #region 基础测量/校准界面

        /// <summary>
        /// Writes the entered value as one float to register 12, but only if it lies from 0.01 to
        /// 0.05. If the dialog is cancelled, nothing is written, and the default 0.02 in H never
        /// reaches the write.
        /// </summary>
        private void button4_Click_1(object sender, EventArgs e)
        {
            // Pausing timer1 stops its Tick handler from running while the modal dialog is open
            // and the frame goes out on serialPort1. Every path below turns it back on.
            timer1.Enabled = false;
            float H = 0.02f;
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";

            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                H = form3.fconst;

                if (H > 5e-2 || H < 1e-2)
                {
                    MessageBox.Show("异常数据 0.01< x < 0.05");
                }
                else
                {
                    float[] pb = new float[1];
                    pb[0] = H;
                    mod1.write_16_float_modbus(serialPort1, slave_adress, 12, pb, 1);
                }
            }

            form3.Close();
            timer1.Enabled = true;
        }

        /// <summary>
        /// Pre-fills the dialog with the label's current text so the user edits the value instead
        /// of retyping it. The text is stored unchecked; button17_Click parses it later, and a
        /// non-number there aborts the whole write.
        /// </summary>
        private void label135_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            form3.textBox1.Text = label135.Text;
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label135.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        /// <summary>
        /// Same pre-filled edit as label135. This label is the sixth of the eight floats that
        /// button17_Click sends.
        /// </summary>
        private void label133_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            form3.textBox1.Text = label133.Text;
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label133.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        /// <summary>
        /// Same pre-filled edit as label135. The stored text is not validated or parsed in this
        /// handler.
        /// </summary>
        private void label142_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            form3.textBox1.Text = label142.Text;
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label142.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        /// <summary>
        /// Same pre-filled edit as label135. The stored text is not validated or parsed in this
        /// handler.
        /// </summary>
        private void label139_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            form3.textBox1.Text = label139.Text;
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label139.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        /// <summary>
        /// Sends eight consecutive floats starting at register 48, in this order: label165,
        /// label204, label135, label138, label213, label133, label137, label212. The last six are
        /// the three slopes, then the three intercepts, that button29_Click fills in. The first two
        /// are the temperatures it reads as air_T1 and n2_T2.
        /// </summary>
        private void button17_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            //写入kb值
            DialogResult result = MessageBox.Show("慎重操作！", "确定写入吗？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

            if (result == DialogResult.OK)
            {
                float[] pb = new float[8];
                // All eight parses share one try block. A single blank or non-numeric label
                // therefore cancels the whole write, and no partial block is sent.
                try
                {
                    pb[0] = float.Parse(label165.Text);
                    pb[1] = float.Parse(label204.Text);
                    pb[2] = float.Parse(label135.Text);
                    pb[3] = float.Parse(label138.Text);
                    pb[4] = float.Parse(label213.Text);

                    pb[5] = float.Parse(label133.Text);
                    pb[6] = float.Parse(label137.Text);
                    pb[7] = float.Parse(label212.Text);
                }
                catch
                {
                    MessageBox.Show("数据不正常！");
                    timer1.Enabled = true;
                    return;
                }


                sh1.flag_16_rev = false;
                label215.Text = "已发送"; //提示
                mod1.write_16_float_modbus(serialPort1, slave_adress, 48, pb, 8);


            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// Writes the entered value as one float to register 46, but only when it is above zero.
        /// Zero or a negative value is dropped without any message.
        /// </summary>
        private void button18_Click(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            timer1.Enabled = false;
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                //写入温度补偿系数
                float[] pb = new float[1];

                pb[0] = form3.fconst;
                if (pb[0] > 0) mod1.write_16_float_modbus(serialPort1, slave_adress, 46, pb, 1);
            }
            form3.Close();
            timer1.Enabled = true;
        }

        /// <summary>
        /// Two-point fit. The readings captured in label110 and label147 pair with the reference
        /// values in label148 and label149, giving a slope K and an intercept B that map reading to
        /// reference.
        /// </summary>
        private void button19_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            float EC1, EC_C1, EC2, EC_C2;

            try
            {
                EC1 = float.Parse(label110.Text);
                EC_C1 = float.Parse(label148.Text);
                EC2 = float.Parse(label147.Text);
                EC_C2 = float.Parse(label149.Text);
            }
            catch
            {
                MessageBox.Show("数据不正常！");
                timer1.Enabled = true;
                return;
            }

            float K, B;
            // Example: readings 100 and 1000 with references 110 and 1090 give K = 980 / 900 ≈
            // 1.0889 and B = 110 − 1.0889 × 100 ≈ 1.11, which passes the limits below.
            K = (EC_C2 - EC_C1) / (EC2 - EC1);
            B = EC_C1 - K * EC1;

            // The slope must lie from 0.3 to 3 and the intercept within ±50. Outside that window a
            // message is shown and nothing is written.
            if (K > 3.0f || K < 0.3 || B < -50.0f || B > 50.0f)
            {
                MessageBox.Show("K,B值异常！");
            }
            else
            {
                // The confirm box shows K as Ksvb and B as Ksvc to seven decimals, so the user
                // sees exactly what will be sent.
                DialogResult result = MessageBox.Show("Ksvb = " + K.ToString("F7") + "\r\nKsvc = " + B.ToString("F7") + "\r\n",
                    "确定更新参数吗？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (result == DialogResult.OK)
                {
                    float[] pb = new float[2];
                    pb[0] = K;
                    pb[1] = B;
                    // K and B go out as two consecutive floats starting at register 8.
                    // button20_Click writes 1 and 0 to the same pair.
                    mod1.write_16_float_modbus(serialPort1, slave_adress, 8, pb, 2); //k b 是8 9 地址

                }


            }
            timer1.Enabled = true;

        }

        /// <summary>
        /// Writes slope 1 and intercept 0 to the register-8 pair, which replaces whatever
        /// button19_Click last wrote there.
        /// </summary>
        private void button20_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            DialogResult result = MessageBox.Show("确定操作！", "确定清除吗？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

            if (result == DialogResult.OK)
            {
                float[] pb = new float[2];

                pb[0] = 1;
                pb[1] = 0;

                mod1.write_16_float_modbus(serialPort1, slave_adress, 8, pb, 2); //k b 是8 9 地址

            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// Writes the integer 1 to register 26 once the user confirms the probe has rested in air.
        /// The follow-up message appears right after the call, and no reply is checked here.
        /// </summary>
        private void button21_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            DialogResult result = MessageBox.Show("在空气中放置>100秒,等温度稳定后->确定", "校准操作！", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK)
            {
                mod1.write_06_int_modbus(serialPort1, slave_adress, 26, 1);

                MessageBox.Show("设置已发送.");
            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// fbuffer is never filled, so the single float written to register 34 is 0.
        /// </summary>
        private void button24_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            DialogResult result = MessageBox.Show("确定操作！", "确定清除吗？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK)
            {
                float[] fbuffer = new float[1];

                mod1.write_16_float_modbus(serialPort1, slave_adress, 34, fbuffer, 1);
            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// Same confirm-and-write pattern as button21_Click, but it writes 1 to register 28.
        /// button26_Click writes a user-chosen value to that same register.
        /// </summary>
        private void button22_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            DialogResult result = MessageBox.Show("在无氧水中放>100秒,等温度其稳定后->确定", "确定操作！", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK)
            {
                mod1.write_06_int_modbus(serialPort1, slave_adress, 28, 1);

                MessageBox.Show("设置已发送.");
            }
            timer1.Enabled = true;

        }

        /// <summary>
        /// Writes the entered value as one float to register 12 with no range check. button4_Click
        /// writes the same register but only within 0.01 to 0.05.
        /// </summary>
        private void button23_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            Form3 form3 = new Form3();
            form3.Text = "设定气压：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                float[] fbuffer = new float[1];
                fbuffer[0] = form3.fconst;
                mod1.write_16_float_modbus(serialPort1, slave_adress, 12, fbuffer, 1);
            }
            form3.Close();
            timer1.Enabled = true;
        }

        /// <summary>
        /// Same as button23_Click, but the float goes to register 14. button44_Click and
        /// button43_Click also write starting at that register.
        /// </summary>
        private void button25_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            Form3 form3 = new Form3();
            form3.Text = "设定气压：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                float[] fbuffer = new float[1];
                fbuffer[0] = form3.fconst;
                mod1.write_16_float_modbus(serialPort1, slave_adress, 14, fbuffer, 1);
            }
            form3.Close();
            timer1.Enabled = true;
        }

        /// <summary>
        /// Casts form7.fubt to UInt16 and writes it to register 28. The value is not range-checked
        /// before sending.
        /// </summary>
        private void button26_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            Form7 form7 = new Form7();
            if (form7.ShowDialog(this) == DialogResult.OK)
            {
                UInt16 data = (ushort)form7.fubt;
                mod1.write_06_int_modbus(serialPort1, slave_adress, 28, data);
                MessageBox.Show("设置已发送.");
            }
            form7.Close();
            timer1.Enabled = true;
        }


        /// <summary>
        /// Works out the expected value for the first calibration point. It only runs when
        /// fvalue[2] lies from 0.001 to 10, and it copies label16 and label113 into label156 and
        /// label157 before calculating.
        /// </summary>
        private void button27_Click(object sender, EventArgs e)
        {
            int i = 0;
            if (sh1.fvalue[2] < 0.001 || sh1.fvalue[2] > 10)
            {
                MessageBox.Show("不在范围内");
                return;
            }
            label156.Text = label16.Text;//DO1(N2)
            label157.Text = label113.Text;//P1
            // Stops at the first whole number greater than fvalue[2]. For 7.3 it stops at i = 8,
            // so table entries 7 and 8 bracket the value; with this handler's guard, i ends
            // between 1 and 11.
            for (i = 0; i < 42; i++)
            {
                if (sh1.fvalue[2] < i)
                    break;
            }
            double O2;
            // The closed-form fallback covers temperatures below 0 (i = 0) and from 40 up, past
            // the table's last entry (index 40). For example, T = 20 would give 468 / 51.6 ≈ 9.07.
            if (i == 0 || i > 40)
            {
                O2 = 468.0f / (sh1.fvalue[2] + 31.6f);
            }
            else
            {
                // CX0 is the step between neighbouring table entries, and CX1 is the intercept of
                // the line through entry i. The result equals O2_air[i] − (i − T) × CX0. For T =
                // 7.3 that is O2_air[8] − 0.7 × (O2_air[8] − O2_air[7]).
                double CX0, CX1;
                CX0 = cali_do.O2_air[i] - cali_do.O2_air[i - 1];
                CX1 = cali_do.O2_air[i] - i * CX0;

                O2 = sh1.fvalue[2] * CX0 + CX1;
            }

            // Scales the value by fvalue[6] / 101.325. For example, 101.325 leaves it unchanged
            // and 90 multiplies it by about 0.888. The result is shown to two decimals in
            // label159, which button29_Click reads as n2_do1m.
            O2 = sh1.fvalue[6] / 101.325f * O2;

            label159.Text = O2.ToString("F2");
        }

        /// <summary>
        /// Same calculation as button27_Click for the second point, guarded to fvalue[2] from 10 to
        /// 20, so i ends between 11 and 21. It fills label165, label163 and label161, which
        /// button29_Click reads as air_T1, air_do1_cal and air_do1m.
        /// </summary>
        private void button28_Click(object sender, EventArgs e)
        {
            int i = 0;
            if (sh1.fvalue[2] > 20 || sh1.fvalue[2] < 10)
            {
                MessageBox.Show("不在范围内");
                return;
            }
            label165.Text = label16.Text;//DO2（AIR）
            label163.Text = label113.Text;//P2
            for (i = 0; i < 42; i++)
            {
                if (sh1.fvalue[2] < i)
                    break;
            }
            double O2;
            if (i == 0 || i > 40)
            {
                O2 = 468.0f / (sh1.fvalue[2] + 31.6f);
            }
            else
            {
                double CX0, CX1;
                CX0 = cali_do.O2_air[i] - cali_do.O2_air[i - 1];
                CX1 = cali_do.O2_air[i] - i * CX0;

                O2 = sh1.fvalue[2] * CX0 + CX1;
            }


            O2 = sh1.fvalue[6] / 101.325f * O2;

            label161.Text = O2.ToString("F2");
        }

        /// <summary>
        /// Builds one coefficient per point from four label triples as k = (P(T) / cal − 1) / m. P
        /// is the quadratic whose coefficients are fvalue[18], fvalue[19] and fvalue[20].
        /// Neighbouring points are then joined into three straight segments. The results only fill
        /// labels; button17_Click sends them.
        /// </summary>
        private void button29_Click(object sender, EventArgs e)
        {
            float n2_T1, n2_do1_cal, n2_do1m, air_T1, air_do1_cal, air_do1m;

            float n2_T2, n2_do2_cal, n2_do2m, n2_T3, n2_do3_cal, n2_do3m;


            // Any blank or non-numeric label among the twelve aborts the computation before any
            // coefficient is changed.
            try
            {
                n2_T1 = float.Parse(label156.Text);
                n2_do1_cal = float.Parse(label157.Text);
                n2_do1m = float.Parse(label159.Text);//DO1(N2)

                air_T1 = float.Parse(label165.Text);
                air_do1_cal = float.Parse(label163.Text);
                air_do1m = float.Parse(label161.Text);//DO2（AIR）

                n2_T2 = float.Parse(label204.Text);
                n2_do2_cal = float.Parse(label202.Text);
                n2_do2m = float.Parse(label200.Text);

                n2_T3 = float.Parse(label210.Text);
                n2_do3_cal = float.Parse(label208.Text);
                n2_do3m = float.Parse(label206.Text);

            }
            catch
            {
                MessageBox.Show("数据不正常！");
                return;
            }

            float k1, k2, k3, k4;

            // Example: P(n2_T1) = 20, n2_do1_cal = 10 and n2_do1m = 5 give k1 = (20 / 10 − 1) / 5
            // = 0.2.
            k1 = (sh1.fvalue[18] * n2_T1 * n2_T1 + sh1.fvalue[19] * n2_T1 + sh1.fvalue[20]) / n2_do1_cal - 1.0f;

            k1 = k1 / n2_do1m;


            k2 = (sh1.fvalue[18] * air_T1 * air_T1 + sh1.fvalue[19] * air_T1 + sh1.fvalue[20]) / air_do1_cal - 1.0f;

            k2 = k2 / air_do1m;

            k3 = (sh1.fvalue[18] * n2_T2 * n2_T2 + sh1.fvalue[19] * n2_T2 + sh1.fvalue[20]) / n2_do2_cal - 1.0f;

            k3 = k3 / n2_do2m;

            k4 = (sh1.fvalue[18] * n2_T3 * n2_T3 + sh1.fvalue[19] * n2_T3 + sh1.fvalue[20]) / n2_do3_cal - 1.0f;

            k4 = k4 / n2_do3m;

            // Segments run in the order n2_T1, air_T1, n2_T2, n2_T3. The only spacing checked is
            // that air_T1 is at least 1 above n2_T1.
            if (air_T1 - n2_T1 < 1)
            {
                MessageBox.Show("温差太小，不宜使用");
            }
            else
            {
                float ks1, bs1, ks2, bs2, ks3, bs3;

                // Example: k1 = 0.2 at 10 and k2 = 0.4 at 20 give ks1 = 0.2 / 10 = 0.02 and bs1 =
                // 0.2 − 0.02 × 10 = 0.
                ks1 = (k2 - k1) / (air_T1 - n2_T1);// 用 二 减一
                bs1 = k1 - ks1 * n2_T1;

                ks2 = (k3 - k2) / (n2_T2 - air_T1); //用 三 减二
                bs2 = k2 - ks2 * air_T1;

                ks3 = (k4 - k3) / (n2_T3 - n2_T2);
                bs3 = k3 - ks3 * n2_T2;

                // Each segment needs a slope from 0 to 0.1 and an intercept within ±10. The
                // segments are checked in order, only the first failure is reported, and no label
                // changes on any failure.
                if (ks1 > 0.1 || ks1 < 0.0f || bs1 < -10.0f || bs1 > 10.0f)
                {
                    MessageBox.Show("K1,B1值异常！");
                }
                else if (ks2 > 0.1 || ks2 < 0.0f || bs2 < -10.0f || bs2 > 10.0f)
                {
                    MessageBox.Show("K2,B2值异常！");
                }
                else if (ks3 > 0.1 || ks3 < 0.0f || bs3 < -10.0f || bs3 > 10.0f)
                {
                    MessageBox.Show("K3,B3值异常！");
                }
                else
                {
                    DialogResult result = MessageBox.Show("Ksvb1 = " + ks1.ToString("F7") + "Ksvc1 = " + bs1.ToString("F7") +
                        "\r\nKsvb2 = " + ks2.ToString("F7") + "Ksvc2 = " + bs2.ToString("F7") +
                        "\r\nKsvb3 = " + ks3.ToString("F7") + "Ksvc3 = " + bs3.ToString("F7") + "\r\n",
                        "确定更新参数吗？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

                    if (result == DialogResult.OK)
                    {
                        // Writes the three slope/intercept pairs to seven decimals into the labels
                        // that button17_Click sends from register 48.
                        label135.Text = ks1.ToString("F7");
                        label133.Text = bs1.ToString("F7");
                        label138.Text = ks2.ToString("F7");
                        label137.Text = bs2.ToString("F7");
                        label213.Text = ks3.ToString("F7");
                        label212.Text = bs3.ToString("F7");

                    }

                }
            }




        }



        /// <summary>
        /// Point editors that start blank, unlike the pre-filled ones above. The typed text is
        /// stored unchecked and is parsed only by button29_Click.
        /// </summary>
        private void label156_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label156.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        private void label157_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label157.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        private void label159_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label159.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        private void label165_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label165.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        private void label163_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label163.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        private void label161_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label161.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        /// <summary>
        /// Writes 1 to register 4321 only when the typed text exactly matches a fixed code. Any
        /// other text shows a warning and sends nothing.
        /// </summary>
        private void 厂家保留3ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "厂家输入值：";
            timer1.Enabled = false;
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                if (form3.textBox1.Text == "8888")
                {
                    mod1.write_06_int_modbus(serialPort1, slave_adress, 4321, 1);
                }
                else
                {
                    MessageBox.Show("输入错误 , 多次错误可能会损坏电极！");
                }
            }
            form3.Close();
            timer1.Enabled = true;
        }

        private void 厂家保留2ToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void 厂家保留1ToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Captures the current reading from label16 as the first EC point, which button19_Click
        /// parses as EC1.
        /// </summary>
        private void button30_Click(object sender, EventArgs e)
        {
            label110.Text = label16.Text; // EC1
        }

        /// <summary>
        /// Captures the current reading from label16 as the second EC point, which button19_Click
        /// parses as EC2.
        /// </summary>
        private void button31_Click(object sender, EventArgs e)
        {
            label147.Text = label16.Text; //EC2
        }

        /// <summary>
        /// Editors for the EC point labels. label148 and label149 hold the reference values that
        /// button19_Click pairs with the two captured readings.
        /// </summary>
        private void label110_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label110.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        private void label147_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label147.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        private void label148_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label148.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        private void label149_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label149.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        #endregion
        #region 菜单功能
        /// <summary>
        /// Writes 0 to register 1000 after confirmation. 设为新版ToolStripMenuItem_Click writes 1 or 3
        /// to the same register.
        /// </summary>
        private void 设为老版ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            DialogResult result = MessageBox.Show("更改版本！", "确定吗？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK)
            {
                mod1.write_06_int_modbus(serialPort1, slave_adress, 1000, 0);
            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// When name_sensor is exactly "ORP", 3 is written; any other sensor name writes 1.
        /// </summary>
        private void 设为新版ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            DialogResult result = MessageBox.Show("更改版本！", "确定吗？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK)
            {
                if (name_sensor == "ORP")
                    mod1.write_06_int_modbus(serialPort1, slave_adress, 1000, 3); //ORP类型固定为3 ，不同型号不加区分
                else
                    mod1.write_06_int_modbus(serialPort1, slave_adress, 1000, 1);
            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// Convert.ToUInt16 rounds to the nearest whole number; a value outside 0–65535 is refused
        /// and nothing is sent.
        /// </summary>
        private void eC小值去除ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            UInt16 data;
            Form3 form3 = new Form3();
            form3.Text = "常数除以该值为小值：";

            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    data = Convert.ToUInt16(form3.fconst);
                    mod1.write_06_int_modbus(serialPort1, slave_adress, 90, data);
                }
                catch (OverflowException)
                {
                    MessageBox.Show("异常数据!");
                }
            }
            timer1.Enabled = true;
        }
        #endregion


        #region ph

        /// <summary>
        /// Needs a calibration point to be selected (ph_num non-zero). It stores fvalue[1] in slot
        /// 0 of ph_fact_mv and shows it rounded to a whole number in blue.
        /// </summary>
        private void label30_DoubleClick(object sender, EventArgs e)
        {
            if (cali_ph.ph_num == 0)
            {
                MessageBox.Show("未选择校准点，无法确认！");
                return;
            }
            cali_ph.ph_fact_mv[0] = sh1.fvalue[1];
            label48.ForeColor = Color.Blue;
            label48.Text = cali_ph.ph_fact_mv[0].ToString("F0");
        }

        /// <summary>
        /// Same capture as label30_DoubleClick, but into slot 1, shown in label46.
        /// </summary>
        private void label31_DoubleClick(object sender, EventArgs e)
        {
            if (cali_ph.ph_num == 0)
            {
                MessageBox.Show("未选择校准点，无法确认！");
                return;
            }
            cali_ph.ph_fact_mv[1] = sh1.fvalue[1];
            label46.ForeColor = Color.Blue;
            label46.Text = cali_ph.ph_fact_mv[1].ToString("F0");
        }

        /// <summary>
        /// Same capture as label30_DoubleClick, but into slot 2, shown in label45.
        /// </summary>
        private void label32_DoubleClick(object sender, EventArgs e)
        {
            if (cali_ph.ph_num == 0)
            {
                MessageBox.Show("未选择校准点，无法确认！");
                return;
            }
            cali_ph.ph_fact_mv[2] = sh1.fvalue[1];
            label45.ForeColor = Color.Blue;
            label45.Text = cali_ph.ph_fact_mv[2].ToString("F0");
        }

        /// <summary>
        /// Runs only while label43 reads "自动". It writes entered − fvalue[2] + fvalue[8] to
        /// register 16. Example: entering 25 when fvalue[2] is 24.5 and fvalue[8] is 0.3 sends 0.8,
        /// so the new value builds on the current fvalue[8] instead of starting from zero.
        /// </summary>
        private void button32_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            if (label43.Text != "自动")
            {
                MessageBox.Show("请切换至自动补偿模式。");
                timer1.Enabled = true;
                return;
            }

            Form3 form3 = new Form3();
            form3.Text = "校准温度值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {

                //温度校准  send  方法 ！
                float[] pb = new float[1];

                pb[0] = form3.fconst - sh1.fvalue[2] + sh1.fvalue[8];
                mod1.write_16_float_modbus(serialPort1, slave_adress, 16, pb, 1);


            }
            form3.Close();
            timer1.Enabled = true;
        }

        /// <summary>
        /// Copies the live value in label47 into the first millivolt point, which button35_Click
        /// parses as mv1.
        /// </summary>
        private void button33_Click(object sender, EventArgs e)
        {
            label186.Text = label47.Text;//实际测量电压

        }

        /// <summary>
        /// Copies the live value in label47 into the second millivolt point, which button35_Click
        /// parses as mv2.
        /// </summary>
        private void button34_Click(object sender, EventArgs e)
        {
            label187.Text = label47.Text;
        }

        /// <summary>
        /// "-----" in either millivolt label means that point has not been captured, so this check
        /// runs before any parsing.
        /// </summary>
        private void button35_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            if (label186.Text == "-----" || label187.Text == "-----")
            {
                MessageBox.Show("标准液未匹配完成！");
                timer1.Enabled = true;
                return;
            }
            float mv1, mv2, ph1, ph2;

            try
            {
                mv1 = float.Parse(label186.Text);
                mv2 = float.Parse(label187.Text);
                ph1 = float.Parse(label182.Text);
                ph2 = float.Parse(label184.Text);
            }
            catch
            {
                MessageBox.Show("数据不正常！");
                timer1.Enabled = true;
                return;
            }

            // Requires mv2 to be strictly above mv1 and ph2 to be at least ph1. Otherwise the
            // slope would be negative or undefined, so nothing is computed.
            if (mv2 <= mv1 || ph2 < ph1)
            {
                MessageBox.Show("数据异常！");
                timer1.Enabled = true;
                return;
            }


            float K, B;
            // Example: mv1 = 100, mv2 = 200, ph1 = 4 and ph2 = 7 give K = 3 / 100 = 0.03 and B = 4
            // − 3 = 1.
            K = (ph2 - ph1) / (mv2 - mv1);
            B = ph1 - K * mv1;

            DialogResult result = MessageBox.Show("K = " + K.ToString("F5") + "\r\nB = " + B.ToString("F5") + "\r\n",
                "确定更新参数吗？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

            if (result == DialogResult.OK)
            {
                float[] pb = new float[2];

                pb[0] = K;
                pb[1] = B;

                // K and B go out as two floats starting at register 12, the same register that
                // button4_Click, button23_Click and button38_Click write as a single float.
                mod1.write_16_float_modbus(serialPort1, slave_adress, 12, pb, 2);

            }



            timer1.Enabled = true;

        }

        /// <summary>
        /// Same positive-only single-float write as button18_Click, but to register 6.
        /// </summary>
        private void button36_Click(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            timer1.Enabled = false;
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                //写入温度补偿系数
                float[] pb = new float[1];

                pb[0] = form3.fconst;
                if (pb[0] > 0) mod1.write_16_float_modbus(serialPort1, slave_adress, 6, pb, 1);
            }
            form3.Close();
            timer1.Enabled = true;
        }

        private void label182_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label182.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        private void label184_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label184.Text = form3.textBox1.Text;
            }

            form3.Close();
        }
        #endregion
        #region 其他
        /// <summary>
        /// Accepts only 0 to 4, matching the choices listed in the dialog title. Anything above 4
        /// is refused, and an accepted value is written as an integer to register 30.
        /// </summary>
        private void button37_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            UInt16 data = 0;
            Form3 form3 = new Form3();
            form3.Text = "0-EC 1-电阻率 2-T 3-TDS 4-SALT";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                data = (ushort)form3.fconst;
                if (data > 4)
                {
                    MessageBox.Show("异常数据!");
                }
                else mod1.write_06_int_modbus(serialPort1, slave_adress, 30, data);
            }



            form3.Close();
            timer1.Enabled = true;
        }
        #endregion

        #region 温度系数复位
        /// <summary>
        /// After confirmation, writes the fixed float 0.0197 to register 12.
        /// </summary>
        private void button38_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;

            float[] pb = new float[] { 0.0197f };

            DialogResult result = MessageBox.Show("复位补偿系数为0.0197", "确定复位吗？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK) mod1.write_16_float_modbus(serialPort1, slave_adress, 12, pb, 1);

            timer1.Enabled = true;
        }

        /// <summary>
        /// Same offset calculation as button32_Click, but it subtracts fvalue[0] instead of
        /// fvalue[2] and does not check label43.
        /// </summary>
        private void button39_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            Form3 form3 = new Form3();
            form3.Text = "校准温度值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {

                //温度校准  send  方法 ！
                float[] pb = new float[1];

                pb[0] = form3.fconst - sh1.fvalue[0] + sh1.fvalue[8];
                mod1.write_16_float_modbus(serialPort1, slave_adress, 16, pb, 1);


            }
            form3.Close();
            timer1.Enabled = true;

        }

        /// <summary>
        /// pb is never filled, so confirming writes a single 0 float to register 16. This clears
        /// what button32_Click or button39_Click stored there.
        /// </summary>
        private void button40_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            float[] pb = new float[1];

            DialogResult result = MessageBox.Show("清除校准", "确定吗？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK) mod1.write_16_float_modbus(serialPort1, slave_adress, 16, pb, 1);

            timer1.Enabled = true;

        }
        #endregion

        #region 菜单修改浮点类型
        /// <summary>
        /// Writes 0 to register 50 after confirmation; 设置反浮点ToolStripMenuItem_Click writes 1 to the
        /// same register.
        /// </summary>
        private void 设置正浮点ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            DialogResult result = MessageBox.Show("更改浮点类型正浮点", "确定吗？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK)
            {
                mod1.write_06_int_modbus(serialPort1, slave_adress, 50, 0);
            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// Writes 1 to register 50 after confirmation, the opposite setting to
        /// 设置正浮点ToolStripMenuItem_Click.
        /// </summary>
        private void 设置反浮点ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            DialogResult result = MessageBox.Show("更改浮点类型反浮点", "确定吗？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK)
            {
                mod1.write_06_int_modbus(serialPort1, slave_adress, 50, 1);
            }
            timer1.Enabled = true;
        }

        #endregion 菜单修改浮点类型



        #region ORP和 PH标定
        /// <summary>
        /// Captures the live label16 reading as the first ORP point, which button44_Click parses as
        /// ORP1.
        /// </summary>
        private void button42_Click(object sender, EventArgs e)
        {
            label197.Text = label16.Text;
        }

        /// <summary>
        /// Captures the live label16 reading as the second ORP point, which button44_Click parses
        /// as ORP2.
        /// </summary>
        private void button41_Click(object sender, EventArgs e)
        {
            label196.Text = label16.Text;
        }

        /// <summary>
        /// Same two-point fit and the same 0.3–3 slope and ±50 intercept limits as button19_Click.
        /// It uses the ORP labels and writes the pair starting at register 14.
        /// </summary>
        private void button44_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            float ORP1, ORP_C1, ORP2, ORP_C2;

            try
            {
                ORP1 = float.Parse(label197.Text);
                ORP_C1 = float.Parse(label195.Text);
                ORP2 = float.Parse(label196.Text);
                ORP_C2 = float.Parse(label194.Text);
            }
            catch
            {
                MessageBox.Show("数据不正常！");
                timer1.Enabled = true;
                return;
            }

            float K, B;
            // Example: readings 200 and 400 with references 210 and 420 give K = 210 / 200 = 1.05
            // and B = 210 − 210 = 0.
            K = (ORP_C2 - ORP_C1) / (ORP2 - ORP1);
            B = ORP_C1 - K * ORP1;

            if (K > 3.0f || K < 0.3 || B < -50.0f || B > 50.0f)
            {
                MessageBox.Show("K,B值异常！");
            }
            else
            {
                DialogResult result = MessageBox.Show("Ksvb = " + K.ToString("F7") + "\r\nKsvc = " + B.ToString("F7") + "\r\n",
                    "确定更新参数吗？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (result == DialogResult.OK)
                {
                    float[] pb = new float[2];
                    pb[0] = K;
                    pb[1] = B;
                    mod1.write_16_float_modbus(serialPort1, slave_adress, 14, pb, 2);

                }


            }
            timer1.Enabled = true;

        }

        /// <summary>
        /// Writes slope 1 and intercept 0 starting at register 14, which replaces the pair that
        /// button44_Click last sent.
        /// </summary>
        private void button43_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            DialogResult result = MessageBox.Show("确定操作！", "确定清除吗？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

            if (result == DialogResult.OK)
            {
                float[] pb = new float[2];

                pb[0] = 1;
                pb[1] = 0;

                mod1.write_16_float_modbus(serialPort1, slave_adress, 14, pb, 2);

            }
            timer1.Enabled = true;
        }


        /// <summary>
        /// Editors for the ORP point labels. Their text is parsed only by button44_Click, where any
        /// non-number aborts before a write.
        /// </summary>
        private void label197_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label197.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        private void label195_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label195.Text = form3.textBox1.Text;
            }

            form3.Close();
        }

        private void label196_DoubleClick(object sender, EventArgs e)
        {
            Form3 form3 = new Form3();
            form3.Text = "手动输入值：";
            if (form3.ShowDialog(this) == DialogResult.OK)
            {
                label196.Text = form3.textBox1.Text;
            }

            form3.Close();
        }
        #endregion ORP
    }
}
