/*
 * Models a current-carrying coil as a straight dipole chain, like the bar magnet, but computes its
 * strength from coil parameters instead of reading it. Change parses CoilMagnetData, derives mps
 * through GetMps, rebuilds the dipoles and notifies the probes. The class also measures induction
 * from another magnet. GetCoilMagneticFlux averages that magnet's field over sample points and
 * projects it onto a normal, and GetCoilMagneticVoltage turns a flux change into an EMF.
 */
using LitJson;
using System;
using UnityEngine;

namespace VLMagneticEngine
{
    public class CoilMagnetComponent : BaseMagnetComponent
    {
        public CoilMagnetComponent()
        {
            type = MagnetComponentType.CoilMagnet;
        }
        public override void Change(string jsonData)
        {
            try
            {
                CoilMagnetData data= JsonMapper.ToObject<CoilMagnetData>(jsonData);
                posN.x = (float)data.Nx;
                posN.y = (float)data.Ny;
                posN.z = (float)data.Nz;
                posS.x = (float)data.Sx;
                posS.y = (float)data.Sy;
                posS.z = (float)data.Sz;
                TR = data.TR;
                SL = (float)data.SL;
                CS = (float)data.CS;
                Filler = data.Filler;
                Multiplier = data.Multiplier;

                // mps must be computed after all coil fields are copied and before SetDipoles,
                // which reads it.
                this.mps = GetMps();
            
                SetDipoles();

                MagneticEngine.Instance.NotifyMagnetFieldChange();
            }
            catch(Exception e)
            {
                Debug.LogErrorFormat("[CoilMagnetComponent Change convert jsonData to CoilMagnetData ERROR , trace = {0}]", e.StackTrace);
            }
        }

        private int TR;
        private float SL;
        private float CS;
        private int Filler;
        private int Multiplier = 1;

        private float GetMps()
        {
            // A positive Filler selects a constant 12 times larger, and the sign of CS is dropped.
            // For example, Filler 0, Multiplier 1, TR 100, CS 2 and SL 0.1 give 5e-6*100*2/0.1 =
            // 0.01. Rounding to three decimals turns any value below 0.0005 into zero.
            double mps = (Filler > 0 ? 6e-5f : 5e-6f) * Multiplier * TR * Mathf.Abs(CS) / SL;
            return (float)Math.Round(mps, 3);
        }
        internal override bool SetDipoles()
        {
            // Dipoles are spaced like the bar magnet's: distance over step plus one, with mps*300
            // shared evenly. Existing objects are reused when the count is unchanged.
            int count =  Mathf.RoundToInt(Vector3.Distance(posN, posS) / step) + 1;
            
            Vector3 moment = mps *300f / count * (posN - posS).normalized;
            if (dipoles.Count != count)
            {
                dipoles.Clear();
                for (int i = 0; i < count; i++)
                {
                    MagneticDipole dipole = new MagneticDipole();
                    dipole.Id = i;
                    dipole.Moment = moment;
                    dipole.Position = Vector3.Lerp(posN, posS, (float)i / (count - 1));
                    dipoles.Add(dipole);
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    MagneticDipole dipole = dipoles[i];
                    dipole.Moment = moment;
                    dipole.Position = Vector3.Lerp(posN, posS, (float)i / (count - 1));
                }
            }
            return true;
        }
        /// <summary>
        /// the line-face secant cosine(z-axis direction as normal direction)
        /// </summary>
        public double GetCoilMagneticFlux(string magId, double area, Vector3 normal_direction, Vector3[] sample_points)
        {
            // Zero flux is returned for a non-positive area, for no sample points, or for an
            // unknown magId.
            if (area <= 0) return 0;

            if (sample_points.Length == 0) return 0;
            BaseMagnetComponent magnet = MagneticEngine.Instance.GetComponent(magId);
            if (magnet!=null)
            {
                // The sum divided by the number of samples gives the average field.
                Vector3 b = GetSumB(sample_points, magnet) / sample_points.Length;

                // Cosine of the angle between the averaged field and the normal. A field of length
                // 0.2 at 60 degrees over area 0.5 gives 0.2*0.5*0.5 = 0.05.
                double cos = System.Math.Cos(Mathf.Deg2Rad * (Vector3.Angle(b, normal_direction)));

                return b.magnitude * area * cos;
            }
            return 0;
        }
        /// <summary>
        /// Magnitude form of Faraday's law, N*dPhi/dt, with no sign change. In double division, a
        /// zero delta_time yields infinity or NaN.
        /// </summary>
        public double GetCoilMagneticVoltage(double delta_flux, double delta_time, int loop_count)
        {
            return loop_count* delta_flux / delta_time;
        }

        private Vector3 GetSumB(Vector3[] sample_points, BaseMagnetComponent magnet)
        {
            if (sample_points == null)
                return Vector3.zero;
            Vector3 sum_b = Vector3.zero;
            for (int i=0, count= sample_points.Length; i<count; i++)
            {
                sum_b += magnet.GetMagneticField(sample_points[i]);
            }
            return sum_b;
        }
        public class CoilMagnetData : BaseMagnetData
        {
            public int TR;
            public double SL;
            public double CS;
            public int Filler;
            public int Multiplier = 1;

        }
    }
}
