/*
 * Five visibility tiers, from Personal through Faction, followed by None.
 */
namespace Telmetra.StarDynasties.Engine.AI
{
    public enum VisibilityTier
	{
		Personal,
		House,
		HomeSystem,
		Faction,
		None
	}
}
