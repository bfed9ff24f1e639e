/*
 * Per-sensor calibration record: an identity, display and address fields, scalar reference values,
 * and an eight-slot reference array.
 */
using System.Windows.Forms;

namespace EC_CALI
{
    public partial class Calibration
    {
        public string sque;
        public string name;
        public int color;
        public int cali_adress;
        public float ref_data;
        public float ec_sque;
        public float flow_filt;

        public float[] ref_array = new float[8];
    }
}
