/*
 * One Trim operation with no arguments or result; what it removes is left to each implementer.
 */
namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    internal interface ITrimmable
    {
        void Trim();
    }
}
