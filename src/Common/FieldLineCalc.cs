/*
 * Traces one magnetic field line through a point by stepping along the normalized field in both
 * directions, using a midpoint step. The field and nearest-pole lookups arrive as delegates, so
 * the tracer follows whatever combined field the caller supplies. Forward points are appended and
 * backward points prepended, so the returned array runs in order along the line. Each direction
 * stops when it nears a pole or after half of the segment budget.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



namespace VLMagneticEngine.Common
{
    internal class FieldLineCalc
    {
        readonly Func<Vector3, Vector3> funcGetFieldVector;

        readonly Func<Vector3, Vector3> funcGetNearestPole;

        public FieldLineCalc(Func<Vector3, Vector3> fGetFieldVector, Func<Vector3, Boolean> fIsInternalField, Func<Vector3, Vector3> fGetNearestPole)
        {
            this.funcGetFieldVector = fGetFieldVector;
            this.funcGetNearestPole = fGetNearestPole;
        }
        /// <summary>
        /// 获取磁感应线，从pos开始向外延伸，第一个点是离pos最近的S极或N极
        /// </summary>
        public Vector3[] GetFieldLine(Vector3 start_pos, int maxSegmentCount, float stepDistance)
        {
            if (maxSegmentCount <= 0)
            {
                return new Vector3[0];
            }
            Vector3 nearest_pole = funcGetNearestPole(start_pos);
            if (float.IsInfinity(nearest_pole.magnitude))
            {
                return new Vector3[0];
            }

            float fStep = stepDistance;

            // Half of the budget goes to each direction.
            int segmentCount = maxSegmentCount / 2;

            float dis = Vector3.Distance(start_pos, nearest_pole);
            // The step is enlarged so that half the budget can at least reach the nearest pole.
            // For example, a start 0.3 from a pole with maxSegmentCount 30 gives 0.3/15 = 0.02,
            // which replaces a 0.01 step.
            if (dis / segmentCount > fStep)
                fStep = dis / segmentCount;

            List<Vector3> field = new List<Vector3>(maxSegmentCount);
            field.Add(start_pos);

            // m is 1 and then -1: first along B, then against it.
            for (int m = 1; m > -2; m -= 2)
            {
                Vector3 cpos = start_pos;
                bool tracing = true;
                int drawnSegments = 0;
                while (tracing && drawnSegments < segmentCount)
                {
                    // 获取当前位置的磁感应向量
                    Vector3 vectorB = funcGetFieldVector(cpos);
                    float length = vectorB.magnitude;

                    // This takes a half step to the midpoint. A zero field gives 0/0, which is
                    // NaN; the check below catches it and ends this direction.
                    float dx = m * vectorB.x / length * fStep / 2.0f;
                    float dy = m * vectorB.y / length * fStep / 2.0f;
                    float dz = m * vectorB.z / length * fStep / 2.0f;

                    Vector3 vec_mid = new Vector3(cpos.x + dx, cpos.y + dy, cpos.z + dz);

                    if (float.IsNaN(vec_mid.x) || float.IsNaN(vec_mid.y) || float.IsNaN(vec_mid.z))
                        break;

                    vectorB = funcGetFieldVector(vec_mid);
                    length = vectorB.magnitude;

                    // The full step uses the field direction sampled at the midpoint, not at cpos.
                    dx = m * vectorB.x / length * fStep;
                    dy = m * vectorB.y / length * fStep;
                    dz = m * vectorB.z / length * fStep;

                    Vector3 newPos = new Vector3(cpos.x + dx, cpos.y + dy, cpos.z + dz);

                    if (float.IsNaN(newPos.x) || float.IsNaN(newPos.y) || float.IsNaN(newPos.z))
                        break;

                    if (m > 0)
                    {
                        field.Add(newPos);
                    }
                    else
                    {
                        field.Insert(0, newPos);
                    }

                    drawnSegments++;

                    Vector3 n_pole = funcGetNearestPole(newPos);
                    //与磁极的距离小于步长时, 磁感线已经到达磁极，终止当前方向的绘制
                    if (Vector3.Distance(newPos, n_pole) < fStep * 1.5f)
                    {
                        tracing = false;
                    }
                    cpos = newPos;
                }
            }

            // A line with fewer than five points, counting the start, is returned as an empty
            // array.
            if (field.Count < 5)
            {
                return new Vector3[0];
            }

            return field.ToArray();
        }
    }
}
