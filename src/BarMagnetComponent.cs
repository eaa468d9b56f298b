/*
 * Models a straight bar magnet as a row of equal point dipoles laid from the north point to the
 * south point. Change parses JSON into BarMagnetData and copies both end points and the strength
 * into the shared base fields. It then rebuilds the dipole row through SetDipoles and asks the
 * engine singleton to refresh every registered probe. Any exception thrown along the way is only
 * logged.
 */
using UnityEngine;
using LitJson;
using System;

namespace VLMagneticEngine
{
    public class BarMagnetComponent : BaseMagnetComponent
    {
        public BarMagnetComponent()
        {
            type = MagnetComponentType.BarMagnet;
        }
        public override void Change(string jsonData)
        {
            try
            {
                BarMagnetData data= JsonMapper.ToObject<BarMagnetData>(jsonData);
                if (data != null)
                {
                    posN.x = (float)data.Nx;
                    posN.y = (float)data.Ny;
                    posN.z = (float)data.Nz;
                    posS.x = (float)data.Sx;
                    posS.y = (float)data.Sy;
                    posS.z = (float)data.Sz;
                    mps = (float)data.MPS;
                    // This must run after all seven fields are set, because dipole positions and
                    // moments are derived from posN, posS and mps.
                    SetDipoles();

                    MagneticEngine.Instance.NotifyMagnetFieldChange();
                }
            }
            catch(Exception e)
            {
                Debug.LogErrorFormat("[BarMagnetComponent Change convert jsonData to BarMagnetData ERROR , trace = {0}]", e.StackTrace);
            }
        }
        internal override bool SetDipoles()
        {
            // There is one dipole per step length, plus one so that both ends get a dipole. For
            // example, a bar 0.1 long with the default 0.01 step gives 11 dipoles.
            int count = Mathf.RoundToInt(Vector3.Distance(posN, posS) / step) + 1;

            // The total strength mps*300 is split evenly across the dipoles, each pointing from
            // the south end toward the north end. With mps 1 and 11 dipoles, each moment has
            // length about 27.3.
            Vector3 moment = mps * 300f/ count * (posN - posS).normalized;
            // The list is rebuilt only when the count changes. Otherwise the existing dipole
            // objects are moved in place, so Id 0 stays at the north end and the last Id at the
            // south end.
            if (dipoles.Count != count)
            {
                dipoles.Clear();
                for (int i = 0; i < count; i++)
                {
                    MagneticDipole dipole = new MagneticDipole();
                    dipole.Id = i;
                    dipole.Moment = moment;
                    dipole.Position = Vector3.Lerp(posN, posS, (float)i/ (count - 1));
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

            return base.SetDipoles();
        }
        public class BarMagnetData : BaseMagnetData
        {
            public double MPS;
        }
    }
}
