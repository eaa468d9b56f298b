/*
 * Checks the engine as a whole: registering, finding and destroying components, summing every
 * magnet's field with or without Earth's, probe events, field lines and batched hair tangents. All
 * of them use the single process-wide engine, and the base class destroys whatever it created once
 * each test ends.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace VLMagneticEngine.Tests
{
    public class EngineTests : EngineTest
    {
        /// <summary>
        /// Earth's field as the engine adds it on request: 5e-5 T along z.
        /// </summary>
        private static readonly Vector3 earth = new Vector3(0, 0, 0.00005f);

        [Fact]
        public void ComponentsAreRegisteredFoundAndDestroyed()
        {
            // Created directly rather than through Create, because this test destroys it itself.
            BarMagnetComponent bar = engine.CreateComponent<BarMagnetComponent>();

            Assert.Same(bar, engine.GetComponent(bar.Id));
            Assert.True(engine.DestroyComponent(bar.Id));
            Assert.Null(engine.GetComponent(bar.Id));
            // Destroying an id that is already gone returns false instead of throwing.
            Assert.False(engine.DestroyComponent(bar.Id));
        }

        [Fact]
        public void TotalFieldSumsEveryMagnetAndAddsEarthsOnRequest()
        {
            BarMagnetComponent bar = Create<BarMagnetComponent>(Bar);
            UMagnetComponent u = Create<UMagnetComponent>(Poles(0, 0.6f, 0, 0.4f, "\"MPS\":0.1,\"Tx\":0.4,\"Ty\":0.5,\"Tz\":0"));
            Vector3 pos = new Vector3(0.1f, 0.3f, 0);
            // The expected total is built from each magnet's own field at the same point.
            Vector3 sum = bar.GetMagneticField(pos) + u.GetMagneticField(pos);

            AssertVector(sum, engine.GetMagneticField(pos), 1e-9f);
            AssertVector(sum + earth, engine.GetMagneticField(pos, true), 1e-9f);
        }

        [Fact]
        public void ProbeReportsTheTotalFieldUntilItIsDestroyed()
        {
            List<string> ids = new List<string>();
            List<Vector3> fields = new List<Vector3>();
            // Passing null skips Change, so the probe is not placed before the handler is
            // attached.
            MagnetProbeComponent probe = Create<MagnetProbeComponent>(null);
            probe.OnMagnetChangedEvent += (id, field) => { ids.Add(id); fields.Add(field); };

            // With no magnet present, placing the probe raises the first event, which carries only
            // Earth's field.
            probe.Change("{\"x\":0.5,\"y\":0,\"z\":0}");
            // Adding the bar raises the second event, carrying the total field with Earth's
            // included.
            BarMagnetComponent bar = Create<BarMagnetComponent>(Bar);
            Vector3 total = engine.GetMagneticField(new Vector3(0.5f, 0, 0), true);
            engine.DestroyComponent(probe.Id);
            // The probe is already destroyed, so this move raises no event and ids holds exactly
            // two entries.
            bar.Change(Poles(0.3f, 0, -0.2f, 0, "\"MPS\":0.1"));

            Assert.Equal(new[] { probe.Id, probe.Id }, ids);
            AssertVector(earth, fields[0], 1e-9f);
            AssertVector(total, fields[1], 1e-9f);
            // Shows the two events differ, so fields[1] really includes the bar's field.
            Assert.NotEqual(earth, total);
        }

        [Fact]
        public void ProbeIgnoresChangesOf1e5OrLess()
        {
            int events = 0;
            // Placed before the handler is attached, so its placement event is not counted.
            MagnetProbeComponent probe = Create<MagnetProbeComponent>("{\"x\":0,\"y\":0,\"z\":0}");
            probe.OnMagnetChangedEvent += (id, field) => events++;

            // About 7.5e-6 T at the probe, then ten times that.
            BarMagnetComponent bar = Create<BarMagnetComponent>(Poles(2.1f, 0, 1.9f, 0, "\"MPS\":0.01"));
            Assert.Equal(0, events);
            // The field goes from about 7.5e-6 to 7.5e-5, a change of about 6.75e-5, which is
            // above 1e-5 and so raises one event.
            bar.Change(Poles(2.1f, 0, 1.9f, 0, "\"MPS\":0.1"));
            Assert.Equal(1, events);
        }

        [Fact]
        public void FieldLinesRunFromTheNorthPoleToTheSouthPole()
        {
            List<Vector3> starts = new List<Vector3> { new Vector3(0, 0.1f, 0), new Vector3(0.3f, 0.05f, 0) };
            // An empty start list gives an empty result.
            Assert.Empty(engine.GetMagneticFieldLine(new List<Vector3>()));
            // Without any magnet, every start gives an empty line.
            Assert.All(engine.GetMagneticFieldLine(starts), line => Assert.Empty(line));
            Create<BarMagnetComponent>(Bar);
            // With a magnet present, a step count of 0 still gives empty lines.
            Assert.All(engine.GetMagneticFieldLine(starts, 0, 0.01f), line => Assert.Empty(line));

            List<Vector3[]> lines = engine.GetMagneticFieldLine(starts, 100, 0.01f);

            Assert.Equal(2, lines.Count);
            Assert.All(lines, line => Assert.True(line.Length >= 5));
            // Both lines begin near the N pole, not at their starts, so each line is reported from
            // N onwards.
            Assert.All(lines, line => Assert.True(Vector3.Distance(line[0], new Vector3(0.25f, 0, 0)) < 0.03f));
            Vector3 last = lines[0][lines[0].Length - 1];
            Assert.True(Vector3.Distance(last, new Vector3(-0.25f, 0, 0)) < 0.03f, "last point " + last);
            // 65 identical starts give 65 lines: duplicates are not merged.
            Assert.Equal(65, engine.GetMagneticFieldLine(new List<Vector3>(Enumerable.Repeat(starts[0], 65))).Count);
        }

        [Fact]
        public void HairGetsNearestLinePointsAndTangentsInBatchesOf50()
        {
            Create<BarMagnetComponent>(Bar);
            List<Vector3> hair = new List<Vector3>();
            // 60 points along y = 0.11, 0.005 apart, from x = -0.15 to 0.145.
            for (int i = 0; i < 60; i++)
                hair.Add(new Vector3(-0.15f + i * 0.005f, 0.11f, 0));
            List<int> ranges = new List<int>();
            List<Vector3> originals = new List<Vector3>();
            List<Vector3> tangents = new List<Vector3>();
            ManualResetEvent done = new ManualResetEvent(false);

            List<Vector3[]> lines = engine.GetMagneticFieldLineWithHair(new List<Vector3> { new Vector3(0, 0.1f, 0) }, 100, 0.01f, hair, (start, end, original, result) =>
            {
                ranges.Add(start);
                ranges.Add(end);
                originals.AddRange(original);
                tangents.AddRange(result);
                // The callback runs once per batch, so the test only counts as done after the
                // batch that ends at the last hair point.
                if (end == hair.Count)
                    done.Set();
            });

            // The callback arrives asynchronously; the 5 s limit fails the test instead of hanging
            // it.
            Assert.True(done.WaitOne(5000));
            // Batches of 50 in order: [0, 50) and then [50, 60).
            Assert.Equal(new[] { 0, 50, 50, 60 }, ranges);
            Assert.Equal(hair.Count, tangents.Count);
            for (int i = 0; i < tangents.Count; i++)
            {
                Assert.Contains(originals[i], lines[0]);
                Assert.Equal(1f, tangents[i].magnitude, 4);
                // The tangent points along the field at that point, not against it.
                Assert.True(Vector3.Dot(tangents[i], engine.GetMagneticField(originals[i]).normalized) > 0.99f);
            }
        }
    }
}
