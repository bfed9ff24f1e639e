using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EC_CALI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives Form1 as the program joins it: its own controls, menus and handlers, with serialPort1
/// opened on a pseudo-terminal whose other end this rig reads and answers as a sensor would.
/// Dialogs are answered from inside, in the order queued with Answer.
/// </summary>
sealed class Rig : IDisposable
{
    const BindingFlags Inside = BindingFlags.NonPublic | BindingFlags.Instance;
    public readonly Form1 Form = new Form1();
    public readonly string Port;
    public readonly float[] Bank = new float[24];
    public byte Address = 1;
    /// <summary>What each dialog said (a MessageBox's message, else the title), in order.</summary>
    public readonly List<string> Shown = new List<string>();
    readonly Queue<Action<Form>> answers = new Queue<Action<Form>>();
    readonly HashSet<Form> answered = new HashSet<Form>();
    readonly Timer answerer = new Timer();
    readonly int master;
    readonly List<byte> heard = new List<byte>();

    [DllImport("libc")] static extern int posix_openpt(int flags);
    [DllImport("libc")] static extern int grantpt(int fd);
    [DllImport("libc")] static extern int unlockpt(int fd);
    [DllImport("libc")] static extern IntPtr ptsname(int fd);
    [DllImport("libc")] static extern int read(int fd, byte[] buf, IntPtr count);
    [DllImport("libc")] static extern int write(int fd, byte[] buf, IntPtr count);
    [DllImport("libc")] static extern int close(int fd);
    [DllImport("libc")] static extern int poll(ref PollFd fds, uint nfds, int timeout);
    struct PollFd { public int fd; public short events, revents; }

    public Rig()
    {
        master = posix_openpt(2 | 0x100); // O_RDWR | O_NOCTTY
        grantpt(master);
        unlockpt(master);
        Port = Marshal.PtrToStringAnsi(ptsname(master));
        answerer.Interval = 20;
        answerer.Tick += delegate
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                if (f != Form && f.Visible && answered.Add(f))
                {
                    FieldInfo text = f.GetType().GetField("msgbox_text", Inside);
                    Shown.Add(text != null ? (string)text.GetValue(f) : f.Text);
                    if (answers.Count > 0)
                        answers.Dequeue()(f);
                    else
                        f.DialogResult = DialogResult.Cancel;
                }
        };
        answerer.Start();
        Form.Show();
        Get<ComboBox>("comboBox1").Text = Port;
    }

    public T Get<T>(string field) { return (T)typeof(Form1).GetField(field, Inside).GetValue(Form); }
    public void Set(string field, object value) { typeof(Form1).GetField(field, Inside).SetValue(Form, value); }
    public string Text(string control) { return Get<Control>(control).Text; }
    public bool Polling { get { return Get<Timer>("timer1").Enabled; } }

    /// <summary>Runs a handler as its event would (double clicks, timer ticks).</summary>
    public void Call(string handler)
    {
        typeof(Form1).GetMethod(handler, Inside).Invoke(Form, new object[] { Form, EventArgs.Empty });
    }

    public void Click(string control)
    {
        object c = typeof(Form1).GetField(control, Inside).GetValue(Form);
        if (c is Button)
            ((Button)c).PerformClick();
        else
            ((ToolStripMenuItem)c).PerformClick();
    }

    // Dialog answers, queued before the click that opens them.
    public void Answer(params Action<Form>[] steps) { foreach (Action<Form> s in steps) answers.Enqueue(s); }
    public static void Ok(Form f) { f.DialogResult = DialogResult.OK; }
    public static void Cancel(Form f) { f.DialogResult = DialogResult.Cancel; }
    public static Action<Form> Type(string text)
    {
        return f => { ((Form3)f).textBox1.Text = text; ((Button)f.AcceptButton).PerformClick(); };
    }
    public static Action<Form> Tick(params string[] boxes)
    {
        return f =>
        {
            foreach (CheckBox b in f.Controls.OfType<CheckBox>())
                b.Checked = boxes.Contains(b.Text);
            ((Button)f.AcceptButton).PerformClick();
        };
    }

    /// <summary>Presses 开始 and answers the polls until the window has identified the sensor.</summary>
    public void Connect(int code, float version = 2020.101f)
    {
        Bank[14] = code;
        Bank[15] = version;
        Click("button1");
        for (int i = 0; i < 60 && Get<string>("name_sensor") == ""; i++)
            Poll();
    }

    /// <summary>One poll: timer1's request, the sensor's answer, then timer2 until it parses.</summary>
    public void Poll()
    {
        Call("time1_interupt");
        byte[] frame = Next(true, 1000);
        if (frame[0] == Address)
            Reply(Reading(Address));
    }

    /// <summary>The sensor's answer to a read of the whole bank, floats low word first.</summary>
    public byte[] Reading(byte address)
    {
        return Frame(new byte[] { address, 3, (byte)(Bank.Length * 4) }.Concat(Bank.SelectMany(f =>
        {
            byte[] b = BitConverter.GetBytes(f);
            return new byte[] { b[1], b[0], b[3], b[2] };
        })).ToArray());
    }

    /// <summary>Two polls, so that the window shows what the bank holds now.</summary>
    public void Read()
    {
        Poll();
        Poll();
    }

    /// <summary>Answers a write as the sensor does: a 06 echoed, a 16 with its first six bytes.</summary>
    public void Ack(byte[] write)
    {
        Reply(write[1] == 6 ? write : Frame(write.Take(6).ToArray()));
    }

    /// <summary>
    /// Starts the DO automatic calibration and lets its four timed captures run, at readings 5,
    /// 10, 15 and 20, phase 1 (the last one at lastPhase), 25 ℃, 101.325 kPa and τ0 = 2.
    /// </summary>
    public void CaptureFourPoints(float lastPhase)
    {
        Bank[2] = 25;
        Bank[6] = 101.325f;
        Bank[20] = 2;
        Click("button47");
        foreach (float reading in new float[] { 5, 10, 15, 20 })
        {
            Bank[0] = reading;
            Bank[1] = reading == 20 ? lastPhase : 1;
            Read();
            Set("dt0", DateTime.Now.AddMinutes(-62));
            Call("timer5_Tick");
        }
    }

    /// <summary>Sends bytes to the window as the sensor, and lets DataReceived and timer2 take them.</summary>
    public void Reply(byte[] bytes)
    {
        write(master, bytes, (IntPtr)bytes.Length);
        SerialPort port = Get<SerialPort>("serialPort1");
        for (int i = 0; i < 100 && port.BytesToRead < bytes.Length; i++)
            System.Threading.Thread.Sleep(5);
        typeof(Form1).GetMethod("serialPort1_DataReceived", Inside).Invoke(Form, new object[] { port, null });
        Call("timer2_Tick");
        Call("timer2_Tick");
    }

    /// <summary>Appends the CRC with the program's own Crc16.</summary>
    public static byte[] Frame(byte[] body)
    {
        object crc = Activator.CreateInstance(typeof(Form1).Assembly.GetType("EC_CALI.Crc16"));
        int c = (int)crc.GetType().GetMethod("CRC16").Invoke(crc, new object[] { body, body.Length });
        return body.Concat(new byte[] { (byte)c, (byte)(c >> 8) }).ToArray();
    }

    /// <summary>
    /// The next frame that reached the sensor, a poll (03) or else a write (06, 16), passing
    /// over the other kind; null if none came within wait ms.
    /// </summary>
    public byte[] Next(bool poll03, int wait = 300)
    {
        while (true)
        {
            while (heard.Count >= 8)
            {
                int n = heard[1] == 0x10 ? 9 + heard[6] : 8;
                if (heard.Count < n)
                    break;
                byte[] frame = heard.Take(n).ToArray();
                heard.RemoveRange(0, n);
                if ((frame[1] == 3) == poll03)
                    return frame;
            }
            PollFd p = new PollFd { fd = master, events = 1 };
            if (poll(ref p, 1, wait) <= 0)
                return null;
            byte[] buf = new byte[1024];
            heard.AddRange(buf.Take(read(master, buf, (IntPtr)buf.Length)));
        }
    }

    /// <summary>The next write that reached the sensor, as hex; null if none came.</summary>
    public string Write() { return Hex(Next(false)); }

    /// <summary>A 06 write as it should reach the sensor at address 1.</summary>
    public static string W06(int reg, int value)
    {
        return Hex(Frame(new byte[] { 1, 6, (byte)(reg >> 8), (byte)reg, (byte)(value >> 8), (byte)value }));
    }

    /// <summary>A 16 write of floats in byte order 0 (high word first) or 1, to address 1.</summary>
    public static string W16(int reg, int order, params float[] values)
    {
        IEnumerable<byte> data = values.SelectMany(v =>
        {
            byte[] b = BitConverter.GetBytes(v);
            return order == 0 ? new byte[] { b[3], b[2], b[1], b[0] } : new byte[] { b[1], b[0], b[3], b[2] };
        });
        int n = values.Length;
        return Hex(Frame(new byte[] { 1, 0x10, (byte)(reg >> 8), (byte)reg, 0, (byte)(2 * n), (byte)(4 * n) }.Concat(data).ToArray()));
    }

    public static string Hex(byte[] b) { return b == null ? null : BitConverter.ToString(b).Replace("-", " "); }

    public void Dispose()
    {
        answerer.Dispose();
        Get<SerialPort>("serialPort1").Close();
        Form.Dispose();
        close(master);
    }
}
