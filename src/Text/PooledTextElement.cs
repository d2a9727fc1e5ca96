/*
 * A reference-counted text element leased from a shared pool. Each LazyText that stores one calls
 * IncrementReferences, and calls DecrementReferencesAndDispose when it lets go. The element
 * returns to the pool and disposes its sub-text only once the count has reached zero. This lets
 * several LazyText instances share one element, such as one carrying a tooltip.
 */
using System;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Text
{
    internal class PooledTextElement : ITextElement, IDisposable
    {
        public string Text {
            get;
            protected set;
        }

        public LazyText SubText {
            get;
            protected set;
        }

        public IImage Image {
            get;
            protected set;
        }

        public object ContextObject {
            get;
            protected set;
        }

        private static SimpleSafePool<PooledTextElement> Pool = new SimpleSafePool<PooledTextElement>(() => new PooledTextElement(), 128, true);

        /// <summary>
        /// The reference count is not set here; it is zero because Dispose resets it before
        /// release. The caller that stores the element must therefore add its own reference.
        /// </summary>
        public static PooledTextElement Get(string text, IImage image, object contextObject, LazyText subText)
        {
            var textElement = Pool.Get();

            textElement.IsInPool = false;
            textElement.Text = text;
            textElement.Image = image;
            textElement.ContextObject = contextObject;
            textElement.SubText = subText;

            return textElement;
        }

        public static PooledTextElement Get(string text, object contextObject)
        {
            return Get(text, null, contextObject, null);
        }

        public static PooledTextElement Get(string text, LazyText subText)
        {
            return Get(text, null, null, subText);
        }

        public static PooledTextElement Get(string text)
        {
            return Get(text, null, null, null);
        }

        private bool IsInPool;
        private int NumReferences;

        private PooledTextElement()
        {
        }

        /// <summary>
        /// Has no effect while any reference is outstanding or after the element is already pooled,
        /// so a direct call on an element that is still held leaves it intact.
        /// </summary>
        public void Dispose()
        {
            if (!IsInPool && NumReferences <= 0)
            {
                IsInPool = true;
                NumReferences = 0;

                Text = null;
                if (SubText != null)
                {
                    SubText.Dispose();
                    SubText = null;
                }
                Image = null;
                ContextObject = null;

                Pool.Release(this);
            }
        }

        public void IncrementReferences()
        {
            ++NumReferences;
        }

        /// <summary>
        /// Example: two LazyText instances share an element, so the count is 2. The first release
        /// drops it to 1 and keeps the element; the second drops it to 0 and pools it.
        /// </summary>
        public void DecrementReferencesAndDispose()
        {
            --NumReferences;
            this.Dispose();
        }
    }
}
