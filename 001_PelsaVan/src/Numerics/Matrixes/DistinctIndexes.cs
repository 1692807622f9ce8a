namespace PelsaVan.Numerics.Matrixes
{
  /// <summary>
  /// rank 個の添え字のうち、先頭の dim 個 (0 から dim-1) を選択した状態で始まる選択機構です。
  /// </summary>
  public class DistinctIndexes : DistinctIndexesSelector
  {
    /// <summary>
    /// rank 個の添え字から 0 から dim-1 を選択したインスタンスを初期化します。
    /// </summary>
    public DistinctIndexes(int dim, int rank)
      : base(rank)
    {
      for (int i = 0; i < dim && i < Rank; i++)
        Select(i);
    }
  }
}
