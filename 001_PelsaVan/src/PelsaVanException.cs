using System;

namespace PelsaVan
{
    /// <summary>
    /// PelsaVan ライブラリの例外。
    /// </summary>
    [Serializable]
    public class PelsaVanException : Exception
    {
    }
}
