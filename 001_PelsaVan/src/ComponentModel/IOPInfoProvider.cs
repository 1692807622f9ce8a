namespace PelsaVan.ComponentModel
{
	/// <summary>
	/// Supplies the arithmetic that builds a graph from a matrix of values of type T
	/// (Graph.FromMatrix): the zero value, an equality with tolerance, and random filling.
	/// </summary>
	public interface IOPInfoProvider<T>
	{
		/// <summary>The zero value of T.</summary>
		T zero { get; }
		/// <summary>Tells whether two values are equal within the provider's tolerance.</summary>
		bool MayEquals(T one, T other);
		/// <summary>Fills every cell of the matrix with random values; rate is the share of cells that get a non-zero value.</summary>
		void Random(T[,] matrix, double rate);
	}
}
