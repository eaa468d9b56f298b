/*
 * Holds the state and field math shared by every magnet kind: two end points, a strength, a
 * sampling step and a list of point dipoles that subclasses fill in SetDipoles. GetMagneticField
 * first asks InternalField whether the point lies on the chain's axis next to a dipole. If it
 * does, the simpler GetInternalField value is returned. Otherwise the dipole formula is summed
 * over nearby dipoles and the result is capped at the strength. GetClosestDipole backs both
 * InternalField and GetClosestPoint, and the engine uses the latter as a pole location.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VLMagneticEngine
{
    public enum MagnetComponentType
    {
        BarMagnet = 1,

        UMagnet = 2,

        CoilMagnet = 3,

        MagnetProbe = 4
    }
    public abstract class BaseMagnetComponent
    {
        protected string id;
        public string Id
        {
            get
            {
                return id;
            }

            private set
            {
                id = value;
            }
        }

        protected MagnetComponentType type;
        public MagnetComponentType Type
        {
            get
            {
                return type;
            }
        }


        /// <summary>
        /// Subclass Change methods write the end points and strength. step is the spacing
        /// subclasses use when counting dipoles.
        /// </summary>
        protected Vector3 posN = Vector3.zero;
        protected Vector3 posS = Vector3.zero;
        protected float mps;
        protected float step = 0.01f;

        /// <summary>
        /// InternalField treats Id 0 and Id Count-1 as the two ends of the chain, so subclasses
        /// number the dipoles by list index.
        /// </summary>
        protected List<MagneticDipole> dipoles = new List<MagneticDipole>();

        protected BaseMagnetComponent()
        {

        }

        public abstract void Change(string jsonData);

        /// <summary>
        /// The engine calls this right after construction, passing a fresh GUID string.
        /// </summary>
        internal virtual void OnCreate(string id)
        {
            this.id = id;
        }
        internal virtual void OnDestroy()
        {
            dipoles.Clear();
        }
        internal virtual bool SetDipoles()
        {
            return true;
        }

        public virtual Vector3 GetMagneticField(Vector3 pos)
        {
            if (InternalField(pos))
            {
                return GetInternalField(pos);
            }
            Vector3 sum = Vector3.zero;
            for (int i = 0, count = dipoles.Count; i < count; i++)
            {
                MagneticDipole dipole = dipoles[i];

                Vector3 dipole_pos = dipole.Position;
                Vector3 dipole_moment = dipole.Moment;
                Vector3 dipole_pos_to_pos = (pos - dipole_pos);

                // Dipoles farther than sqrt(10), about 3.16 units, contribute nothing.
                if (dipole_pos_to_pos.sqrMagnitude > 10)
                {
                    continue;
                }
                Vector3 dipole_pos_to_pos_dir = dipole_pos_to_pos.normalized;

                float dis = dipole_pos_to_pos.magnitude;
                // A dipole exactly at pos is skipped so the division below never has a zero
                // distance.
                if (dis > 0)
                {
                    // Dipole field (3(m.r)r - m)/r^3 scaled by 1e-5. For example, a moment of 27
                    // along r at distance 0.1 gives 54/0.001*1e-5 = 0.54.
                    sum += (3 * Vector3.Dot(dipole_moment, dipole_pos_to_pos_dir) * dipole_pos_to_pos_dir - dipole_moment) / (dipole_pos_to_pos.sqrMagnitude * dis) * 0.00001f;
                }
            }
            // The summed field's length is capped at mps, so points very close to a dipole cannot
            // grow without bound.
            if (sum.sqrMagnitude > mps * mps)
            {
                sum = sum.normalized * mps;
            }
            return sum;
        }
        /// <summary>
        /// Along the chain axis the field blends from 3*mps at the center to 1.2*mps at either end,
        /// pointing from the last dipole toward the first. A point halfway from the center to an
        /// end gets p_l 0.5 and so 2.1*mps. Needs at least one dipole.
        /// </summary>
        public virtual Vector3 GetInternalField(Vector3 pos)
        {
            int count = dipoles.Count;

            float value = this.mps * 3;
            Vector3 center = (dipoles[0].Position + dipoles[count - 1].Position) * 0.5f;
            Vector3 p_center = pos - center;
            Vector3 l = dipoles[0].Position - dipoles[count - 1].Position;
            float p_l = Mathf.Abs(Vector3.Dot(p_center, l.normalized)) *2 / l.magnitude;
            p_l = Mathf.Clamp01(p_l);
            return l.normalized * Mathf.Lerp(value, this.mps* 1.2f, p_l);
        }
        internal bool InternalField(Vector3 pos)
        {
            MagneticDipole dipole = GetClosestDipole(pos);
            if (dipole == null)
                return false;

            Vector3 dipole_to_pos = pos - dipole.Position;
            Vector3 moment_dir = dipole.Moment.normalized;

            // At the two end dipoles, a point counts only if it lies within 0.01 of the plane
            // through the dipole perpendicular to its moment. Points beyond the poles along the
            // axis are therefore treated as external.
            if (dipole.Id == 0 || dipole.Id == dipoles.Count - 1)
            {
                float dot = Mathf.Abs(Vector3.Dot(dipole_to_pos, moment_dir));
                if (dot > 0.01f)
                {
                    return false;
                }
            }
            float angle = Vector3.Angle(dipole_to_pos, moment_dir);

            float length = dipole_to_pos.magnitude;

            // Distance of pos from the axis along moment_dir
            float distanceToAxis = length * Mathf.Sin(angle * Mathf.PI / 180f);

            // A point within 0.008 of the axis through its closest dipole counts as inside the
            // magnet.
            if (distanceToAxis < 0.008f)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Linear scan. Returns null when there are no dipoles, and the earliest dipole on a tie.
        /// </summary>
        protected MagneticDipole GetClosestDipole(Vector3 pos)
        {
            MagneticDipole dpm_min = null;

            float minDis = float.MaxValue;
            for (int i = 0, count = dipoles.Count; i < count; i++)
            {
                MagneticDipole dpm = dipoles[i];
                float dis = Vector3.Distance(pos, dpm.Position);
                if (dis < minDis)
                {
                    dpm_min = dpm;
                    minDis = dis;
                }
            }
            return dpm_min;
        }
        /// <summary>
        /// Returns positiveInfinity when there are no dipoles. Callers test for infinity instead of
        /// null.
        /// </summary>
        internal Vector3 GetClosestPoint(Vector3 pos)
        {
            MagneticDipole dpm = GetClosestDipole(pos);
            if (dpm != null)
            {
                return dpm.Position;
            }
            return Vector3.positiveInfinity;
        }
    }
}
