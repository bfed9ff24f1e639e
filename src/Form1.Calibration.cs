/*
 * Event handlers of the main form that talk to a sensor over serialPort1: incoming bytes are
 * appended to sh1.rev_buf, and menu items and buttons send settings and calibration results
 * through mod1.write_06_int_modbus and mod1.write_16_float_modbus at fixed addresses, chosen in
 * places by name_sensor. Many handlers stop timer1 before a dialog or a write and start it again
 * on every exit path. pH and ORP calibration take three steps: a points dialog fills cali_ph or
 * cali_orp, a start button runs timer3 or timer4 until the reading in sh1.fvalue[1] holds steady
 * for 18 ticks and is matched to a standard, and a confirm button turns the matched readings into
 * slope and intercept pairs and sends them. Conductivity constants are computed from a standard
 * typed into label86 or label77 and the live readings in sh1.fvalue.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace EC_CALI
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Collects raw bytes for later parsing: every event appends whatever the port holds to
        /// sh1.rev_buf. sh1.rev_count is both the write position and the number of valid bytes, so
        /// it must only grow here or be reset to 0.
        /// </summary>
        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // The sender is the port that raised the event, so the read comes from that port's own
            // buffer.
            SerialPort sp = (SerialPort)sender;
            int count;
            try
            {
                // Bytes already buffered plus bytes waiting on the port; above the 1024 of rev_buf
                // both the port and the buffer are dropped, e.g. 1000 held + 40 pending = 1040
                // discards everything.
                count = sh1.rev_count + sp.BytesToRead;
                if (count > sh1.rev_buf.Length)
                {
                    sp.DiscardInBuffer();
                    sh1.rev_count = 0;
                    return;
                }
                // New bytes are appended after those already in rev_buf, starting at rev_count.
                // Only the bytes counted above are read, and rev_count takes those read.
                count = sh1.rev_count + sp.Read(sh1.rev_buf, sh1.rev_count, count - sh1.rev_count);
            }
            catch
            {
                // Any exception while reading drops both the port's pending bytes and the partial
                // buffer, so no half-read frame is left to join onto the next one.
                sp.DiscardInBuffer();
                sh1.rev_count = 0;
                return;
            }
            // rev_count is advanced only on the success path; the overflow and exception paths
            // have already reset it to 0 and returned.
            sh1.rev_count = count;
        }

        /// <summary>
        /// On a port error the port is closed and reopened. Exceptions from either call are
        /// swallowed, so if Open fails the port stays closed with no message.
        /// </summary>
        private void serialPort1_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {

            try
            {
                serialPort1.Close();
                serialPort1.Open();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends the value typed into Form3 as one float at address 10. Unlike button14_Click and
        /// button2_Click_1, which send only positive values, this sends any value the dialog
        /// returns.
        /// </summary>
        private void CONST_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Form3 fm = new Form3();

            // timer1 stays off while the dialog is open and the write goes out, and is restarted
            // after the dialog is closed.
            timer1.Enabled = false;
            
            if (fm.ShowDialog(this) == DialogResult.OK)
            {
                float[] send6 = new float[1] { 1.0f };
                send6[0] = fm.fconst;
                mod1.write_16_float_modbus(serialPort1, slave_adress, 10, send6, 1);
            }
            fm.Close();

            timer1.Enabled = true;
        }

        private void button2_Click(object sender, EventArgs e)
        {

        }

        private void button3_Click(object sender, EventArgs e)
        {

        }

        private void button4_Click(object sender, EventArgs e)
        {

        }

        private void button5_Click(object sender, EventArgs e)
        {

        }

        private void button6_Click(object sender, EventArgs e)
        {

        }

        private void button8_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            // Only an OK answer writes 1 to address 102; Cancel just restarts timer1.
            DialogResult dr = MessageBox.Show("确定清除出厂校准参数吗？", "确认？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (dr == DialogResult.OK)
            {
                mod1.write_06_int_modbus(serialPort1, slave_adress, 102, 1);
            }
            timer1.Enabled = true;
        }

        private void pT1000ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            // PT1000 is selected by writing 0 to address 51; nTC10KToolStripMenuItem_Click writes
            // 1 to the same address for NTC10k.
            DialogResult dr = MessageBox.Show("是否确定设置成 PT1000 温补类型？", "确认信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (dr == DialogResult.OK)
            {
                mod1.write_06_int_modbus(serialPort1, slave_adress, 51, 0);
            }
            timer1.Enabled = true;
        }

        private void nTC10KToolStripMenuItem_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            DialogResult dr = MessageBox.Show("是否确定设置成 NTC10k 温补类型？", "确认信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (dr == DialogResult.OK)
            {
                mod1.write_06_int_modbus(serialPort1, slave_adress, 51, 1);
            }
            timer1.Enabled = true;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens a fixed web page in iexplore.exe; this does nothing to the port or the timers.
            System.Diagnostics.Process.Start("iexplore.exe", "http://www.sensor-vendor.example");
        }

        /// <summary>
        /// Sends a hand-entered value to address 12, accepted only between 0.003 and 0.1. The
        /// starting 0.02 is never sent, because Cancel jumps straight to out1.
        /// </summary>
        private void button3_Click_1(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            float temp6 = 0.02f;
            Form3 fm = new Form3();
            fm.Text = "手动输入值：";
            if (fm.ShowDialog(this) == DialogResult.OK)
            {
                temp6 = fm.fconst;
            }
            else
                goto out1;
            // Values outside the range only show a message; nothing is written and the handler
            // falls through to out1, so timer1 is always restarted.
            if ((temp6 > 0.1) || (temp6 < 0.003))
            {
                MessageBox.Show("异常数据 0.003< x < 0.1");
            }
            else
            {
                float[] send6 = new float[1];
                send6[0] = temp6;
                mod1.write_16_float_modbus(serialPort1, slave_adress, 12, send6, 1);
            }

            // Both the cancel path and the normal path come here, so the dialog is always closed
            // and timer1 re-enabled.
            out1:
            fm.Close();
            timer1.Enabled = true;
        }

        /// <summary>
        /// Switches temperature compensation between the two modes Form2 offers; ORP sensors return
        /// at once, before timer1 is touched.
        /// </summary>
        private void 手自动温补ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (name_sensor == "ORP")
                return;
            
            Form2 fm = new Form2();
            
            timer1.Enabled = false;
            if (fm.ShowDialog(this) == DialogResult.OK)
            {
                // The first radio button writes 0 to address 26.
                if (fm.radioButton1.Checked)
                {
                    mod1.write_06_int_modbus(serialPort1, slave_adress, 26, 0);
                }
                // For the second option the fixed value goes first (address 16 for PH, 14 for EC),
                // then after 500 ms address 26 is set to 1, so the value is in place before the
                // mode switches. Any other sensor name gets only the mode write.
                if (fm.radioButton2.Checked)
                {
                    float[] send6 = new float[1];
                    send6[0] = fm.fconst;
                    if(name_sensor == "PH")
                        mod1.write_16_float_modbus(serialPort1, slave_adress, 16, send6, 1);
                    if(name_sensor == "EC")
                        mod1.write_16_float_modbus(serialPort1, slave_adress, 14, send6, 1);
                    Thread.Sleep(500);
                    mod1.write_06_int_modbus(serialPort1, slave_adress, 26, 1);
                }
            }
            fm.Close();
            timer1.Enabled = true;
        }

        /// <summary>
        /// Loads the pH calibration points chosen in Form4 into cali_ph. Only the first three
        /// points have labels, and each of their status labels gets the red marker text that
        /// button9_Click later tests for.
        /// </summary>
        private void button7_Click(object sender, EventArgs e)
        {
            Form4 fm = new Form4();
            if (fm.ShowDialog(this) == DialogResult.OK)
            {
                for (int i = 0; i < fm.count; i++)
                {
                    cali_ph.ph_v[i] = fm.value[i];
                    cali_ph.ph_mv[i] = fm.mv[i];
                    if (i == 0)
                    {
                        label30.Text = cali_ph.ph_v[i].ToString("F2");
                        label33.Text = cali_ph.ph_mv[i].ToString("F0");
                        label48.ForeColor = System.Drawing.Color.Red;
                        label48.Text = "未校准";

                    }
                    if (i == 1)
                    {
                        label31.Text = cali_ph.ph_v[i].ToString("F2");
                        label41.Text = cali_ph.ph_mv[i].ToString("F0");
                        label46.ForeColor = System.Drawing.Color.Red;
                        label46.Text = "未校准";
                    }
                    if (i == 2)
                    {
                        label32.Text = cali_ph.ph_v[i].ToString("F2");
                        label42.Text = cali_ph.ph_mv[i].ToString("F0");
                        label45.ForeColor = System.Drawing.Color.Red;
                        label45.Text = "未校准";
                    }

                }
                // ph_num is set only after the loop, so a cancelled dialog leaves the previous
                // point table and count untouched.
                cali_ph.ph_num = fm.count;

            }

        }

        /// <summary>
        /// Starts pH matching: with no points chosen nothing starts, otherwise timer3 runs with the
        /// current fvalue[1] as its first reference and a zeroed counter.
        /// </summary>
        private void button6_Click_1(object sender, EventArgs e)
        {
            if (cali_ph.ph_num == 0)
            {
                MessageBox.Show("未选择校准点，无法确认！");
                return;
            }
            timer3.Enabled = true;
            ph_mv_cali = sh1.fvalue[1];
            label28.Text = "正在匹配……… ";
            count_ph_cali = 0;
        }

        /// <summary>
        /// Waits until the pH reading is stable, then assigns it to the nearest standard. A tick
        /// whose reading differs by more than 3.0 from the previous tick's reading resets the
        /// counter; otherwise the counter grows, and on the 18th consecutive steady tick the match
        /// is made and timer3 stops.
        /// </summary>
        private void timer3_Tick(object sender, EventArgs e)
        {
            if (Math.Abs(ph_mv_cali - sh1.fvalue[1]) > 3.0)
            {
                count_ph_cali = 0;
                // The reference always moves to the newest reading, so each tick is compared with
                // the one before it, not with the value when matching began.
                ph_mv_cali = sh1.fvalue[1];
            }
            else
            {
                count_ph_cali++;
                label28.Text = "正在匹配……… ，" + count_ph_cali.ToString();
                ph_mv_cali = sh1.fvalue[1];
                // At 18 steady ticks the reading is matched; until then the label just shows the
                // running count.
                if (count_ph_cali >= 18)
                {
                    int i, count_cali;
                    double temp1;
                    count_cali = 0;
                    // The standard whose expected mV is closest to the stable reading wins,
                    // starting from index 0. For example, expected 177, 8 and -171 mV with a
                    // reading of 12 give distances 165, 4 and 183, so index 1 is chosen.
                    temp1 = Math.Abs(ph_mv_cali - cali_ph.ph_mv[0]);
                    for (i = 1; i < cali_ph.ph_num; i++)
                        if (Math.Abs(ph_mv_cali - cali_ph.ph_mv[i]) < temp1)
                        {
                            temp1 = Math.Abs(ph_mv_cali - cali_ph.ph_mv[i]);
                            count_cali = i;
                        }

                    label28.Text = "已匹配---" + cali_ph.ph_v[count_cali].ToString("F2") + " 标液";
                    // The measured mV is stored against that standard; button9_Click builds its
                    // lines from these stored values.
                    cali_ph.ph_fact_mv[count_cali] = ph_mv_cali;

                    // The status colour grades how far the measured mV is from the expected one:
                    // 50 or less is green, above 50 and below 80 is orange, 80 or more is red. For
                    // example, 177 expected and 110 measured differ by 67 and show orange.
                    if (Math.Abs(cali_ph.ph_fact_mv[count_cali] - cali_ph.ph_mv[count_cali]) > 50.0)
                    {
                        if (Math.Abs(cali_ph.ph_fact_mv[count_cali] - cali_ph.ph_mv[count_cali]) < 80.0)
                        {
                            if (count_cali == 0)
                            {
                                label48.ForeColor = System.Drawing.Color.Orange;
                                label48.Text = cali_ph.ph_fact_mv[count_cali].ToString("F0");
                            }
                            if (count_cali == 1)
                            {
                                label46.ForeColor = System.Drawing.Color.Orange;
                                label46.Text = cali_ph.ph_fact_mv[count_cali].ToString("F0");
                            }
                            if (count_cali == 2)
                            {
                                label45.ForeColor = System.Drawing.Color.Orange;
                                label45.Text = cali_ph.ph_fact_mv[count_cali].ToString("F0");
                            }

                        }
                        else
                        {
                            if (count_cali == 0)
                            {
                                label48.ForeColor = System.Drawing.Color.Red;
                                label48.Text = (cali_ph.ph_fact_mv[count_cali]).ToString("F0");
                            }
                            if (count_cali == 1)
                            {
                                label46.ForeColor = System.Drawing.Color.Red;
                                label46.Text = (cali_ph.ph_fact_mv[count_cali]).ToString("F0");
                            }
                            if (count_cali == 2)
                            {
                                label45.ForeColor = System.Drawing.Color.Red;
                                label45.Text = (cali_ph.ph_fact_mv[count_cali]).ToString("F0");
                            }
                        }
                    }
                    else
                    {
                        if (count_cali == 0)
                        {
                            label48.ForeColor = System.Drawing.Color.Green;
                            label48.Text = (cali_ph.ph_fact_mv[count_cali]).ToString("F0");
                        }
                        if (count_cali == 1)
                        {
                            label46.ForeColor = System.Drawing.Color.Green;
                            label46.Text = (cali_ph.ph_fact_mv[count_cali]).ToString("F0");
                        }
                        if (count_cali == 2)
                        {
                            label45.ForeColor = System.Drawing.Color.Green;
                            label45.Text = (cali_ph.ph_fact_mv[count_cali]).ToString("F0");
                        }

                    }
                    // timer3 stops only once a match is made; without a steady reading it keeps
                    // running until button8_Click_1 stops it.
                    timer3.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Turns the matched pH points into two mV-versus-pH lines and sends them with the middle
        /// standard's pH. For example, pH 4.00 at 177 mV and pH 6.86 at 8 mV give k1 = -169 / 2.86
        /// ≈ -59.09 and b1 = 177 + 4.00 × 59.09 ≈ 413.36.
        /// </summary>
        private void button9_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            if (cali_ph.ph_num == 0)
            {
                MessageBox.Show("未选择校准点，无法确认！");
                timer1.Enabled = true;
                return;
            }
            // Any status label still holding the red marker from button7_Click means a point has
            // not been matched, and nothing is computed.
            if ((label45.Text == "未校准") || (label46.Text == "未校准") || (label48.Text == "未校准"))
            {
                MessageBox.Show("标准液未匹配完成！");
                timer1.Enabled = true;
                return;
            }
            float temp_k1 = (float)((cali_ph.ph_fact_mv[1] - cali_ph.ph_fact_mv[0]) / (cali_ph.ph_v[1] - cali_ph.ph_v[0]));
            float temp_b1 = (float)(cali_ph.ph_fact_mv[0] - cali_ph.ph_v[0] * temp_k1);
            float temp_k2;
            float temp_b2;
            // With three points the second line runs from point 1 to point 2; with fewer it is a
            // copy of the first, so the device always gets both pairs.
            if (cali_ph.ph_num == 3)
            {
                temp_k2 = (float)((cali_ph.ph_fact_mv[2] - cali_ph.ph_fact_mv[1]) / (cali_ph.ph_v[2] - cali_ph.ph_v[1]));
                temp_b2 = (float)(cali_ph.ph_fact_mv[1] - cali_ph.ph_v[1] * temp_k2);
            }
            else
            {
                temp_k2 = temp_k1;
                temp_b2 = temp_b1;
            }
            // The pH of the second standard is sent as the boundary between the two lines.
            float mid = (float)cali_ph.ph_v[1];

            DialogResult dr = MessageBox.Show("确定校准吗？", "k_min = " + temp_k1.ToString("F3") + "\n\r" +
                                "b_min = " + temp_b1.ToString("F3") + "\n\r" +
                                        "k_max = " + temp_k2.ToString("F3") + "\n\r" +
                                        "b_max = " + temp_b2.ToString("F3") + "\n\r" +
                                        "mid = " + mid.ToString("F2") + "\n\r"
                                        , MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (dr == DialogResult.OK)
            {
                // Both slopes must be negative, as for pH where mV falls as pH rises; otherwise
                // nothing is sent and a message is shown.
                if ((temp_k1 < 0.0) && (temp_k2 < 0.0))
                {
                    float[] send6 = new float[5] { 1, 1, 1, 1, 1 };
                    send6[0] = temp_k1;
                    send6[1] = temp_b1;
                    send6[2] = temp_k2;
                    send6[3] = temp_b2;
                    send6[4] = mid;
                    // id_ph_ret_info is set to 1 before the five floats go out at address 6.
                    id_ph_ret_info = 1;
                    mod1.write_16_float_modbus(serialPort1, slave_adress, 6, send6, 5);
                    label28.Text = "已下发校准信息！";

                }
                else
                {
                    MessageBox.Show("数据非法！");
                }
            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// Clears the pH session: timer3 stops, ph_num goes to 0 and every point label shows "---"
        /// in black.
        /// </summary>
        private void button8_Click_1(object sender, EventArgs e)
        {
            timer3.Enabled = false;
            label28.Text = "状态";
            cali_ph.ph_num = 0;
            label30.Text = "---";
            label33.Text = "---";
            label48.ForeColor = System.Drawing.Color.Black;
            label48.Text = "---";
            label31.Text = "---";
            label41.Text = "---";
            label46.ForeColor = System.Drawing.Color.Black;
            label46.Text = "---";
            label32.Text = "---";
            label42.Text = "---";
            label45.ForeColor = System.Drawing.Color.Black;
            label45.Text = "---";

        }

        /// <summary>
        /// Loads the ORP standards chosen in Form5 into cali_orp; the first two get labels, and
        /// their status labels get the red marker text that button11_Click tests for.
        /// </summary>
        private void button13_Click(object sender, EventArgs e)
        {
            Form5 fm = new Form5();
            if (fm.ShowDialog(this) == DialogResult.OK)
            {
                for (int i = 0; i < fm.count; i++)
                {
                    cali_orp.orp_v[i] = fm.value[i];
                    if (i == 0)
                    {
                        label81.Text = cali_orp.orp_v[i].ToString("F0");
                        label79.ForeColor = System.Drawing.Color.Red;
                        label79.Text = "未校准";

                    }
                    if (i == 1)
                    {
                        label80.Text = cali_orp.orp_v[i].ToString("F0");
                        label78.ForeColor = System.Drawing.Color.Red;
                        label78.Text = "未校准";
                    }
                }
                // As with pH, the count is stored only after the values, and a cancelled dialog
                // changes nothing.
                cali_orp.orp_num = fm.count;

            }
        }

        /// <summary>
        /// Starts ORP matching with timer4, the current fvalue[1] as first reference and the
        /// counter at 0; with no points chosen nothing starts.
        /// </summary>
        private void button12_Click(object sender, EventArgs e)
        {
            if (cali_orp.orp_num == 0)
            {
                MessageBox.Show("未选择校准点，无法确认！");
                return;
            }
            timer4.Enabled = true;
            orp_mv_cali = sh1.fvalue[1];
            label74.Text = "正在匹配……… ";
            count_orp_cali = 0;
        }

        /// <summary>
        /// Same stability rule as timer3_Tick but with a 2.0 tolerance between ticks; after 18
        /// consecutive steady ticks the reading is matched to a standard and timer4 stops.
        /// </summary>
        private void timer4_Tick(object sender, EventArgs e)
        {
            if (Math.Abs(orp_mv_cali - sh1.fvalue[1]) > 2.0)
            {
                count_orp_cali = 0;
                orp_mv_cali = sh1.fvalue[1];
            }
            else
            {
                count_orp_cali++;
                label74.Text = "正在匹配……… ，" + count_orp_cali.ToString();
                orp_mv_cali = sh1.fvalue[1];
                if(count_orp_cali >= 18)
                {
                    int i,count_cali;
                    double temp1;
                    count_cali = 0;
                    // ORP standards are compared directly with the reading in mV, since orp_v
                    // holds the expected value itself.
                    temp1 = Math.Abs(orp_mv_cali - cali_orp.orp_v[0]);
                    // temp1 stays at index 0's distance, so count_cali ends at the highest index
                    // closer than index 0; with the two labelled points this is the nearer
                    // standard, and a tie stays at index 0.
                    for (i = 1; i < cali_orp.orp_num; i++)
                        if (Math.Abs(orp_mv_cali - cali_orp.orp_v[i]) < temp1)
                        {
                            count_cali = i;
                        }
                    
                    label74.Text = "已匹配---"+ cali_orp.orp_v[count_cali].ToString("F0") + " 标液";
                    cali_orp.orp_fact_mv[count_cali] = orp_mv_cali;
                    // Grading is wider than for pH: 100 or less is green, above 100 and below 180
                    // is orange, 180 or more is red. For example, a 256 mV standard read as 390
                    // differs by 134 and shows orange.
                    if (Math.Abs(cali_orp.orp_fact_mv[count_cali] - cali_orp.orp_v[count_cali]) > 100.0)
                    {
                        if (Math.Abs(cali_orp.orp_fact_mv[count_cali] - cali_orp.orp_v[count_cali]) < 180.0)
                        {
                            if (count_cali == 0)
                            {
                                label79.ForeColor = System.Drawing.Color.Orange;
                                label79.Text = cali_orp.orp_fact_mv[count_cali].ToString("F0");
                            }
                            if (count_cali == 1)
                            {
                                label78.ForeColor = System.Drawing.Color.Orange;
                                label78.Text = cali_orp.orp_fact_mv[count_cali].ToString("F0");
                            }

                        }
                        else
                        {
                            if (count_cali == 0)
                            {
                                label79.ForeColor = System.Drawing.Color.Red;
                                label79.Text = cali_orp.orp_fact_mv[count_cali].ToString("F0");
                            }
                            if (count_cali == 1)
                            {
                                label78.ForeColor = System.Drawing.Color.Red;
                                label78.Text = cali_orp.orp_fact_mv[count_cali].ToString("F0");
                            }
                        }

                    }
                    else
                    {
                        if (count_cali == 0)
                        {
                            label79.ForeColor = System.Drawing.Color.Green;
                            label79.Text = cali_orp.orp_fact_mv[count_cali].ToString("F0");
                        }
                        if (count_cali == 1)
                        {
                            label78.ForeColor = System.Drawing.Color.Green;
                            label78.Text = cali_orp.orp_fact_mv[count_cali].ToString("F0");
                        }

                    }
                    timer4.Enabled = false;
                }
            }

        }

        /// <summary>
        /// Builds a line that maps measured ORP mV onto standard values. For example, standards 86
        /// and 256 read as 90 and 262 give k = 170 / 172 ≈ 0.988 and b = 86 − 0.988 × 90 ≈ -2.95.
        /// </summary>
        private void button11_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            if (cali_orp.orp_num == 0)
            {
                MessageBox.Show("未选择校准点，无法确认！");
                timer1.Enabled = true;
                return;
            }
            if ((label79.Text == "未校准") || (label78.Text == "未校准"))
            {
                MessageBox.Show("标准液未匹配完成！");
                timer1.Enabled = true;
                return;
            }
            float temp_k1 = (float)((cali_orp.orp_v[1] - cali_orp.orp_v[0]) / (cali_orp.orp_fact_mv[1] - cali_orp.orp_fact_mv[0]));
            float temp_b1 = (float)(cali_orp.orp_v[0] - temp_k1 * cali_orp.orp_fact_mv[0]);
            // ORP has one line, so the second pair is a copy of the first, keeping the same
            // four-float layout at address 6.
            float temp_k2 = temp_k1;
            float temp_b2 = temp_b1;

            DialogResult dr = MessageBox.Show("确定校准吗？", "k_min = " + temp_k1.ToString("F3") + "\r\n" +
                "b_min = " + temp_b1.ToString("F3") + "\r\n",
                                               MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (dr == DialogResult.OK)
            {
                // Only slopes between 0.3 and 3.0 are sent; anything else shows a message and
                // nothing is written.
                if ((temp_k1 > 0.3) && (temp_k1 < 3.0))
                {
                    float[] send6 = new float[4] { 1, 1, 1, 1 };
                    send6[0] = temp_k1;
                    send6[1] = temp_b1;
                    send6[2] = temp_k2;
                    send6[3] = temp_b2;
                    // id_orp_ret_info is set to 1 before the four floats go out.
                    id_orp_ret_info = 1;
                    mod1.write_16_float_modbus(serialPort1, slave_adress, 6, send6, 4);
                    label74.Text = "已下发校准信息！";

                }
                else
                {
                    MessageBox.Show("数据非法！");
                }
            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// Clears the ORP session: timer4 stops, orp_num goes to 0 and both point labels show "---"
        /// in black.
        /// </summary>
        private void button10_Click(object sender, EventArgs e)
        {
            timer4.Enabled = false;
            label74.Text = "状态";
            cali_orp.orp_num = 0;
            label81.Text = "---";
            label79.ForeColor = System.Drawing.Color.Black;
            label79.Text = "---";
            label80.Text = "---";
            label78.ForeColor = System.Drawing.Color.Black;
            label78.Text = "---";
        }

        /// <summary>
        /// Sets the value sent at the top of the current-output range. EC values are entered in
        /// units 1000 times larger than those sent, so an entry of 2000 goes out as 2.0.
        /// </summary>
        private void 设置420mA高点值ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;

            // This starting value is replaced by the dialog result or skipped by Cancel, so it is
            // never sent.
            float temp6 = sh1.fvalue[16];
            if (name_sensor == "EC")
                temp6 *= 1000;

            Form3 fm = new Form3();
            fm.Text = "手动输入值：";
            if (fm.ShowDialog(this) == DialogResult.OK)
            {
                temp6 = fm.fconst;
            }
            else
                goto out1;
            
            // Only negative entries are refused; zero and above go through.
            if (temp6 < 0.0)
            {
                MessageBox.Show("异常数据-数据太小！");
            }
            else 
            {
                float[] send6 = new float[1];
                if (name_sensor == "EC")
                {
                    send6[0] = temp6 / 1000;
                    mod1.write_16_float_modbus(serialPort1, slave_adress, 18, send6, 1);
                }

                else
                {
                    // The address depends on the sensor: 20 for PH, ORP and CORR, 18 for SALT, DO
                    // and TUB; any other name sends nothing.
                    send6[0] = temp6;
                    if (name_sensor == "PH")
                        mod1.write_16_float_modbus(serialPort1, slave_adress, 20, send6, 1);
                    if (name_sensor == "ORP")
                        mod1.write_16_float_modbus(serialPort1, slave_adress, 20, send6, 1);
                    if (name_sensor == "CORR")
                        mod1.write_16_float_modbus(serialPort1, slave_adress, 20, send6, 1);
                    if (name_sensor == "SALT")
                        mod1.write_16_float_modbus(serialPort1, slave_adress, 18, send6, 1);
                    if(name_sensor == "DO" || name_sensor == "TUB")
                        mod1.write_16_float_modbus(serialPort1, slave_adress, 18, send6, 1);
                }
            }

            out1:
            fm.Close();
            timer1.Enabled = true;
        }

        /// <summary>
        /// Writes a new device address to address 20 through write_06_int_modbus; entries above 254
        /// are refused with a message.
        /// </summary>
        private void 修改传感器地址ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;

            UInt16 temp6 = 1;
            Form3 fm = new Form3();
            fm.Text = "设置传感器地址：";
            if (fm.ShowDialog(this) == DialogResult.OK)
            {
                // The float from Form3 is cast to UInt16, so a fractional entry such as 5.7
                // becomes 5.
                temp6 = (UInt16)fm.fconst;
            }
            else
                goto out1;

            if ((temp6 < 0) || (temp6 > 254))
            {
                MessageBox.Show("异常数据!");
            }
            else 
            {
                mod1.write_06_int_modbus(serialPort1, slave_adress, 20, temp6);
            }

            out1:
            fm.Close();
            timer1.Enabled = true;
        }

        /// <summary>
        /// Writes a new baud rate to address 18; only the rates listed in the check are sent,
        /// anything else shows a message.
        /// </summary>
        private void 修改传感器波特率ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;

            UInt16 temp6 = 9600;
            Form3 fm = new Form3();
            fm.Text = "设置传感器波特率：";
            if (fm.ShowDialog(this) == DialogResult.OK)
            {
                temp6 = (UInt16)fm.fconst;
            }
            else
                goto out1;


            if ((temp6 != 2400) & (temp6 != 4800) & (temp6 != 9600)
                & (temp6 != 19200) & (temp6 != 38400) & (temp6 != 43000) & (temp6 != 57600))
            {
                MessageBox.Show("异常数据!");
            }
            else
            {
                mod1.write_06_int_modbus(serialPort1, slave_adress, 18, temp6);
            }

            out1:
            fm.Close();
            timer1.Enabled = true;
        }

        /// <summary>
        /// After confirmation, 1 is written to address 9999.
        /// </summary>
        private void 传感器参数复位ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;

            DialogResult dr = MessageBox.Show("确定恢复通迅参数？", "确定信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (dr == DialogResult.OK)
            {
                mod1.write_06_int_modbus(serialPort1, slave_adress, 9999, 1);
            }

            timer1.Enabled = true;
        }

        /// <summary>
        /// After confirmation, 1 is written to address 100; address 102 in button8_Click is a
        /// separate command.
        /// </summary>
        private void 恢复出厂参数ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;

            DialogResult dr = MessageBox.Show("确定恢复出厂参数？", "确定信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (dr == DialogResult.OK)
            {
                mod1.write_06_int_modbus(serialPort1, slave_adress, 100, 1);
            }

            timer1.Enabled = true;
        }

        /// <summary>
        /// The port list is rebuilt on each click, so ports plugged in later appear and removed
        /// ones disappear.
        /// </summary>
        private void comboBox1_MouseClick(object sender, MouseEventArgs e)
        {
            comboBox1.Items.Clear();
            foreach (String s in SerialPort.GetPortNames())
            {
                comboBox1.Items.Add(s);
            }
        }

        /// <summary>
        /// Calibrates the current output: the device is told to hold a fixed output by writing 1 to
        /// address 52, the user enters the current actually measured, and the correction 12 /
        /// measured is sent.
        /// </summary>
        private void 电流校准ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;

            float temp6 = 0.02f;
            float[] send6 = new float[1];
            DialogResult dr = MessageBox.Show("准备固定输出12mA , 电流用于校准。", "确定信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (dr == DialogResult.OK)
            {
                mod1.write_06_int_modbus(serialPort1, slave_adress, 52, 1);
                // The 500 ms pause gives the output time to settle before the user is asked to
                // read it.
                Thread.Sleep(500);
            }
            else
                goto out1;

            Form3 fm = new Form3();
            fm.Text = "数据稳定后-读出实际电流：";
            if (fm.ShowDialog(this) == DialogResult.OK)
            {
                temp6 = fm.fconst;
            }
            else
            {
                // Cancelling the reading clears address 52 again, so the fixed output does not
                // stay on.
                mod1.write_06_int_modbus(serialPort1, slave_adress, 52, 0);
                goto out1;
            }

            // For example, a reading of 11.8 gives 12 / 11.8 ≈ 1.017. A reading of 0 gives
            // positive infinity and a negative reading gives a negative ratio, and both fail the
            // check below.
            temp6 = 12 / temp6;

            // Only ratios from 0.95 to 1.05 are accepted, which is a measured current of about
            // 11.43 to 12.63 mA.
            if (temp6 < 0.95 || temp6 > 1.05)
            {
                MessageBox.Show("异常数据!");
            }
            else
            {

                send6[0] = temp6;
                // The address depends on the sensor: 22 for PH, ORP and CORR, 32 for EC, SALT, DO
                // and CO2; other names send nothing.
                if (name_sensor == "PH")
                    mod1.write_16_float_modbus(serialPort1, slave_adress, 22, send6, 1);
                if (name_sensor == "ORP")
                    mod1.write_16_float_modbus(serialPort1, slave_adress, 22, send6, 1);
                if (name_sensor == "CORR")
                    mod1.write_16_float_modbus(serialPort1, slave_adress, 22, send6, 1);
                if ((name_sensor == "EC") || (name_sensor == "SALT") || (name_sensor == "DO"))
                    mod1.write_16_float_modbus(serialPort1, slave_adress, 32, send6, 1);
                if (name_sensor == "CO2")
                    mod1.write_16_float_modbus(serialPort1, slave_adress, 32, send6, 1);

            }

            out1:
            timer1.Enabled = true;
        }

        /// <summary>
        /// Computes a conductivity constant from the standard typed into label86 and sends it to
        /// address 10 after confirmation. fvalue[13] above 0.1 refuses to compute.
        /// </summary>
        private void button5_Click_1(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            if (sh1.fvalue[13] > 0.1)
            {
                MessageBox.Show("请切换至温补模式，才能计算常数");
                timer1.Enabled = true;
                return;
            }
            float std = 0;
            float temp1, temp2;
            try
            {
                // If parsing fails std stays 0, and the range check below rejects it with a second
                // message.
                std = float.Parse(label86.Text);
            }
            catch
            {
                MessageBox.Show("标准液不正常！");
            }
            // Standards must lie between 1 and 200000, and the check returns after restarting
            // timer1.
            if ((std < 1) || (std > 200000))
            {
                MessageBox.Show("标准液不正常！");
                timer1.Enabled = true;
                return;
            }
            if (EC_UNIT_flag == 0) {
                // The constant is the standard divided by the reading per fvalue[5]. For example,
                // with the flag at 0, std 1413, fvalue[0] 1.413 and fvalue[5] 1.0 give 1413 and a
                // constant of 1.0. The ×1000 applies only when EC_UNIT_flag is 0.
                temp1 = sh1.fvalue[0] * 1000 / sh1.fvalue[5];
                temp2 = std / temp1;
            }
            else
            {
                temp1 = sh1.fvalue[0] / sh1.fvalue[5];
                temp2 = std / temp1;
            }
            // Constants above 30 are refused; anything up to 30 is offered for confirmation.
            if (temp2 > 30.0)
            {
                MessageBox.Show("常数太大，不合法");
            }
            else
            {

                DialogResult dr = MessageBox.Show("常数： " + temp2.ToString("F4"), "确认常数是否正常？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (dr == DialogResult.OK)
                {
                    float[] send6 = new float[1];
                    send6[0] = temp2;

                    mod1.write_16_float_modbus(serialPort1, slave_adress, 10, send6, 1);
                }
            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// Stores the text typed into Form3 as is; button5_Click_1 parses it only when the constant
        /// is computed.
        /// </summary>
        private void label86_DoubleClick(object sender, EventArgs e)
        {
            Form3 fm = new Form3();
            fm.Text = "手动输入值：";
            if (fm.ShowDialog(this) == DialogResult.OK)
            {
                label86.Text = (fm.textBox1.Text);
            }
            fm.Close();
        }

        /// <summary>
        /// Sends the entered value to address 10 only if it is positive; zero and negative entries
        /// are dropped with no message.
        /// </summary>
        private void button14_Click(object sender, EventArgs e)
        {
            Form3 fm = new Form3();
            timer1.Enabled = false;
            if(fm.ShowDialog(this) == DialogResult.OK)
            {
                float[] send6 = new float[1];
                send6[0] = fm.fconst;
                if(send6[0] > 0)
                    mod1.write_16_float_modbus(serialPort1, slave_adress, 10, send6, 1);
            }
            fm.Close();
            timer1.Enabled = true;
        }

        /// <summary>
        /// Corrects the temperature reading by writing a new offset to address 18; it runs only
        /// when label85 shows the automatic compensation text.
        /// </summary>
        private void button15_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            if(label85.Text != "自动")
            {
                MessageBox.Show("请切换至自动补偿模式。");
                // Jumping to out3 skips fm.Close because no dialog was created on this path.
                goto out3;
            }
            Form3 fm = new Form3();
            fm.Text = "校准温度值：";
            if (fm.ShowDialog(this) == DialogResult.OK)
            {
                float[] send6 = new float[1];
                // The new offset is the entered temperature minus the current reading plus the
                // stored offset in fvalue[9]. For example, 25.0 entered, 25.6 read and 0.2 stored
                // give -0.4, which is written to register 18.
                send6[0] = fm.fconst - sh1.fvalue[2] + sh1.fvalue[9];
                mod1.write_16_float_modbus(serialPort1, slave_adress, 18, send6, 1);
            }
            fm.Close();
            out3:
            timer1.Enabled = true;
        }

        /// <summary>
        /// Same as pT1000ToolStripMenuItem_Click, but only for EC or PH sensors; for any other name
        /// nothing happens and timer1 is left as it was.
        /// </summary>
        private void pT1000ToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if ((name_sensor == "EC") || (name_sensor == "PH"))
            {
                timer1.Enabled = false;
                DialogResult dr = MessageBox.Show("是否确定设置成 PT1000 温补类型？", "确认信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (dr == DialogResult.OK)
                {
                    mod1.write_06_int_modbus(serialPort1, slave_adress, 51, 0);
                }
                timer1.Enabled = true;
            }
        }

        /// <summary>
        /// Writes 1 to address 51 for NTC10k, again only for EC or PH sensors.
        /// </summary>
        private void NTC10KToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            if ((name_sensor == "EC") || (name_sensor == "PH"))
            {
                timer1.Enabled = false;
                DialogResult dr = MessageBox.Show("是否确定设置成 NTC10k 温补类型？", "确认信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (dr == DialogResult.OK)
                {
                    mod1.write_06_int_modbus(serialPort1, slave_adress, 51, 1);
                }
                timer1.Enabled = true;
            }
        }

        /// <summary>
        /// Sets the filter time in seconds at address 24, with the dialog prefilled from
        /// fvalue[12].
        /// </summary>
        private void 滤波设置ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;

            Form3 fm = new Form3();
            fm.Text = "设置滤波秒数：";
            fm.textBox1.Text = sh1.fvalue[12].ToString("F0");
            if (fm.ShowDialog(this) == DialogResult.OK)
            {
                // Entries above -1 and below 14 are accepted; values in (-1, 0) are clamped to 0,
                // and the UInt16 cast truncates, so 5.7 sends 5. Out-of-range entries close the
                // dialog with no message.
                if (fm.fconst > -1.0f && fm.fconst < 14.0f)
                {
                    if (fm.fconst < 0.0)
                        fm.fconst = 0.0f;
                    UInt16 time = (UInt16)fm.fconst;
                    mod1.write_06_int_modbus(serialPort1, slave_adress, 24, time);
                    MessageBox.Show("设置已发送.");
                }
            }
            fm.Close();
            timer1.Enabled = true;
        }

        /// <summary>
        /// Works like button5_Click_1, but takes the standard from label77 and the reading from
        /// fvalue[1]. For example, std 1413 with fvalue[1] 1413 and fvalue[5] 1.0 gives a constant
        /// of 1.0.
        /// </summary>
        private void button16_Click(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            if (sh1.fvalue[13] > 0.1)
            {
                MessageBox.Show("请切换至温补模式，才能计算常数");
                timer1.Enabled = true;
                return;
            }
            float std = 0;
            float temp1, temp2;
            try
            {
                // Here a parse failure returns at once, and there is no 1 to 200000 range check on
                // std.
                std = float.Parse(label77.Text);
            }
            catch
            {
                MessageBox.Show("标准液不正常！");
                timer1.Enabled = true;
                return;
            }

            temp1 = sh1.fvalue[1] / sh1.fvalue[5];
            temp2 = std / temp1;
            if (temp2 > 30.0)
            {
                MessageBox.Show("常数太大，不合法");
            }
            else
            {

                DialogResult dr = MessageBox.Show("常数： " + temp2.ToString("F4"), "确认常数是否正常？", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (dr == DialogResult.OK)
                {
                    float[] send6 = new float[1];
                    send6[0] = temp2;

                    mod1.write_16_float_modbus(serialPort1, slave_adress, 10, send6, 1);
                }
            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// Stores the raw entry for button16_Click, which parses it later.
        /// </summary>
        private void label77_DoubleClick(object sender, EventArgs e)
        {
            Form3 fm = new Form3();
            fm.Text = "手动输入值：";
            if (fm.ShowDialog(this) == DialogResult.OK)
            {
                label77.Text = (fm.textBox1.Text);
            }
            fm.Close();
        }

        /// <summary>
        /// Like button14_Click: a positive entry goes to address 10, anything else is dropped
        /// silently.
        /// </summary>
        private void button2_Click_1(object sender, EventArgs e)
        {
            Form3 fm = new Form3();
            timer1.Enabled = false;
            if (fm.ShowDialog(this) == DialogResult.OK)
            {
                float[] send6 = new float[1];
                send6[0] = fm.fconst;
                if (send6[0] > 0)
                    mod1.write_16_float_modbus(serialPort1, slave_adress, 10, send6, 1);
            }
            fm.Close();
            timer1.Enabled = true;
        }
    }
}
