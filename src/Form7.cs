namespace EC_CALI
{
    /// <summary>
    /// Whole-number entry for the DO page's setting (register 28).
    /// </summary>
    public class Form7 : Form3
    {
        public int fubt { get { return (int)fconst; } }

        public Form7()
        {
            Text = "设定值（整数）：";
        }
    }
}
