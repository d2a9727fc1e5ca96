/*
 * Tests whether a name is unique, given the object that would own it.
 */
namespace Telmetra.StarDynasties.Engine.Creator
{
    internal interface IUniqueNameScope
    {
        bool IsUnique(string name, object nameOwner);
    }
}
