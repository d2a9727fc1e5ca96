/*
 * Receives a passed element as an untyped object.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements
{
    interface IPassedMatcher
    {
        void SetPassedElement(object element);
    }
}
