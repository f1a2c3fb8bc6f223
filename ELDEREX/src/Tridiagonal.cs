namespace ELDEREX
{
	/// <summary>
	/// Solves A x = b for a tridiagonal matrix A (Thomas algorithm); only the three diagonals of A
	/// are read.
	/// </summary>
	public class Tridiagonal
	{
		public double[] Solve( double[,] A, double[] b )
		{
			int n = b.Length;
			double[] c = new double[n];
			double[] x = new double[n];
			for ( int i = 0; i < n; i++ )
			{
				double lower = i > 0 ? A[i, i - 1] : 0;
				double pivot = A[i, i] - ( i > 0 ? lower * c[i - 1] : 0 );
				c[i] = i < n - 1 ? A[i, i + 1] / pivot : 0;
				x[i] = ( b[i] - ( i > 0 ? lower * x[i - 1] : 0 ) ) / pivot;
			}
			for ( int i = n - 2; i >= 0; i-- )
			{
				x[i] -= c[i] * x[i + 1];
			}
			return x;
		}
	}
}
