/*
 * Runs an automatic calibration and lets the operator edit the values it collects. button47 sets
 * dt0 and cali_step and starts timer5, and button48 stops it. Each timer5 tick checks the time
 * elapsed since dt0. Once a stage's wait is over, it copies label16 and label113 into that stage's
 * labels, computes a value from sh1.fvalue[2] and the cali_do.O2_air table, resets dt0 and moves
 * to the next stage. Stage 5 parses the twelve captured labels and fits three line segments. It
 * then sends eight floats over Modbus, re-sending every three seconds until label215 reads 收到回应.
 * The double-click handlers and button46/button45 can overwrite captured labels before stage 5
 * parses them.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;

namespace EC_CALI
{
    public partial class Form1 : Form
    {
        //*******************************
        private void label194_DoubleClick(object sender, EventArgs e)
        {
            // Form3 is shown modally, and only an OK result copies textBox1 into the label. The
            // text is not checked here.
            Form3 form = new Form3();
            form.Text = "手动输入值：";
            if (form.ShowDialog(this) == DialogResult.OK) //   
            {
                label194.Text = form.textBox1.Text;
            }
            form.Close();
        }

        //*******************************
        //  估算
        private void button46_Click(object sender, EventArgs e)
        {
            int num = 0;
            // Accepts sh1.fvalue[2] from 20 to 30 inclusive. Outside that range it only shows a
            // message and leaves every label unchanged.
            if (((sh1.fvalue[2] > 30) || (sh1.fvalue[2] < 20)))
            {
                System.Windows.Forms.MessageBox.Show("不在范围内");
            }
            else
            {
                // Fills the third-point labels, the same ones stage 3 of timer5_Tick fills, so
                // this button can supply that point by hand.
                label204.Text = label16.Text;
                label202.Text = label113.Text;
                // Leaves num as the smallest integer strictly above sh1.fvalue[2], capped at 42.
                // For example, 25.3 gives 26, and exactly 25 also gives 26.
                do
                {
                    if (sh1.fvalue[2] < num)
                    {
                        break;
                    }
                    num++;
                }
                while (num <= 41);

                double r;
                // num is 0 only for negative input, and above 40 only for input of 40 or more.
                // Those fall back to the closed formula, so O2_air is read only at indices 0..40.
                if ((num == 0) || (num > 40))
                {
                    r = 468f / (sh1.fvalue[2] + 31.6f);
                }
                else
                {
                    // k is the slope between table entries num-1 and num, and b makes the line
                    // pass through O2_air[num] at num. For 25.3 the result is O2_air[25] + 0.3 ×
                    // (O2_air[26] − O2_air[25]).
                    double k = cali_do.O2_air[num] - cali_do.O2_air[num - 1];
                    double b = cali_do.O2_air[num] - num * k;

                    r = sh1.fvalue[2] * k + b;
                }
                // Scales by sh1.fvalue[6] / 101.325. A reading of 101.325 leaves r unchanged, and
                // 50.6625 halves it.
                r = ((sh1.fvalue[6]) / 101.325f) * r;
                // Stage 5 parses this text, so the later fit uses the two-decimal value shown
                // here.
                label200.Text = r.ToString("F2");



            }
        }

        private void button45_Click(object sender, EventArgs e)
        {
            int num = 0;
            // Same estimate for the fourth point over 30 to 40 inclusive. At exactly 40, num
            // reaches 41, so r comes from 468 / 71.6 ≈ 6.536 before pressure scaling.
            if (((sh1.fvalue[2] > 40) || (sh1.fvalue[2] < 30)))
            {
                System.Windows.Forms.MessageBox.Show("不在范围内");
            }
            else
            {
                // Writes the labels that stage 4 of timer5_Tick fills.
                label210.Text = label16.Text;
                label208.Text = label113.Text;
                do
                {
                    if (sh1.fvalue[2] < num)
                    {
                        break;
                    }
                    num++;
                }
                while (num <= 41);

                double r;
                if ((num == 0) || (num > 40))
                {
                    r = 468f / (sh1.fvalue[2] + 31.6f);
                }
                else
                {
                    double k = cali_do.O2_air[num] - cali_do.O2_air[num - 1];
                    double b = cali_do.O2_air[num] - num * k;

                    r = sh1.fvalue[2] * k + b;
                }
                r = ((sh1.fvalue[6]) / 101.325f) * r;
                label206.Text = r.ToString("F2");



            }
        }

        private void label204_DoubleClick(object sender, EventArgs e)
        {
            // Stage 5 reads label204 with float.Parse, so text entered here that does not parse
            // ends the calibration as unsuccessful.
            Form3 form = new Form3();
            form.Text = "手动输入值：";
            if (form.ShowDialog(this) == DialogResult.OK) //   
            {
                label204.Text = form.textBox1.Text;
            }
            form.Close();
        }

        private void label202_DoubleClick(object sender, EventArgs e)
        {
            Form3 form = new Form3();
            form.Text = "手动输入值：";
            if (form.ShowDialog(this) == DialogResult.OK) //   
            {
                label202.Text = form.textBox1.Text;
            }
            form.Close();
        }

        private void label200_DoubleClick(object sender, EventArgs e)
        {
            Form3 form = new Form3();
            form.Text = "手动输入值：";
            if (form.ShowDialog(this) == DialogResult.OK) //   
            {
                // label200 is the third point's divisor in stage 5, so the value typed here
                // directly scales f3.
                label200.Text = form.textBox1.Text;
            }
            form.Close();
        }
        private void label210_DoubleClick(object sender, EventArgs e)
        {
            Form3 form = new Form3();
            form.Text = "手动输入值：";
            if (form.ShowDialog(this) == DialogResult.OK) //   
            {
                label210.Text = form.textBox1.Text;
            }
            form.Close();
        }

        private void label208_DoubleClick(object sender, EventArgs e)
        {
            Form3 form = new Form3();
            form.Text = "手动输入值：";
            if (form.ShowDialog(this) == DialogResult.OK) //   
            {
                label208.Text = form.textBox1.Text;
            }
            form.Close();
        }

        private void label206_DoubleClick(object sender, EventArgs e)
        {
            Form3 form = new Form3();
            form.Text = "手动输入值：";
            if (form.ShowDialog(this) == DialogResult.OK) //   
            {
                label206.Text = form.textBox1.Text;
            }
            form.Close();
        }

        //***********************************

        private void timer5_Tick(object sender, EventArgs e)
        {
            ulong seconds, minutes;
            // dt0 is set by button47 and reset after every completed stage, so the elapsed time
            // counts from the latest capture.
            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - dt0.Ticks);
            // Both values truncate. minutes is whole minutes, so "minutes > 60" waits until 61 full
            // minutes have passed and "minutes > 30" until 31.
            seconds = (ulong)ts.TotalSeconds;
            minutes = (ulong)ts.TotalMinutes;
            // Shows the stage number and the elapsed time. For example, 125 s shows as 2 minutes 5
            // seconds.
            label217.Text = "第" + cali_step.ToString() + "步 ," + minutes.ToString() + "分钟" + (seconds % 60).ToString() + "秒";
            switch (cali_step)
            {
                // Stage 1 captures the first point into label156, label157 and label159.
                case (1):
                    if (minutes > 60)
                    {
                        int num;
                        num = 0;
                        label156.Text = label16.Text;
                        label157.Text = label113.Text;
                        do
                        {
                            if (sh1.fvalue[2] < num)
                            {
                                break;
                            }
                            num++;
                        }
                        while (num <= 41);
                        double r;
                        if ((num == 0) || (num > 40))
                        {
                            r = 468f / (sh1.fvalue[2] + 31.6f);
                        }
                        else
                        {
                            double k = cali_do.O2_air[num] - cali_do.O2_air[num - 1];
                            double b = cali_do.O2_air[num] - num * k;

                            r = sh1.fvalue[2] * k + b;
                        }
                        r = ((sh1.fvalue[6]) / 101.325f) * r;
                        label159.Text = r.ToString("F2");



                        // Restarting dt0 here makes the next stage's 30-minute wait count from
                        // this capture, not from the start.
                        dt0 = System.DateTime.Now;

                        cali_step++;
                    }
                    break;

                // Stage 2 captures the second point into label165, label163 and label161.
                case (2):
                    if (minutes > 30)
                    {
                        int num;
                        num = 0;


                        label165.Text = label16.Text;
                        label163.Text = label113.Text;
                        do
                        {
                            if (sh1.fvalue[2] < num)
                            {
                                break;
                            }
                            num++;
                        }
                        while (num <= 41);
                        double r;
                        if ((num == 0) || (num > 40))
                        {
                            r = 468f / (sh1.fvalue[2] + 31.6f);
                        }
                        else
                        {
                            double k = cali_do.O2_air[num] - cali_do.O2_air[num - 1];
                            double b = cali_do.O2_air[num] - num * k;

                            r = sh1.fvalue[2] * k + b;
                        }
                        r = ((sh1.fvalue[6]) / 101.325f) * r;
                        label161.Text = r.ToString("F2");

                        dt0 = System.DateTime.Now;

                        cali_step++;
                    }
                    break;

                // Stage 3 fills the same labels as button46.
                case (3):
                    if (minutes > 30)
                    {
                        int num;
                        num = 0;


                        label204.Text = label16.Text;
                        label202.Text = label113.Text;
                        do
                        {
                            if (sh1.fvalue[2] < num)
                            {
                                break;
                            }
                            num++;
                        }
                        while (num <= 41);
                        double r;
                        if ((num == 0) || (num > 40))
                        {
                            r = 468f / (sh1.fvalue[2] + 31.6f);
                        }
                        else
                        {
                            double k = cali_do.O2_air[num] - cali_do.O2_air[num - 1];
                            double b = cali_do.O2_air[num] - num * k;

                            r = sh1.fvalue[2] * k + b;
                        }
                        r = ((sh1.fvalue[6]) / 101.325f) * r;
                        label200.Text = r.ToString("F2");

                        dt0 = System.DateTime.Now;

                        cali_step++;
                    }
                    break;

                // Stage 4 fills the same labels as button45.
                case (4):
                    if (minutes > 30)
                    {
                        int num;
                        num = 0;


                        label210.Text = label16.Text;
                        label208.Text = label113.Text;
                        do
                        {
                            if (sh1.fvalue[2] < num)
                            {
                                break;
                            }
                            num++;
                        }
                        while (num <= 41);
                        double r;
                        if ((num == 0) || (num > 40))
                        {
                            r = 468f / (sh1.fvalue[2] + 31.6f);
                        }
                        else
                        {
                            double k = cali_do.O2_air[num] - cali_do.O2_air[num - 1];
                            double b = cali_do.O2_air[num] - num * k;

                            r = sh1.fvalue[2] * k + b;
                        }
                        r = ((sh1.fvalue[6]) / 101.325f) * r;
                        label206.Text = r.ToString("F2");

                        dt0 = System.DateTime.Now;
                        label215.Text = "下一步";

                        cali_step++;
                    }
                    break;

                // Stage 5 has no wait and runs on the first tick after stage 4 finishes.
                case (5):
                    // timer1 stays off while stage 5 runs. Each way out of the sequence (success,
                    // exit1, exit2, button48) turns it back on.
                    timer1.Enabled = false;
                    float back_value1, back_value3, back_value5, back_value2, back_value4, back_value6, t1_value1, t1_value2, t1_value3, t2_value1, t2_value2, t2_value3;
                    try
                    {
                        // Any label that fails to parse, including text typed in through the
                        // double-click handlers, jumps to exit1.
                        back_value1 = float.Parse(label156.Text);
                        back_value3 = float.Parse(label157.Text);
                        back_value5 = float.Parse(label159.Text);

                        back_value2 = float.Parse(label165.Text);
                        back_value4 = float.Parse(label163.Text);
                        back_value6 = float.Parse(label161.Text);


                        t1_value1 = float.Parse(label204.Text);
                        t1_value2 = float.Parse(label202.Text);
                        t1_value3 = float.Parse(label200.Text);


                        t2_value1 = float.Parse(label210.Text);
                        t2_value2 = float.Parse(label208.Text);
                        t2_value3 = float.Parse(label206.Text);


                    }
                    catch
                    {
                        label215.Text = "数据不正常！";
                        goto exit1;
                    }


                    float f1, f2, f3, f4;
                    // For each point with labels x, y, z, f = ((fvalue[18]x² + fvalue[19]x +
                    // fvalue[20]) / y − 1) / z. With coefficients 0, 0, 2, y = 1 and z = 4, f is
                    // 0.25.
                    f1 = ((sh1.fvalue[18] * back_value1 * back_value1 + sh1.fvalue[19] * back_value1 + sh1.fvalue[20]) / back_value3 - 1) / back_value5;

                    f2 = ((sh1.fvalue[18] * back_value2 * back_value2 + sh1.fvalue[19] * back_value2 + sh1.fvalue[20]) / back_value4 - 1) / back_value6;

                    f3 = ((sh1.fvalue[18] * t1_value1 * t1_value1 + sh1.fvalue[19] * t1_value1 + sh1.fvalue[20]) / t1_value2 - 1) / t1_value3;

                    f4 = ((sh1.fvalue[18] * t2_value1 * t2_value1 + sh1.fvalue[19] * t2_value1 + sh1.fvalue[20]) / t2_value2 - 1) / t2_value3;

                    // The second x must be at least 1 above the first. Otherwise the data is
                    // rejected before k1 divides by their difference.
                    if ((back_value2 - back_value1) < 1)
                    {
                        label215.Text = "数据不正常！";
                        goto exit1;
                    }

                    float k1, b1, k2, b2, k3, b3;
                    // Three segments join consecutive points (x, f) in order 1→2, 2→3 and 3→4.
                    // Each b makes its line pass through the segment's left point. For points (20,
                    // 0.5) and (25, 0.6), k1 = 0.02 and b1 = 0.1.
                    k1 = (f2 - f1) / (back_value2 - back_value1);
                    b1 = f1 - k1 * back_value1;

                    k2 = (f3 - f2) / (t1_value1 - back_value2);
                    b2 = f2 - k2 * back_value2;

                    k3 = (f4 - f3) / (t2_value1 - t1_value1);
                    b3 = f3 - k3 * t1_value1;

                    // Each slope must lie in 0 to 0.1 and each intercept in −10 to 10. The first
                    // segment that fails is named in label215.
                    if ((k1 > 0.1) || (k1 < 0) || (b1 < -10) || (b1 > 10))
                    {
                        label215.Text = "K1,B1值异常！";
                        goto exit1;
                    }
                    if ((k2 > 0.1) || (k2 < 0) || (b2 < -10) || (b2 > 10))
                    {
                        label215.Text = "K2,B2值异常！";
                        goto exit1;
                    }
                    if ((k3 > 0.1) || (k3 < 0) || (b3 < -10) || (b3 > 10))
                    {
                        label215.Text = "K3,B3值异常！";
                        goto exit1;
                    }
                    // Values are shown to seven decimals and then parsed back from these labels.
                    // The device therefore receives exactly the rounded numbers on screen.
                    label135.Text = k1.ToString("F7");
                    label133.Text = b1.ToString("F7");

                    label138.Text = k2.ToString("F7");
                    label137.Text = b2.ToString("F7");

                    label213.Text = k3.ToString("F7");
                    label212.Text = b3.ToString("F7");

                    // The initial contents are placeholders. Every slot is overwritten below.
                    float[] para1 = new float[8] { 1, 2, 3, 4, 5, 6, 7, 8 };
                    try
                    {
                        para1[0] = float.Parse(label165.Text);//x2
                        para1[1] = float.Parse(label204.Text);//x3
                        para1[2] = float.Parse(label135.Text);//k1
                        para1[3] = float.Parse(label138.Text);//k2
                        para1[4] = float.Parse(label213.Text);//k3
                        para1[5] = float.Parse(label133.Text);//b1
                        para1[6] = float.Parse(label137.Text);//b2
                        para1[7] = float.Parse(label212.Text);//b3
                    }
                    catch
                    {
                        label215.Text = "数据不正常！";    
                        goto exit2;
                    }
                    // Success needs label215 to read 收到回应 when a tick arrives. The else branch
                    // itself writes 发送校准数据1 there, so that text has to appear between ticks.
                    if (label215.Text == "收到回应")
                    {
                        timer5.Enabled = false;
                        cali_step = 0;
                        button47.Enabled = true;
                        button48.Enabled = false;
                        label217.Text = "校准成功";
                        timer1.Enabled = true;
                    }
                    else
                    {
                        label215.Text = "发送校准数据1";
                        // sh1.flag_16_rev is cleared just before each write.
                        sh1.flag_16_rev = false;
                        // Writes the eight floats, in the order given above, to slave_adress
                        // starting at address 48.
                        mod1.write_16_float_modbus(serialPort1, slave_adress, 48, para1, 8);//x2

                        // Restarting at a 3 s interval repeats stage 5 every three seconds: it
                        // recomputes, checks and re-sends until it succeeds or button48 is
                        // pressed.
                        timer5.Enabled = false;
                        timer5.Interval = 3000;//3s 发送一次
                        timer5.Enabled = true;
                    }

                    break;
                default:
                    // Reached when cali_step is 0 or above 5. timer5 keeps running, so later ticks
                    // return here.
                    cali_step = 0;
                    button47.Enabled = true;
                    label217.Text = "就绪";
                    break;
            }
            return;
        // Failure in computation or checking.
        exit1:
            cali_step = 0;
            // Stopping timer5 ends the sequence. Pressing button47 again restarts from stage 1
            // with a fresh 60-minute wait.
            timer5.Enabled = false;
            button47.Enabled = true;
            label217.Text = "校准不成功！";
            timer1.Enabled = true;
            return;
        // Reached only when the displayed coefficients fail to parse back. The cleanup is the same
        // as exit1.
        exit2:
            cali_step = 0;
            timer5.Enabled = false;
            button47.Enabled = true;
            label217.Text = "校准不成功！";
            timer1.Enabled = true;
            return;


        }

        private void button47_Click(object sender, EventArgs e)
        {
            label215.Text = "已启动自动校准";
            button47.Enabled = false;
            button48.Enabled = true;
            // The clock for stage 1 starts here. The first capture happens once minutes exceeds 60.
            dt0 = System.DateTime.Now;
            // cali_step 1 selects stage 1 in timer5_Tick.
            cali_step = 1;
            label217.Text = "正在校准...";
            //---计时器5
            timer5.Interval = 1000;
            // The interval is reset to one second just before this, because stage 5 leaves it at
            // three seconds after a send.
            timer5.Enabled = true;

        }

        private void button48_Click(object sender, EventArgs e)
        {
            // Labels keep their captured values. Only the stage and the timers are reset.
            label215.Text = "已停止自动校准";
            button47.Enabled = true;
            button48.Enabled = false;
            cali_step = 0;
            label217.Text = "校准停止";
            //---计时器5
            timer5.Enabled = false;
            // Covers a stop pressed during stage 5, which had turned timer1 off. The timer5
            // interval is left as is, and button47 resets it.
            timer1.Enabled = true;
        }

        private void button49_Click(object sender, EventArgs e)
        {
            // timer1 is paused while the dialog is open. Every path, including cancel, reaches
            // exit1, which turns it back on.
            timer1.Enabled = false;
            Form3 form = new Form3();
            float value;
            value = 1;
            form.Text = "手动输入值：";
            if (form.ShowDialog(this) == DialogResult.OK) //   
            {
                value = form.fconst;
            }
            else
                goto exit1;
            // Accepts 0.01 to 100 inclusive. Anything outside shows a message and sends nothing,
            // and a cancelled dialog skips straight to exit1.
            if ((value < 0.01) || (value > 100))
            {
                System.Windows.Forms.MessageBox.Show("异常数据 0.01< x < 100");
            }
            else
            {
                float[] fbuffer = new float[1] { 1 };
                fbuffer[0] = value;
                // Sends the single value to slave_adress at address 6.
                mod1.write_16_float_modbus(serialPort1, slave_adress, 6, fbuffer, 1);
            }
            exit1:
            form.Close();
            timer1.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only when disposing is true. The base form is disposed in
            // every case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
