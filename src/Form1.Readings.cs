using System;
using System.Windows.Forms;

namespace EC_CALI
{
    public partial class Form1 : Form
    {
        //*******************************
        // Reply handlers. time1_interupt calls the one of the identified type after each poll; it
        // shows the floats of the last parsed reply (sh1.fvalue[i] holds registers 2i and 2i+1).
        // label16 keeps the bare number, since the calibration buttons copy it.

        private void ph_rev_handle()
        {
            label16.Text = sh1.fvalue[0].ToString("F2");
            label47.Text = sh1.fvalue[1].ToString("F1");
            label34.Text = sh1.fvalue[2].ToString("F1");
            // k1, b1, k2, b2 and mid from register 6 on (button9, button35, button36).
            label56.Text = sh1.fvalue[3].ToString("F3");
            label57.Text = sh1.fvalue[4].ToString("F3");
            label55.Text = sh1.fvalue[5].ToString("F3");
            label51.Text = sh1.fvalue[6].ToString("F3");
            label65.Text = sh1.fvalue[7].ToString("F2");
            // Register 18, the temperature correction that button15 writes.
            label64.Text = sh1.fvalue[9].ToString("F1");
            label85.Text = (sh1.fvalue[13] > 0.1) ? "手动" : "自动";
            label52.Text = sh1.fvalue[15].ToString("F3");
        }

        private void orp_rev_handle()
        {
            label16.Text = sh1.fvalue[0].ToString("F1");
            label88.Text = sh1.fvalue[3].ToString("F3");
            label92.Text = sh1.fvalue[4].ToString("F3");
            label52.Text = sh1.fvalue[15].ToString("F3");
        }

        private void ec_rev_handle()
        {
            // The cell constant decides the unit: button5 scales the reading by 1000 to µS/cm
            // only while EC_UNIT_flag is 0.
            label16.Text = sh1.fvalue[0].ToString("F3");
            label6.Text = (EC_UNIT_flag == 0) ? "mS/cm" : "uS/cm";
            label34.Text = sh1.fvalue[2].ToString("F1");
            label91.Text = sh1.fvalue[5].ToString("F4");
            label44.Text = sh1.fvalue[6].ToString("F4");
            label37.Text = sh1.fvalue[8].ToString("F1");
            label43.Text = (sh1.fvalue[13] > 0.1) ? "手动" : "自动";
            label52.Text = sh1.fvalue[15].ToString("F3");
        }

        private void salt_rev_handle()
        {
            label16.Text = sh1.fvalue[0].ToString("F2");
            label71.Text = sh1.fvalue[1].ToString("F2");
            label95.Text = sh1.fvalue[5].ToString("F4");
            label96.Text = sh1.fvalue[6].ToString("F4");
            label52.Text = sh1.fvalue[15].ToString("F3");
        }

        private void do_rev_handle()
        {
            label16.Text = sh1.fvalue[0].ToString("F2");
            label113.Text = sh1.fvalue[1].ToString("F2");
            label114.Text = sh1.fvalue[2].ToString("F1");
            label115.Text = sh1.fvalue[6].ToString("F2");
            label116.Text = sh1.fvalue[7].ToString("F2");
            label117.Text = sh1.fvalue[3].ToString("F4");
            label118.Text = sh1.fvalue[23].ToString("F4");
            label111.Text = sh1.fvalue[17].ToString("F4");
            // τ0 polynomial of the temperature, used by button29 and timer5.
            label112.Text = sh1.fvalue[18].ToString("F5");
            label108.Text = sh1.fvalue[19].ToString("F5");
            label132.Text = sh1.fvalue[20].ToString("F5");
            label52.Text = sh1.fvalue[15].ToString("F3");
        }

        private void t_rev_handle()
        {
            label16.Text = sh1.fvalue[0].ToString("F1");
            label23.Text = sh1.fvalue[8].ToString("F1");
            label52.Text = sh1.fvalue[15].ToString("F3");
        }

        private void tub_rev_handle()
        {
            label16.Text = sh1.fvalue[0].ToString("F1");
            label52.Text = sh1.fvalue[15].ToString("F3");
        }

        private void Air_rev_handle()
        {
            label16.Text = sh1.fvalue[0].ToString("F0");
            label52.Text = sh1.fvalue[15].ToString("F3");
        }

        private void Corr_rev_handle()
        {
            label16.Text = sh1.fvalue[0].ToString("F3");
            label52.Text = sh1.fvalue[15].ToString("F3");
        }
    }
}
