namespace PelsaVan
{
    /// <summary>
    /// 文字列 <paramref name="text"/> の <paramref name="start"/> 以降で次に見つかった範囲を返す検索方法。
    /// 見つからない場合は無効な範囲を返す。
    /// </summary>
    public delegate IndexRange SearchNext(string text, int start);
}
