using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{
	/// <summary>
	/// Class defining a basic 1D gridded data interpolated and fitted class
	/// </summary>
	public class Function1Dto1DGridded : Function1Dto1DAbstract
	{

		/// <summary>
		/// Function evaluation AKA functor
		/// </summary>
		/// <param name="arg_x">abcissa or x value</param>
		/// <returns> ordinate or y value </returns>
		public delegate double EvaluateMethod( double arg_x );

		private double[] tab_abcissas;
		private ELDEREX.FastIndexSearch fastIndexSearch;
		private double[] tab_ordinates;
		private double derivativeMin, derivativeMax;
		
		// evaluation function
		private Function1Dto1DGridded.EvaluateMethod handlerEvaluateMethod;
		
		private Interpolate interpolateType;
		private Extrapolate extrapolateType;
		private Output outputType;
		
		private int len;
		private List<double> lX;
		
		/// <summary>
		/// Name of the function
		/// </summary>
		public string Name
		{
			get;
			set;
		}
		
		/// <summary>
		/// Description of the function
		/// </summary>
		public string Description
		{
			get;
			set;
		}
		
		/// <summary>
		/// Defines interpolation type.(Ceiling,Floor,Linear,Discrete,Log,CubicSpline)
		/// Cubic spline is still in experimental.
		/// </summary>
		public Interpolate InterpolateType
		{
			get
			{
				return this.interpolateType;
			}
			set
			{
				this.interpolateType = value;
				// Each setter reruns Update, so the end slopes and the handler always match the
				// current three settings.
				this.Update();
			}
		}
		
		
		/// <summary>
		/// Defines exterpolate type.(Max,Min,Both,Neither)
		/// </summary>
		public Extrapolate ExtrapolateType
		{
			get
			{
				return this.extrapolateType;
			}
			set
			{
				this.extrapolateType = value;
				this.Update();
			}
		}
		
		/// <summary>
		/// Defines desired output type.(Infinite, Angle)
		/// </summary>
		public Output OutputType
		{
			get
			{
				return this.outputType;
			}
			set
			{
				this.outputType = value;
				this.Update();
			}
		}
		
		/// <summary>
		/// Ctor with many arguments
		/// </summary>
		/// <param name="arg_tab_x">Array of x variable</param>
		/// <param name="arg_tab_y">Array of y values f(x)</param>
		/// <param name="arg_interpolate">interpolation type</param>
		/// <param name="arg_extrapolate">exterpolation type</param>
		/// <param name="arg_output">output type</param>
		/// <returns>A functor object, taking a x value and outputing a y value.</returns>
		public Function1Dto1DGridded( IList<double> arg_tab_x, IList<double> arg_tab_y, 
		                             Interpolate arg_interpolate,
		                             Extrapolate arg_extrapolate,
		                             Output arg_output )
		{
			// Set before Update, which reads all three to choose the end slopes and the handler.
			extrapolateType = arg_extrapolate;
			interpolateType = arg_interpolate;
			outputType = arg_output;
			if ( arg_tab_x.Count == arg_tab_y.Count) 
			{
				tab_abcissas = arg_tab_x.ToArray();
				tab_ordinates = arg_tab_y.ToArray();
				
				
				// Built from the copied array, so later changes to the caller's list do not reach
				// the search; abscissas must be ascending.
				this.fastIndexSearch = new FastIndexSearch(
					this.tab_abcissas
				);
				this.Update();
			}
			else
			{
				throw new IndexOutOfRangeException("Tableaux avec différentes tailles" +
				                                   " abcisses[0] = " + arg_tab_x +
				                                   " taille=" + arg_tab_x.Count.ToString() +
				                                   " ordonnees[0] =" + arg_tab_y[0] +
				                                   " taille=" + arg_tab_y.Count.ToString()
				                                  );
			}
		}
		
		/// <summary>
		/// Ctor with some arguments
		/// </summary>
		/// <param name="arg_tab_x"> Array of x abcissas</param>
		/// <param name="arg_tab_y"> Array of y values f(x) </param>
		public Function1Dto1DGridded( IList<double> arg_tab_x, IList<double> arg_tab_y )
			:this( arg_tab_x, arg_tab_y, Interpolate.Linear, Extrapolate.Neither, Output.Infinite )
		{
			
		}
		
		/// <summary>
		/// Ctor for a simple constant real
		/// </summary>
		/// <param name="arg_ordinate">The constant value of the function</param>
		public Function1Dto1DGridded(double arg_ordinate)
		{
			// A single abscissa left at 0, so GetMinX and GetMaxX both return 0; the three type
			// fields keep their enum defaults.
			this.tab_abcissas = new double[1];
			this.tab_ordinates = new double[ 1 ] { arg_ordinate };
			this.fastIndexSearch = new FastIndexSearch(
				this.tab_abcissas
			);
			this.Update();

		}

		/// <summary>
		/// Obtain the minimum x value for which this function is defined (value indicated in constructor or default 0 )
		/// </summary>
		/// <returns></returns>
		public override double GetMinX()
		{
			return this.tab_abcissas[0];
		}

		/// <summary>
		/// Obtain the maximum x value for which this function is defined (value indicated in constructor or default 0 )
		/// </summary>
		/// <returns></returns>
		public override double GetMaxX()
		{
			return this.tab_abcissas[this.tab_abcissas.Length-1];
		}

		/// <summary>
		/// Call the function for a given x value
		/// </summary>
		/// <param name="arg_abscissa">x argument</param>
		/// <returns></returns>
		public override double Evaluate(double arg_abscissa)
		{
			return this.handlerEvaluateMethod(arg_abscissa);
		}
		
		/// <summary>
		/// Overall description
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return "Classe utilisée pour contenir différente fonction d'interpolation de données tabulées";
		}
		
		/// <summary>
		/// Updates the functional method, and functions as per argument settings(type, extratype,outputtyoe)
		/// </summary>
		private void Update()
		{
			// Slopes come first because the extrapolation type zeroes them, and the linear and
			// angle handlers read them.
			CalculateDerivatives(); // necessary for some interpolation types
			
			switch (this.interpolateType)
			{
				case Interpolate.Ceiling:
					handlerEvaluateMethod = EvaluateCeilingFast;
					break;
				case Interpolate.Floor:
					handlerEvaluateMethod = EvaluateFloorFast;
					break;
				case Interpolate.Discrete:
					handlerEvaluateMethod = EvaluateDiscreteFast;
					break;
				case Interpolate.Linear:
					handlerEvaluateMethod = EvaluateLinearFast;
					// Output only changes Linear; every other interpolation ignores it.
					if ( outputType == Output.Angle )
						handlerEvaluateMethod = EvaluateAngle;
					break;
				case Interpolate.Log:
					// Only Both switches Log to the variant without bound checks; Min and Max
					// behave like Neither for Log.
					if ( this.extrapolateType == Extrapolate.Both)
						handlerEvaluateMethod = EvaluateLogFastExtrapolate;
					else
						handlerEvaluateMethod = EvaluateLogFast;
					break;
				case Interpolate.CubicSpline:
					handlerEvaluateMethod = EvaluateCubicSpline;
					break;
				default:
					handlerEvaluateMethod = EvaluateLinearFast;
					break;
			}
		}
		
		/// <summary>
		/// Public functor ( evaluation method ) using linear interpolation supporting a minimum of 2 values
		/// </summary>
		/// <param name="arg_abcissa">abscissa parameter</param>
		/// <returns></returns>
		public double EvaluateLinearFast(double arg_abcissa)
		{
			// specific treatment for tables with only 1 value
			if ( this.tab_abcissas.Length == 1 )
			{
				// Return the 1 value of the table
				return this.tab_ordinates[ 0 ];
			}
			
			// simple treatment when abscissa is outside of the bounds
			if ( arg_abcissa < this.tab_abcissas[ 0 ] )
			{
				// Continues the first segment's slope; Neither or Max zero it, so the result stays
				// at the first ordinate. Example: x 0,1 and y 0,2 under Both give -2 at x = -1.
				return this.tab_ordinates[0] + derivativeMin *(arg_abcissa - this.tab_abcissas[0] );
			}
			
			// simple treatment when abscissa is outside of the bounds
			if ( arg_abcissa >= this.tab_abcissas[ this.tab_abcissas.Length -1 ] )
			{
				return this.tab_ordinates[ this.tab_ordinates.Length-1 ] + derivativeMax *(arg_abcissa - this.tab_abcissas[ this.tab_abcissas.Length -1 ] );
			}
			
			double result;
			
			// General treatment when the value is between the bounds
			// Obtain the index corresponding to the abscissa in the table, and the index+1 making the interval
			// between the index and index+1 containing the abscissa
			// lithe index is actually the one located before the x ( arg abscissa)
			int index = fastIndexSearch.GetIndex(arg_abcissa);
			if ( index + 1 > tab_abcissas.Length - 1)
			{
				string info = "Erreur dans le calcul de l'index dans Function 1Dto1DGridded "
				+ " index de " + index + " pour un tableau de " + tab_abcissas.Length + " valeurs \n";
				info += " Abcisses =";
				foreach ( double val in tab_abcissas )
					info += val + ", ";
				info += "\nOrdonnées=";
				foreach ( double val in tab_ordinates )
					info += val + ", ";
				throw new Exception( info );
			}
			// Duplicate abscissas return the left ordinate instead of dividing by zero. Otherwise
			// x 0,2 and y 10,20 give 12.5 at x = 0.5.
			if ( Math.Abs(tab_abcissas[index+1] - tab_abcissas[index]) < GUtil.g_EPS )
			{
				result = tab_ordinates[index];
			}
			else
				result = tab_ordinates[index] + (tab_ordinates[index+1]-tab_ordinates[index])
					* (arg_abcissa - tab_abcissas[index]) / (tab_abcissas[index+1] - tab_abcissas[index]);
			
			return result;
		}
		
		
		/// <summary>
		/// Evaluation of function outputing a radian angle, using linear interpolation
		/// </summary>
		/// <param name="arg_abcissa">abscissa parameter</param>
		/// <returns></returns>
		public double EvaluateAngle(double arg_abcissa)
		{
			// Result
			double result = Double.NaN;
			
			// A one-entry table takes this branch; its slope is always 0, so the result is the
			// single ordinate.
			if ( arg_abcissa < this.tab_abcissas[ 0 ] || this.tab_abcissas.Length == 1)
			{
				result = this.tab_ordinates[ 0 ] + derivativeMin * ( arg_abcissa - this.tab_abcissas[ 0 ] );
			}
			else
			{
				if ( arg_abcissa >= this.tab_abcissas[ this.tab_abcissas.Length - 1 ] )
				{
					return this.tab_ordinates[ this.tab_ordinates.Length - 1 ] + derivativeMax * ( arg_abcissa - this.tab_abcissas[ this.tab_abcissas.Length - 1 ] );
				}
				// Obtain the index corresponding to the abscissa in the table, and the index+1 making the interval
				// between the index and index+1 containing the abscissa
				int index = fastIndexSearch.GetIndex(arg_abcissa);
				if ( Math.Abs(this.tab_abcissas[index + 1] - this.tab_abcissas[index]) < GUtil.g_EPS )
				{
					result = this.tab_ordinates[index];
				}
				else
					result = this.tab_ordinates[ index ]
						+ GUtil.ShortAngleDifference( this.tab_ordinates[ index + 1 ], this.tab_ordinates[ index ] )
						* (arg_abcissa - this.tab_abcissas[ index ]) / (this.tab_abcissas[ index + 1 ] - this.tab_abcissas[ index ]);
			}
			// return result modulo 2PI
			return result % GUtil.g_PI2;
		}
		
		
		
		/// <summary>
		/// Evaluation of function using discrete interpolation
		/// </summary>
		/// <param name="arg_abcissa">abscissa parameter</param>
		/// <returns></returns>
		public double EvaluateDiscreteFast( double arg_abcissa )
		{
			// Ceiling, Floor and Discrete clamp to the end ordinates whatever the extrapolation
			// type.
			if ( arg_abcissa < tab_abcissas[ 0 ] )
			{
				return tab_ordinates[ 0 ];
			}
			
			// simple treatment when the current arg_abcissa is higher than the last abcissa
			if ( arg_abcissa >= tab_abcissas[ tab_abcissas.Length - 1 ] )
			{
				return tab_ordinates[ tab_ordinates.Length - 1 ];
			}
			
			double result = tab_ordinates[0];
			
			// Retrieve index matching the left bound of the interval, containing arg_abcissa
			int index = fastIndexSearch.GetIndex( arg_abcissa );
			
			// there are at least 2 values in the table
			if ( tab_abcissas.Length > 1 )
			{
				// A ratio of exactly 0.5 picks the left ordinate: abscissas 0,2,4 at x = 1 return
				// the first value.
				double ratio;
				if ( Math.Abs(tab_abcissas[index+1]-tab_abcissas[index]) < GUtil.g_EPS )
					ratio = 0;
				else
					ratio = (arg_abcissa - tab_abcissas[ index ]) / (tab_abcissas[ index + 1 ] - tab_abcissas[ index ]);
				// choose nearest abscissa in the interval
				if ( ratio <= 0.5 )
					result = tab_ordinates[ index ];
				else
					result = tab_ordinates[ index + 1 ];
			}

			return result;
		}
		
		/// <summary>
		/// Evaluation of function using Ceiling interpolation
		/// </summary>
		/// <param name="arg_abcissa"> abscissa parameter</param>
		/// <returns></returns>
		public double EvaluateCeilingFast( double arg_abcissa )
		{
			// simple treatment when the current arg_abcissa is lower than the first abcissa
			if ( arg_abcissa < tab_abcissas[ 0 ] )
			{
				return tab_ordinates[ 0 ];
			}

			// simple treatment when the current arg_abcissa is higher than the last abcissa
			if ( arg_abcissa >= tab_abcissas[ tab_abcissas.Length - 1 ] )
			{
				return tab_ordinates[ tab_ordinates.Length - 1 ];
			}
			
			// Retrieve index matching the left bound of the interval, containing arg_abcissa
			int index = fastIndexSearch.GetIndex( arg_abcissa );

			// Return the right end ie ceiling
			return tab_ordinates[ index + 1 ];
		}
		
		/// <summary>
		/// Evaluation of function using Floor interpolation
		/// </summary>
		/// <param name="arg_abcissa">abscissa parameter</param>
		/// <returns></returns>
		public double EvaluateFloorFast( double arg_abcissa )
		{
			// simple treatment when the current arg_abcissa is lower than the first abcissa
			if ( arg_abcissa < tab_abcissas[ 0 ] )
			{
				return tab_ordinates[ 0 ];
			}
			
			// simple treatment when the current arg_abcissa is higher than the last abcissa
			if ( arg_abcissa >= tab_abcissas[ tab_abcissas.Length - 1 ] )
			{
				return tab_ordinates[ tab_ordinates.Length - 1 ];
			}
			
			// Retrieve index matching the left bound of the interval, containing arg_abcissa
			int index = fastIndexSearch.GetIndex( arg_abcissa );

			return tab_ordinates[ index ];
		}
		
		
		/// <summary>
		/// Logarithmic interpolation on both axis is truncated as soon as arg_abcissa is OOB
		/// In this case the first or last abcissa is returned
		/// </summary>
		/// <param name="arg_abcissa">abscissa parameter</param>
		/// <returns></returns>
		public double EvaluateLogFast( double arg_abcissa )
		{
			// simple treatment when the current arg_abcissa is lower than the first abcissa
			if ( arg_abcissa < tab_abcissas[ 0 ] )
			{
				// Clamped regardless of extrapolation; only the variant Update picks for Both
				// extends the curve.
				return tab_ordinates[0];
			}

			// simple treatment when the current arg_abcissa is higher than the last abcissa
			if ( arg_abcissa >= tab_abcissas[ tab_abcissas.Length - 1 ] )
			{
				return tab_ordinates[ tab_ordinates.Length - 1 ];
			}

			// Retrieve index matching the left bound of the interval, containing arg_abcissa
			// arg_ abcissa is between abcissas[index] and abcissas[index+1]
			int index = fastIndexSearch.GetIndex( arg_abcissa );
			
			// Least squares method
			// intermediate variable is between 0.0 and 1.0
			// if abcissas [ index ] == abcissas[index+1] no data interpolation possible
			double ratio;
			if ( Math.Abs( tab_abcissas[ index + 1 ] - tab_abcissas[ index ] ) < GUtil.g_EPS )
				
				ratio = 0.0;
			else
				ratio = ( arg_abcissa - tab_abcissas[ index ] ) / ( tab_abcissas[ index + 1 ] - tab_abcissas[ index ] );
			
			// Geometric interpolation y0^(1-r) * y1^r: y 10 and 1000 at r 0.5 give 100. Ordinates
			// must be positive; Math.Pow of a negative base with a fractional exponent is NaN.
			return Math.Pow( tab_ordinates[ index ], 1.0 - ratio ) * Math.Pow( tab_ordinates[ index + 1 ], ratio );
		}
		
		
		/// <summary>
		/// Logarithmic theoretical interpolation on both axis
		/// </summary>
		/// <param name="arg_abcissa">abscissa parameter</param>
		/// <returns></returns>
		public double EvaluateLogFastExtrapolate(double arg_abcissa)
		{
			// Retrieve index matching the left bound of the interval, containing arg_abcissa
			// arg_ abcissa is between abcissas[index] and abcissas[index+1]
			int index = fastIndexSearch.GetIndex( arg_abcissa );
			// Outside the table the ratio falls below 0 or above 1, so the geometric trend
			// continues; large ratios can overflow to infinity.
			double ratio;
			
			// In this case the computation can produce an overflow double.Infinity
			// preferrable to have a crash rather than computing negative numbers
			
			// if abcissas [ index ] == abcissas[index+1] no data interpolation possible
			if ( Math.Abs( tab_abcissas[ index + 1 ] - tab_abcissas[ index ] ) < GUtil.g_EPS )
				ratio = 0.0;
			else
				ratio = ( arg_abcissa - tab_abcissas[ index ] ) / ( tab_abcissas[ index + 1 ] - tab_abcissas[ index ] );
			
			// Least squares method
			return Math.Pow( tab_ordinates[ index ], 1.0 - ratio ) * Math.Pow( tab_ordinates[ index + 1 ], ratio );
		}
		
		/// <summary>
		/// Cubic Splines interpolation ( Under test and ongoing improvement - Not recommended for active loading of the values)
		/// </summary>
		/// <param name="arg_x"></param>
		/// <returns></returns>
		public double EvaluateCubicSpline( double arg_x )
		{
			// All spline coefficients are rebuilt on every call; nothing is cached between
			// evaluations.
			lX = new List<double>();
			
			// Cubic splines require at least 4 tabulated values - so the following conditional is mandatory
			if ( tab_abcissas.Length == tab_ordinates.Length && tab_ordinates.Length > 3 )
			{
				lX = tab_abcissas.ToList();
				this.len = tab_abcissas.Length;
			}
			else
				return Double.NaN;

			int n = len - 1;

			double[] tab_Diff_abcissas = GUtil.Diff( tab_abcissas );

			// Slopes per interval. Scale with false writes 1E-5 over any width under 1E-12 in
			// tab_Diff_abcissas, so the matrix and coefficients below see that width, not 0.
			double[] tab_scale = GUtil.Scale( GUtil.Diff( tab_ordinates ), tab_Diff_abcissas, false );

			double[] tab_scaleBy3 = Enumerable.Repeat( 3.0, tab_scale.Length ).ToArray();

			// Right-hand side 3*(s[i] - s[i-1]) for the n - 1 interior nodes.
			double[] y_intermediate = GUtil.Diff( GUtil.Scale( tab_scale, tab_scaleBy3 ) );

			double[] tab_ordinates_copy = tab_ordinates;

			// Tridiagonal system for the interior coefficients: diagonal 2*(h[i-1] + h[i]),
			// off-diagonals h[i]. coef[0] and coef[n] stay 0, the natural end condition.
			double[,] res = new double[n - 1, n - 1];
			double[] diag = new double[n - 1];
			for ( int i = 1; i < n; i++ )
			{
				diag[i - 1] = 2 * ( tab_Diff_abcissas[i - 1] + tab_Diff_abcissas[i] );
				
			}

			res = GUtil.Diag( res, diag );
			if ( res != null )
			{
				for ( int i = 0; i < n - 2; i++ )
				{
					res[i, i + 1] = tab_Diff_abcissas[i + 1];
					res[i + 1, i] = tab_Diff_abcissas[i + 1];
				}

				double[] coef = Enumerable.Repeat( 0.0, n + 1 ).ToArray();

				Tridiagonal sv = new Tridiagonal();
				double[] spline_mat_c = sv.Solve( res, y_intermediate );

				for ( int i = 1; i < n; i++ )
				{
					coef[i] = spline_mat_c[i - 1];
				}

				// Calculation of the cubic spline
				// Get coefficients for piecewise polynomials of x (linear, square and cube powers)

				double[] linCoeffs = new double[n];
				double[] cubCoeffs = new double[n];


				// Solve piecewise spline estimation for "a" constants and "b" constants of the cubes.
				for ( int i = 0; i < n; i++ )
				{
					// Per-interval b = s - h*(c[i+1] + 2c[i])/3 and d = (c[i+1] - c[i])/(3h); the
					// constant term is the left ordinate.
					linCoeffs[i] = tab_scale[i] - tab_Diff_abcissas[i] * ( coef[i + 1] + 2 * coef[i] ) / 3;
					cubCoeffs[i] = ( coef[i + 1] - coef[i] ) / ( 3 * tab_Diff_abcissas[i] );
				}

				double x;
				try
				{
					// Retrieve index of the bound with respect to arg_x
					x = tab_abcissas.First( m => m >= arg_x );
				}
				catch
				{
					return Double.NaN;
				}

				// IndexOf returns the first match, so a repeated abscissa maps to its first
				// position.
				int index = lX.IndexOf( x );

				// If index is not available, return NaN
				if ( index == -1)
					return (double.NaN);

				// Determine if the index matches the arg_x. This dramatically improves performance issues when arg_x is in tab_abcissas
				bool x_coincide = Math.Abs( arg_x - tab_abcissas[index] ) < GUtil.g_EPS; 

				if ( index == len - 1 && x_coincide )
				{
					// Return tab_ordinates directly
					return tab_ordinates[len-1];
				}

				// Also reached for any x at or below the first abscissa, so the spline is flat at
				// the first ordinate there.
				if ( index == 0 )
				{
					// Return tab_ordinates directly
					return tab_ordinates[0];
				}

				index = lX.IndexOf( x ) - 1;
				x = arg_x - tab_abcissas[index];
				// Horner form of a + b*t + c*t^2 + d*t^3, with t measured from the left end of the
				// interval holding arg_x.
				return ( tab_ordinates_copy[index] + x * ( linCoeffs[index] + x * ( coef[index] + x * cubCoeffs[index] ) ) );
			}
			return Double.NaN;
		}
		
		private void CalculateDerivatives()
		{
			this.derivativeMin = 0.0;
			this.derivativeMax = 0.0;
			
			// Computing derivative values.
			if ( this.tab_abcissas != null && this.tab_abcissas.Length >= 2 && this.tab_ordinates.Length >= 2)
			{
				// End slopes come from the first and last segments and stay 0 when that segment is
				// narrower than 1E-12.
				double deltaX = this.tab_abcissas[ 1 ] - this.tab_abcissas[ 0 ];
				double deltaY = this.tab_ordinates[ 1 ] - this.tab_ordinates[ 0 ];
				if ( Math.Abs( deltaX ) > GUtil.g_EPS )
					this.derivativeMin = deltaY / deltaX;
				deltaX = this.tab_abcissas[ this.tab_abcissas.Length - 1 ] - this.tab_abcissas[ this.tab_abcissas.Length - 2 ];
				deltaY = this.tab_ordinates[ this.tab_abcissas.Length - 1 ] - this.tab_ordinates[ this.tab_abcissas.Length - 2 ];
				if ( Math.Abs( deltaX ) > GUtil.g_EPS )
					this.derivativeMax = deltaY / deltaX;
			}
			
			// if the min or max abscissa are OOB then the method is constant
			if ( extrapolateType == Extrapolate.Neither )
			{
				this.derivativeMin = 0.0;
				this.derivativeMax = 0.0;
			}
			// Max keeps only the upper slope, Min only the lower; Both keeps both.
			if ( extrapolateType == Extrapolate.Max )
				this.derivativeMin = 0;
			if ( extrapolateType == Extrapolate.Min )
				this.derivativeMax = 0;
		}
	}
}
