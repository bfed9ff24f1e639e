/*
 * Runs the window through a Rig from search to stop. The first case is a search that finds a
 * sensor at address 2, picks its page and polls it. The other two are a port that cannot open and
 * a poll whose send fails. Each case ends with the window back at its start state and the port
 * closed.
 */
using System.IO.Ports;
using System.Windows.Forms;
using Xunit;

public class ConnectTests
{
    [Fact]
    public void AutoSearchFindsTheSensorIdentifiesItAndStops()
    {
        using (Rig rig = new Rig())
        {
            rig.Address = 2;
            rig.Bank[0] = 6.86f;
            // Code 971 answers the search, so the address box must show 2 and the pH page must be
            // selected.
            rig.Connect(971);
            Assert.Equal("已连接智能传感器。", rig.Text("label15"));
            Assert.Equal("2", rig.Text("comboBox3"));
            Assert.Same(rig.Get<TabPage>("tabPage_ph"), rig.Get<TabControl>("tabControl1").SelectedTab);
            rig.Poll();
            Assert.Equal("6.86", rig.Text("label16"));
            rig.Click("button1");
            Assert.Equal("开始", rig.Text("button1"));
            Assert.False(rig.Get<SerialPort>("serialPort1").IsOpen);
        }
    }

    [Fact]
    public void APortThatCannotOpenLeavesTheWindowStopped()
    {
        using (Rig rig = new Rig())
        {
            rig.Get<ComboBox>("comboBox1").Text = "/dev/ttyUSB_none";
            rig.Click("button1");
            Assert.StartsWith("串口打开失败！", rig.Text("label15"));
            Assert.Equal("开始", rig.Text("button1"));
            Assert.False(rig.Polling);
        }
    }

    [Fact]
    public void APollThatCannotBeSentStopsTheWindow()
    {
        using (Rig rig = new Rig())
        {
            rig.Connect(971);
            // Closing the port makes the next time1_interupt send fail, and the window must then
            // stop polling, reset button1 and disable the menu strip.
            rig.Get<SerialPort>("serialPort1").Close();
            rig.Call("time1_interupt");
            Assert.Equal("开始", rig.Text("button1"));
            Assert.False(rig.Polling);
            Assert.False(rig.Get<MenuStrip>("menuStrip1").Enabled);
        }
    }
}
