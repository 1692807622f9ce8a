namespace PelsaVan
{
    /// <summary>
    /// 同じ型の二つのオブジェクトが等しいかどうかを判定するメソッドを表します。
    /// </summary>
    /// <typeparam name="T">比較するオブジェクトの型。</typeparam>
    /// <param name="x">比較する最初のオブジェクト。</param>
    /// <param name="y">比較する 2 番目のオブジェクト。</param>
    /// <returns>等しい場合は true。</returns>
    public delegate bool EqualityComparison<in T>(T x, T y);
}
