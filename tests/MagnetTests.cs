/*
 * Checks the field each kind of magnet gives on its own: the bar outside and inside, the U along
 * its legs and arc and between its poles, and the coil's strength with and without a filler. It
 * also checks coil flux from a named magnet, the induced voltage, and that malformed JSON leaves a
 * magnet unchanged.
 */
using UnityEngine;
using Xunit;

namespace VLMagneticEngine.Tests
{
    public class MagnetTests : EngineTest
    {
        /// <summary>
        /// Poles at (0, ±0.1) with the apex at (0.4, 0, 0).
        /// </summary>
        private const string U = "{\"Nx\":0,\"Ny\":0.1,\"Nz\":0,\"Sx\":0,\"Sy\":-0.1,\"Sz\":0,\"MPS\":0.1,\"Tx\":0.4,\"Ty\":0,\"Tz\":0}";
        /// <summary>
        /// Left open so each test appends its Filler value and the closing brace.
        /// </summary>
        private const string Coil = "{\"Nx\":0,\"Ny\":0.1,\"Nz\":0,\"Sx\":0,\"Sy\":-0.1,\"Sz\":0,\"TR\":100,\"SL\":0.2,\"CS\":-2,\"Multiplier\":2,\"Filler\":";

        [Fact]
        public void BarMagnetFieldOutsideAndOnTheAxisInside()
        {
            BarMagnetComponent bar = Create<BarMagnetComponent>(Bar);

            // Beyond the N end the field points away from the bar (+x) and is weaker than 0.1.
            Vector3 beyondN = bar.GetMagneticField(new Vector3(0.5f, 0, 0));
            Assert.True(beyondN.x > 0 && beyondN.magnitude < 0.1f, "beyond N " + beyondN);
            // Just off the N end the field strength equals MPS, 0.1, to five places.
            Assert.Equal(0.1f, bar.GetMagneticField(new Vector3(0.27f, 0.01f, 0)).magnitude, 5);
            // Inside the bar near its centre the field runs from S to N with three times MPS: 0.3.
            AssertVector(new Vector3(0.3f, 0, 0), bar.GetMagneticField(new Vector3(0, 0.005f, 0)), 1e-6f);
            // At each pole point the field is 0.12 along +x.
            AssertVector(new Vector3(0.12f, 0, 0), bar.GetMagneticField(new Vector3(0.25f, 0, 0)), 1e-6f);
            AssertVector(new Vector3(0.12f, 0, 0), bar.GetMagneticField(new Vector3(-0.25f, 0, 0)), 1e-6f);
        }

        [Fact]
        public void UMagnetFieldInsideRunsAlongTheMagnetAndOutsideFromNToS()
        {
            // Legs run from the poles to x = 0.3, joined by an arc of radius 0.1 about (0.3, 0, 0).
            UMagnetComponent u = Create<UMagnetComponent>(U);

            // Inside the upper leg the field runs towards N (-x); inside the lower leg it runs
            // away from S (+x). In both the size equals MPS.
            AssertVector(new Vector3(-0.1f, 0, 0), u.GetMagneticField(new Vector3(0.15f, 0.1f, 0)), 1e-6f);
            AssertVector(new Vector3(0.1f, 0, 0), u.GetMagneticField(new Vector3(0.15f, -0.1f, 0)), 1e-6f);
            // At 45° on the arc, (0.3 + 0.0707, 0.0707), the field is tangent to the arc with size
            // 0.1.
            AssertVector(new Vector3(-0.0707107f, 0.0707107f, 0), u.GetMagneticField(new Vector3(0.3707107f, 0.0707107f, 0)), 1e-5f);
            Vector3 between = u.GetMagneticField(Vector3.zero);
            // Outside, between the poles, the field points from N (y = 0.1) to S (y = -0.1), with
            // no x part by symmetry.
            Assert.True(between.y < -0.01f && Mathf.Abs(between.x) < 1e-6f, "between the poles " + between);

            // With the apex one radius from the poles' midpoint the legs have no length.
            UMagnetComponent arc = Create<UMagnetComponent>(U.Replace("\"Tx\":0.4", "\"Tx\":0.1"));
            // With Tx 0.1 the arc is centred on the origin and passes through both poles.
            AssertVector(new Vector3(-0.1f, 0, 0), arc.GetMagneticField(new Vector3(0, 0.1f, 0)), 1e-6f);
            AssertVector(new Vector3(0.1f, 0, 0), arc.GetMagneticField(new Vector3(0, -0.1f, 0)), 1e-6f);
        }

        [Theory]
        [InlineData(1, 0.36f)]
        [InlineData(0, 0.03f)]
        public void CoilStrengthComesFromItsWinding(int filler, float centreField)
        {
            // (6e-5 with a filler, else 5e-6) * Multiplier 2 * TR 100 * |CS -2| / SL 0.2
            CoilMagnetComponent coil = Create<CoilMagnetComponent>(Coil + filler + "}");

            // The two cases differ by a factor of 12, the ratio of 6e-5 to 5e-6, and the negative
            // CS counts by its absolute value.
            AssertVector(new Vector3(0, centreField, 0), coil.GetMagneticField(Vector3.zero), 1e-6f);
        }

        [Fact]
        public void CoilFluxComesFromTheNamedMagnetAndGivesTheInducedVoltage()
        {
            BarMagnetComponent bar = Create<BarMagnetComponent>(Bar);
            // The coil's own strong field at the sample points must not count.
            CoilMagnetComponent coil = Create<CoilMagnetComponent>(Poles(0.55f, 0.1f, 0.55f, -0.1f, "\"TR\":100,\"SL\":0.2,\"CS\":2,\"Multiplier\":1,\"Filler\":1"));
            Vector3[] points = { new Vector3(0.5f, 0, 0), new Vector3(0.6f, 0, 0) };
            // Expected flux is the size of the bar's mean field over the two points times the
            // area, 0.01.
            double flux = ((bar.GetMagneticField(points[0]) + bar.GetMagneticField(points[1])) * 0.5f).magnitude * 0.01;

            Assert.Equal(flux, coil.GetCoilMagneticFlux(bar.Id, 0.01, new Vector3(1, 0, 0), points), 8);
            // Reversing the normal flips the sign.
            Assert.Equal(-flux, coil.GetCoilMagneticFlux(bar.Id, 0.01, new Vector3(-1, 0, 0), points), 8);
            // A zero area gives zero flux.
            Assert.Equal(0, coil.GetCoilMagneticFlux(bar.Id, 0, new Vector3(1, 0, 0), points));
            // An unknown id gives zero rather than throwing.
            Assert.Equal(0, coil.GetCoilMagneticFlux("unknown", 0.01, new Vector3(1, 0, 0), points));
            // 100 loops × 0.02 Wb / 0.5 s = 4 V.
            Assert.Equal(4.0, coil.GetCoilMagneticVoltage(0.02, 0.5, 100), 9);
        }

        [Fact]
        public void MalformedJsonKeepsThePreviousGeometry()
        {
            Vector3 pos = new Vector3(0.1f, 0.2f, 0);
            BaseMagnetComponent[] magnets = { Create<BarMagnetComponent>(Bar), Create<UMagnetComponent>(U), Create<CoilMagnetComponent>(Coil + "1}") };

            foreach (BaseMagnetComponent magnet in magnets)
            {
                Vector3 before = magnet.GetMagneticField(pos);
                // Truncated JSON that cannot be parsed.
                magnet.Change("{\"Nx\":");
                // Makes sure the field is nonzero, so the equality below is not trivially true.
                Assert.NotEqual(Vector3.zero, before);
                Assert.Equal(before, magnet.GetMagneticField(pos));
            }
        }
    }
}
