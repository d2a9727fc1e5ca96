/*
 * Four ways a value can be written: attribute, text attribute, child element, or appended to its
 * parent.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    enum SerializationMode
    {
        Attribute,
        TextAttribute,
        ChildElement,
        AppendToParent
    }
}
