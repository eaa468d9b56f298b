/*
 * Models a U-shaped magnet as a dipole chain. A straight leg runs from the north point toward the
 * bend, a semicircular arc passes through the bend point T, and a second straight leg returns to
 * the south point. Change reads the pole points, T and the strength, takes half the pole gap as
 * the arc radius, derives the leg ends with LoadNESE, rebuilds the dipoles and notifies the
 * probes. The south leg's moments point into the bend and the north leg's away from it. Ids run
 * from 0 at the north pole to the last at the south pole, the order the base InternalField relies
 * on.
 */
using System;
using LitJson;
using UnityEngine;
namespace VLMagneticEngine
{
    public class UMagnetComponent : BaseMagnetComponent
    {
        private float radius;
        private Vector3 posT = Vector3.zero;
        private Vector3 posNE = Vector3.zero;
        private Vector3 posSE = Vector3.zero;
        public UMagnetComponent()
        {
            type = MagnetComponentType.UMagnet;
            // The finer 0.005 spacing applies to both legs and the arc.
            step = 0.005f;
        }
        public override void Change(string jsonData)
        {
            try
            {
                UMagnetData data= JsonMapper.ToObject<UMagnetData>(jsonData);
                if (data != null)
                {
                    posN.x = (float)data.Nx;
                    posN.y = (float)data.Ny;
                    posN.z = (float)data.Nz;
                    posS.x = (float)data.Sx;
                    posS.y = (float)data.Sy;
                    posS.z = (float)data.Sz;
                    posT.x = (float)data.Tx;
                    posT.y = (float)data.Ty;
                    posT.z = (float)data.Tz;
                    mps = (float)data.MPS;
                    //R
                    radius = Vector3.Distance(posN, posS) / 2;

                    LoadNESE();
                    SetDipoles();

                    MagneticEngine.Instance.NotifyMagnetFieldChange();
                }
            }
            catch(Exception e)
            {
                Debug.LogErrorFormat("[UMagnetComponent Change convert jsonData to UMagnetData ERROR , trace = {0}]", e.StackTrace);
            }
        }


        /// <summary>
        /// Moves from T toward the pole midpoint by radius to get the arc center, then offsets that
        /// center by each pole's offset from the midpoint. For example, N at (1,0,0), S at (-1,0,0)
        /// and T at (0,-5,0) give radius 1, center (0,-4,0), NE (1,-4,0) and SE (-1,-4,0).
        /// </summary>
        private void LoadNESE()
        {
            Vector3 mid = (posS + posN) * 0.5f;
            Vector3 legEndMid = Vector3.Lerp(posT, mid, radius/Vector3.Distance(mid, posT));
            Vector3 NOZ = posN - mid;
            Vector3 SOZ = posS - mid;
            posNE = legEndMid + NOZ;
            posSE = legEndMid + SOZ;
        }
        internal override bool SetDipoles()
        {
            float N_NE_Dis = Vector3.Distance(posN, posNE);
            float S_SE_Dis = Vector3.Distance(posS, posSE);
            // The arc length is half a circumference, pi*radius.
            float T_S_N_Dis = Mathf.PI * radius;
            int NE_count = Mathf.RoundToInt(N_NE_Dis / step) + 1;
            int SE_count = Mathf.RoundToInt(S_SE_Dis / step) + 1;
            // This counts dipoles per arc half, excluding T and the arc ends, which are shared
            // with the legs. With radius 1 and step 0.005, round(628.3) = 628, so (628-1)/2 = 313.
            int TCount = (Mathf.RoundToInt(T_S_N_Dis / step) - 1) / 2;
            // Total is both legs, both arc halves and the single T dipole. In the example above,
            // legs 4 long give 801+801+626+1 = 2229.
            int count = NE_count + SE_count + TCount * 2 + 1;

            // Each dipole gets an equal share of mps*300.
            float _mps = mps * 300f / count;

            int index = 0;
            if (dipoles.Count != count)
            {
                dipoles.Clear();
                // North-leg moments all point from T toward the pole midpoint, away from the bend.
                Vector3 NmS = _mps * ((posN + posS) * 0.5f - posT).normalized;
                for (int i = 0; i < NE_count; i++)
                {
                    MagneticDipole dipole = new MagneticDipole();
                    dipole.Id = index++;
                    // Math.Max keeps the divisor at least 1, so a one-dipole leg sits at posN.
                    dipole.Position = Vector3.Lerp(posN, posNE, (float)i / Math.Max(NE_count - 1, 1));
                    dipole.Moment = NmS;
                    dipoles.Add(dipole);
                }
                Vector3 mid = (posNE + posSE) * 0.5f;
                Vector3 NEOZ = posNE - mid;
                Vector3 SEOZ = posSE - mid;
                Vector3 TOZ = posT - mid;

                // Normal of the arc plane. Crossing each arc radius with it gives the tangent used
                // as that dipole's moment.
                Vector3 arcAxis = Vector3.Cross(NEOZ,TOZ);

                for (int i = 1; i <= TCount; i++)
                {
                    MagneticDipole dipole = new MagneticDipole();
                    dipole.Id = index++;
                    // Slerp between the two radius vectors sweeps the arc from the north leg end
                    // toward T. The fraction i/(TCount+1) skips both endpoints, which belong to
                    // the leg and to the T dipole.
                    dipole.Position = Vector3.Slerp(NEOZ, TOZ, (float)i / (TCount+1)) + mid;
                    dipole.Moment = _mps * Vector3.Cross(dipole.Position-mid, arcAxis).normalized;
                    dipoles.Add(dipole);
                }

                MagneticDipole dpm_T = new MagneticDipole();
                dpm_T.Id = index++;
                dpm_T.Position = posT;
                // At the bend, the moment points from posS toward posN.
                dpm_T.Moment = _mps * (posN - posS).normalized;
                dipoles.Add(dpm_T);

                for (int i = 1; i <= TCount; i++)
                {
                    MagneticDipole dipole = new MagneticDipole();
                    dipole.Id = index++;
                    dipole.Position = Vector3.Slerp(TOZ, SEOZ, (float)i / (TCount + 1)) + mid;
                    dipole.Moment = _mps * Vector3.Cross(dipole.Position - mid, arcAxis).normalized;
                    dipoles.Add(dipole);
                }
                // South-leg moments point from the pole midpoint toward T, into the bend, so the
                // chain runs from S through T to N.
                Vector3 SmN = _mps * (posT - (posN + posS) * 0.5f).normalized;

                for (int i = 0; i < SE_count; i++)
                {
                    MagneticDipole dipole = new MagneticDipole();
                    dipole.Id = index++;
                    // Runs from the leg end to posS, so the last Id lands at the south pole.
                    dipole.Position = Vector3.Lerp(posSE, posS, (float)i / Math.Max(SE_count - 1, 1));
                    dipole.Moment = SmN;
                    dipoles.Add(dipole);
                }

            }
            else
            {
                // When the total count is unchanged, the existing objects are refilled in the same
                // traversal order, so each Id still matches its index.
                Vector3 NmS = _mps * ((posN + posS) * 0.5f - posT).normalized;
                for (int i = 0; i < NE_count; i++)
                {
                    MagneticDipole dipole = dipoles[index++];
                    dipole.Position = Vector3.Lerp(posN, posNE, (float)i / Math.Max(NE_count - 1, 1));
                    dipole.Moment = NmS;
                }

                Vector3 mid = (posNE + posSE) * 0.5f;
                Vector3 NEOZ = posNE - mid;
                Vector3 SEOZ = posSE - mid;
                Vector3 TOZ = posT - mid;

                Vector3 arcAxis = Vector3.Cross(NEOZ, TOZ);

                for (int i = 1; i <= TCount; i++)
                {
                    MagneticDipole dipole = dipoles[index++];
                    dipole.Position = Vector3.Slerp(NEOZ, TOZ, (float)i / (TCount + 1)) + mid;
                    dipole.Moment = _mps * Vector3.Cross(dipole.Position - mid, arcAxis).normalized;
                }

                MagneticDipole dpm_T = dipoles[index++];
                dpm_T.Position = posT;
                dpm_T.Moment = _mps * (posN - posS).normalized;

                for (int i = 1; i <= TCount; i++)
                {
                    MagneticDipole dipole = dipoles[index++];
                    dipole.Position = Vector3.Slerp(TOZ, SEOZ, (float)i / (TCount + 1)) + mid;
                    dipole.Moment = _mps * Vector3.Cross(dipole.Position - mid, arcAxis).normalized;
                }

                Vector3 SmN = _mps * (posT - (posN + posS) * 0.5f).normalized;
                for (int i = 0; i < SE_count; i++)
                {
                    MagneticDipole dipole = dipoles[index++];
                    dipole.Position = Vector3.Lerp(posSE, posS, (float)i / Math.Max(SE_count - 1, 1));
                    dipole.Moment = SmN;
                }
            }
            return true;
        }

        public override Vector3 GetInternalField(Vector3 pos)
        {
            // The base GetMagneticField calls this only after InternalField has found a dipole, so
            // the lookup is not null on that path.
            MagneticDipole dipole = GetClosestDipole(pos);

            // Inside a U magnet, the field is the full strength along the nearest dipole's moment
            // direction, with no center-to-end blend.
            return  mps* dipole.Moment.normalized;
        }

        public class UMagnetData:BaseMagnetData
        {
            public double MPS;
            public double Tx;
            public double Ty;
            public double Tz;
        }
    }
}
