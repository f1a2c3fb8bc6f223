/*
 * Approximates a closed planar curve by a truncated complex Fourier series and rebuilds sample
 * points from that series. The constructor moves the curve from the reference plane into WorldXY,
 * and then CreateCoefficients samples it, caches the complex exponentials for every frequency and
 * sample, and reduces them to one coefficient per frequency. Both point methods reuse the cached
 * exponential table, so they depend on the constructor having run CreateCoefficients. The
 * two-argument overload blends this curve's coefficients with another instance's before summing.
 */
using System;
using System.Numerics;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Plane = Rhino.Geometry.Plane;
using Grasshopper.Kernel.Data;

namespace ELDEREX
{
    public class FourrierCurve
    {
        Curve initialCurve;
        /// <summary>
        /// Sample count along the curve; it sets the width of both exponential tables and the
        /// number of points each reconstruction returns.
        /// </summary>
        int numberOfPoints = 500;
        /// <summary>
        /// Frequencies run from -numberofSteps to +numberofSteps, giving 2*100+1 = 201
        /// coefficients; frequency k is stored at k+numberofSteps, so -100 goes to slot 0 and 0 to
        /// slot 100.
        /// </summary>
        int numberofSteps = 100;
        Plane referencePlane;

        Curve projectedCurve;
        Transform transform3D_2D;
        Transform transform2D_3D;
        Complex[] tab_coefficients;

        Complex[,] tab_complex_1;
        Complex[,] tab_complex_2;

        public FourrierCurve(Curve arg_curve, Plane arg_plane)
        {
            initialCurve = arg_curve.DuplicateCurve();
            referencePlane = arg_plane;
            projectedCurve = initialCurve.DuplicateCurve();
            // The curve is moved into WorldXY so each sample's X and Y can serve directly as the
            // real and imaginary parts of a complex number.
            transform3D_2D = Transform.PlaneToPlane(referencePlane, Plane.WorldXY);
            transform2D_3D = Transform.PlaneToPlane(Plane.WorldXY, referencePlane);

            //This curve have to be planar

            projectedCurve.Transform(transform3D_2D);
            CreateCoefficients();
            
        }
        
        private void CreateCoefficients()
        {

            //Clear values

            tab_coefficients = new Complex[numberofSteps*2+1];
            Complex[] tabComplex = new Complex[numberOfPoints];

            Point3d[] tabPoints;
            projectedCurve.DivideByCount(numberOfPoints, true, out tabPoints);

            tab_complex_1 = new Complex[numberofSteps * 2 + 1, numberOfPoints];

            tab_complex_2 = new Complex[numberofSteps * 2 + 1, numberOfPoints];

            double stepValue = 2.0 * Math.PI / numberOfPoints;
                
            for (int j = 0; j < numberOfPoints; j++)
            {
                tabComplex[j] = new Complex(tabPoints[j].X, tabPoints[j].Y);
                double timePoint = 2.0 * Math.PI * j / numberOfPoints;

                for (int i = -numberofSteps; i <= numberofSteps; i++)
                {
                    // tab_complex_1 holds e^(i*k*t_j) for sample j; tab_complex_2 holds the same
                    // value at the next sample's angle, t_j + 2π/numberOfPoints.
                    tab_complex_1[i + numberofSteps, j] = new Complex(Math.Cos(timePoint * i), Math.Sin(timePoint * i));
                    tab_complex_2[i + numberofSteps, j] = new Complex(Math.Cos((timePoint + stepValue) * i), Math.Sin((timePoint + stepValue) * i));
                }
            }
            for (int i = -numberofSteps; i <= numberofSteps; i++)
            {
                Complex coefs_buffer = new Complex(0, 0);
                for (int j = 0; j < numberOfPoints; j++)
                {
                    // Each term pairs sample j with sample j+1, and the modulo wraps the last
                    // sample back to the first. Dividing by 2*numberOfPoints below averages these
                    // 2*numberOfPoints products; with 500 samples that is 1000 products divided by
                    // 1000.
                    coefs_buffer += ((tab_complex_1[i + numberofSteps, j] * tabComplex[j]) + (tab_complex_2[i + numberofSteps, j] * tabComplex[(j + 1) % numberOfPoints]));
                }
                coefs_buffer /= (2 * numberOfPoints);
                tab_coefficients[i + numberofSteps] = coefs_buffer;
                
            }
        }

        public Complex[] GetCoefficients()
        {
            return tab_coefficients;
        }


        /// <summary>
        /// Return the planar resolution using preloaded thread, can be just created again with new coefficients
        /// </summary>
        /// <returns></returns>
        public Point3d[] CalculatePoints2dWithCoefficients()
        {
            Point3d[] returnPoints = new Point3d[numberOfPoints];
            for (int j = 0; j < numberOfPoints; j++)
            {
                Complex tmpValue = new Complex(0, 0);
                for (int i = -numberofSteps; i <= numberofSteps; i++)
                {
                    // The point is rebuilt as the sum over all 201 frequencies of cached
                    // exponential times coefficient; Z is set to 0, so the result stays in the
                    // WorldXY frame.
                    tmpValue += tab_complex_1[i + numberofSteps, j] * tab_coefficients[i + numberofSteps];
                }
                returnPoints[j] = new Point3d(tmpValue.Real, tmpValue.Imaginary, 0);
                    
            }
            return returnPoints;
        }

        //Calcfrom other
        public Point3d[] CalculatePoints2dWithCoefficients(FourrierCurve arg_fourrierCurve, double t)
        {
            Complex[] coeffs2 = arg_fourrierCurve.GetCoefficients();
            Point3d[] returnPoints = new Point3d[numberOfPoints];
            for (int j = 0; j < numberOfPoints; j++)
            {
                Complex tmpValue = new Complex(0, 0);
                for (int i = -numberofSteps; i <= numberofSteps; i++)
                {
                    // Each coefficient is blended linearly before summing: t=0 gives this curve's
                    // coefficients and t=1 gives the other curve's. Both instances use the same
                    // step count, so their index offsets line up.
                    tmpValue += tab_complex_1[i + numberofSteps, j] * ((tab_coefficients[i + numberofSteps]) + (coeffs2[i + numberofSteps] - tab_coefficients[i + numberofSteps]) * t );
                }
                returnPoints[j] = new Point3d(tmpValue.Real, tmpValue.Imaginary, 0);
                    
            }
            return returnPoints;
        }
    }
}
