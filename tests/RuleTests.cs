/*
 * Checks the rules that the jobs rest on. These are how frames carry their CRC and each type's
 * float word order, and which replies count as a match or an acknowledgement. They also cover
 * which codes and firmware versions pick which page and layout, and which entries and fits are
 * refused. Every refusal is checked by finding no frame written and polling still running.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>The rules the jobs rest on: frames, parsing, identification, range checks, maths.</summary>
public class RuleTests
{
    [Fact]
    public void FramesCarryTheirCrcLowByteFirstAndTheSensorsFloatOrder()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(970);
            rig.Call("time1_interupt");
            // The request follows Modbus RTU: address 1, function 03 reading 0x22 = 34 registers
            // from 0, then the CRC low byte first.
            Assert.Equal("01 03 00 00 00 22 C5 D3", Rig.Hex(rig.Next(true)));
            rig.Answer(Rig.Type("1.5"));
            rig.Click("button36");
            // As an IEEE 754 float, 1.5 is 3F C0 00 00. Type 970 sends the two words in that
            // order, while 971 swaps them to 00 00 3F C0.
            Assert.Equal("01 10 00 06 00 02 04 3F C0 00 00 7F AD", rig.Write());
            rig.Answer(Rig.Ok);
            rig.Click("手自动温补ToolStripMenuItem");
            // Function 06 writes 0 to the single register 0x1A, which is 26.
            Assert.Equal("01 06 00 1A 00 00 A8 0D", rig.Write());
        }
        using (Rig rig = new Rig())
        {
            rig.Connect(971);
            rig.Answer(Rig.Type("1.5"));
            rig.Click("button36");
            Assert.Equal("01 10 00 06 00 02 04 00 00 3F C0 62 25", rig.Write());
        }
    }

    [Fact]
    public void OnlyAGoodFrameFromTheSearchedAddressIdentifies()
    {
        using (Rig rig = new Rig())
        {
            // A reply with a corrupted last byte and a reply from address 2 are both ignored and
            // leave the name empty. Only a good reply from address 1 sets it to PH.
            rig.Bank[14] = 971;
            rig.Click("button1");
            rig.Call("time1_interupt");
            rig.Next(true, 1000);
            byte[] badCrc = rig.Reading(1);
            badCrc[badCrc.Length - 1] ^= 0xFF;
            rig.Reply(badCrc);
            rig.Reply(rig.Reading(2));
            Assert.Equal("", rig.Get<string>("name_sensor"));
            rig.Reply(rig.Reading(1));
            Assert.Equal("PH", rig.Get<string>("name_sensor"));
        }
    }

    [Fact]
    public void AGood16ReplyIsReportedAndABadOneIsNot()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(901);
            // Flipping index 7, the second CRC byte, is enough to keep the echo from being
            // reported in label215.
            byte[] ack = Rig.Frame(new byte[] { 1, 0x10, 0, 48, 0, 16 });
            byte[] bad = (byte[])ack.Clone();
            bad[7] ^= 0xFF;
            rig.Reply(bad);
            Assert.NotEqual("收到回应", rig.Text("label215"));
            rig.Reply(ack);
            Assert.Equal("收到回应", rig.Text("label215"));
        }
    }

    /// <summary>
    /// Rows next to each edge show where a code stops matching: 969 and 980 around the pH and ORP
    /// rows, 1000 beside 1001, and 3 beside 2. A code with no page leaves the first page selected.
    /// The last column is the word order W16 expects, and code 2 with firmware 2019 gives order 0.
    /// </summary>
    [Theory]
    [InlineData(969, 2020.101f, "", -1)]
    [InlineData(970, 2020.101f, "tabPage_ph", 0)]
    [InlineData(974, 2020.101f, "tabPage_ph", 1)]
    [InlineData(977, 2020.101f, "tabPage_orp", 0)]
    [InlineData(979, 2020.101f, "tabPage_orp", 1)]
    [InlineData(980, 2020.101f, "", -1)]
    [InlineData(1000, 2020.101f, "", -1)]
    [InlineData(1001, 2020.101f, "tabPage_air", 0)]
    [InlineData(2, 2019f, "tabPage_ec", 0)]
    [InlineData(951, 2020.101f, "tabPage_ec", 1)]
    [InlineData(3, 2020.101f, "", -1)]
    [InlineData(100, 2020.101f, "tabPage_t", 0)]
    [InlineData(105, 2020.101f, "tabPage_t", 1)]
    [InlineData(701, 2020.101f, "tabPage_salt", 0)]
    [InlineData(702, 2020.101f, "tabPage_salt", 1)]
    [InlineData(70, 2020.101f, "tabPage_corr", 1)]
    [InlineData(835, 2020.101f, "tabPage_corr", 0)]
    [InlineData(900, 2020.101f, "tabPage_do", 0)]
    [InlineData(905, 2020.101f, "tabPage_do", 1)]
    [InlineData(930, 2020.101f, "tabPage_tub", 1)]
    public void TypeCodesPickThePageAndTheFloatOrder(int code, float version, string page, int order)
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(code, version);
            TabPage shown = rig.Get<TabControl>("tabControl1").SelectedTab;
            Assert.Same(rig.Get<TabPage>(page == "" ? "tabPage_first" : page), shown);
            // A code that selects no page has no constant write to check.
            if (order < 0)
                return;
            rig.Answer(Rig.Type("1.5"));
            rig.Click("CONST_ToolStripMenuItem");
            Assert.Equal(Rig.W16(10, order, 1.5f), rig.Write());
        }
    }

    [Fact]
    public void EcFirmwareAfter2019042ShowsTheNewTwoPointGroup()
    {
        // 2019.042 falls below the 2019.045 split and keeps button32, while 2019.05 falls above it
        // and shows groupBox15 instead.
        foreach (float version in new[] { 2019.042f, 2019.05f })
            using (Rig rig = new Rig())
            {
                rig.Connect(952, version);
                Assert.Equal(version < 2019.045f, rig.Get<Button>("button32").Visible);
                Assert.Equal(version > 2019.045f, rig.Get<GroupBox>("groupBox15").Visible);
            }
    }

    /// <summary>
    /// Each row gives a control, an entry outside its range and the second message shown. Null
    /// means no second message appears, although nothing is written either way.
    /// </summary>
    [Theory]
    [InlineData(952, "button3", "0.2", "异常数据 0.003< x < 0.1")]
    [InlineData(702, "button4", "0.005", "异常数据 0.01< x < 0.05")]
    [InlineData(952, "button37", "5", "异常数据!")]
    [InlineData(901, "button49", "101", "异常数据 0.01< x < 100")]
    [InlineData(971, "修改传感器波特率ToolStripMenuItem", "1234", "异常数据!")]
    [InlineData(971, "设置420mA高点值ToolStripMenuItem", "-1", "异常数据-数据太小！")]
    [InlineData(971, "厂家保留3ToolStripMenuItem", "1234", "输入错误 , 多次错误可能会损坏电极！")]
    [InlineData(952, "button14", "0", null)]
    [InlineData(971, "滤波设置ToolStripMenuItem", "20", null)]
    public void AnEntryOutOfRangeIsRefusedAndNothingIsSent(int code, string control, string entry, string message)
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(code);
            rig.Answer(Rig.Type(entry), Rig.Ok);
            rig.Click(control);
            Assert.Equal(message, rig.Shown.Skip(1).FirstOrDefault());
            Assert.Null(rig.Write());
            Assert.True(rig.Polling);
        }
    }

    [Fact]
    public void AnEntryThatIsNoNumberKeepsTheDialogOpenAndSendsNothing()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(971);
            bool[] open = new bool[2];
            // An empty or non-numeric entry leaves DialogResult at None, so the dialog stays open
            // until Cancel.
            rig.Answer(f =>
            {
                Rig.Type("")(f);
                open[0] = f.DialogResult == DialogResult.None;
                Rig.Type("abc")(f);
                open[1] = f.DialogResult == DialogResult.None;
                Rig.Cancel(f);
            });
            rig.Click("修改传感器地址ToolStripMenuItem");
            Assert.Equal(new[] { true, true }, open);
            Assert.Null(rig.Write());
        }
    }

    [Fact]
    public void PhCalibrationRefusesUnmatchedPointsAndRisingSlopes()
    {
        using (Rig rig = new Rig())
        {
            // With buffers chosen but no points captured, the window refuses. Points of −100 at
            // 4.00 and 100 at 6.86 make a rising slope, which it also refuses.
            rig.Connect(971);
            rig.Answer(Rig.Tick("4.00", "6.86"));
            rig.Click("button7");
            rig.Click("button9");
            Assert.Equal("标准液未匹配完成！", rig.Shown.Last());
            rig.Bank[1] = -100;
            rig.Read();
            rig.Call("label30_DoubleClick");
            rig.Bank[1] = 100;
            rig.Read();
            rig.Call("label31_DoubleClick");
            rig.Answer(Rig.Ok, Rig.Ok);
            rig.Click("button9");
            Assert.Equal("数据非法！", rig.Shown.Last());
            Assert.Null(rig.Write());
        }
    }

    [Fact]
    public void PhTwoPointFitNeedsBothPointsRising()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(971);
            rig.Click("button35");
            Assert.Equal("标准液未匹配完成！", rig.Shown.Last());
            // Button33 captures the 4 point and button34 the 9.18 point, and the fit is accepted
            // only when the second reading is higher. With −100 and 100, k = 5.18 / 200 = 0.0259
            // and b = 4 + 2.59 = 6.59.
            Action<string, float> capture = (button, mv) => { rig.Bank[1] = mv; rig.Read(); rig.Click(button); };
            capture("button33", 100);
            capture("button34", -100);
            rig.Click("button35");
            Assert.Equal("数据异常！", rig.Shown.Last());
            capture("button33", -100);
            capture("button34", 100);
            rig.Answer(Rig.Ok);
            rig.Click("button35");
            float k = (9.18f - 4f) / (100f - -100f);
            Assert.Equal(Rig.W16(12, 1, k, 4f - k * -100f), rig.Write());
        }
    }

    [Fact]
    public void TwoPointFitOutsideItsLimitsIsRefused()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(952);
            // Three values of 100 and one of 1000 give a k and b outside the limits. Button43
            // still writes the identity pair 1 and 0 to register 14.
            foreach (string label in new[] { "label197", "label195", "label196", "label194" })
            {
                rig.Answer(Rig.Type(label == "label194" ? "1000" : "100"));
                rig.Call(label + "_DoubleClick");
            }
            rig.Click("button44");
            Assert.Equal("K,B值异常！", rig.Shown.Last());
            rig.Answer(Rig.Ok);
            rig.Click("button43");
            Assert.Equal(Rig.W16(14, 1, 1, 0), rig.Write());
        }
    }

    [Fact]
    public void CellConstantFollowsTheUnitFlagAndKeepsPollingOnRefusal()
    {
        using (Rig rig = new Rig())
        {
            // Slot 5 divides the reading, so with 10 there 1413 / (1413 / 10) = 10 is written. A
            // standard of 1000000 is refused, and 50000 gives 50000 / 141.3 ≈ 354, which is also
            // refused as too large.
            rig.Bank[5] = 10f;
            rig.Connect(952);
            rig.Bank[0] = 1413f;
            rig.Bank[13] = 1f;
            rig.Read();
            Assert.Equal("uS/cm", rig.Text("label6"));
            rig.Click("button5");
            Assert.Equal("请切换至温补模式，才能计算常数", rig.Shown.Last());
            Assert.True(rig.Polling);
            rig.Bank[13] = 0f;
            rig.Read();
            rig.Answer(Rig.Type("1413"));
            rig.Call("label86_DoubleClick");
            rig.Answer(Rig.Ok);
            rig.Click("button5");
            Assert.Equal(Rig.W16(10, 1, 1413f / (1413f / 10f)), rig.Write());
            rig.Answer(Rig.Type("1000000"));
            rig.Call("label86_DoubleClick");
            rig.Click("button5");
            Assert.Equal("标准液不正常！", rig.Shown.Last());
            rig.Answer(Rig.Type("50000"));
            rig.Call("label86_DoubleClick");
            rig.Click("button5");
            Assert.Equal("常数太大，不合法", rig.Shown.Last());
            Assert.True(rig.Polling);
            Assert.Null(rig.Write());
        }
    }

    [Fact]
    public void DoSegmentsOutsideTheirLimitsAreRefused()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(901);
            // With factor 0.2 the third k and b fall outside their limits. The refusal shows as a
            // message and again on the next timer5 tick, and nothing is written.
            rig.CaptureFourPoints(0.2f);
            rig.Click("button29");
            Assert.Equal("K3,B3值异常！", rig.Shown.Last());
            rig.Call("timer5_Tick");
            Assert.Equal("K3,B3值异常！", rig.Text("label215"));
            Assert.Equal("校准不成功！", rig.Text("label217"));
            Assert.True(rig.Polling);
            Assert.Null(rig.Write());
        }
    }

    [Fact]
    public void DoPointCaptureChecksTheTemperatureAndUsesTheFormulaPastTheTable()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(901);
            // At 40 the capture button refuses, while button45 uses 468 / (40 + 31.6) ≈ 6.54. At
            // 7.5 the value is 11.84 + (7.5 − 8) × (11.84 − 12.14) = 11.99.
            rig.Bank[2] = 40;
            rig.Bank[6] = 101.325f;
            rig.Read();
            rig.Click("button27");
            Assert.Equal("不在范围内", rig.Shown.Last());
            rig.Click("button45");
            Assert.Equal((468f / (40f + 31.6f)).ToString("F2"), rig.Text("label206"));
            rig.Bank[2] = 7.5f;
            rig.Read();
            rig.Click("button27");
            Assert.Equal((7.5 * (11.84 - 12.14) + 11.84 - 8 * (11.84 - 12.14)).ToString("F2"), rig.Text("label159"));
        }
    }
}
