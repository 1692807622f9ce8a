/*
 * Complex-number converter contracts. The two-type form splits a TComplex into its TBase real,
 * imaginary, magnitude and phase parts, and rebuilds one from parts or from polar form. Cast gives
 * the form where both types are T.
 */
namespace PelsaVan.Numerics
{
	public interface IComplexConverter<T>
	{
		/// <summary>
		/// 定義に関するインスタンスを取得。
		/// </summary>
		IComplexConverter<T, T> Cast { get; }
	}
	public interface IComplexConverter<TComplex, TBase>
		: IComplexConverter<TComplex>
	{
		/// <summary>
		/// 虚数1
		/// </summary>
		TComplex ImaginaryOne { get; }
		TBase Real(TComplex complex);
		TBase Imaginary(TComplex complex);
		TBase Magnitude(TComplex complex);
		TBase Phase(TComplex complex);
		TComplex FromParts(TBase real, TBase imaginary);
		TComplex FromPolarCoordinates(TBase magnitude, TBase phase);
	}
}
