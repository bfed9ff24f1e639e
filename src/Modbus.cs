using System;
using System.IO.Ports;

namespace EC_CALI
{
    /// <summary>
    /// Builds Modbus RTU requests (functions 03, 06 and 16) and writes them to the port. Every
    /// frame ends in the CRC from Crc16, low byte first.
    /// </summary>
    class Modbus
    {
        /// <summary>
        /// Float byte order of the sensor: 0 sends the high word first (ABCD), 1 the low word
        /// first (CDAB). Used for 16-writes only while oem_sque is nonzero; otherwise order 0.
        /// </summary>
        public int sque_float = 0;
        public int oem_sque = 0;
        Crc16 crc = new Crc16();

        //加CRC后发送，串口写不出时返回false
        private bool send(SerialPort sp, byte[] buf)
        {
            int crcvalue = crc.CRC16(buf, buf.Length - 2);
            buf[buf.Length - 2] = (byte)(crcvalue & 0xff);
            buf[buf.Length - 1] = (byte)(crcvalue >> 8);
            try
            {
                sp.Write(buf, 0, buf.Length);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool read_03_modbus(SerialPort sp, byte addr, int start, int count)
        {
            byte[] buf = new byte[8] { addr, 0x03, (byte)(start >> 8), (byte)start, (byte)(count >> 8), (byte)count, 0, 0 };
            return send(sp, buf);
        }

        public bool write_06_int_modbus(SerialPort sp, byte addr, int reg, UInt16 value)
        {
            byte[] buf = new byte[8] { addr, 0x06, (byte)(reg >> 8), (byte)reg, (byte)(value >> 8), (byte)value, 0, 0 };
            return send(sp, buf);
        }

        /// <summary>
        /// Writes the first n floats of data from register reg on, two registers a float.
        /// </summary>
        public bool write_16_float_modbus(SerialPort sp, byte addr, int reg, float[] data, int n)
        {
            byte[] buf = new byte[9 + 4 * n];
            buf[0] = addr;
            buf[1] = 0x10;
            buf[2] = (byte)(reg >> 8);
            buf[3] = (byte)reg;
            buf[4] = (byte)((2 * n) >> 8);
            buf[5] = (byte)(2 * n);
            buf[6] = (byte)(4 * n);
            int order = (oem_sque != 0) ? sque_float : 0;
            for (int i = 0; i < n; i++)
            {
                // BitConverter gives D C B A on a little-endian machine.
                byte[] b = BitConverter.GetBytes(data[i]);
                if (order == 0)
                {
                    buf[7 + 4 * i] = b[3]; buf[8 + 4 * i] = b[2]; buf[9 + 4 * i] = b[1]; buf[10 + 4 * i] = b[0];
                }
                else
                {
                    buf[7 + 4 * i] = b[1]; buf[8 + 4 * i] = b[0]; buf[9 + 4 * i] = b[3]; buf[10 + 4 * i] = b[2];
                }
            }
            return send(sp, buf);
        }
    }
}
