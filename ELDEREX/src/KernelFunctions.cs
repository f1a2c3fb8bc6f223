/*
 * Turns a distance into a weight for scaling displacement. The static Kernels methods take a
 * distance and a width and return the weight. Each Function1DAbstract subclass wraps one of them
 * with the width fixed at 1, so callers can hold a kernel as an object with a single Evaluate
 * method. The Gaussian falls off smoothly and never reaches zero. The square, triangle,
 * Epanechnikov and circle kernels give 1 at distance 0 and 0 once the distance reaches the width.
 */
using System;

namespace ELDEREX
{
    /// <summary>
    /// Abstract class for 1D functions
    /// </summary>
    public abstract class Function1DAbstract
    {
        public abstract double Evaluate(double arg_x);
    }

    /// <summary>
    /// 1D kernel gaussian with variance at 1
    /// </summary>
    public class KernelGaussian : Function1DAbstract
    {
        public override double Evaluate(double arg_x)
        {
            return Kernels.KernelGaussian(arg_x, 1);
        }
    }

    /// <summary>
    /// 1D kernel square with standard deviation at 1
    /// </summary>
    public class KernelSquare : Function1DAbstract
    {
        public override double Evaluate(double arg_x)
        {
            return Kernels.KernelSquare( arg_x, 1);
        }
    }

    /// <summary>
    /// 1D kernel triangle with standard deviation at 1
    /// </summary>
    public class KernelTriangle : Function1DAbstract
    {
        public override double Evaluate(double arg_x)
        {
         return   Kernels.KernelTriangle( arg_x, 1);
        }
    }

    /// <summary>
    /// 1D kernel epanechnikov with standard deviation at 1
    /// </summary>
    public class KernelEpanechnikov : Function1DAbstract
    {
        public override double Evaluate(double arg_x)
        {
         return   Kernels.KernelEpanechnikov( arg_x, 1);
        }
    }

    /// <summary>
    /// 1D kernel circle with standard deviation at 1
    /// </summary>
    public class KernelCircle : Function1DAbstract
    {
        public override double Evaluate(double arg_x)
        {
           return Kernels.KernelCircle( arg_x, 1);
        }
    }

    public static class Kernels
    {
        public static double KernelGaussian(double distance, double standardDeviation)
        {
            // For example, distance 1 and width 1 give exp(-0.5) ≈ 0.607. Width 0 with distance 0
            // makes the exponent 0/0, so the result is NaN.
            return Math.Exp(-distance * distance / (2 * standardDeviation * standardDeviation));
        }

        public static double KernelSquare(double distance, double standardDeviation)
        {
            double valeur = 0;
            // The strict comparison gives weight 0 exactly at distance equal to the width, and 0
            // for any non-negative distance when the width is 0.
            if (distance < standardDeviation) { valeur = 1; }
            return valeur;
        }

        public static double KernelTriangle(double distance, double standardDeviation)
        {
            double valeur = 0;
            // The weight falls linearly from 1 to 0, so distance 0.25 with width 1 gives 0.75.
            if (distance < standardDeviation) { valeur = (1 - distance / standardDeviation); }
            return valeur;
        }

        public static double KernelEpanechnikov(double distance, double standardDeviation)
        {
            double valeur = 0;
            // For example, distance 0.5 with width 1 gives 1 - 0.25 = 0.75.
            if (distance < standardDeviation) { valeur = 1 - (distance / standardDeviation) * (distance / standardDeviation); }
            return valeur;
        }

        public static double KernelCircle(double distance, double standardDeviation)
        {
            double valeur = 0;
            // For a non-negative distance below the width, the root's argument stays in (0, 1];
            // distance 0.6 with width 1 gives sqrt(0.64) = 0.8.
            if (distance < standardDeviation) { valeur = Math.Sqrt(1 - (distance / standardDeviation) * (distance / standardDeviation)); }
            return valeur;
        }
    }
}
