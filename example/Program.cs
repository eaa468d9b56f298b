/*
 * Places a probe, a bar magnet, a U magnet and a coil in the shared engine, each by a JSON string
 * passed to Change, and prints the total field at two points, once with Earth's field added. It
 * then traces field lines from two starts and asks for hair tangents, which arrive through a
 * callback that sets an event; the main thread prints the lines first and then waits for that
 * event. Finally it reads the bar's flux through a small loop before and after moving the bar, and
 * turns the difference into a voltage.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using VLMagneticEngine;

namespace Example
{
    /// <summary>
    /// Goes through the engine as the lab does: creates magnets and a probe, places them, and asks
    /// for fields, field lines, hair tangents, flux and voltage.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            MagneticEngine engine = MagneticEngine.Instance;

            MagnetProbeComponent probe = engine.CreateComponent<MagnetProbeComponent>();
            // The handler is attached before the probe is placed, so the event raised by placing
            // it is printed too.
            probe.OnMagnetChangedEvent += (id, field) => Console.WriteLine("probe event: " + field);
            probe.Change("{\"x\":0.4,\"y\":0,\"z\":0}");

            BarMagnetComponent bar = engine.CreateComponent<BarMagnetComponent>();
            // Poles at x = ±0.25 make a bar 0.5 long along x, centred on the origin.
            bar.Change("{\"Nx\":0.25,\"Ny\":0,\"Nz\":0,\"Sx\":-0.25,\"Sy\":0,\"Sz\":0,\"MPS\":0.1}");

            UMagnetComponent u = engine.CreateComponent<UMagnetComponent>();
            // Like the U in the magnet tests but shifted to x = 1.5: legs run to x = 1.8 and an
            // arc of radius 0.1 about (1.8, 0, 0) reaches the apex at x = 1.9.
            u.Change("{\"Nx\":1.5,\"Ny\":0.1,\"Nz\":0,\"Sx\":1.5,\"Sy\":-0.1,\"Sz\":0,\"MPS\":0.1,\"Tx\":1.9,\"Ty\":0,\"Tz\":0}");

            CoilMagnetComponent coil = engine.CreateComponent<CoilMagnetComponent>();
            coil.Change("{\"Nx\":0,\"Ny\":1,\"Nz\":0,\"Sx\":0,\"Sy\":0.8,\"Sz\":0,\"TR\":200,\"SL\":0.2,\"CS\":1.5,\"Filler\":1,\"Multiplier\":1}");

            Console.WriteLine("field at (0.1, 0, 0): " + engine.GetMagneticField(new Vector3(0.1f, 0, 0)));
            Console.WriteLine("field at (0, 0.05, 0) with Earth's: " + engine.GetMagneticField(new Vector3(0, 0.05f, 0), true));

            List<Vector3> starts = new List<Vector3> { new Vector3(0, 0.1f, 0), new Vector3(1.45f, 0, 0) };
            List<Vector3> hair = new List<Vector3> { new Vector3(0.01f, 0.11f, 0) };
            ManualResetEvent hairDone = new ManualResetEvent(false);
            // The callback gets a range [start, end) of the hair list, so hair[start + i] pairs
            // each result with its hair point. Ranges come in batches of 50, so this single hair
            // point arrives in one call.
            List<Vector3[]> lines = engine.GetMagneticFieldLineWithHair(starts, 30, 0.01f, hair, (start, end, original, result) =>
            {
                for (int i = 0; i < result.Count; i++)
                    Console.WriteLine("hair " + hair[start + i] + ": nearest line point " + original[i] + ", tangent " + result[i]);
                hairDone.Set();
            });
            // One line comes back per start, in the order of the starts.
            for (int i = 0; i < lines.Count; i++)
                Console.WriteLine("field line from " + starts[i] + ": " + lines[i].Length + " points");
            // Keeps Main from ending before the hair callback prints; after 5 s it goes on anyway.
            hairDone.WaitOne(5000);

            // Four points 0.01 from (0.4, 0, 0) in the plane x = 0.4, matching the loop area of
            // 0.0004 (0.02 × 0.02).
            Vector3[] loop = { new Vector3(0.4f, 0.01f, 0), new Vector3(0.4f, -0.01f, 0), new Vector3(0.4f, 0, 0.01f), new Vector3(0.4f, 0, -0.01f) };
            Vector3 normal = new Vector3(1, 0, 0);
            // Only the named magnet's field counts, not the coil's own. The normal sets the sign:
            // (1, 0, 0) gives a positive flux and (-1, 0, 0) the same value negated.
            double before = coil.GetCoilMagneticFlux(bar.Id, 0.0004, normal, loop);
            // Both poles move 0.05 towards +x, bringing the bar nearer the loop.
            bar.Change("{\"Nx\":0.3,\"Ny\":0,\"Nz\":0,\"Sx\":-0.2,\"Sy\":0,\"Sz\":0,\"MPS\":0.1}");
            double after = coil.GetCoilMagneticFlux(bar.Id, 0.0004, normal, loop);
            Console.WriteLine("flux through the loop: " + before + " Wb, after the magnet moves 0.05: " + after + " Wb");
            // The result is loops × flux change / time; in the tests, 100 × 0.02 / 0.5 gives 4 V.
            Console.WriteLine("voltage over 0.1 s, 100 loops: " + coil.GetCoilMagneticVoltage(after - before, 0.1, 100) + " V");
        }
    }
}
