/*
 * Attaches a tooltip to a piece of text by storing the tooltip as the sub-text of a pooled
 * element. The element then owns the tooltip and disposes it once the element's last reference is
 * released.
 */
namespace Telmetra.StarDynasties.Engine.Text
{
    public static class LazyTextTooltipExtensions
    {
        public static LazyText AppendWithTooltipText(this LazyText lazyText, string text, LazyText tooltip)
        {
            return lazyText.Append(PooledTextElement.Get(text, tooltip));
        }

        public static LazyText AppendWithTooltipText(this LazyText lazyText, string text, object tooltip)
        {
            return lazyText.Append(PooledTextElement.Get(text, LazyText.Get(tooltip)));
        }
    }
}
