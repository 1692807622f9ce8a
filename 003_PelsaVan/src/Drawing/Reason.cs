/*
 * Holds message text for a value found outside its allowed range.
 */
namespace PelsaVan.Drawing
{
    /// <summary>引数の検査に失敗した理由を示す文字列です。</summary>
    internal static class Reason
    {
        public const string OutOfRange = "The value is out of range.";
    }
}
