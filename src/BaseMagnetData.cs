/*
 * JSON shape of a magnet's north and south end coordinates.
 */
namespace VLMagneticEngine
{
    public class BaseMagnetData
    {
        public double Nx;
        public double Ny;
        public double Nz;
        public double Sx;
        public double Sy;
        public double Sz;
    }
}
