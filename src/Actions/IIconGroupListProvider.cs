/*
 * Fills a caller-supplied list with icon groups instead of returning one.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Actions
{
    public interface IIconGroupListProvider
    {
        void GetIcons(IList<IconGroup> iconGroupList);
    }
}
