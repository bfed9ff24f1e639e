// Stand-in for the serial event thread that Windows has and Mono lacks: Mono never raises
// SerialPort.DataReceived. This launcher runs the program's own entry point and, beside it,
// raises the window's serialPort1 DataReceived whenever the open port has bytes waiting, on a
// worker thread as Windows does.
using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace EC_CALI
{
    static class Launcher
    {
        [STAThread]
        static void Main()
        {
            Thread poll = new Thread(Poll);
            poll.IsBackground = true;
            poll.Start();
            typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
        }

        static void Poll()
        {
            BindingFlags inside = BindingFlags.NonPublic | BindingFlags.Instance;
            MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", inside, null, new Type[] { typeof(SerialDataReceivedEventArgs) }, null);
            object chars = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), inside, null, new object[] { SerialData.Chars }, null);
            SerialPort port = null;
            while (true)
            {
                Thread.Sleep(10);
                try
                {
                    if (port == null)
                    {
                        foreach (Form form in Application.OpenForms)
                            if (form is Form1)
                                port = (SerialPort)typeof(Form1).GetField("serialPort1", inside).GetValue(form);
                    }
                    else if (port.IsOpen && port.BytesToRead > 0)
                        raise.Invoke(port, new object[] { chars });
                }
                catch
                {
                    // The port may close between the check and the read.
                }
            }
        }
    }
}
