/*
 * Builds egg-shaped profile curves from a length, a breadth ratio, a fourth-control-distance ratio
 * and a distribution parameter n, and revolves them into Rhino solids or surfaces. EggCurves
 * samples three height functions at the same x positions from -L/2 to L/2 and interpolates each
 * into a degree-3 curve. The Equation1/3/5 methods each take one of those curves, revolve it about
 * its tip-to-tip chord and place it so one tip sits at the target plane's origin with the long
 * axis along the plane's normal. EggSurfacesEquation0 builds its own parametric profile instead.
 * The class holds no fields, so no call order is needed.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace ELDEREX
{
    /// <summary>
    /// Ovoid/鸡蛋线的核心算法（GH组件版）
    /// </summary>
    public static class Egg
    {
        #region Four types of eggs
        /// <summary>
        /// 生成鸡蛋线
        /// </summary>
        /// <param name="Length">鸡蛋线长度</param>
        /// <param name="BreadthRatio">宽度与长度比值</param>
        /// <param name="DL4Ratio">第四控制点到右端点距离与长度的比值</param>
        /// <param name="n">控制点分布参数</param>
        /// <param name="nPoints">采样点数</param>
        /// <returns>返回三条曲线的元组</returns>
        public static Tuple<Curve, Curve, Curve> EggCurves(
            double Length, double BreadthRatio, double DL4Ratio, double n, int nPoints = 100)
        {
            double L = Length;
            double B = BreadthRatio * L;
            double DL4 = DL4Ratio * L;
            // d falls as B nears L: for L = 10, B = 6, n = 2, d = 4 / 4 = 1, and B = L gives d =
            // 0. With n = 0 it is infinite or NaN, but the check below throws before it is used.
            double d = (L - B) / (2.0 * n);
            
            if (L <= 0 || B <= 0 || B > L || n <= 0 || DL4 < 0)
            {
                throw new ArgumentException("Invalid parameters: L > 0, 0 < B <= L, n > 0, DL4 >= 0");
            }
            
            // Dividing by nPoints - 1 puts the first sample at -L/2 and the last at L/2, e.g. L =
            // 10 and 100 points give a step of about 0.101.
            nPoints = MathTools.Clamp(nPoints, 20, 300);
            double step = L / (nPoints - 1);
            
            var pts1 = new List<Point3d>(nPoints);
            var pts2 = new List<Point3d>(nPoints);
            var pts3 = new List<Point3d>(nPoints);
            
            for (int i = 0; i < nPoints; i++)
            {
                double k = -L / 2.0 + i * step;
                // Clamps rounding drift so k stays inside [-L/2, L/2].
                k = Math.Max(-L / 2.0, Math.Min(L / 2.0, k));
                
                // 计算中间变量
                double M = L * L + 8.0 * d * k + 4.0 * d * d;
                double M1 = L * L + 8.0 * d * k - 4.0 * d * d;
                // The numerator is zero at k = ±L/2, so every curve meets the x axis at both tips.
                // With d = 0, val1 = 1 - 4k²/L² and curve 1 is a half-ellipse with semi-axes L/2
                // and B/2. A nonzero d makes M grow with k, which makes the shape asymmetric.
                double val1 = (L * L - 4.0 * k * k) / M;
                
                double sum2 = 2.0 * (L - 2.0 * d) * k * k + M1 * k + 2.0 * L * d * d + L * L * d + L * L * L;
                // Same zero-at-tips numerator, scaled by L and divided by sum2, a quadratic in k.
                // The Max(0, ...) guards below keep rounding from producing NaN heights.
                double val2 = (L * L - 4.0 * k * k) * L / sum2;
                
                // K and L_ depend only on L and d, so they take the same value at every sample.
                double K = Math.Sqrt(5.5 * L * L + 11.0 * L * d + 4.0 * d * d);
                double L_ = Math.Sqrt(L * L + 2.0 * d * L + 4.0 * d * d);
                
                // 公式1: 对称三角形
                pts1.Add(new Point3d(k, B / 2.0 * Math.Sqrt(Math.Max(0, val1)), 0));
                
                // 公式2: 非对称锥型
                pts2.Add(new Point3d(k, B / 2.0 * Math.Sqrt(Math.Max(0, val2)), 0));
                
                // 公式3: 蛋核 - 高度三角形
                double M12 = 2.0 * (L - 2.0 * d) * k * k + M1 * k + 2.0 * L * d * d + L * L * d + L * L * L;
                // M12 is the same expression as sum2. term1 stays 1 when M12 is near zero or the
                // ratio is negative.
                double term1 = 1.0;
                if (Math.Abs(M12) > 1e-10)
                {
                    double ratio = L * M / M12;
                    if (ratio >= 0)
                        term1 = 1.0 - Math.Sqrt(ratio);
                }
                double P = B / 2.0 * Math.Sqrt(Math.Max(0, val1)); // 长高三角形
                
                // When fenzi is near zero, curve 3 equals curve 1. Otherwise P is scaled by a
                // factor floored at 0, so the profile never drops below the axis.
                double height3 = P;
                double fenzi = Math.Sqrt(3) * B * L * (K - 2.0 * L_);
                if (Math.Abs(fenzi) > 1e-10)
                {
                    double fenmu1 = K * (Math.Sqrt(3) * B * L - 2.0 * DL4 * L_);
                    double val3 = 1.0 - fenmu1 / fenzi * term1;
                    height3 = P * Math.Max(0, val3);
                }
                pts3.Add(new Point3d(k, height3, 0));
            }
            
            // Degree-3 interpolation passes through every sample. Each curve lies in world XY with
            // y ≥ 0, ready to be revolved about the x axis.
            var curve1 = Curve.CreateInterpolatedCurve(pts1, 3);
            var curve2 = Curve.CreateInterpolatedCurve(pts2, 3);
            var curve3 = Curve.CreateInterpolatedCurve(pts3, 3);
            
            return new Tuple<Curve, Curve, Curve>(curve1, curve2, curve3);
        }
        
        /// <summary>
        /// 旧版本方法，保持向后兼容
        /// </summary>
        public static Tuple<Curve, Curve, Curve> EggCurvesOld(
            double Length, double BreadthRatio, double DL4Ratio, double n, double nPoints)
        {
            double L = Length;
            double B = BreadthRatio * Length;
            double DL4 = DL4Ratio * Length;
            double d = (L - B) / (2.0 * n);  
            // Here nPoints is a double clamped to [2, 200], and interval = L/nPoints. For example,
            // L = 10 and nPoints = 50 give k = -5, -4.8, … up to 5.
            nPoints = Math.Min(200, Math.Max(2, nPoints));
            double interval = L / nPoints;
            
            if (L <= 0 || B <= 0 || B > L || n <= 0)
            {
                throw new ArgumentException("Invalid parameters: L > 0, 0 < B <= L, n > 0");
            }
            
            var points1 = new List<Point3d>();
            var points2 = new List<Point3d>();
            var points3 = new List<Point3d>();
            
            double k = -L / 2.0;
            while (k <= L / 2.0)
            {
                // 边界情况处理
                if (k < -L/2) k = -L/2;
                if (k > L/2) k = L/2;
                
                // 计算中间变量
                double M = L * L + 8.0 * d * k + 4.0 * d * d;
                double M1 = L * L + 8.0 * d * k - 4.0 * d * d;

                // 公式1: 对称三角形的高度
                double K = Math.Sqrt(5.5 * L * L + 11 * L * d + 4 * d * d);
                double L_ = Math.Sqrt(L * L + 2 * d * L + 4 * d * d);
                // P, T, v2 and v3 use the same formulas as val1, val2, term1 and the height3
                // factor in EggCurves.
                double P = B / 2.0 * Math.Sqrt((L * L - 4.0 * k * k) / M);

                // 公式2: 非对称锥型的高度
                double sum2 = 2.0 * (L - 2.0 * d) * k * k + M1 * k + 2.0 * L * d * d + L * L * d + L * L * L;
                double v2 = 1.0 - Math.Sqrt(L * M / sum2);

                // 公式3: 蛋核 - 高度三角形的高度
                double fenzi = Math.Sqrt(3) * B * L * (K - 2.0 * L_);
                double fenmu1 = K * (Math.Sqrt(3) * B * L - 2.0 * DL4 * L_);
                double v3 = 1.0 - (fenmu1 / fenzi) * v2;
                double T = B / 2.0 * Math.Sqrt((L * L - 4.0 * k * k) * L / sum2);
                
                points1.Add(new Point3d(k, P, 0));
                points2.Add(new Point3d(k, T, 0));
                points3.Add(new Point3d(k, P * v3, 0));
                
                k += interval;
            }
            
            var egg1 = Curve.CreateInterpolatedCurve(points1, 3);
            var egg2 = Curve.CreateInterpolatedCurve(points2, 3);
            var egg3 = Curve.CreateInterpolatedCurve(points3, 3);
            
            return new Tuple<Curve, Curve, Curve>(egg1, egg2, egg3);
        }
        #endregion

        #region Surfaces

        /// <summary>
        /// 生成带顶的鸡蛋线面
        /// </summary>
        public static Brep EggSurfacesEquation0(Plane plane, double height, int nPoints)
        {
            nPoints = Math.Min(200, Math.Max(nPoints, 5));
            var pts = new List<Point3d>();
            
            for (int i = 0; i <= nPoints; i++)
            {
                // t runs from 0 to π, giving nPoints + 1 samples. z rises from 0 to height, and x
                // is 0 at both ends. cos(t/4) falls from 1 to about 0.707, so the lower half is
                // fuller: at t = π/2, x ≈ 0.39h · 0.924 ≈ 0.36h at z = h/2.
                double t = Math.PI * i / nPoints;
                double x = 0.78 * height / 2.0 * Math.Cos(t / 4.0) * Math.Sin(t);
                double z = -height / 2.0 * (Math.Cos(t) - 1.0);
                pts.Add(new Point3d(x, 0, z));
            }
            
            var crv = Curve.CreateInterpolatedCurve(pts, 3);
            // The axis runs from the first to the last sample, the z-axis segment from the origin
            // to (0, 0, height).
            var rev = RevSurface.Create(crv, new Line(crv.PointAtStart, crv.PointAtEnd));
            // Maps world XY to plane, so the bottom tip lands at plane.Origin and the egg rises
            // along the plane's normal.
            rev.Transform(Transform.PlaneToPlane(
                new Plane(new Point3d(0, 0, 0), Vector3d.XAxis, Vector3d.YAxis), plane));
            
            // Both cap flags are set.
            return Brep.CreateFromRevSurface(rev, true, true);
        }
        
        /// <summary>
        /// 生成方程1的鸡蛋体
        /// </summary>
        public static Brep EggSurfacesEquation1(Plane plane, double Length, double Breadthratio, double n, int nPoints)
        {
            // DL4Ratio 0.5 only satisfies EggCurves' validation, because Item1 does not use DL4.
            // EggCurves throws on invalid input and clamps nPoints to its own range.
            var eggCurve = EggCurves(Length, Breadthratio, 0.5, n, nPoints).Item1;
            var rev = RevSurface.Create(eggCurve, new Line(eggCurve.PointAtStart, eggCurve.PointAtEnd));
            // The source plane at (-L/2, 0, 0) with axes Y and Z has normal X. The -L/2 tip
            // therefore maps to plane.Origin, and the +L/2 tip lands a distance L along the
            // plane's normal.
            rev.Transform(Transform.PlaneToPlane(
                new Plane(new Point3d(-Length / 2.0, 0, 0), Vector3d.YAxis, Vector3d.ZAxis), plane));
            
            return Brep.CreateFromRevSurface(rev, true, true);
        }
        
        /// <summary>
        /// 生成方程3的鸡蛋体
        /// </summary>
        public static Brep EggSurfacesEquation3(Plane plane, double Length, double Breadthratio, double n, int nPoints)
        {
            // Same pipeline as EggSurfacesEquation1, but with the second curve.
            var eggCurve = EggCurves(Length, Breadthratio, 0.5, n, nPoints).Item2;
            var rev = RevSurface.Create(eggCurve, new Line(eggCurve.PointAtStart, eggCurve.PointAtEnd));
            rev.Transform(Transform.PlaneToPlane(
                new Plane(new Point3d(-Length / 2.0, 0, 0), Vector3d.YAxis, Vector3d.ZAxis), plane));
            
            return Brep.CreateFromRevSurface(rev, true, true);
        }
        
        /// <summary>
        /// 生成方程5的鸡蛋体
        /// </summary>
        public static Brep EggSurfacesEquation5(Plane plane, double Length, double Breadthratio, 
            double LD4ratio, double n, int nPoints)
        {
            // Uses the third curve, the only one whose heights depend on LD4ratio.
            var eggCurve = EggCurves(Length, Breadthratio, LD4ratio, n, nPoints).Item3;
            var rev = RevSurface.Create(eggCurve, new Line(eggCurve.PointAtStart, eggCurve.PointAtEnd));
            rev.Transform(Transform.PlaneToPlane(
                new Plane(new Point3d(-Length / 2.0, 0, 0), Vector3d.YAxis, Vector3d.ZAxis), plane));
            
            return Brep.CreateFromRevSurface(rev, true, true);
        }

        #endregion
        
        /// <summary>
        /// 方程5的鸡蛋体，支持通过曲线参数tStart和tEnd指定回转的部分参数区间
        /// </summary>
        /// <param name="plane">回转坐标系</param>
        /// <param name="Length">长度</param>
        /// <param name="Breadthratio">宽度比例</param>
        /// <param name="LD4ratio">LD4比例</param>
        /// <param name="n">方程参数</param>
        /// <param name="nPoints">采样点数</param>
        /// <param name="tStart">回转起始参数位置（0-1），0为蛋底端，1为蛋顶端</param>
        /// <param name="tEnd">回转结束参数位置（0-1），0为蛋底端，1为蛋顶端</param>
        /// <returns>部分回转的RevSurface</returns>
        public static Surface EggSurfacesEquation5_trimmed(Plane plane, double Length, double Breadthratio, double LD4ratio, double n, int nPoints, double tStart = 0.0, double tEnd = 1.0)
        {
            var eggCurve = EggCurves(Length, Breadthratio, LD4ratio, n, nPoints).Item3;

            var crvDomain = eggCurve.Domain;
            // Both fractions are clamped to [0, 1] before use.
            if (tStart < 0.0)
                tStart = 0.0;
            if (tStart > 1.0)
                tStart = 1.0;

            if (tEnd < 0.0)
                tEnd = 0.0;
            if (tEnd > 1.0)
                tEnd = 1.0;

            // The swap keeps the trim interval increasing, so reversed inputs give the same piece.
            if (tStart > tEnd)
            {
                double temp = tStart;
                tStart = tEnd;
                tEnd = temp;
            }
            // Fractions map linearly onto the curve parameter, not onto arc length. For a domain
            // of 0 to 10, tStart 0.2 and tEnd 0.7 trim to [2, 7].
            var partialCurve = eggCurve.Trim(new Interval(crvDomain.Min + tStart * (crvDomain.Max - crvDomain.Min), crvDomain.Min + tEnd * (crvDomain.Max - crvDomain.Min)));

            // 回转部分curve
            var rev = RevSurface.Create(partialCurve, new Line(eggCurve.PointAtStart, eggCurve.PointAtEnd));
            // The axis comes from the untrimmed curve's tips, so the piece turns about the full
            // egg's axis and lands where that part of the whole egg would.
            rev.Transform(Transform.PlaneToPlane(
                new Plane(new Point3d(-Length / 2.0, 0, 0), Vector3d.YAxis, Vector3d.ZAxis), plane));
            // Returns the uncapped surface, not a Brep as the other methods do.
            return rev;
        }
    }
}
