/*
 * Static helpers for angle arithmetic and small array and matrix operations, used by the
 * interpolation code above: ShortAngleDifference for angle outputs, and Diff, Scale and Diag to
 * build the cubic spline system.
 */
using System;

namespace ELDEREX
{
	/// <summary>
	/// Description of GUtil.
	/// </summary>
	public static class GUtil
	{
		// Some generic contants
		public const double g_EPS = 1E-12;
		// Minimum velocity of the INS that we assume - below this our computations does not work
		public const double MinVelocity = 0.001;
		public const double g_PI2 = 2.0 * Math.PI;
		
		/// <summary>
		/// Returns the signed shortest rotation from arg_angle1 to arg_angle0, in (-π, π]. Example:
		/// 0.1 and 6.2 differ by more than π, so angle1 becomes 6.2 - 2π ≈ -0.083 and the result is
		/// ≈ 0.183.
		/// </summary>
		public static double ShortAngleDifference( double arg_angle0, double arg_angle1 )
		{
			// Getting both arg_angles into trigonometric circle space
			double angle0 = ( arg_angle0 + g_PI2 ) % g_PI2;
			// C# % keeps the sign of the dividend, so this lands in [0, 2π) only for inputs of at
			// least -2π.
			double angle1 = ( arg_angle1 + g_PI2 ) % g_PI2;

			// opposite angle space
			double result = 0.0;
			if ( Math.Abs( angle0 - angle1 ) > Math.PI )
			{
				if ( angle0 > angle1 )
					angle0 -= g_PI2;
				else
					angle1 -= g_PI2;
			}

			// Adding 2π before % keeps the result non-negative; values above π are then shifted to
			// the negative side.
			result = ( angle0 - angle1 + g_PI2 ) % g_PI2;
			// back into trigonometric circle space
			if ( result > Math.PI )
				result -= g_PI2;
			return result;
		}
		
		/// <summary>
		/// Returns successive differences, one shorter than the input: {1, 4, 9} gives {3, 5}. An
		/// empty input makes n negative and the allocation throws.
		/// </summary>
		public static double[] Diff( double[] arg_tab_elements )
		{
			int n = arg_tab_elements.Length - 1;
			double[] result = new double[n];
			for ( int i = 1; i <= n; i++ )
			{
				result[i - 1] = arg_tab_elements[i] - arg_tab_elements[i - 1];
			}


			return result;
		}


		public static double[] Scale( double[] arg_tab_elements, double[] arg_tab_multiplicateur )
		{
			return Scale( arg_tab_elements, arg_tab_multiplicateur, true );
		}

		/// <summary>
		/// Multiplies element by element, or divides when arg_mult is false. A divisor within g_EPS
		/// of zero is replaced by 1E-5 in the caller's array itself. The multiplier array must be
		/// at least as long as the elements.
		/// </summary>
		public static double[] Scale( double[] arg_tab_elements, double[] arg_tab_multiplicateur, bool arg_mult )
		{
			int length = arg_tab_elements.Length;
			double[] result = new double[length];

			if ( arg_mult )
			{
				for ( int i = 0; i < length; ++i )
					result[i] = arg_tab_elements[i] * arg_tab_multiplicateur[i];
			}
			else
			{
				for ( int i = 0; i < length; ++i )
				{
					if ( Math.Abs( arg_tab_multiplicateur[i] ) > GUtil.g_EPS )
						result[i] = arg_tab_elements[i] / arg_tab_multiplicateur[i];
					else
					{
						arg_tab_multiplicateur[ i ] = 1E-5;
						result[i] = arg_tab_elements[i] / arg_tab_multiplicateur[i];
					}
				}
			}
			return result;
		}

		public static double[] Scale( double[] arg_tab_elements, double arg_multiplicateur )
		{
			int length = arg_tab_elements.Length;
			double[] result = new double[length];

			for ( int i = 0; i < length; ++i )
				result[i] = arg_tab_elements[i] * arg_multiplicateur;
			return result;
		}

		public static double[,] Scale3x3( double[,] arg_tab_array, double arg_multiplicateur )
		{
			double[,] result = new double[3, 3];
			for ( int i = 0; i < 3; i++ )
			{
				for ( int j = 0; j < 3; j++ )
				{
					result[i, j] = arg_tab_array[i, j] * arg_multiplicateur;
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a new square matrix holding arg_diagVals on its diagonal and zeros elsewhere.
		/// Only the size of arg_matrix is read. arg_diagVals needs at least n values. A non-square
		/// input yields null, which the spline code checks.
		/// </summary>
		public static double[,] Diag( double[,] arg_matrix, double[] arg_diagVals )
		{
			int n = arg_matrix.GetLength( 0 );
			int m = arg_matrix.GetLength( 1 );

			if ( n == m )
			{
				// Create our matrix that we will return on the fly
				double[,] returnMat = new double[n, m];

				// Fill our diagonaled matrix with our diagonal values
				int count = 0;

				for ( int i = 0; i < n; i++ )
				{
					for ( int j = 0; j < m; j++ )
					{
						if ( i == j )
						{
							returnMat[i, j] = arg_diagVals[count];
							count += 1;
						}
						else
						{
							returnMat[i, j] = 0.0;
						}
					}
				}

				// Return that new n x n matrix
				return returnMat;
			}
			else
			{
				Console.WriteLine( "Diag should be used on square matrix only." );
				return null;
			}
		}
	}
}
