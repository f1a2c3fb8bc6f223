/*
 * Wraps a duplicate of one curve with an arc-length interval that starts as [0, full length] and
 * an end parameter; the tessellation narrows them through SetDMin and SetDMax, and GetCurve
 * returns the span from paramT0 to paramT1.
 */
using Rhino;
using Rhino.Geometry;

namespace ELDEREX
{
    public class GCurve
    {
        public int index;
        public Curve curveFrom;
        public double paramT0;
        public double paramT1;
        public Interval interval;

        public Curve GetCurve()
        {
            return curveFrom.ToNurbsCurve(new Interval(paramT0, paramT1));
        }

        public GCurve(Curve curve, int i)
        {
            curveFrom = curve.DuplicateCurve();
            index = i;
            paramT0 = curveFrom.Domain.T0;
            paramT1 = curveFrom.Domain.T1;
            interval = new Interval(0, curveFrom.GetLength(
                        new Interval(curveFrom.Domain.T0, curveFrom.Domain.T1)));
        }

        public void SetDMin(double dmin)
        {
            if (interval.IncludesParameter(dmin))
            {
                interval.T0 = dmin;
            }
        }

        /// <summary>
        /// Both setters act only when the value lies inside the current interval, so the interval
        /// can only shrink and never reopens.
        /// </summary>
        public void SetDMax(double dmax, double a)
        {
            if (interval.IncludesParameter(dmax))
            {
                interval.T1 = dmax;
                paramT1 = a;
            }
        }
    }
}
