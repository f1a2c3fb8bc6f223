namespace ELDEREX
{
	/// <summary>
	/// Abstract class for anyscalar function that maps a double to a double.
	/// </summary>
	public abstract class Function1Dto1DAbstract
	{
		/// <summary>
		/// Call the function for a given x value.
		/// </summary>
		/// <param name="arg_abcissa">x value for the functional call</param>
		/// <returns></returns>
		public abstract double Evaluate(double arg_abcissa);

		/// <summary>
		/// Obtain the minimum x value for which this function is defined (value indicated in constructor or default 0 )
		/// </summary>
		/// <returns></returns>
		public abstract double GetMinX();

		/// <summary>
		/// Obtain the maximum x value for which this function is defined (value indicated in constructor or default 0 )
		/// </summary>
		/// <returns></returns>
		public abstract double GetMaxX();
	}
}
