/*
 * Statistical helpers come in two forms: double methods, and generic T methods that run the same
 * formulas through OperationInfo function sets. The normal, chi-square, t and F distributions each
 * have a tail probability (…Dist) and, except for chi-square in generic form, an inverse (…Inv).
 * The inverses use series, cube-root normal approximations or 500-step bisection over the matching
 * Dist. FTest, TTest, PairedTTest and CorrelationTTest compute a statistic and its degrees of
 * freedom and pass them to FDist or TDist. Other helpers round axis ranges to 1-2-5 steps, label
 * p-values with stars and compute the probability of a 2×2 table.
 */
using System;
using System.ComponentModel;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis
{
	/// <summary>
	/// The statistic.
	/// </summary>
	public static class Statistics
	{
		/// <summary>
		/// These two methods hide object's static Equals and ReferenceEquals from editor completion
		/// on this static class and simply forward to them.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB)
		{
			return object.Equals(objA, objB);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB)
		{
			return object.ReferenceEquals(objA, objB);
		}
		/// <summary>
		/// Values above 0.5 are folded to 1 - p, so both tails count; for example, 0.97 becomes
		/// 0.03 and yields "**". Invalid input yields an empty string.
		/// </summary>
		public static string TestResultLevel<T>(T pValue)
		{
			if (!OperationInfo.IsValid(pValue))
				return "";
			if (OperationInfo.Invoke.LessThan(OperationInfo.ConstReal<T>(0.5D), pValue))
				pValue = OperationInfo.Invoke.Subtract(OperationInfo.One<T>(), pValue);
			if (OperationInfo.Invoke.LessThan(pValue, OperationInfo.ConstReal<T>(0.001D)))
				return "****";
			else if (OperationInfo.Invoke.LessThan(pValue, OperationInfo.ConstReal<T>(0.01D)))
				return "***";
			else if (OperationInfo.Invoke.LessThan(pValue, OperationInfo.ConstReal<T>(0.05D)))
				return "**";
			else if (OperationInfo.Invoke.LessThan(pValue, OperationInfo.ConstReal<T>(0.1D)))
				return "*";
			else
				return "";
		}


		/// <summary>
		/// Keeps only the leading 1-2-5 band. For 340 the digit is 100, 3.4 falls to 2, and the
		/// result is 200.
		/// </summary>
		public static double Floor125(this double value)
		{
			double digit = Math.Pow(10, Math.Floor(Math.Log10(value)));
			value /= digit;
			value = digit * (value >= 5 ? 5 : value >= 2 ? 2 : 1);
			return value;
		}

		/// <summary>
		/// Rounds up to the next 1-2-5 step: 340 gives 3.4, which is above 2, so the result is 500.
		/// Exact 2 and 5 bands stay as they are, while an exact 1 band becomes 2.
		/// </summary>
		public static double Ceiling125(this double value)
		{
			double digit = Math.Pow(10, Math.Floor(Math.Log10(value)));
			value /= digit;
			value = digit * (value > 5 ? 10 : value > 2 ? 5 : 2);
			return value;
		}

		/// <summary>
		/// Picks a 1-2-5 step near (max - min)/division and widens both bounds outward to multiples
		/// of it. For example, 3 and 47 with 4 divisions give 44/4 = 11, step 10, and bounds 0 and
		/// 50. It returns NaN for non-finite or equal bounds or division ≤ 0, and swaps reversed
		/// bounds first.
		/// </summary>
		public static double IntervalSpan125(ref double min, ref double max, int division = 4)
		{
			if (double.IsNaN(min)
				|| double.IsNaN(max)
				|| double.IsInfinity(min)
				|| double.IsInfinity(max)
				|| division <= 0
				|| Math.Abs(max - min) <= 0)
				return double.NaN;
			if (max < min) TypeInference.Swap(ref max, ref min);
			double 倍数 = Floor125((max - min) / division);
			min = min / 倍数;
			max = max / 倍数;
			min = Math.Floor(min) * 倍数;
			max = Math.Ceiling(max) * 倍数;
			return 倍数;
		}

		/// <summary>
		/// Standard normal density, exp(-X²/2)/√(2π).
		/// </summary>
		public static double NormDensity(double X)
		{
			double p = Math.Exp(-X * X / 2.0) / Math.Sqrt(2 * Math.PI);
			return p;
		}

		/// <summary>
		/// returns x value by its probability
		/// </summary>
		/// <param name="P">probability</param>
		/// <returns>x</returns>
		public static double NormSInv(double P)
		{
			// Inverts NormSDist's upper tail: P = 1 gives -∞, P = 0 gives +∞, and 0.5 gives about
			// 0. P above 0.5 is mirrored and the sign is restored at the end.
			if (P < 0 || 1 < P)
				return double.NaN;
			if (P == 1)
				return double.NegativeInfinity;
			if (P == 0)
				return double.PositiveInfinity;
			bool InvFlag = P > 0.5;
			if (InvFlag)
				P = 1 - P;
			// Applies a rational correction to √(ln(1/P²)). A NaN result is turned into +∞.
			double x = Math.Sqrt(Math.Log(1 / P / P));
			x -= (2.30753 + 0.27061 * x) / (1 + (0.99229 + 0.04481 * x) * x);
			if (double.IsNaN(x))
				x = double.PositiveInfinity;
			if (InvFlag)
				return -x;
			else
				return x;
		}


		/// <summary>
		/// P(-inf, X);
		/// </summary>
		/// <param name="X"></param>
		/// <returns></returns>
		public static double NormSDist(double X)
		{
			// For X ≥ 0 this returns the tail beyond X: X = 0 makes z = 1 and the result 0.5, and
			// larger X drive it toward 0. Negative X return 1 minus the mirrored tail.
			bool negativeFlag = X < 0;
			if (negativeFlag)
				X = -X;
			double z = 1 + (((((+0.000005383 * X + 0.0000488906) * X + 0.0000380036) * X + 0.0032776263) * X + 0.0211410061) * X + 0.049867347) * X;
			z = Math.Pow(z, -16) / 2;
			if (negativeFlag)
				z = 1 - z;
			return z;
		}

		/// <summary>
		/// returns the (x) value at the probability (P(x, inf)) by degree of freedom
		/// </summary>
		/// <param name="n">degree of freedom</param>
		/// <param name="P">probability</param>
		/// <returns>chiai-miyabramun</returns>
		public static double ChiInv(int n, double P)
		{
			// Upper-tail chi-square inverse. n = 1 squares a normal quantile of P/2, n = 2 uses
			// the exact -2·ln P, and larger n use bisection.
			if (P < 0 || 1 < P || n <= 0)
				return double.NaN;
			if (P == 0)
				return double.PositiveInfinity;
			if (P == 1)
				return 0;
			if (n == 1)
			{
				double x = NormSInv(P / 2) * NormSInv(P / 2);
				return x;
			}
			if (n == 2)
			{
				double x = -2 * Math.Log(P);
				return x;
			}
			// Bisects C in (0, 1), with W = 1/C - 1 covering (0, ∞). When ChiDist(n, W) falls
			// below P, W is too large, so C moves up. 500 halvings fix the result.
			double C1 = 0;
			double C2 = 1;
			double C = 0.5;
			double T = P;
			double W = 1 / C - 1;
			double F = ChiDist(n, W);
			for (int i = 0; i < 500; i++)
			{
				if (F < T)
					C1 = C;
				else
					C2 = C;
				C = (C1 + C2) / 2;
				W = 1 / C - 1;
				F = ChiDist(n, W);
			}
			return 1 / C - 1;
		}

		/// <summary>
		/// returns the P value, which means the probability by (x) at the degree of freedom (n)
		/// </summary>
		/// <param name="n">degree of freedom</param>
		/// <param name="C">x</param>
		/// <returns>probability</returns>
		public static double ChiDist(int n, double C)
		{
			// Upper-tail chi-square probability: negative C gives 1 and +∞ gives 0. Above 40
			// degrees, the cube root of C/n is normalized and passed to NormSDist.
			if (n <= 0)
				return double.NaN;
			if (C < 0)
				return 1;
			if (double.IsPositiveInfinity(C))
				return 0;
			if (n > 40)
			{
				double u = (Math.Pow(C / n, 0.33333333333333333333333333) - (1 - 0.22222222222222222222222222d / n))
					/ Math.Sqrt(0.22222222222222222222222222d / n);
				double p = NormSDist(u);
				return p;
			}

			// Smaller n are summed exactly. With x = √C, each even-n term x^i/(2·4·…·i) equals
			// (C/2)^(i/2)/(i/2)!, so n = 2 leaves just exp(-C/2). Odd n add the two-sided normal
			// tail 2·NormSDist(√C), which alone is the answer for n = 1.
			double z = 0;
			double x = Math.Sqrt(C);
			double factorial = 1;
			int NMod2 = n % 2;
			if (NMod2 == 0)
			{
				z = 1;
				for (int i = 2; i <= n - 2; i += 2)
				{
					factorial *= i;
					z += Math.Pow(x, i) / factorial;
				}
				z *= Math.Exp(-C / 2);
			}
			else
			{
				for (int i = 1; i <= n - 2; i += 2)
				{
					factorial *= i;
					z += Math.Pow(x, i) / factorial;
				}
				z *= Math.Sqrt(2 / Math.PI) * Math.Exp(-C / 2);
				z += 2 * NormSDist(x);
			}
			return z;
		}

		/// <summary>
		/// returns the (x) value for probability at degree of freedom
		/// </summary>
		/// <param name="n">degree of freedom</param>
		/// <param name="P">probability</param>
		/// <returns>t value</returns>
		public static double TInv(int n, double P)
		{
			// Starts from the normal quantile u and adds corrections in powers of 1/n, from
			// gosa1/n up to gosa5/n^5, so large n approach u. P = 0 and P = 1 map to ±∞.
			if (P < 0 || 1 < P || n <= 0)
				return double.NaN;
			if (P == 0)
				return double.PositiveInfinity;
			if (P == 1)
				return double.NegativeInfinity;
			double u = NormSInv(P);
			double u2 = u * u;
			double gosa1 = (1 + u2) * u / 4;
			double gosa2 = (3 + (16 + 5 * u2) * u2) * u / 96;
			double gosa3 = (-15 + (17 + (19 + 3 * u2) * u2) * u2) * u / 384;
			double gosa4 = (-945 + (-1920 + (1482 + (776 + 79 * u2) * u2) * u2) * u2) * u / 92160;
			double gosa5 = (17955 + (765 + (-1782 + (930 + (339 + 27 * u2) * u2) * u2) * u2) * u2) * u / 368640;
			double y = u
				+ (gosa1 + (gosa2 + (gosa3 + (gosa4 + gosa5 / n) / n) / n) / n) / n;
			return y;
		}

		/// <summary>
		/// returns the probability value of (P(x, inf)) for a (x) at a degree of freedom (n)
		/// </summary>
		/// <param name="n">degree of freedom</param>
		/// <param name="t">x</param>
		/// <returns>probability</returns>
		public static double TDist(int n, double t)
		{
			if (n <= 0)
				return double.NaN;
			// t² with (1, n) degrees follows the F distribution, so half of FDist is the one-sided
			// tail. t = 0 gives FDist = 1, and the result is 0.5; t ≤ 0 returns 1 minus that half.
			double p = FDist(1, n, t * t) / 2;
			if (t > 0)
				return p;
			else
				return 1 - p;
		}

		/// <summary>
		/// Number of bisection steps used by FInv.
		/// </summary>
		static readonly int MaxFisher = 500;

		/// <summary>
		/// returns the value (F) by the probability (P(F, inf)) for a degree of freedom (n, m)
		/// </summary>
		/// <param name="m">degree of freedom of second (greater value)</param>
		/// <param name="n">degree of freedom of fist (lesser value)</param>
		/// <param name="P">probability</param>
		/// <returns>F value</returns>
		public static double FInv(int m, int n, double P)
		{
			if (P < 0 || 1 < P || n <= 0 || m <= 0)
				return double.NaN;
			if (P == 0)
				return double.PositiveInfinity;
			if (P == 1)
				return 0;
			// When both degrees are above 30, a closed cube-root normal approximation is used.
			// Otherwise it bisects as ChiInv does, with W1 = (1/C - 1)·m/n. NaN results become +∞.
			if (m > 30 && n > 30)
			{
				double dm = m;
				double dn = n;
				double u = NormSInv(P);
				double gosa1 = 2.0 / (9 * dm);
				double gosa2 = 2.0 / (9 * dn);
				double F = ((1 - gosa1) * (1 - gosa2) + u * Math.Sqrt((1 - gosa1) * (1 - gosa1) * gosa2 + (1 - gosa2) * (1 - gosa2) * gosa1 - gosa1 * gosa2 * u * u))
					/ ((1 - gosa2) * (1 - gosa2) - gosa2 * u * u);
				F = F * F * F;
				if (double.IsNaN(F))
					return double.PositiveInfinity;
				return F;
			}
			else
			{
				double dm = m;
				double dn = n;
				double C1 = 0;
				double C2 = 1;
				double C = 0.5;
				double T = P;
				double W1 = (1 / C - 1) * dm / dn;
				double F1 = FDist(m, n, W1);
				for (int i = 0; i < MaxFisher; i++)
				{
					// T > F1 means W1 is too large, so C moves up and W1 shrinks.
					if (T > F1)
						C1 = C;
					else
						C2 = C;
					C = (C1 + C2) / 2;
					W1 = (1 / C - 1) * dm / dn;
					F1 = FDist(m, n, W1);
				}
				double rx = (1 / C - 1) * dm / dn;
				if (double.IsNaN(rx))
					return double.PositiveInfinity;
				return rx;
			}
		}

		/// <summary>
		/// returns the probability by the F value (F) at a degree of freedom (n, m)
		/// </summary>
		/// <param name="m">degree of freedom of second (greater value)</param>
		/// <param name="n">degree of freedom of fist (lesser value)</param>
		/// <param name="F">F value</param>
		/// <returns>probability</returns>
		public static double FDist(int m, int n, double F)
		{
			// Upper-tail F probability based on gosa = n/(n + mF), which falls from 1 at F = 0
			// toward 0. The parity of m and n chooses the starting value and term, and the two
			// loops add degrees two at a time. For example, m = n = 2 and F = 1 give gosa = 0.5
			// and F1 = 0.5; neither loop runs, so the result is 0.5.
			if (n <= 0 || m <= 0)
				return double.NaN;   // degree freedoms are invalid
			if (F < 0)
				return 1;

			double gosa = n / (n + m * F);
			int mMod2 = m % 2;
			int nMod2 = n % 2;
			double F1 = 0;
			double gosa2 = 0;
			if (nMod2 == 1 && mMod2 == 1)
			{
				F1 = 1 - 2 / Math.PI * Math.Atan(Math.Sqrt(1 / gosa - 1));
				gosa2 = Math.Sqrt(gosa * (1 - gosa)) / Math.PI;
			}
			else if (nMod2 == 1 && mMod2 == 0)
			{
				F1 = Math.Sqrt(gosa);
				gosa2 = Math.Sqrt(gosa) * (1 - gosa) / 2;
			}
			else if (nMod2 == 0 && mMod2 == 1)
			{
				F1 = 1 - Math.Sqrt(1 - gosa);
				gosa2 = gosa * Math.Sqrt(1 - gosa) / 2;
			}
			else if (nMod2 == 0 && mMod2 == 0)
			{
				F1 = gosa;
				gosa2 = gosa * (1 - gosa);
			}

			// A parity of 0 becomes 2 so each loop starts at the first degree of that parity.
			if (mMod2 == 0)
				mMod2 = 2;
			if (nMod2 == 0)
				nMod2 = 2;
			int k;
			for (k = nMod2; k < n; k += 2)
			{
				F1 -= 2 * gosa2 / k;
				gosa2 = (mMod2 + k) * gosa * gosa2 / k;
			}
			for (int j = mMod2; j < m; j += 2)
			{
				F1 += 2 * gosa2 / j;
				// Here k equals n, the value the first loop ends on.
				gosa2 = (j + k) * (1 - gosa) * gosa2 / j;
			}
			if (F1 > 1)
				F1 = 1;
			// Clamps the series result to [0, 1].
			if (F1 < 0)
				F1 = 0;
			return F1;
		}

		/// <summary>
		/// powers[i] holds ln(i!), so x is the log of (a+b)!(a+c)!(b+d)!(c+d)!/(a!b!c!d!n!). The
		/// exponent of x is returned, which is the hypergeometric probability of the 2×2 table: a =
		/// b = c = d = 1 gives 16/24 ≈ 0.667. Any negative cell gives NaN.
		/// </summary>
		public static double LogFisher(int a, int b, int c, int d)
		{
			if (a < 0 || b < 0 || c < 0 || d < 0)
				return double.NaN;

			int n = a + b + c + d;
			var powers = new double[n + 1];
			powers[0] = 0;
			int i;
			for (i = 1; i < powers.Length; i++)
				powers[i] = powers[i - 1] + Math.Log(i);

			double x = powers[a + b] + powers[a + c] + powers[b + d] + powers[c + d]
				- powers[a] - powers[b] - powers[c] - powers[d] - powers[n];

			double p = Math.Exp(x);
			return p;
		}



		/// <summary>
		/// Computes the same density as the double overload, evaluated in T through the function
		/// set.
		/// </summary>
		public static T NormDensity<T>(T X)
		{
			var fs
				= OperationInfo.GetFunctions<T>(true, true, false, true);
			T p = fs.div(fs.exp(fs.n(fs.div(fs.mul(X, X), fs.p2))),
					fs.sqrt(fs.mul(fs.p2, fs.cast(Math.PI))));
			return p;
		}

		/// <summary>
		/// returns x value by its probability
		/// </summary>
		/// <param name="P">probability</param>
		/// <returns>x</returns>
		public static T NormSInv<T>(T P)
		{
			var fs
				= OperationInfo.GetFunctions<T>(true, true, false, true);
			// 0 and 1 are checked before the range test; values outside [0, 1] return fs.nul.
			if (fs.Info.IsSameValue(P, 0))
				return fs.cast(Double.PositiveInfinity);
			if (fs.Info.IsSameValue(P, 1))
				return fs.cast(Double.NegativeInfinity);
			if (fs.Compare(P, fs.x0) < 0 || fs.Compare(P, fs.p1) > 0)
				return fs.nul;
			// Uses the same mirroring at one half and the same rational correction as the double
			// overload.
			bool invFlag = fs.Compare(P, fs.div(fs.p1, fs.p2)) > 0;
			if (invFlag)
				P = fs.sub(fs.p1, P);
			T x = fs.sqrt(fs.ln(fs.div(fs.p1, fs.mul(P, P))));
			x = fs.sub(x,
				fs.div(fs.add(fs.cast(2.30753), fs.mul(fs.cast(0.27061), x)),
					fs.add(fs.p1, fs.mul(fs.add(fs.cast(0.99229), fs.mul(fs.cast(0.04481), x)), x))));
			if (!fs.Info.IsValid(x))
				x = fs.cast(Double.PositiveInfinity);
			var result = invFlag ? fs.n(x) : x;
			return result;
		}

		/// <summary>
		/// P(-inf, X);
		/// </summary>
		/// <param name="X"></param>
		/// <returns></returns>
		public static T NormSDist<T>(T X)
		{
			var fs
				= OperationInfo.GetFunctions<T>(true, true, false, false);

			var C1 = fs.cast(0.049867347);
			var C2 = fs.cast(0.0211410061);
			var C3 = fs.cast(0.0032776263);
			var C4 = fs.cast(0.0000380036);
			var C5 = fs.cast(0.0000488906);
			var C6 = fs.cast(0.000005383);
			bool negativeFlag = fs.Compare(X, fs.x0) < 0;
			if (negativeFlag)
				X = fs.n(X);
			// Horner form of the double NormSDist polynomial, with C1 as the linear coefficient
			// and C6 as the sixth-power coefficient.
			var z = fs.add(fs.p1, fs.mul(X, fs.add(C1, fs.mul(X, fs.add(C2, fs.mul(X, fs.add(C3, fs.mul(X, fs.add(C4, fs.mul(X, fs.add(C5, fs.mul(X, C6))))))))))));
			z = fs.div(fs.pow(z, -16), fs.p2);
			if (negativeFlag)
				z = fs.sub(fs.p1, z);
			return z;
		}


		/// <summary>
		/// returns the (x) value for probability at degree of freedom
		/// </summary>
		/// <param name="n">degree of freedom</param>
		/// <param name="P">probability</param>
		/// <returns>t value</returns>
		public static T TInv<T>(int n, T P)
		{
			var fs
				= OperationInfo.GetFunctions<T>(true, true, false, false);
			// Mirrors the double TInv, but here 0 and 1 map to ±∞ before the range and n checks.
			if (fs.Info.IsSameValue(P, 0))
				return fs.cast(Double.PositiveInfinity);
			if (fs.Info.IsSameValue(P, 1))
				return fs.cast(Double.NegativeInfinity);
			if (n <= 0 || fs.Compare(P, fs.x0) < 0 || fs.Compare(P, fs.p1) > 0)
				return fs.nul;
			var u = NormSInv(P);
			var u2 = fs.mul(u, u);
			var gosa1 = fs.div(fs.mul(fs.add(fs.p1, u2), u), fs.cast(4));
			var gosa2 = fs.div(fs.mul(u, fs.add(fs.cast(3),
				fs.mul(u2, fs.add(fs.cast(16),
					fs.mul(u2, fs.cast(5)))))),
				fs.cast(96));
			var gosa3 = fs.div(fs.mul(u, fs.add(fs.cast(-15),
				fs.mul(u2, fs.add(fs.cast(17),
					fs.mul(u2, fs.add(fs.cast(19),
						fs.mul(u2, fs.cast(3))))))))
				, fs.cast(384));
			var gosa4 = fs.div(fs.mul(u, fs.add(fs.cast(-945),
				fs.mul(u2, fs.add(fs.cast(-1920),
					fs.mul(u2, fs.add(fs.cast(1482),
						fs.mul(u2, fs.add(fs.cast(776),
							fs.mul(u2, fs.cast(79))))))))))
				, fs.cast(92160));
			var gosa5 = fs.div(fs.mul(u, fs.add(fs.cast(17955),
				fs.mul(u2, fs.add(fs.cast(765),
					fs.mul(u2, fs.add(fs.cast(-1782),
						fs.mul(u2, fs.add(fs.cast(930),
							fs.mul(u2, fs.add(fs.cast(339),
								fs.mul(u2, fs.cast(27))))))))))))
				, fs.cast(368640));
			var nc = fs.cast(n);
			var y = fs.add(u, fs.div(fs.add(gosa1, fs.div(fs.add(gosa2, fs.div(fs.add(gosa3, fs.div(fs.add(gosa4, fs.div(gosa5, nc)), nc)), nc)), nc)), nc));
			return y;
		}

		/// <summary>
		/// returns the probability value of (P(x, inf)) for a (x) at a degree of freedom (n)
		/// </summary>
		/// <param name="n">degree of freedom</param>
		/// <param name="t">x</param>
		/// <returns>probability</returns>
		public static T TDist<T>(int n, T t)
		{
			var fs
				= OperationInfo.GetFunctions<T>(true, true, false, false);
			if (n <= 0)
				return fs.nul;
			// Halves FDist(1, n, t²) exactly as the double TDist does.
			var p = fs.div(FDist<T>(1, n, fs.mul(t, t)), fs.p2);
			if (fs.Compare(t, fs.x0) > 0)
				return p;
			else
				return fs.sub(fs.p1, p);
		}

		/// <summary>
		/// returns the probability by the F value (F) at a degree of freedom (n, m)
		/// </summary>
		/// <param name="m">degree of freedom of second (greater value)</param>
		/// <param name="n">degree of freedom of fist (lesser value)</param>
		/// <param name="F">F value</param>
		/// <returns>probability</returns>
		public static T FDist<T>(int m, int n, T F)
		{
			var fs
				= OperationInfo.GetFunctions<T>(true, true, true, false);
			if (n <= 0 || m <= 0)
				return fs.nul;  // invalid degree freedoms
			if (fs.Compare(F, fs.x0) < 0)
				return fs.p1;
			var n2 = fs.cast(n);
			var m2 = fs.cast(m);
			var X1 = fs.p1;
			var Two = fs.p2;
			// Generic form of FDist: gosa2 holds 1 - gosa and gosaQ2 holds the running term.
			var gosa = fs.div(n2, fs.add(n2, fs.mul(m2, F)));
			var gosa2 = fs.sub(X1, gosa);
			int mMod2 = m % 2;
			int nMod2 = n % 2;
			var F1 = fs.x0;
			var gosaQ2 = fs.x0;
			if (nMod2 == 1 && mMod2 == 1)
			{
				var pi = fs.cast(Math.PI);
				F1 = fs.sub(X1, fs.mul(fs.div(Two, pi), fs.atan(fs.sqrt(fs.div(gosa2, gosa)))));
				gosaQ2 = fs.div(fs.sqrt(fs.mul(gosa, gosa2)), pi);
			}
			else if (nMod2 == 1 && mMod2 == 0)
			{
				F1 = fs.sqrt(gosa);
				gosaQ2 = fs.mul(fs.sqrt(gosa), fs.div(gosa2, Two));
			}
			else if (nMod2 == 0 && mMod2 == 1)
			{
				F1 = fs.sub(X1, fs.sqrt(gosa2));
				gosaQ2 = fs.div(fs.mul(gosa, fs.sqrt(gosa2)), Two);
			}
			else if (nMod2 == 0 && mMod2 == 0)
			{
				F1 = gosa;
				gosaQ2 = fs.mul(gosa, gosa2);
			}

			if (mMod2 == 0)
				mMod2 = 2;
			if (nMod2 == 0)
				nMod2 = 2;
			var twok = fs.p2;
			var twommod2k = fs.cast(mMod2);
			int k;
			for (k = nMod2; k < n; k += 2)
			{
				twok = fs.cast(k);
				F1 = fs.sub(F1, fs.div(fs.mul(Two, gosaQ2), twok));
				gosaQ2 = fs.div(fs.mul(fs.mul(fs.add(twommod2k, twok), gosa), gosaQ2), twok);
			}
			// twok keeps the k the first loop ended on, so the second recurrence matches the
			// double version.
			twok = fs.cast(k);
			for (int j = mMod2; j < m; j += 2)
			{
				twommod2k = fs.cast(j);
				F1 = fs.add(F1, fs.div(fs.mul(Two, gosaQ2), twommod2k));
				gosaQ2 = fs.div(fs.mul(fs.mul(fs.add(twommod2k, twok), gosa2), gosaQ2), twommod2k);
			}
			if (fs.Compare(F1, X1) > 0)
				F1 = X1;
			if (fs.Compare(F1, fs.x0) < 0)
				F1 = fs.x0;
			return F1;
		}

		/// <summary>
		/// Returns the upper-tail probability of the variance ratio A/B, with n-1 degrees of
		/// freedom for each sample.
		/// </summary>
		public static T FTest<T>(T unbiasedVarianceA, T unbiasedVarianceB, int sampleCountA, int sampleCountB)
		{
			// Divides A by B and uses sampleCount - 1 degrees for each; for example, 10 and 12
			// samples use m = 9 and n = 11.
			var probability = FDist(sampleCountA - 1, sampleCountB - 1, OperationInfo.Invoke.Divide(unbiasedVarianceA, unbiasedVarianceB));
			return probability;
		}

		public static T TTest<T>(T unbiasedAverageA, T unbiasedAverageB, T unbiasedVarianceA, T unbiasedVarianceB
			, int sampleCountA, int sampleCountB, bool sameVariances)
		{
			var fs
				= OperationInfo.GetFunctions<T>(true, true, false, false);
			int n1 = sampleCountA;
			int n2 = sampleCountB;
			T ave1 = unbiasedAverageA;
			T ave2 = unbiasedAverageB;
			T u21 = unbiasedVarianceA;
			T u22 = unbiasedVarianceB;
			int free;
			T tValue;
			// With equal variances both samples are pooled, using n1 + n2 - 2 degrees. Otherwise
			// each variance over its count is weighted and the effective degrees 1/(x1²/(n1-1) +
			// x2²/(n2-1)) are floored. Weights of 0.5 with n1 = n2 = 11 give 1/(0.025 + 0.025) =
			// 20.
			if (sameVariances)
			{
				free = n1 + n2 - 2;
				tValue = fs.div(fs.mul(fs.sqrt(fs.div(fs.cast(n1 * n2), fs.cast(n1 + n2))),
						fs.sub(ave1, ave2))
					, fs.sqrt(fs.div(fs.add(fs.mul(fs.cast(n1 - 1), u21),
							fs.mul(fs.cast(n2 - 1), u22)),
						fs.cast(free))));
			}
			else
			{
				var v21n = fs.div(u21, fs.cast(n1));
				var v22n = fs.div(u22, fs.cast(n2));
				var x1 = fs.div(v21n, fs.add(v21n, v22n));
				var x2 = fs.div(v22n, fs.add(v21n, v22n));
				var coefFreedom = fs.div(fs.p1, fs.add(fs.div(fs.mul(x1, x1), fs.cast(n1 - 1)),
					fs.div(fs.mul(x2, x2), fs.cast(n2 - 1))));
				free = fs.Info.Floor(coefFreedom);
				tValue = fs.div(fs.sub(ave1, ave2), fs.sqrt(fs.add(fs.div(u21, fs.cast(n1)), fs.div(u22, fs.cast(n2)))));
			}
			// TDist gives the upper tail only for t > 0, so the sign of A's mean minus B's mean
			// changes the result.
			var probability = TDist(free, tValue);
			return probability;
		}

		public static T PairedTTest<T>(T unbiasedAverageOfDifference, T unbiasedVarianceOfDifference, int sampleSize)
		{
			var fs
				= OperationInfo.GetFunctions<T>(true, true, false, false);
			// t is the mean difference divided by its standard error, with sampleSize - 1 degrees.
			T sr = fs.sqrt(fs.div(unbiasedVarianceOfDifference, fs.cast(sampleSize)));
			T t = fs.div(unbiasedAverageOfDifference, sr);
			var probability = TDist(sampleSize - 1, t);
			return probability;
		}

		public static T CorrelationTTest<T>(T correlation, int sampleSize)
		{
			var fs
				= OperationInfo.GetFunctions<T>(true, true, false, false);
			// Taking |r| keeps t non-negative, so TDist returns the one-sided upper tail with
			// sampleSize - 2 degrees; r = 0 gives 0.5.
			T t = fs.mul(fs.abs(correlation), fs.sqrt(
				fs.div(fs.cast(sampleSize - 2), fs.sub(fs.p1, fs.mul(correlation, correlation)))
				));
			var probability = TDist(sampleSize - 2, t);
			return probability;
		}
	}
}
