using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

// MagneticEngine is one instance for the whole process, so tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VLMagneticEngine.Tests
{
    /// <summary>
    /// Creates components through the engine as the lab does and destroys them after each test;
    /// a magnet used by several tests is a bar along x with N at (0.25, 0, 0) and S at (-0.25, 0, 0).
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly MagneticEngine engine = MagneticEngine.Instance;
        private readonly List<string> created = new List<string>();

        protected T Create<T>(string jsonData) where T : BaseMagnetComponent, new()
        {
            T component = engine.CreateComponent<T>();
            created.Add(component.Id);
            if (jsonData != null)
                component.Change(jsonData);
            return component;
        }

        protected const string Bar = "{\"Nx\":0.25,\"Ny\":0,\"Nz\":0,\"Sx\":-0.25,\"Sy\":0,\"Sz\":0,\"MPS\":0.1}";

        protected static string Poles(float nx, float ny, float sx, float sy, string rest)
        {
            return string.Format(CultureInfo.InvariantCulture, "{{\"Nx\":{0},\"Ny\":{1},\"Nz\":0,\"Sx\":{2},\"Sy\":{3},\"Sz\":0,{4}}}", nx, ny, sx, sy, rest);
        }

        protected static void AssertVector(Vector3 expected, Vector3 actual, float tolerance)
        {
            Assert.True(Vector3.Distance(expected, actual) <= tolerance, "expected " + expected + ", got " + actual);
        }

        public void Dispose()
        {
            foreach (string id in created)
                engine.DestroyComponent(id);
        }
    }
}
