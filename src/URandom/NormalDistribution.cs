using UnityEngine;
using System;
// Global namespace
using URandom;

namespace URandom
{
	/// <summary>
	/// Normal distribution factory.
	/// </summary>
	/// <remarks>
	/// Modelado a partir [wikipedia](http://en.wikipedia.org/wiki/Normal_distribution#Generating_values_from_normal_distribution)
	/// </remarks>
	public static class NormalDistribution
	{
		/// <summary>
		/// StdNormalCDFs the specified u.
		/// </summary>
		/// <returns>Returns the standar normal cumulative function</returns>
		/// <param name="u">The alpha.</param>
		/// <remarks>
		/// From [Erf.cs](http://stackoverflow.com/questions/241708/how-can-i-compute-the-inverse-error-function-in-python#26164205)
		/// </remarks>
		public static double StdNormalCDF(double u)
		{
    		double up;
    		const double sqrt2 = 1.4142135623730951;
    		double z, y;


    		// convert to standard normal variable
    		// z = (x - mean) / sigma;/
    		double[] P = new double[] { 1.161110663653770E-002, 3.951404679838207E-001, 2.846603853776254E+001,1.887426188426510E+002, 3.209377589138469E+003 };
			double[] Q = new double[] { 0.1767766952966369, 8.344316438579620, 1.725514762600375E+002, 1.813893686502485E+003, 8.044716608901563E+003 };
			double[] P1 = new double[] { 2.15311535474403846E-8, 0.5641884969886701,8.88314979438837594, 66.1191906371416295, 298.635138197400131,881.95222124176909, 1712.04761263407058, 2051.07837782607147, 1230.33935479799725 };
			double[] Q1 = new double[] { 1d,15.7449261107098347, 117.693950891312499, 537.181101862009858, 1621.38957456669019,3290.79923573345962, 4362.61909014324716, 3439.36767414372163, 1230.33935480374942 };

			double[] P2 = new double[] { 0.0163153871373020978, 0.305326634961232344, 0.360344899949804439, 0.125781726111229246, 0.0160837851487422766, 6.58749161529837803e-4 };
			double[] Q2 = new double[] {1d, 2.56852019228982242, 1.87295284992346047, 5.27905102951428412e-1,6.05183413124413191e-2, 2.33520497626869185e-3 };
    		
    		// NaN input yields NaN instead of running through the rational approximations.
    		if (double.IsNaN(u)) {
        		return double.NaN;
    		}
			
			y = System.Math.Abs(u);
			// Three ranges: a rational approximation near zero (|u| up to 0.46875 times sqrt 2,
			// about 0.663), a mid range up to 4, and an asymptotic tail beyond that.
			if (y <= 0.46875*sqrt2) {
				z = y*y;
				y = u*((((P[0] * z + P[1]) * z + P[2]) * z + P[3]) * z + P[4]) / ((((Q[0] * z + Q[1]) * z + Q[2]) * z + Q[3]) * z + Q[4]);
				return 0.5 + y;
			}
			
			// Holds half of exp(-u²/2); both tail branches scale their result by it.
			z = System.Math.Exp(-u * u / 2) / 2.0;
			if (y <= 4.0) {
				y = y / sqrt2;
				y = ((((((((P1[0] * y + P1[1]) * y + P1[2]) * y + P1[3]) * y + P1[4]) * y + P1[5]) * y + P1[6]) * y + P1[7]) * y + P1[8]) / ((((((((Q1[0] * y + Q1[1]) * y + Q1[2]) * y + Q1[3]) * y + Q1[4]) * y + Q1[5]) * y + Q1[6]) * y + Q1[7]) * y + Q1[8]);
				y = z * y;
			} else {
				z = z * sqrt2 / y;
				y = 2.0 / (y * y);
				y = y * (((((P2[0] * y + P2[1]) * y + P2[2]) * y + P2[3]) * y + P2[4]) * y + P2[5]) / (((((Q2[0] * y + Q2[1]) * y + Q2[2]) * y + Q2[3]) * y + Q2[4]) * y + Q2[5]);
				y = z * (0.56418958354775628695 - y);
			}
			// The branches compute the upper tail of |u|, so a negative u takes it directly and a
			// positive u takes its complement.
			return u < 0? y : 1 -y;
		}

		/// <summary>
		/// StdNormalINVs the specified p.
		/// </summary>
		/// <returns>Returns the inverse of the standar normal cumulative function</returns>
		/// <param name="p">P.</param>
		/// <remarks>
		/// Inverse error function
		/// From [Erf.cs](http://stackoverflow.com/questions/241708/how-can-i-compute-the-inverse-error-function-in-python#26164205)
		/// Effect of parameter p: from 0 to 0.5: left tail, from 0.5 to 1: right tail
		/// </remarks>
		public static double StdNormalINV(double p) {
    		double up;
    		double ndtri_x, y, z;
    		double[] ndtri_a = { -3.969683028665376E+001, 2.209460984245205E+002,-2.759285104469687E+002, 1.383577518672690E+002, -3.066479806614716E+001,2.506628277459239E+000 };
    		double[] ndtri_b = { -5.447609879822406E+001, 1.615858368580409E+002,-1.556989798598866E+002, 6.680131188771972E+001, -1.328068155288572E+001 };
    		double[] ndtri_c = { -7.784894002430293E-003, -3.223964580411365E-001,-2.400758277161838E+000, -2.549732539343734E+000, 4.374664141464968E+000,2.938163982698783E+000 };
    		double[] ndtri_d = { 7.784695709041462E-003, 3.224671290700398E-001,2.445134137142996E+000, 3.754408661907416E+000 };
    		
    		// Outside [0,1] there is no inverse; the endpoints map to infinities before the
    		// logarithm would be taken.
    		if (double.IsNaN(p) || p > 1f || p < 0f) {
        		return double.NaN;
    		}
			
			if (p ==0) {
				return double.NegativeInfinity;
			}
			
			if  (p == 1) {
				return double.PositiveInfinity;
			}
			
			// Works on the smaller tail, min(p, 1-p), so one central and one tail approximation
			// cover the whole range.
			y = p < 1 - p? p : 1 - p;
			if (y > 0.02425) {
				z = y -0.5;
				ndtri_x = z * z;
				z = z * (((((ndtri_a[0] * ndtri_x + ndtri_a[1]) * ndtri_x + ndtri_a[2]) * ndtri_x + ndtri_a[3]) * ndtri_x + ndtri_a[4]) * ndtri_x + ndtri_a[5]) / (((((ndtri_b[0] * ndtri_x + ndtri_b[1]) * ndtri_x + ndtri_b[2]) * ndtri_x + ndtri_b[3]) * ndtri_x + ndtri_b[4]) * ndtri_x + 1);
			} else {
				ndtri_x = System.Math.Sqrt(-2 * System.Math.Log(y));
				z = (((((ndtri_c[0] * ndtri_x + ndtri_c[1]) * ndtri_x + ndtri_c[2]) * ndtri_x + ndtri_c[3]) * ndtri_x + ndtri_c[4]) * ndtri_x + ndtri_c[5]) / ((((ndtri_d[0] * ndtri_x + ndtri_d[1]) * ndtri_x + ndtri_d[2]) * ndtri_x + ndtri_d[3]) * ndtri_x + 1);
			}
			// One refinement step using the CDF: the error is scaled by 1/density (2.5066… is
			// sqrt(2π)) to sharpen the estimate.
			ndtri_x = StdNormalCDF(z) - y;
			ndtri_x = ndtri_x * 2.506628274631 * System.Math.Exp(z * z / 2);
			z = z - ndtri_x / (1 + z * ndtri_x / 2);
			return p>0.5? -z :z;
		}

		/// <summary>
		/// Normalize the specified rn.
		/// </summary>
		/// <returns>rn normalization</returns>
		/// <param name="rn">Rn - Uniform random value on interval [0..1].</param>
		/// <param name="temperature">Temperature - the spread parameter of normal distribution.</param>
		public static double Normalize (double rn, float temperature)
		{
			// Maps a uniform value to a normal value, divides by temperature, then squashes it
			// through a logistic back into (0,1). rn 0.5 gives 0 and so 0.5; larger temperature
			// pulls results toward 0.5. A temperature of zero divides by zero.
			double normalVal = StdNormalINV(rn);
			normalVal = normalVal / temperature;
			normalVal = 1 / (1 + System.Math.Exp(-normalVal));
			return normalVal;
		}		
	}

	/// <remarks>
	/// Original code (C++) found in: Press, W. H., Flannery, B. P., Teukolsky, S. A., & Vetterling, W. T. (1986). Numerical recipes. Cambridge University Press.
	/// Java code coming from: http://partners.adobe.com/public/developer/en/indesign/sdk/Gamma.java
	/// </remarks>
	public static class SpecialFunctions
	{
		#region Gamma function

		private static double[] cof = new double[]{ 76.18009172947146,    -86.50532032941678,
	                                                24.01409824083091,     -1.231739572450155,
	                                                1.208650973866179e-3, -5.395239384953e-6 };

		/// <summary>
		/// Gammas the specified x.
		/// </summary>
		/// <returns>gamma function</returns>
		/// <param name="xx">Xx.</param>
		public static double gammln(double xx)
		{
		    double x, tmp, ser;
		    int j;

		    x = xx;
		    tmp = x + 5.5;
		    tmp -= (x + 0.5) * System.Math.Log(tmp);

		    ser = 1.000000000190015;
		    for (j = 0; j <= 5; j++) {
		        ser += cof[j] / ++x;
		    }

		    return -tmp + System.Math.Log(2.5066282746310007 * ser / xx);
		}    		
		#endregion

		#region POINT SCALE

		public static float ScaleFloatToRange(float x, float newMin, float newMax, float oldMin, float oldMax)
		{
	       // Subtracts oldMin from x, scales by the ratio of range widths and adds newMin;
	       // e.g. x 5 from 0..10 to 0..100 gives 50.
	       return (((x - oldMin) / ((oldMax-oldMin)/(newMax-newMin)))+newMin);
		}
		#endregion
	}
}
