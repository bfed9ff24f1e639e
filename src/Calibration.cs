/*
 * Stores calibration points shared across the partial Calibration class: up to three pH points and
 * two ORP points, each with a count of points filled.
 */
namespace EC_CALI
{
    partial class Calibration
    {
        public double[] ph_v=new double[3];
        public double[] ph_mv = new double[3];
        public double[] ph_fact_mv = new double[3];
        public int ph_num = 0;
        public double[] orp_v=new double[2];
        public double[] orp_fact_mv = new double[2];
        public int orp_num = 0;
/// <summary>
/// Forty-one values in descending order, looked up by position.
/// </summary>
public System.Double[] O2_air = new System.Double[] { 14.6, 14.21, 13.83, 13.46,13.11,
    12.78,12.45,12.14,11.84,11.56,
    11.28,11.02,10.76,10.52,10.29,
    10.07,9.85,9.65,9.45,9.26,
    9.08,8.91,8.74,8.58,8.42,
    8.27,8.13,7.99,7.85,7.72,
    7.59,7.46,7.34,7.21,7.09,
    6.98,6.86,6.74,6.62,6.5,6.38
};
    }
}
