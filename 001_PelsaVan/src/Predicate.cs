namespace PelsaVan
{
    /// <summary>
    /// 条件を満たしているかどうかを判定するメソッドを表します。
    /// </summary>
    /// <returns>条件を満たしている場合は true。</returns>
    public delegate bool Predicate();

    /// <summary>
    /// 二つの引数が条件を満たしているかどうかを判定するメソッドを表します。
    /// </summary>
    /// <typeparam name="T1">一つ目の引数の型。</typeparam>
    /// <typeparam name="T2">二つ目の引数の型。</typeparam>
    /// <returns>条件を満たしている場合は true。</returns>
    public delegate bool Predicate<in T1, in T2>(T1 arg1, T2 arg2);
}
