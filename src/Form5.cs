namespace EC_CALI
{
    /// <summary>
    /// ORP standard choice: after OK, count (at most two) and value, the standards' mV.
    /// </summary>
    public class Form5 : Form4
    {
        public Form5() : base("选择ORP标液（最多2个）", new double[] { 86, 220, 256, 468 }, "F0")
        {
            value = new double[2];
        }
    }
}
