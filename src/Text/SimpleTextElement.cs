/*
 * A plain, unpooled ITextElement whose parts are fixed at construction, with constructor overloads
 * for each optional part.
 */
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Text
{
    /// <summary>
    /// LazyText.Append merges it into plain text when the image, context object and sub-text are
    /// all null. Otherwise it is stored as it is, without reference counting, and LazyText.Dispose
    /// does not dispose its sub-text.
    /// </summary>
    public class SimpleTextElement : ITextElement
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

        public SimpleTextElement(string text, IImage image, object contextObject, LazyText subText)
        {
            this.Text = text;
            this.Image = image;
            this.ContextObject = contextObject;
            this.SubText = subText;
        }

        public SimpleTextElement(string text, IImage image) :
            this(text, image, null, null)
        {
        }

        public SimpleTextElement(string text, object contextObject) :
            this(text, null, contextObject, null)
        {
        }

        public SimpleTextElement(string text, LazyText subText) :
            this(text, null, null, subText)
        {
        }

        public SimpleTextElement(string text) :
            this(text, null, null, null)
        {
        }
    }
}
