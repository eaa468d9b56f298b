/*
 * Central registry and field summer for all magnet components. CreateComponent gives each
 * component a GUID id and calls OnCreate before storing it, and every query walks that dictionary.
 * Field queries sum each component's field and can add a fixed Earth field. Field-line tracing
 * runs one FieldLineCalc trace per start point on worker threads within a shared 500 ms budget.
 * The hair variant then maps extra points onto the traced lines on another worker and reports them
 * through a callback in batches of 50, while probes are refreshed whenever a magnet calls
 * NotifyMagnetFieldChange.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using VLMagneticEngine.Common;
using System.Threading;

namespace VLMagneticEngine
{
    public class MagneticEngine : Singleton<MagneticEngine>
    {
        /// <summary>
        /// A constant Earth field of 5e-5 along +z, added only when a caller asks for it.
        /// </summary>
        private static readonly Vector3 earth_magfield = new Vector3(0, 0, 0.00005f);

        /// <summary>
        /// OnCreate runs before the component is stored, so a probe adds itself to probes during
        /// creation.
        /// </summary>
        public T CreateComponent<T>() where T : BaseMagnetComponent, new()
        {
            T component = new T();
            string id = Guid.NewGuid().ToString();
            component.OnCreate(id);
            magneticElements.Add(id, component);
            return component;
        }
        /// <summary>
        /// Returns false for an unknown id. OnDestroy runs before removal, so a probe can
        /// unregister itself.
        /// </summary>
        public bool DestroyComponent(string id)
        {
            if (magneticElements.ContainsKey(id))
            {
                magneticElements[id].OnDestroy();
                magneticElements.Remove(id);
                return true;
            }
            return false;
        }

        /// <summary>
        /// vector :Tesla
        /// </summary>
        public Vector3 GetMagneticField(Vector3 pos)
        {
            return GetMagneticField(pos, false);
        }

        /// <summary>
        /// vector :Tesla
        /// </summary>
        public Vector3 GetMagneticField(Vector3 pos, bool includeEarthMag)
        {
            // Probes are included in this sum but add zero, because they hold no dipoles.
            Vector3 sum = Vector3.zero;
            foreach (BaseMagnetComponent item in magneticElements.Values)
            {
                if (item != null)
                {
                    sum += item.GetMagneticField(pos);
                }
            }
            if (includeEarthMag)
            {
                sum += earth_magfield;
            }
            return sum;
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public BaseMagnetComponent GetComponent(string id)
        {
            BaseMagnetComponent value = null;
            magneticElements.TryGetValue(id, out value);
            return value;
        }
        /// <summary>
        /// Get field lines 
        /// </summary>
        /// <param name="maxPoints">Length of field line</param>
        /// <param name="stepDistance">Precision</param>
        public List<Vector3[]> GetMagneticFieldLine(List<Vector3> startPos, int maxPoints = 30, float stepDistance = 0.01f)
        {
            if (startPos.Count == 0)
            {
                return new List<Vector3[]>();
            }

            List<Vector3[]> fieldLineArray = new List<Vector3[]>(startPos.Count);

            // The engine's own methods become the tracer's delegates, so traced lines follow the
            // combined field of all components.
            FieldLineCalc calc = new FieldLineCalc(GetMagneticField, IsInternalMagneticField, GetNearestPole);

            // Delegates and async results are kept in parallel lists, so each EndInvoke is called
            // on the delegate that began that call.
            List<Func<Vector3, int, float, Vector3[]>> funcs = new List<Func<Vector3, int, float, Vector3[]>>(startPos.Count);
            List<IAsyncResult> results = new List<IAsyncResult>(startPos.Count);

            WaitHandle[] waitHandles = new WaitHandle[startPos.Count];

            //前半段获取磁场线的工作交给其它线程计算
            for (int i = 0; i < startPos.Count; i++)
            {
                var pos = startPos[i];
                Func<Vector3, int, float, Vector3[]> func = calc.GetFieldLine;
                funcs.Add(func);
                // Each trace starts on a worker thread through the delegate's BeginInvoke.
                IAsyncResult result = func.BeginInvoke(pos, maxPoints, stepDistance, null, null);
                results.Add(result);
                waitHandles[i] = result.AsyncWaitHandle;
            }
            //最多等待500ms
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            // WaitAll takes at most 64 handles, so each is waited for with the time that is left.
            if (Array.TrueForAll(waitHandles, handle => handle.WaitOne(Math.Max(0, 500 - (int)watch.ElapsedMilliseconds))))
            {
                for (int i = 0; i < results.Count; i++)
                {
                    // EndInvoke is called only after every wait succeeds; on timeout the calls are
                    // never ended.
                    fieldLineArray.Add(funcs[i].EndInvoke(results[i]));
                }
            }

            // If any wait times out, the list comes back empty rather than partial. Otherwise it
            // holds one line per start point, in start order, and any single line may be an empty
            // array.
            return fieldLineArray;
        }

        /// <summary>
        /// Get field lines , Additional line of sedation
        /// </summary>
        /// <param name="maxPoints">Length of field line</param>
        /// <param name="stepDistance">Precision</param>
        /// <param name="hair">Additional point of sedation ,unordered</param>
        /// <param name="callback">Process,startIndex,endIndex,original,result</param>
        public List<Vector3[]> GetMagneticFieldLineWithHair(List<Vector3> startPos, int maxPoints, float stepDistance, List<Vector3> hair,Action<int, int, List<Vector3>, List<Vector3>> callback)
        {
            // Lines are returned at once. Hair directions arrive later through callback on a
            // worker thread, not on the caller's thread.
            List<Vector3[]> fieldLineArray = GetMagneticFieldLine(startPos, maxPoints, stepDistance);

            //计算被添加进线中的Hair的方向，将在线中的hair转为有向(O->X)
            Action<List<Vector3[]>, List<Vector3>, Action<int, int, List<Vector3>, List<Vector3>>> func = HairJob;

            func.BeginInvoke(fieldLineArray, hair, callback, null, null);

            return fieldLineArray;
        }


        /// <summary>
        /// Processes hair in batches of 50. For each hair point it finds the nearest traced point
        /// and records that point and the unit direction of the line there. Hair is skipped when no
        /// line has any points, so original and result can be shorter than end minus start.
        /// </summary>
        private void HairJob(List<Vector3[]> lines, List<Vector3> hair, Action<int, int, List<Vector3>, List<Vector3>> callback)
        {
            int end;
            // end becomes the next batch's start, so batches tile the hair list without overlap.
            // For example, 120 points give the ranges 0-50, 50-100 and 100-120.
            for (int start = 0; start < hair.Count; start = end)
            {
                end = start;
                List<Vector3> original = new List<Vector3>(50);
                List<Vector3> result = new List<Vector3>(50);

                for (; end < (start + 50) && end < hair.Count; end++)
                {
                    Vector3 h = hair[end];
                    int line_index;
                    int point_index;
                    FindNearest(lines, h, out line_index, out point_index);
                    if (line_index >= 0 && point_index >= 0)
                    {
                        Vector3[] line = lines[line_index];
                        original.Add(line[point_index]);
                        // Direction is a central difference that falls back to a one-sided
                        // difference at line ends. At index 0, for example, it uses points 0 and
                        // 1.
                        int prev_index = point_index - 1 >= 0 ? point_index - 1 : point_index;
                        int next_index = point_index + 1 < line.Length ? point_index + 1 : point_index;
                        result.Add((line[next_index] - line[prev_index]).normalized);
                    }
                }

                // Called once per batch on the worker thread, even when a batch matched nothing.
                callback(start, end, original, result);
            }
        }
        /// <summary>
        /// 返回最近点所在线的index和点的index
        /// </summary>
        private void FindNearest(List<Vector3[]> line_array, Vector3 position, out int line_index, out int point_index)
        {
            // Brute force over every point of every line. Both indices stay -1 when no line has
            // any points.
            float nearestDis = float.PositiveInfinity;

            line_index = -1;
            point_index = -1;

            for (int i = 0; i < line_array.Count; i++)
            {
                Vector3[] field_line = line_array[i];

                for (int j = 0; j < field_line.Length; j++)
                {
                    float dis = Vector3.Distance(field_line[j], position);
                    if (dis < nearestDis)
                    {
                        nearestDis = dis;
                        line_index = i;
                        point_index = j;
                    }
                }
            }
        }


        internal void AddProbeComponent(MagnetProbeComponent probe)
        {
            probes.Add(probe);
        }
        internal void RemoveProbeComponent(MagnetProbeComponent probe)
        {
            probes.Remove(probe);
        }


        /// <summary>
        /// Magnet Change methods call this after rebuilding their dipoles, so each probe reads the
        /// new field synchronously in the same call.
        /// </summary>
        internal void NotifyMagnetFieldChange()
        {
            //对于监听者触发监听事件

            foreach (MagnetProbeComponent item in probes)
            {
                item.UpdateMagnetField();
            }
        }
        internal bool IsInternalMagneticField(Vector3 pos)
        {
            // Returns true as soon as any component reports pos on its internal axis.
            foreach (var item in magneticElements.Values)
            {
                if (item.InternalField(pos))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Get the nearest pole
        /// </summary>
        internal Vector3 GetNearestPole(Vector3 pos)
        {
            return GetNearestPole(pos, "", "");
        }
        /// <summary>
        /// 获取最近的磁极
        /// </summary>
        /// <param name="pos">当前位置</param>
        /// <param name="targetId">指定MagneticId,优先获取指定id的极</param>
        /// <param name="ignoredId">忽略指定的MagneticId</param>
        internal Vector3 GetNearestPole(Vector3 pos, string targetId, string ignoredId)
        {
            // With a targetId, only that component is searched and ignoredId is not consulted. An
            // unknown target gives positiveInfinity.
            if (!string.IsNullOrEmpty(targetId))
            {
                //指定获取确定元件的磁极
                if (magneticElements.ContainsKey(targetId))
                {
                    BaseMagnetComponent mc = magneticElements[targetId];
                    if (mc != null)
                        return mc.GetClosestPoint(pos);
                }
            }
            else
            {
                //获取到所有元件的最近点
                Vector3 nearestPoleVector3 = Vector3.positiveInfinity;
                float minDis = float.MaxValue;

                // The pole returned is the nearest dipole position, not necessarily a magnet end.
                // Components without dipoles give positiveInfinity, whose distance never beats
                // minDis, so an engine with no dipoles returns positiveInfinity.
                foreach (BaseMagnetComponent mc in magneticElements.Values)
                {
                    //忽略指定id的Pole
                    if (mc.Id == ignoredId) continue;

                    Vector3 closestPoint = mc.GetClosestPoint(pos);
                    float dis = Vector3.Distance(closestPoint, pos);
                    if (dis < minDis)
                    {
                        minDis = dis;
                        nearestPoleVector3 = closestPoint;
                    }
                }
                return nearestPoleVector3;
            }
            return Vector3.positiveInfinity;
        }



        /// <summary>
        /// Keyed by the GUID string assigned in CreateComponent.
        /// </summary>
        private Dictionary<string, BaseMagnetComponent> magneticElements = new Dictionary<string, BaseMagnetComponent>();
        private List<MagnetProbeComponent> probes = new List<MagnetProbeComponent>();
    }
}
