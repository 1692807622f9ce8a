/*
 * Supplies fixed, non-null HTML text as the MetaText that HtmlParser's queries read.
 */
namespace PelsaVan.Net
{
    public class HtmlText : HtmlParser
    {
        private readonly string _text;
        public HtmlText(string text)
        {
            Checker.ArgumentNotNull(text);
            _text = text;
        }
        public sealed override string MetaText { get { return _text; } }
    }
}
