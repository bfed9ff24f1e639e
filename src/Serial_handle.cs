using System;
using System.IO.Ports;

namespace EC_CALI
{
    /// <summary>
    /// Collects the reply bytes (serialPort1_DataReceived appends to rev_buf) and parses one
    /// frame when timer2 sees the line quiet.
    /// </summary>
    class Serial_handle
    {
        public byte[] rev_buf = new byte[1024];
        public int rev_count = 0;
        public int before_rev_count = 0;
        /// <summary>
        /// Float byte order of replies: 0 high word first (ABCD), 1 low word first (CDAB).
        /// </summary>
        public int sque = 0;
        /// <summary>
        /// fvalue[i] is the float at registers 2i and 2i+1 of the last 03 reply (48 registers
        /// fill all 24).
        /// </summary>
        public float[] fvalue = new float[24];
        public bool flag_crc = false;
        public bool flag_16_rev = false;
        Crc16 crc = new Crc16();

        public void handle_rev(SerialPort sp, byte addr)
        {
            flag_crc = (rev_count >= 5) && (rev_buf[0] == addr) && crc.Check_CRC16(rev_buf, rev_count);
            if (!flag_crc)
                return;
            if (rev_buf[1] == 0x03)
            {
                byte[] b = new byte[4];
                for (int i = 0; (i < rev_buf[2] / 4) && (i < fvalue.Length); i++)
                {
                    int p = 3 + 4 * i;
                    // BitConverter takes D C B A on a little-endian machine.
                    if (sque == 0)
                    {
                        b[3] = rev_buf[p]; b[2] = rev_buf[p + 1]; b[1] = rev_buf[p + 2]; b[0] = rev_buf[p + 3];
                    }
                    else
                    {
                        b[1] = rev_buf[p]; b[0] = rev_buf[p + 1]; b[3] = rev_buf[p + 2]; b[2] = rev_buf[p + 3];
                    }
                    fvalue[i] = BitConverter.ToSingle(b, 0);
                }
            }
            flag_16_rev = rev_buf[1] == 0x10;
        }
    }
}
