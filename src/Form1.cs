/*
 * Serial-port sensor tool. The user picks a port, baud rate and address, and the form opens the
 * port and starts two timers. timer1 polls the sensor through mod1 at slave_adress: first in a
 * search phase while name_sensor is empty, then by the sensor kind stored there, calling that
 * kind's handler. timer2 waits until sh1's received-byte count stops changing, has sh1 handle the
 * reply, and on a search-phase reply with sh1.flag_crc set maps the type code in fvalue[14] to a
 * sensor kind, a float setting and a tab page. A failed read in timer1 closes the port and returns
 * the controls to the stopped state.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;

namespace EC_CALI
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Receives each poll from timer1; its oem_sque field is set in Form1_Load, and its
        /// sque_float field is set by timer2 from the detected type code.
        /// </summary>
        Modbus mod1;
        /// <summary>
        /// Holds the receive counters, the flags and the parsed values (fvalue) that timer2 reads
        /// after calling its handle_rev.
        /// </summary>
        Serial_handle sh1;
        /// <summary>
        /// One calibration record per sensor kind, created in the constructor so they exist before
        /// any event handler runs.
        /// </summary>
        Calibration cali_ph;
        Calibration cali_orp;
        Calibration cali_ec;
        Calibration cali_do;

        /// <summary>
        /// Both flags are read once in Form1_Load. Any nonzero FLAG_brand hides the reserved menu
        /// item and linkLabel1; a nonzero FLAG_oem hides groupBox8 and sets mod1.oem_sque and
        /// sh1.sque to 1. Both start at 1, so that is the default.
        /// </summary>
        int FLAG_oem = 1;
        int FLAG_brand = 1; 
        /// <summary>
        /// Address passed with every poll. It starts at 1 and is set from comboBox3 on Start.
        /// During auto search, time1_interupt steps it upward and timer2 writes the found value
        /// back into comboBox3.
        /// </summary>
        byte slave_adress = 0x1;
        /// <summary>
        /// Empty while searching; time1_interupt branches on this to choose between the search poll
        /// and a sensor-specific poll. timer2 sets it to one of "PH", "ORP", "EC", "SALT", "DO",
        /// "T", "TUB", "CO2" or "CORR" when it recognises a type code, and Start clears it so each
        /// session searches again.
        /// </summary>
        string name_sensor = "";
        /// <summary>
        /// Search ticks spent at the current address. Because of the count_error&lt;1 test, each
        /// address gets two polls before the search moves on.
        /// </summary>
        int count_error = 0;
        int count_ph_cali = 0;
        /// <summary>
        /// When 1, the next reply handled by timer2 puts the pH success text into label28 and
        /// resets this to 0.
        /// </summary>
        int id_ph_ret_info = 0;
        float ph_mv_cali = 0;
        int count_orp_cali = 0;
        /// <summary>
        /// ORP counterpart of id_ph_ret_info: when 1, timer2 writes the success text to label74 on
        /// the next handled reply and resets it to 0.
        /// </summary>
        int id_orp_ret_info = 0;
        float orp_mv_cali = 0;

        /// <summary>
        /// Set by timer2 when an EC-range type code is detected: 1 when fvalue[5] is above 2.5,
        /// otherwise 0 (e.g. 3.0 gives 1, 2.5 gives 0).
        /// </summary>
        int EC_UNIT_flag;
        int cali_step;

        private DateTime dt0;

        /// <summary>
        /// Controls created by InitializeComponent in the constructor. The handlers below change
        /// their Text, Visible and Enabled properties to reflect connection and sensor state.
        /// </summary>
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.ComboBox comboBox2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.IO.Ports.SerialPort serialPort1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.ComboBox comboBox3;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem 手自温补ToolStripMenuItem;
        private System.Windows.Forms.Label label49;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage_first;
        private System.Windows.Forms.TabPage tabPage_ph;
        private System.Windows.Forms.TabPage tabPage_orp;
        private System.Windows.Forms.TabPage tabPage_ec;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.Label label43;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label44;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.ToolStripMenuItem 手自动温补ToolStripMenuItem;
        private System.Windows.Forms.Button button7;
        private System.Windows.Forms.Button button6;
        private System.Windows.Forms.Label label54;
        private System.Windows.Forms.Label label53;
        private System.Windows.Forms.Label label52;
        private System.Windows.Forms.Button button8;
        private System.Windows.Forms.Button button9;
        private System.Windows.Forms.Label label50;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.Timer timer3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Label label63;
        private System.Windows.Forms.Label label61;
        private System.Windows.Forms.Label label62;
        private System.Windows.Forms.Label label60;
        private System.Windows.Forms.Label label59;
        private System.Windows.Forms.Label label58;
        private System.Windows.Forms.Label label56;
        private System.Windows.Forms.Label label57;
        private System.Windows.Forms.Label label55;
        private System.Windows.Forms.Label label51;
        private System.Windows.Forms.Label label65;
        private System.Windows.Forms.Label label64;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Label label87;
        private System.Windows.Forms.Label label93;
        private System.Windows.Forms.Label label88;
        private System.Windows.Forms.Label label92;
        private System.Windows.Forms.Label label72;
        private System.Windows.Forms.Label label73;
        private System.Windows.Forms.Label label74;
        private System.Windows.Forms.Button button10;
        private System.Windows.Forms.Button button11;
        private System.Windows.Forms.Label label78;
        private System.Windows.Forms.Label label79;
        private System.Windows.Forms.Label label80;
        private System.Windows.Forms.Label label81;
        private System.Windows.Forms.Button button12;
        private System.Windows.Forms.Label label82;
        private System.Windows.Forms.Label label83;
        private System.Windows.Forms.Button button13;
        private System.Windows.Forms.Timer timer4;
        private System.Windows.Forms.ToolStripMenuItem 设置420mA高点值ToolStripMenuItem;
        private System.Windows.Forms.Label label85;
        private System.Windows.Forms.Label label84;
        private System.Windows.Forms.ToolStripMenuItem 通迅参数ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 修改传感器地址ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 修改传感器波特率ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 复位ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 传感器参数复位ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 恢复出厂参数ToolStripMenuItem;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.Label label46;
        private System.Windows.Forms.Label label48;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.ToolStripMenuItem 厂家保留ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 电流校准ToolStripMenuItem;
        private System.Windows.Forms.Label label89;
        private System.Windows.Forms.Label label86;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.Button button14;
        private System.Windows.Forms.Label label90;
        private System.Windows.Forms.Label label91;
        private System.Windows.Forms.Button button15;
        private System.Windows.Forms.ToolStripMenuItem 温度类型ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pT1000ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pT1000ToolStripMenuItem1;
        private System.Windows.Forms.TabPage tabPage_t;
        private System.Windows.Forms.TabPage tabPage_tub;
        private System.Windows.Forms.TabPage tabPage_do;
        private System.Windows.Forms.TabPage tabPage_air;
        private System.Windows.Forms.Label label47;
        private System.Windows.Forms.Label label40;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.ToolStripMenuItem 滤波设置ToolStripMenuItem;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.TabPage tabPage_corr;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.Label label66;
        private System.Windows.Forms.Label label67;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Label label70;
        private System.Windows.Forms.Label label69;
        private System.Windows.Forms.Label label68;
        private System.Windows.Forms.TabPage tabPage_salt;
        private System.Windows.Forms.Label label75;
        private System.Windows.Forms.Label label71;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.Label label76;
        private System.Windows.Forms.Label label77;
        private System.Windows.Forms.Button button16;
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Windows.Forms.Label label94;
        private System.Windows.Forms.Label label95;
        private System.Windows.Forms.Label label96;
        private System.Windows.Forms.GroupBox groupBox11;
        private System.Windows.Forms.Label label97;
        private System.Windows.Forms.Label label98;
        private System.Windows.Forms.Label label99;
        private System.Windows.Forms.Label label100;
        private System.Windows.Forms.Label label101;
        private System.Windows.Forms.Label label102;
        private System.Windows.Forms.Label label103;
        private System.Windows.Forms.Label label104;
        private System.Windows.Forms.Label label113;
        private System.Windows.Forms.Label label114;
        private System.Windows.Forms.Label label115;
        private System.Windows.Forms.Label label116;
        private System.Windows.Forms.Label label117;
        private System.Windows.Forms.Label label118;
        private System.Windows.Forms.Label label111;
        private System.Windows.Forms.Label label112;
        private System.Windows.Forms.Label label106;
        private System.Windows.Forms.Label label108;
        private System.Windows.Forms.Label label131;
        private System.Windows.Forms.Label label132;
        private System.Windows.Forms.Label label127;
        private System.Windows.Forms.Label label128;
        private System.Windows.Forms.Label label129;
        private System.Windows.Forms.Label label130;
        private System.Windows.Forms.Label label119;
        private System.Windows.Forms.Label label120;
        private System.Windows.Forms.Label label121;
        private System.Windows.Forms.Label label122;
        private System.Windows.Forms.Label label123;
        private System.Windows.Forms.Label label124;
        private System.Windows.Forms.Label label125;
        private System.Windows.Forms.Label label126;
        private System.Windows.Forms.GroupBox groupBox12;
        private System.Windows.Forms.Button button18;
        private System.Windows.Forms.Button button17;
        private System.Windows.Forms.Label label133;
        private System.Windows.Forms.Label label134;
        private System.Windows.Forms.Label label142;
        private System.Windows.Forms.Label label135;
        private System.Windows.Forms.Label label141;
        private System.Windows.Forms.Label label136;
        private System.Windows.Forms.Label label140;
        private System.Windows.Forms.Label label139;
        private System.Windows.Forms.GroupBox groupBox13;
        private System.Windows.Forms.Button button19;
        private System.Windows.Forms.Button button20;
        private System.Windows.Forms.Button button22;
        private System.Windows.Forms.Button button21;
        private System.Windows.Forms.Button button24;
        private System.Windows.Forms.Label label143;
        private System.Windows.Forms.Label label144;
        private System.Windows.Forms.Label label145;
        private System.Windows.Forms.Label label146;
        private System.Windows.Forms.Button button25;
        private System.Windows.Forms.Button button23;
        private System.Windows.Forms.Label label154;
        private System.Windows.Forms.Label label153;
        private System.Windows.Forms.Button button26;
        private System.Windows.Forms.Button button28;
        private System.Windows.Forms.Button button27;
        private System.Windows.Forms.Button button29;
        private System.Windows.Forms.Label label161;
        private System.Windows.Forms.Label label162;
        private System.Windows.Forms.Label label163;
        private System.Windows.Forms.Label label164;
        private System.Windows.Forms.Label label165;
        private System.Windows.Forms.Label label166;
        private System.Windows.Forms.Label label159;
        private System.Windows.Forms.Label label160;
        private System.Windows.Forms.Label label157;
        private System.Windows.Forms.Label label158;
        private System.Windows.Forms.Label label156;
        private System.Windows.Forms.Label label155;
        private System.Windows.Forms.ToolStripMenuItem 厂家保留1ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 厂家保留2ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 厂家保留3ToolStripMenuItem;
        private System.Windows.Forms.Label label167;
        private System.Windows.Forms.Label label105;
        private System.Windows.Forms.Label label107;
        private System.Windows.Forms.GroupBox groupBox14;
        private System.Windows.Forms.Label label150;
        private System.Windows.Forms.Label label149;
        private System.Windows.Forms.Label label148;
        private System.Windows.Forms.Label label147;
        private System.Windows.Forms.Label label110;
        private System.Windows.Forms.Button button31;
        private System.Windows.Forms.Button button30;
        private System.Windows.Forms.Label label151;
        private System.Windows.Forms.ToolStripMenuItem 设为老版ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 设为新版ToolStripMenuItem;
        private System.Windows.Forms.Label label168;
        private System.Windows.Forms.Label label109;
        private System.Windows.Forms.Label label152;
        private System.Windows.Forms.ToolStripMenuItem eC小值去除ToolStripMenuItem;
        private System.Windows.Forms.Label label176;
        private System.Windows.Forms.Label label175;
        private System.Windows.Forms.Label label174;
        private System.Windows.Forms.Label label173;
        private System.Windows.Forms.Label label172;
        private System.Windows.Forms.Label label171;
        private System.Windows.Forms.Label label170;
        private System.Windows.Forms.Label label169;
        private System.Windows.Forms.Label label178;
        private System.Windows.Forms.Label label177;
        private System.Windows.Forms.Button button32;
        private System.Windows.Forms.Label label179;
        private System.Windows.Forms.Button button35;
        private System.Windows.Forms.Label label187;
        private System.Windows.Forms.Label label186;
        private System.Windows.Forms.Label label185;
        private System.Windows.Forms.Label label184;
        private System.Windows.Forms.Button button34;
        private System.Windows.Forms.Label label183;
        private System.Windows.Forms.Label label182;
        private System.Windows.Forms.Button button33;
        private System.Windows.Forms.Label label181;
        private System.Windows.Forms.Label label180;
        private System.Windows.Forms.Label label38;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.Label label188;
        private System.Windows.Forms.Label label189;
        private System.Windows.Forms.Button button36;
        private System.Windows.Forms.Button button37;
        private System.Windows.Forms.Label label191;
        private System.Windows.Forms.Label label190;
        private System.Windows.Forms.Button button38;
        private System.Windows.Forms.Button button40;
        private System.Windows.Forms.Button button39;
        private System.Windows.Forms.ToolStripMenuItem 设置正浮点ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 设置反浮点ToolStripMenuItem;
        private System.Windows.Forms.Button button43;
        private System.Windows.Forms.Button button44;
        private System.Windows.Forms.GroupBox groupBox15;
        private System.Windows.Forms.Label label192;
        private System.Windows.Forms.Label label193;
        private System.Windows.Forms.Label label194;
        private System.Windows.Forms.Label label195;
        private System.Windows.Forms.Label label196;
        private System.Windows.Forms.Label label197;
        private System.Windows.Forms.Button button41;
        private System.Windows.Forms.Button button42;
        private System.Windows.Forms.Label label198;
        private System.Windows.Forms.Label label199;
        private System.Windows.Forms.ToolStripMenuItem 厂家保留3ToolStripMenuItem1;
        private System.Windows.Forms.Label label206;
        private System.Windows.Forms.Label label207;
        private System.Windows.Forms.Label label208;
        private System.Windows.Forms.Label label209;
        private System.Windows.Forms.Label label210;
        private System.Windows.Forms.Label label211;
        private System.Windows.Forms.Label label200;
        private System.Windows.Forms.Label label201;
        private System.Windows.Forms.Label label202;
        private System.Windows.Forms.Label label203;
        private System.Windows.Forms.Label label204;
        private System.Windows.Forms.Label label205;
        private System.Windows.Forms.Button button45;
        private System.Windows.Forms.Button button46;
        private System.Windows.Forms.GroupBox groupBox16;
        private System.Windows.Forms.Label label212;
        private System.Windows.Forms.Label label213;
        private System.Windows.Forms.Label label137;
        private System.Windows.Forms.Label label138;
        private System.Windows.Forms.Label label214;
        private System.Windows.Forms.Label label215;
        private System.Windows.Forms.GroupBox groupBox17;
        private System.Windows.Forms.Timer timer5;
        private System.Windows.Forms.Button button48;
        private System.Windows.Forms.Button button47;
        private System.Windows.Forms.Label label217;
        private System.Windows.Forms.Label label218;
        private System.Windows.Forms.Button button49;
        private System.Windows.Forms.Label label219;
        private System.Windows.Forms.Label label216;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the controls first, then the polling, receive and calibration helpers. Form1_Load
        /// writes fields on mod1 and sh1, so both must exist before the form loads.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            mod1 = new Modbus();
            sh1 = new Serial_handle();
            cali_ph = new Calibration();
            cali_orp = new Calibration();
            cali_ec = new Calibration();
            cali_do = new Calibration();
        }

        /// <summary>
        /// Applies the two build flags, fills the port, baud and address lists, and leaves the form
        /// stopped, with the menu disabled and only the first tab page showing.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            if (FLAG_brand != 0)
            {
                厂家保留ToolStripMenuItem.Visible = false;
                linkLabel1.Visible = false;
            }
            if (FLAG_oem != 0)
            {
                groupBox8.Visible = false;
                mod1.oem_sque = 1;
                sh1.sque = 1;
            }

            // Ports are listed in the order GetPortNames returns them, and the last one is
            // preselected. With no ports, Count - 1 is -1, which leaves nothing selected and
            // comboBox1.Text empty, so Start then fails in its catch block.
            foreach (string name in SerialPort.GetPortNames())
            {
                comboBox1.Items.Add(name);
            }
            comboBox1.SelectedIndex = comboBox1.Items.Count - 1;
            // Fixed baud choices parsed with Int32.Parse on Start; index 2 preselects 9600.
            comboBox2.Items.Add("2400");
            comboBox2.Items.Add("4800");
            comboBox2.Items.Add("9600");
            comboBox2.Items.Add("19200");
            comboBox2.SelectedIndex = 2;

            // Index 0 is the "自动搜索" (auto search) entry, compared by text in button1_Click and
            // time1_interupt. The other entries are fixed addresses 1 to 14, which Start reads
            // with byte.Parse.
            comboBox3.Items.Add("自动搜索");
            comboBox3.Items.Add("1");
            comboBox3.Items.Add("2");
            comboBox3.Items.Add("3");
            comboBox3.Items.Add("4");
            comboBox3.Items.Add("5");
            comboBox3.Items.Add("6");
            comboBox3.Items.Add("7");
            comboBox3.Items.Add("8");
            comboBox3.Items.Add("9");
            comboBox3.Items.Add("10");
            comboBox3.Items.Add("11");
            comboBox3.Items.Add("12");
            comboBox3.Items.Add("13");
            comboBox3.Items.Add("14");
            comboBox3.SelectedIndex = 0;
            // The menu stays disabled until Start opens the port.
            menuStrip1.Enabled = false;

            // Removing every page and re-adding tabPage_first hides all sensor pages until timer2
            // identifies a sensor and swaps in the matching page.
            tabControl1.TabPages.Clear();
            tabControl1.TabPages.Add(tabPage_first);

            // button3 is enabled in timer2 when an EC-range type code is detected.
            button3.Enabled = false;


        }
        /// <summary>
        /// Start/Stop toggle. The button's own caption is the state: "开始" means stopped, and a
        /// successful open changes it to "停止".
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {

            // Readout labels are reset on both start and stop, so values from the previous sensor
            // do not remain on screen.
            label52.Text = "XXXXXXXX";
            label64.Text = "-----";
            label65.Text = "-----";
            label34.Text = "-----";

            if (button1.Text == "开始")
            {
                // A bad port name, unparsable baud text or a failed open all land in the catch
                // block. The message goes to label15 in red and the method returns with the
                // caption, selectors and timers unchanged.
                try
                {
                    this.serialPort1.PortName = comboBox1.Text;
                    this.serialPort1.BaudRate = Int32.Parse(this.comboBox2.Text);
                    this.serialPort1.Open();
                }
                catch (Exception es)
                {

                    label15.ForeColor = System.Drawing.Color.Red;
                    label15.Text = "串口打开失败！" + es.Message;
                    return;
                }
                // Reached only after a successful open. The selectors are locked so the port, baud
                // and address cannot change while the timers use them, and both timers start.
                label15.ForeColor = System.Drawing.Color.Green;
                label15.Text = "串口打开成功！";
                button1.Text = "停止";
                comboBox1.Enabled = false;
                comboBox2.Enabled = false;
                comboBox3.Enabled = false;
                this.timer1.Enabled = true;
                this.timer2.Enabled = true;
                menuStrip1.Enabled = true;
                tabControl1.Enabled = true;

                // Clearing name_sensor and count_error sends the next timer1 tick into the search
                // branch with a fresh per-address counter.
                name_sensor = "";
                count_error = 0;
                // Auto search starts at address 1 with a 200 ms poll period. A chosen address is
                // parsed with byte.Parse and kept, and the search branch then polls only that
                // address.
                if (comboBox3.Text == "自动搜索") 
                {
                    slave_adress = 1;
                    timer1.Interval = 200;
                }
                else
                {
                    slave_adress = byte.Parse(comboBox3.Text);
                }
                // The window caption shows the open port name.
                this.Text = comboBox1.Text;

            }
            else
            {

                // Stop closes the port, disables both timers, the menu and the tabs, and unlocks
                // the selectors. The currently shown tab page is left as it is.
                this.serialPort1.Close();
                comboBox1.Enabled=true;
                comboBox2.Enabled = true;
                comboBox3.Enabled = true;
                button1.Text = "开始";
                label15.Text = "";
                this.timer1.Enabled = false;
                this.timer2.Enabled = false;
                menuStrip1.Enabled = false;
                tabControl1.Enabled = false;
                label1.Text = "";
            }
        }


        /// <summary>
        /// Sends one poll per tick. The timer is disabled on entry and re-enabled at the end, so
        /// the interval counts from the end of each poll. Every early return after a failed read
        /// leaves both timers off.
        /// </summary>
        private void time1_interupt(object sender, EventArgs e)
        {

            this.timer1.Enabled = false;



            // A filled dot marks a poll as sent; timer2 sets it back to a hollow dot once it has
            // handled a reply.
            label49.Text = "●";

            // Search phase: no sensor is known yet, so the poll is sent with arguments 0x0 and 34,
            // and recognising the reply is left to timer2.
            if (name_sensor=="")
            {
                // A false return from the read is handled like a Stop: the port is closed, the
                // selectors are unlocked, both timers, the menu and the tabs are disabled, and
                // label1 gets a fixed text. Every sensor branch below repeats the same reset.
                if (false == mod1.read_03_modbus(serialPort1, slave_adress, 0x0, 34))
                {
                    serialPort1.Close();
                    comboBox1.Enabled = true;
                    comboBox2.Enabled = true;
                    comboBox3.Enabled = true;
                    button1.Text = "开始";
                    label15.Text = "";
                    this.timer1.Enabled = false;
                    this.timer2.Enabled = false;
                    menuStrip1.Enabled = false;
                    tabControl1.Enabled = false;
                    label1.Text = "星河仪表";
                    return;
                }
                // Two ticks per address. E.g. with auto search at address 3: the first tick raises
                // count_error from 0 to 1 and shows "…3"; the next tick finds 1, steps to address
                // 4 and resets the counter to 0.
                if (count_error<1)
                {
                    count_error++;
                    label15.Text = "正在搜索传感器…" + slave_adress.ToString();
                    label1.Text = "正在搜索传感器…" + slave_adress.ToString();
                }
                else
                {
                    // Auto search adds one to the address up to 19, and the tick after 19 wraps it
                    // back to 1. With a fixed address the counter is never reset, so from the
                    // second tick on every tick rewrites the cannot-connect text in label15.
                    if (comboBox3.Text=="自动搜索")
                    {
                        if (slave_adress<=18)
                        {
                            slave_adress++;
                        }
                        else
                            slave_adress=1;
                        count_error=0;
                    }
                    else
                        label15.Text = "无法连接传感器，请确认通迅参数是否正确";
                }
              

            }
            else
            {
                // Once a sensor is known, the poll period is set to 800 ms on every tick. This
                // replaces the 1000 ms that timer2 sets when it identifies the sensor.
                timer1.Interval = 800;

                // Each known kind has its own block. All blocks use the same read and failure
                // reset and differ only in the second read argument and in the handler called
                // after a successful read; pH uses 34 and ph_rev_handle.
                if (name_sensor == "PH" ) 
                {
                    if (false == mod1.read_03_modbus(serialPort1, slave_adress, 0x0, 34))
                    {
                        serialPort1.Close();
                        comboBox1.Enabled = true;
                        comboBox2.Enabled = true; 
                        comboBox3.Enabled = true;
                        button1.Text = "开始";
                        label15.Text = "";
                        this.timer1.Enabled = false;
                        this.timer2.Enabled = false;
                        menuStrip1.Enabled = false;
                        tabControl1.Enabled = false;
                        label1.Text = "星河仪表";
                        return;
                    }  
                    ph_rev_handle();
                }
                // ORP uses 34 and orp_rev_handle.
                if (name_sensor == "ORP")
                {
                    if (false == mod1.read_03_modbus(serialPort1, slave_adress, 0x0, 34))
                    {
                        serialPort1.Close();
                        comboBox1.Enabled = true;
                        comboBox2.Enabled = true;
                        comboBox3.Enabled = true;
                        button1.Text = "开始";
                        label15.Text = "";
                        this.timer1.Enabled = false;
                        this.timer2.Enabled = false;
                        menuStrip1.Enabled = false;
                        tabControl1.Enabled = false;
                        label1.Text = "星河仪表";
                        return;
                    }
                    orp_rev_handle();
                }
                // EC, SALT and DO pass 48 instead of 34; EC's reply goes to ec_rev_handle.
                if (name_sensor == "EC")
                {
                    if (false == mod1.read_03_modbus(serialPort1, slave_adress, 0x0, 48))
                    {
                        serialPort1.Close();
                        comboBox1.Enabled = true;
                        comboBox2.Enabled = true;
                        comboBox3.Enabled = true;
                        button1.Text = "开始";
                        label15.Text = "";
                        this.timer1.Enabled = false;
                        this.timer2.Enabled = false;
                        menuStrip1.Enabled = false;
                        tabControl1.Enabled = false;
                        label1.Text = "星河仪表";
                        return;
                    }  
                    ec_rev_handle(); 
                }
                // SALT uses 48 and salt_rev_handle.
                if (name_sensor == "SALT")
                {
                    if (false == mod1.read_03_modbus(serialPort1, slave_adress, 0x0, 48))
                    {
                        serialPort1.Close();
                        comboBox1.Enabled = true;
                        comboBox2.Enabled = true;
                        comboBox3.Enabled = true;
                        button1.Text = "开始";
                        label15.Text = "";
                        this.timer1.Enabled = false;
                        this.timer2.Enabled = false;
                        menuStrip1.Enabled = false;
                        tabControl1.Enabled = false;
                        label1.Text = "星河仪表";
                        return;
                    }
                    salt_rev_handle();
                }

                // DO uses 48 and do_rev_handle.
                if (name_sensor == "DO")
                {
                    if (false == mod1.read_03_modbus(serialPort1, slave_adress, 0x0, 48))
                    {
                        serialPort1.Close();
                        comboBox1.Enabled = true;
                        comboBox2.Enabled = true;
                        comboBox3.Enabled = true;
                        button1.Text = "开始";
                        label15.Text = "";
                        this.timer1.Enabled = false;
                        this.timer2.Enabled = false;
                        menuStrip1.Enabled = false;
                        tabControl1.Enabled = false;
                        label1.Text = "星河仪表";
                        return;
                    }
                    do_rev_handle();
                }
                // T uses 34 and t_rev_handle.
                if (name_sensor == "T")
                {
                    if (false == mod1.read_03_modbus(serialPort1, slave_adress, 0x0, 34))
                    {
                        serialPort1.Close();
                        comboBox1.Enabled = true;
                        comboBox2.Enabled = true;
                        comboBox3.Enabled = true;
                        button1.Text = "开始";
                        label15.Text = "";
                        this.timer1.Enabled = false;
                        this.timer2.Enabled = false;
                        menuStrip1.Enabled = false;
                        tabControl1.Enabled = false;
                        label1.Text = "星河仪表";
                        return;
                    }  
                    t_rev_handle();
                }
                // TUB uses 34 and tub_rev_handle.
                if (name_sensor == "TUB")
                {
                    if (false == mod1.read_03_modbus(serialPort1, slave_adress, 0x0, 34))
                    {
                        serialPort1.Close();
                        comboBox1.Enabled = true;
                        comboBox2.Enabled = true;
                        comboBox3.Enabled = true;
                        button1.Text = "开始";
                        label15.Text = "";
                        this.timer1.Enabled = false;
                        this.timer2.Enabled = false;
                        menuStrip1.Enabled = false;
                        tabControl1.Enabled = false;
                        label1.Text = "星河仪表";
                        return;
                    }  
                    tub_rev_handle();
                }
                // CO2 uses 34 and is handled by Air_rev_handle.
                if (name_sensor == "CO2")
                {
                    if (false == mod1.read_03_modbus(serialPort1, slave_adress, 0x0, 34))
                    {
                        serialPort1.Close();
                        comboBox1.Enabled = true;
                        comboBox2.Enabled = true;
                        comboBox3.Enabled = true;
                        button1.Text = "开始";
                        label15.Text = "";
                        this.timer1.Enabled = false;
                        this.timer2.Enabled = false;
                        menuStrip1.Enabled = false;
                        tabControl1.Enabled = false;
                        label1.Text = "星河仪表";
                        return;
                    }  
                    Air_rev_handle();
                }

                
                // CORR uses 34 and Corr_rev_handle. A name_sensor value that matches none of these
                // blocks makes the tick send nothing, yet the timer is still restarted.
                if (name_sensor == "CORR")
                {
                    if (false == mod1.read_03_modbus(serialPort1, slave_adress, 0x0, 34))
                    {
                        serialPort1.Close();
                        comboBox1.Enabled = true;
                        comboBox2.Enabled = true;
                        comboBox3.Enabled = true;
                        button1.Text = "开始";
                        label15.Text = "";
                        this.timer1.Enabled = false;
                        this.timer2.Enabled = false;
                        menuStrip1.Enabled = false;
                        tabControl1.Enabled = false;
                        label1.Text = "星河仪表";
                        return;
                    }
                    Corr_rev_handle();
                }
            }

            // Reached only when no read failed. Re-enabling here schedules the next poll one
            // Interval after this one finished.
            this.timer1.Enabled = true;
        }

        /// <summary>
        /// Handles a reply once reception has gone quiet, and re-enables itself at the end. If
        /// sh1.rev_count changed since the last tick, the new count is only remembered; if it is
        /// unchanged and nonzero, sh1.handle_rev processes the bytes. E.g. ticks that see 5, 12 and
        /// 12 handle the reply on the third.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {

            this.timer2.Enabled = false;
            if (sh1.before_rev_count != sh1.rev_count)
            {
                // Recording the count means the next tick can tell whether bytes are still
                // arriving.
                sh1.before_rev_count = sh1.rev_count;
            }
            else 
            {
               
                if (sh1.rev_count>0)
                {
                    sh1.handle_rev(serialPort1, slave_adress);                   
                    // Setting rev_count to 0 makes the next tick see a change from the old count,
                    // so that tick only records 0 before waiting for new bytes.
                    sh1.rev_count = 0;
                    // flag_16_rev is checked after handle_rev; when it is set, label215 reports
                    // that a response arrived, and nothing here clears the label again.
                    if (sh1.flag_16_rev)
                        label215.Text =  "收到回应";

                    // A hollow dot marks the reply as handled, pairing with the filled dot that
                    // timer1 sets when it polls.
                    label49.Text = "○";
                    // Success messages requested through id_ph_ret_info and id_orp_ret_info are
                    // shown on the next handled reply, and the flags are then cleared so each
                    // message is written once.
                    if (id_ph_ret_info == 1)
                    {
                        label28.Text = "校准成功！";
                        id_ph_ret_info = 0;
                    }
                    if (id_orp_ret_info == 1)
                    {
                        label74.Text = "校准成功！";
                        id_orp_ret_info = 0;
                    }

                    // Identification runs only during the search phase and only when sh1.flag_crc
                    // is set after handle_rev, so a reply without that flag leaves the search
                    // running. The found address is written into comboBox3 and the poll period
                    // becomes 1000 ms. If no range below matches, name_sensor stays empty while
                    // comboBox3 now holds a number, so the search branch treats it as a fixed
                    // address.
                    if ((name_sensor == "")&&(sh1.flag_crc))
                    {
                        label15.Text = "已连接智能传感器。";
                        this.comboBox3.Text = slave_adress.ToString();
                        this.timer1.Interval = 1000;
                        // fvalue[14] is truncated to int (e.g. 971.0 and 971.9 both give 971) and
                        // tested against ranges. The ranges do not overlap, so at most one branch
                        // sets name_sensor, the tab page, the unit labels and mod1.sque_float.
                        int type_code = (int)sh1.fvalue[14];
                        // Among codes of 1000 or more, only 1001 is recognised, as CO2 with unit
                        // ppm; any other code in this range changes nothing.
                        if (type_code >= 1000)
                        {
                            if (type_code == 1001)
                            {
                                name_sensor = "CO2";
                                tabControl1.TabPages.Clear();
                                tabControl1.TabPages.Add(tabPage_air);
                                label6.Text = "ppm";
                                label16.Text = "";
                                label17.Text = "";
                            }
                        }
                        else if (type_code >= 970)
                        {
                            // Codes 970 to 974 are pH: 970 uses sque_float 0 and 971 to 974 use 1.
                            // Codes 975 to 979 are ORP: 975 and 977 use 0, and 976, 978 and 979
                            // use 1. Codes 980 to 999 match nothing.
                            if (type_code <= 974)
                            {
                                if (type_code == 970)
                                    mod1.sque_float = 0;
                                else
                                    mod1.sque_float = 1;
                                name_sensor = "PH";
                                tabControl1.TabPages.Clear();
                                tabControl1.TabPages.Add(tabPage_ph);
                                label6.Text = "pH";
                                label17.Text = "℃";
                            }
                            else if (type_code <= 979)
                            {
                                if ((type_code == 975) || (type_code == 977))
                                    mod1.sque_float = 0;
                                else
                                    mod1.sque_float = 1;
                                name_sensor = "ORP";
                                tabControl1.TabPages.Clear();
                                tabControl1.TabPages.Add(tabPage_orp);
                                label6.Text = "mV";
                                label16.Text = "";
                                label17.Text = "";
                            }
                        }
                        else if ((type_code<3 || type_code==50 || type_code==51)||(type_code>=950 && type_code<=959))
                        {
                           // EC covers codes below 3, 50, 51 and 950 to 959. Below 952, including
                           // the small codes, 50 and 51, sque_float is 0 unless fvalue[15] is
                           // above 2019. From 952 up it is always 1, and fvalue[15] above 2019.042
                           // shows groupBox15 instead of button32 (2019.05 does, 2019.04 does
                           // not).
                           if(type_code<952)
                            {
                                mod1.sque_float = 0;
                                if (sh1.fvalue[15] > 2019)
                                    mod1.sque_float = 1;
                            }
                            else
                            {
                                mod1.sque_float = 1;
                                if (sh1.fvalue[15] > 2019.042)
                                {
                                    button32.Visible = false;
                                    groupBox15.Visible = true;
                                }
                                else
                                {
                                    button32.Visible = true;
                                    groupBox15.Visible = false;
                                }
                            }
                            // Stored in EC_UNIT_flag for the EC page handling.
                            if (sh1.fvalue[5] > 2.5)
                                EC_UNIT_flag = 1;
                            else
                                EC_UNIT_flag = 0;

                            // EC is the only kind that enables button3 here; the tab page is
                            // swapped in the same way as for the other kinds.
                            name_sensor = "EC";
                            tabControl1.TabPages.Clear();
                            tabControl1.TabPages.Add(tabPage_ec);
                            

                            label16.Text = "";
                            label17.Text = "℃";
                            button3.Enabled = true;
                        }
                        else 
                        {
                            
                            // The remaining codes are checked by separate ifs whose ranges do not
                            // overlap, so at most one applies. T covers 100 to 105, with 100 using
                            // sque_float 0 and the rest 1.
                            if((type_code >= 100) && (type_code <= 105))
                            {
                                if (type_code == 100)
                                    mod1.sque_float = 0;
                                else
                                    mod1.sque_float = 1;
                                name_sensor = "T";
                                tabControl1.TabPages.Clear();
                                tabControl1.TabPages.Add(tabPage_t);
                                label6.Text = "℃";
                                label16.Text = "";
                                label17.Text = "";
                            }
                            // SALT covers 700 to 705: 700 and 701 use sque_float 0, and 702 to 705
                            // use 1.
                            if ((type_code >= 700) && (type_code <= 705))
                            {
                                if (type_code < 702)
                                    mod1.sque_float = 0;
                                else
                                    mod1.sque_float = 1;
                                name_sensor = "SALT";
                                tabControl1.TabPages.Clear();
                                tabControl1.TabPages.Add(tabPage_salt);
                                label6.Text = "";
                                label16.Text = "";
                                label17.Text = "";
                            }

                            // CORR covers 70 and 835 to 839. Only 835 uses sque_float 0; 70 and
                            // 836 to 839 use 1.
                            if ((type_code == 70) || ((type_code >= 835) && (type_code < 840)))
                            {
                                if (type_code == 835)
                                    mod1.sque_float = 0;
                                else
                                    mod1.sque_float = 1;
                                name_sensor = "CORR";
                                tabControl1.TabPages.Clear();
                                tabControl1.TabPages.Add(tabPage_corr);
                                label6.Text = "mm/a";
                                label16.Text = "";
                                label17.Text = "";
                            }

                            // DO covers 900 to 905, with 900 using sque_float 0 and the rest 1.
                            if ((type_code >= 900) && (type_code <= 905))
                            {
                                if (type_code == 900)
                                    mod1.sque_float = 0;
                                else
                                    mod1.sque_float = 1;
                                name_sensor = "DO";
                                tabControl1.TabPages.Clear();
                                tabControl1.TabPages.Add(tabPage_do);
                                label6.Text = "mg/l";
                                label16.Text = "";
                                label17.Text = "";
                            }
                                // TUB covers 930 to 935 and always uses sque_float 1.
                                if ((type_code >= 930) && (type_code <= 935))
                            {
                                mod1.sque_float = 1;
                                name_sensor = "TUB";
                                tabControl1.TabPages.Clear();
                                tabControl1.TabPages.Add(tabPage_tub);
                                label6.Text = "NTU";
                                label16.Text = "";
                                label17.Text = "";
                            }
                        }

                    }
                }
            }
            
           // Re-enabled on every path through this method, so replies are still checked while the
           // search is running or a sensor is being polled.
           this.timer2.Enabled = true;
        }
    }
}
