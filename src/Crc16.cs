/*
 * Computes 16-bit CRCs over byte arrays in two variants. CRC16 runs the reflected 0xA001
 * polynomial starting from 0xFFFF, and Check_CRC16 reads the expected checksum from the frame's
 * last two bytes. The _212 methods keep only the register's high byte before each input byte, and
 * AddCrc_212 appends that checksum to a string as hex.
 */
namespace EC_CALI
{
    class Crc16
    {

        private int calccrc(byte crcbuf, int crc)  //用指定的多项式处理一个字节
        {
            int i, chk;
            // Each of the eight bit steps shifts right and XORs in 0xA001 when the dropped bit was
            // 1, so one call consumes one byte.
            crc = crc ^ crcbuf;
            for (i = 0; i < 8; i++)
            {
                chk = (crc & 1); //保留crc最后一位数据
                crc = crc >> 1;   //有符号移位并进行数据截取
                crc = crc & 0x7fff;
                //检测CRC寄存器最低位，如为1，则用指定的多项式对CRC寄存器值进行异或运算，如为0，则重复这个过程。
                if (chk == 1)
                    crc = crc ^ 0xa001;   	//0xa001为将0x8005反序得到的二进制数.这就是多项式码
                crc = crc & 0xffff;       //进行数据截取
            }
            return crc; //将求得的crc码返回
        }
        public int CRC16(byte[] dat, int count)
        {
            int rValue = 0XFFFF;
            for (int i = 0; i < count; i++)
            {

                rValue = calccrc(dat[i], rValue);
            }
            return rValue;
        }
        //核对CRC
        public bool Check_CRC16(byte[] dat, int count)
        {
            // The last two bytes hold the received checksum, so count must be at least 2. That
            // checksum is stored low byte first, at dat[count-2].
            int crc = CRC16(dat, count-2);
           
            int r = dat[count - 1] * 0x100 + dat[count-2];
            if(crc!=r )
                return false;
            return true;
        }
        #region 无名协议的CRC算法
        private int calccrc_212(byte crcbuf, int crc)  //用指定的多项式处理一个字节
        {
            int i, chk;
            // Unlike calccrc, only the register's high byte survives here: starting from 0xFFFF,
            // the first data byte is XORed with 0x00FF.
            crc = (crc >> 8) & 0xff;
            crc = crc ^ crcbuf;

            for (i = 0; i < 8; i++)
            {
                chk = (crc & 1); 
                crc = crc >> 1;   
                crc = crc & 0x7fff;
               
                if (chk == 1)
                    crc = crc ^ 0xa001;  
                crc = crc & 0xffff;      

            }
            return crc; 
        }
        //算法2：按字节异或CRC寄存器的高字节，形成中间结果                                                     
        public int CRC16_212(byte[] dat, int count)
        {
            int rValue = 0XFFFF;
            for (int i = 0; i < count; i++)
            {

                rValue = calccrc_212(dat[i], rValue);
            }
            return rValue;
        }
        //核对CRC
        public bool Check_CRC16_212(byte[] dat, int count, byte CRC_H, byte CRC_L)
        {
            int crc = CRC16_212(dat, count);
            int r = CRC_H * 0x100 + CRC_L;
            if (crc != r)
                return false;
            return true;
        }
        
        //返回带CRC的字符串数据
        public string AddCrc_212(string str)
        {
            string message = str;

            int crcvalue;
            // The CRC is taken over the bytes produced by Encoding.Default, so it matches only
            // when the receiver encodes the text the same way.
            byte[] s = System.Text.Encoding.Default.GetBytes(str);
            crcvalue = CRC16_212(s, s.Length);
            byte cr_h = (byte)(crcvalue / 0x100);
            // The high byte comes first, and each byte is written as lowercase hex padded to two
            // digits; for 0x0A3F the suffix is "0a3f".
            string zichuan = System.Convert.ToString(cr_h, 16);
            if (zichuan.Length == 1)
                zichuan = "0" + zichuan;
            message += zichuan;
            cr_h = (byte)(crcvalue & 0xff);
            zichuan = System.Convert.ToString(cr_h, 16);
            if (zichuan.Length == 1)
                zichuan = "0" + zichuan;
            message += zichuan;
            return message;
        }
        #endregion
    }
}
