/*
 * Works through each job the window offers by clicking its buttons and menu items. Rig.Answer
 * queues the answers to the dialogs the job opens. Rig.Bank holds what the sensor reports, and
 * Read or Poll passes it through the window so that later calculations use it. W16 and W06 build
 * the expected multi-register and single-register writes, and Write gives the next frame sent as
 * hex. Each assertion therefore fixes both the register and the encoded values.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>One test a job, through the window's own buttons, menus and handlers.</summary>
public class JobTests
{
    /// <summary>
    /// Each row pairs a type code with the page it selects, the Bank slot that page shows, and the
    /// label and format it uses. For example, 952 shows slot 5 with four decimals as 1.1000, while
    /// 101 shows slot 8 with one decimal.
    /// </summary>
    [Theory]
    [InlineData(971, "tabPage_ph", 0, 6.5f, "label16", "6.50")]
    [InlineData(976, "tabPage_orp", 3, 1.25f, "label88", "1.250")]
    [InlineData(952, "tabPage_ec", 5, 1.1f, "label91", "1.1000")]
    [InlineData(702, "tabPage_salt", 1, 52.5f, "label71", "52.50")]
    [InlineData(901, "tabPage_do", 1, 31.5f, "label113", "31.50")]
    [InlineData(101, "tabPage_t", 8, 0.5f, "label23", "0.5")]
    [InlineData(930, "tabPage_tub", 0, 12.5f, "label16", "12.5")]
    [InlineData(1001, "tabPage_air", 0, 415f, "label16", "415")]
    [InlineData(836, "tabPage_corr", 0, 0.052f, "label16", "0.052")]
    public void EachTypeShowsItsPageAndFollowsItsReadings(int code, string page, int index, float value, string label, string text)
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(code);
            Assert.Same(rig.Get<TabPage>(page), rig.Get<TabControl>("tabControl1").SelectedTab);
            rig.Bank[index] = value;
            rig.Read();
            Assert.Equal(text, rig.Text(label));
            // With no version passed to Connect, label52 shows 2020.101 for every type.
            Assert.Equal("2020.101", rig.Text("label52"));
        }
    }

    [Fact]
    public void PhBufferCalibrationWritesTheSegmentsAndResets()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(971);
            // Tick answers the buffer dialog with the 4.00 and 6.86 buffers, after which label33
            // reads 177 and the state label is reset.
            rig.Answer(Rig.Tick("4.00", "6.86"));
            rig.Click("button7");
            Assert.Equal("177", rig.Text("label33"));
            Assert.Equal("未校准", rig.Text("label46"));
            rig.Bank[1] = 170;
            rig.Read();
            // Button6 starts matching, and eighteen timer3 ticks let it settle on the reading of
            // 170 and match it to the 4.00 buffer.
            rig.Click("button6");
            for (int i = 0; i < 18; i++)
                rig.Call("timer3_Tick");
            Assert.Equal("已匹配---4.00 标液", rig.Text("label28"));
            Assert.Equal("170", rig.Text("label48"));
            rig.Bank[1] = 5;
            rig.Read();
            // Double-clicking label31 takes the current reading, 5, as the 6.86 point.
            rig.Call("label31_DoubleClick");
            rig.Answer(Rig.Ok);
            rig.Click("button9");
            // The line runs through (4.00, 170) and (6.86, 5). That gives k = −165 / 2.86 ≈ −57.69
            // and b = 170 − 4.00 × k ≈ 400.77. The frame carries this pair twice and ends with
            // 6.86.
            float k = (float)((5.0 - 170.0) / (6.86 - 4.00));
            float b = (float)(170.0 - 4.00 * k);
            byte[] write = rig.Next(false);
            Assert.Equal(Rig.W16(6, 1, k, b, k, b, 6.86f), Rig.Hex(write));
            // Success is shown only once Ack feeds back the sensor's echo of the write, and
            // button8 then clears the points and the status.
            rig.Ack(write);
            Assert.Equal("校准成功！", rig.Text("label28"));
            rig.Click("button8");
            Assert.Equal("---", rig.Text("label30"));
            Assert.Equal("状态", rig.Text("label28"));
        }
    }

    [Fact]
    public void OrpStandardCalibrationWritesKAndB()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(976);
            // The ORP standards are 86 and 256, and the readings 80 and 250 are captured against
            // them in turn with button12 and timer4 ticks.
            rig.Answer(Rig.Tick("86", "256"));
            rig.Click("button13");
            foreach (float mv in new float[] { 80, 250 })
            {
                rig.Bank[1] = mv;
                rig.Read();
                rig.Click("button12");
                for (int i = 0; i < 18; i++)
                    rig.Call("timer4_Tick");
            }
            Assert.Equal("80", rig.Text("label79"));
            Assert.Equal("250", rig.Text("label78"));
            rig.Answer(Rig.Ok);
            rig.Click("button11");
            // Both readings sit 6 below their standards, so k = (256 − 86) / (250 − 80) = 1 and b
            // = 86 − 80 = 6, written twice.
            Assert.Equal(Rig.W16(6, 1, 1, 6, 1, 6), rig.Write());
            rig.Click("button10");
            Assert.Equal("---", rig.Text("label81"));
        }
    }

    [Fact]
    public void EcTwoPointFitWritesKAndBAndClears()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(952);
            // Button30 captures a reading of 100 and button31 a reading of 1000, and the
            // double-clicks then set their true values to 110 and 1090.
            foreach (string button in new[] { "button30", "button31" })
            {
                rig.Bank[0] = button == "button30" ? 100 : 1000;
                rig.Read();
                rig.Click(button);
            }
            rig.Answer(Rig.Type("110"));
            rig.Call("label148_DoubleClick");
            rig.Answer(Rig.Type("1090"));
            rig.Call("label149_DoubleClick");
            rig.Answer(Rig.Ok);
            rig.Click("button19");
            // k = 980 / 900 ≈ 1.0889 and b = 110 − k × 100 ≈ 1.11, while button20 writes the
            // identity pair 1 and 0 to the same register.
            float k = (1090f - 110f) / (1000f - 100f);
            Assert.Equal(Rig.W16(8, 1, k, 110f - k * 100f), rig.Write());
            rig.Answer(Rig.Ok);
            rig.Click("button20");
            Assert.Equal(Rig.W16(8, 1, 1, 0), rig.Write());
        }
    }

    [Fact]
    public void TemperatureCalibrationWritesTheNewOffset()
    {
        using (Rig rig = new Rig())
        {
            // With firmware 2019.0, code 951 uses word order 0. The offset is the entry 25 minus
            // the reading 24.6 plus the 0.2 already in slot 8, which gives 0.6.
            rig.Connect(951, 2019.0f);
            rig.Bank[2] = 24.6f;
            rig.Bank[8] = 0.2f;
            rig.Read();
            rig.Answer(Rig.Type("25"));
            rig.Click("button32");
            Assert.Equal(Rig.W16(16, 0, 25f - 24.6f + 0.2f), rig.Write());
        }
        using (Rig rig = new Rig())
        {
            // For type 101 the reading comes from slot 0 and the expected offset is just 25 − 24.5
            // = 0.5, and button40 then writes 0.
            rig.Connect(101);
            rig.Bank[0] = 24.5f;
            rig.Read();
            rig.Answer(Rig.Type("25"));
            rig.Click("button39");
            Assert.Equal(Rig.W16(16, 1, 25f - 24.5f), rig.Write());
            rig.Answer(Rig.Ok);
            rig.Click("button40");
            Assert.Equal(Rig.W16(16, 1, 0), rig.Write());
        }
    }

    [Fact]
    public void EcCellConstantFromAStandardAndByHand()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(952);
            // A reading of 1.3 with 1 in slot 5 and the standard 1413 gives 1413 / (1.3 × 1000 /
            // 1) ≈ 1.0869. That value appears to four places in the second message and is written
            // to register 10.
            rig.Bank[0] = 1.3f;
            rig.Bank[5] = 1f;
            rig.Read();
            rig.Answer(Rig.Type("1413"));
            rig.Call("label86_DoubleClick");
            rig.Answer(Rig.Ok);
            rig.Click("button5");
            Assert.Equal("常数： " + (1413f / (1.3f * 1000 / 1f)).ToString("F4"), rig.Shown[1]);
            Assert.Equal(Rig.W16(10, 1, 1413f / (1.3f * 1000 / 1f)), rig.Write());
            // Polling resumes after the write, and button14 and the menu item write an entered
            // constant as it is.
            Assert.True(rig.Polling);
            rig.Answer(Rig.Type("0.98"));
            rig.Click("button14");
            Assert.Equal(Rig.W16(10, 1, 0.98f), rig.Write());
            rig.Answer(Rig.Type("1.02"));
            rig.Click("CONST_ToolStripMenuItem");
            Assert.Equal(Rig.W16(10, 1, 1.02f), rig.Write());
        }
    }

    [Fact]
    public void CoefficientsAndEcOutputType()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(952);
            // Button3 writes the entered coefficient and button38 the fixed 0.0197, while button37
            // writes the output type as one register.
            rig.Answer(Rig.Type("0.021"));
            rig.Click("button3");
            Assert.Equal(Rig.W16(12, 1, 0.021f), rig.Write());
            rig.Answer(Rig.Ok);
            rig.Click("button38");
            Assert.Equal(Rig.W16(12, 1, 0.0197f), rig.Write());
            rig.Answer(Rig.Type("3"));
            rig.Click("button37");
            Assert.Equal(Rig.W06(30, 3), rig.Write());
        }
        using (Rig rig = new Rig())
        {
            rig.Connect(702);
            rig.Answer(Rig.Type("0.02"));
            rig.Click("button4");
            Assert.Equal(Rig.W16(12, 1, 0.02f), rig.Write());
            rig.Answer(Rig.Type("1.1"));
            rig.Click("button2");
            Assert.Equal(Rig.W16(10, 1, 1.1f), rig.Write());
        }
    }

    [Fact]
    public void SalinityCellConstantFromAStandard()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(702);
            // While slot 13 is 1, the window refuses to compute and keeps polling. With slot 13
            // cleared, the constant is 53 / (50 / 1) = 1.06.
            rig.Bank[1] = 50f;
            rig.Bank[5] = 1f;
            rig.Bank[13] = 1f;
            rig.Read();
            rig.Click("button16");
            Assert.Equal("请切换至温补模式，才能计算常数", rig.Shown[0]);
            Assert.True(rig.Polling);
            rig.Bank[13] = 0f;
            rig.Read();
            rig.Answer(Rig.Type("53"));
            rig.Call("label77_DoubleClick");
            rig.Answer(Rig.Ok);
            rig.Click("button16");
            Assert.Equal(Rig.W16(10, 1, 53f / (50f / 1f)), rig.Write());
            Assert.True(rig.Polling);
        }
    }

    [Fact]
    public void DoButtonsWriteAirZeroClearPressureAndSetting()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(901);
            // Button21 and button22 each ask for two confirmations. Button26 asks for a value and
            // then a confirmation, so the answers are queued in that order.
            rig.Answer(Rig.Ok, Rig.Ok);
            rig.Click("button21");
            Assert.Equal(Rig.W06(26, 1), rig.Write());
            rig.Answer(Rig.Ok, Rig.Ok);
            rig.Click("button22");
            Assert.Equal(Rig.W06(28, 1), rig.Write());
            rig.Answer(Rig.Ok);
            rig.Click("button24");
            // Button24 writes a float 0, while button23, button25 and button18 write their entries
            // as floats to registers 12, 14 and 46.
            Assert.Equal(Rig.W16(34, 1, 0), rig.Write());
            rig.Answer(Rig.Type("95.5"));
            rig.Click("button23");
            Assert.Equal(Rig.W16(12, 1, 95.5f), rig.Write());
            rig.Answer(Rig.Type("3.5"));
            rig.Click("button25");
            Assert.Equal(Rig.W16(14, 1, 3.5f), rig.Write());
            rig.Answer(Rig.Type("7"), Rig.Ok);
            rig.Click("button26");
            Assert.Equal(Rig.W06(28, 7), rig.Write());
            rig.Answer(Rig.Type("0.5"));
            rig.Click("button18");
            Assert.Equal(Rig.W16(46, 1, 0.5f), rig.Write());
        }
    }

    [Fact]
    public void DoKsvByHand()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(901);
            rig.Answer(Rig.Type("0.35"));
            rig.Click("button49");
            Assert.Equal(Rig.W16(6, 1, 0.35f), rig.Write());
        }
    }

    [Fact]
    public void DoAutomaticCalibrationCapturesFourPointsWritesAndWaitsForTheReply()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(901);
            rig.Answer(Rig.Type("0.35"));
            rig.Click("button49");
            rig.Ack(rig.Next(false)); // a 16-write acknowledged before the run
            // After four points and one poll, label215 prompts for the next step, and the
            // following timer5 tick stops polling and sends the data.
            rig.CaptureFourPoints(1);
            rig.Poll();
            Assert.Equal("下一步", rig.Text("label215"));
            rig.Call("timer5_Tick");
            Assert.False(rig.Polling);
            Assert.Equal("发送校准数据1", rig.Text("label215"));
            // Each of the three slopes is (2 / 1 − 1) / 8.27 ≈ 0.1209190, taken to seven places
            // and sent after 10, 15 and three zeros.
            float f = float.Parse(((2f / 1 - 1) / 8.27).ToString("F7"));
            byte[] write = rig.Next(false);
            Assert.Equal(Rig.W16(48, 1, 10, 15, 0, 0, 0, f, f, f), Rig.Hex(write));
            // Only after the acknowledgement does a further tick report success and restart
            // polling; button47 and then button48 stop the run.
            rig.Ack(write);
            Assert.Equal("收到回应", rig.Text("label215"));
            rig.Call("timer5_Tick");
            Assert.Equal("校准成功", rig.Text("label217"));
            Assert.True(rig.Polling);
            rig.Click("button47");
            rig.Click("button48");
            Assert.Equal("校准停止", rig.Text("label217"));
        }
    }

    [Fact]
    public void CompensationModeManualWritesTheTemperatureThenTheMode()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(971);
            // The dialog is answered by ticking radioButton2 and entering 20, which writes the
            // temperature before mode 1. The second click is left unchanged and writes mode 0.
            rig.Answer(f => { ((EC_CALI.Form2)f).radioButton2.Checked = true; Rig.Type("20")(f); });
            rig.Click("手自动温补ToolStripMenuItem");
            Assert.Equal(Rig.W16(16, 1, 20), rig.Write());
            Assert.Equal(Rig.W06(26, 1), rig.Write());
            rig.Answer(Rig.Ok);
            rig.Click("手自动温补ToolStripMenuItem");
            Assert.Equal(Rig.W06(26, 0), rig.Write());
            rig.Read();
            Assert.Equal("自动", rig.Text("label85"));
            // The offset is 25 − 25.6 plus the 0.2 in slot 9, which gives −0.4, written to
            // register 18.
            rig.Bank[2] = 25.6f;
            rig.Bank[8] = 20;
            rig.Bank[9] = 0.2f;
            rig.Read();
            rig.Answer(Rig.Type("25"));
            rig.Click("button15");
            Assert.Equal(Rig.W16(18, 1, 25f - 25.6f + 0.2f), rig.Write());
        }
    }

    [Fact]
    public void AddressBaudRateAndCommunicationReset()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(971);
            // Address, baud rate and reset each go out as a single-register write, the reset to
            // register 9999.
            rig.Answer(Rig.Type("5"));
            rig.Click("修改传感器地址ToolStripMenuItem");
            Assert.Equal(Rig.W06(20, 5), rig.Write());
            rig.Answer(Rig.Type("19200"));
            rig.Click("修改传感器波特率ToolStripMenuItem");
            Assert.Equal(Rig.W06(18, 19200), rig.Write());
            rig.Answer(Rig.Ok);
            rig.Click("传感器参数复位ToolStripMenuItem");
            Assert.Equal(Rig.W06(9999, 1), rig.Write());
        }
    }

    [Fact]
    public void FactoryResetAndClearingTheFactoryCalibration()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(971);
            rig.Answer(Rig.Ok);
            rig.Click("恢复出厂参数ToolStripMenuItem");
            Assert.Equal(Rig.W06(100, 1), rig.Write());
            rig.Answer(Rig.Ok);
            rig.Click("清除出厂校准ToolStripMenuItem");
            Assert.Equal(Rig.W06(102, 1), rig.Write());
        }
    }

    [Fact]
    public void HighPointAndCurrentCalibration()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(952);
            // The entry 2500 is written divided by 1000, as 2.5.
            rig.Answer(Rig.Type("2500"));
            rig.Click("设置420mA高点值ToolStripMenuItem");
            Assert.Equal(Rig.W16(18, 1, 2500f / 1000), rig.Write());
            // Current calibration first writes 1 to register 52 and then 12 / 11.8 ≈ 1.0169 from
            // the entered 11.8.
            rig.Answer(Rig.Ok, Rig.Type("11.8"));
            rig.Click("电流校准ToolStripMenuItem");
            Assert.Equal(Rig.W06(52, 1), rig.Write());
            Assert.Equal(Rig.W16(32, 1, 12 / 11.8f), rig.Write());
        }
    }

    [Fact]
    public void TemperatureTypeAndFilter()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(971);
            // Each pair of similarly named items writes the same value to register 51, so either
            // menu path gives the same result.
            rig.Answer(Rig.Ok);
            rig.Click("pT1000ToolStripMenuItem1");
            Assert.Equal(Rig.W06(51, 0), rig.Write());
            rig.Answer(Rig.Ok);
            rig.Click("NTC10KToolStripMenuItem");
            Assert.Equal(Rig.W06(51, 1), rig.Write());
            rig.Answer(Rig.Ok);
            rig.Click("nTC10KToolStripMenuItem");
            Assert.Equal(Rig.W06(51, 1), rig.Write());
            rig.Answer(Rig.Ok);
            rig.Click("pT1000ToolStripMenuItem");
            Assert.Equal(Rig.W06(51, 0), rig.Write());
            rig.Answer(Rig.Type("5"), Rig.Ok);
            rig.Click("滤波设置ToolStripMenuItem");
            Assert.Equal(Rig.W06(24, 5), rig.Write());
        }
    }

    [Fact]
    public void FactoryMenuPasswordVersionSmallValueAndFloatType()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(976);
            // The factory menu starts hidden, and entering 8888 through the third factory item
            // writes 1 to register 4321.
            Assert.False(rig.Get<ToolStripMenuItem>("厂家保留ToolStripMenuItem").Visible);
            rig.Answer(Rig.Type("8888"));
            rig.Click("厂家保留3ToolStripMenuItem");
            Assert.Equal(Rig.W06(4321, 1), rig.Write());
            rig.Answer(Rig.Ok);
            rig.Click("设为新版ToolStripMenuItem");
            Assert.Equal(Rig.W06(1000, 3), rig.Write());
            rig.Answer(Rig.Ok);
            rig.Click("设为老版ToolStripMenuItem");
            Assert.Equal(Rig.W06(1000, 0), rig.Write());
            rig.Answer(Rig.Type("6.6"));
            // The entry 6.6 is written as the whole number 7, while a negative entry is refused
            // with a message and polling carries on.
            rig.Click("eC小值去除ToolStripMenuItem");
            Assert.Equal(Rig.W06(90, 7), rig.Write());
            rig.Answer(Rig.Type("-5"));
            rig.Click("eC小值去除ToolStripMenuItem");
            Assert.Equal("异常数据!", rig.Shown.Last());
            Assert.True(rig.Polling);
            rig.Answer(Rig.Ok);
            rig.Click("设置正浮点ToolStripMenuItem");
            Assert.Equal(Rig.W06(50, 0), rig.Write());
            rig.Answer(Rig.Ok);
            rig.Click("设置反浮点ToolStripMenuItem");
            Assert.Equal(Rig.W06(50, 1), rig.Write());
        }
    }
}
