/*
 * Plain record of one point dipole's index, position and moment.
 */
using UnityEngine;

namespace VLMagneticEngine
{
    public class MagneticDipole
    {
        public int          Id;
        public Vector3      Position;
        public Vector3      Moment;
        public Vector3      Force;
    }
}
