/*
 * Colours each star system by how its current leader feels about a focused character, tints
 * faction borders by the faction head's opinion, and builds matching hover text. Every entry point
 * resolves the focus the same way: the focused entity's character, or the player when there is no
 * focus, no character or a hidden one. Map cells come from the system returned by
 * PoliticsDom.GetNearestStarSystemIfEmpty, and colours come from the shared FromApproval. The
 * approval value is read as the leader's opinion of the focus, not the reverse.
 */
using System;
using System.Linq;

using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Relationships.MapModes
{
	/// <summary>
	/// The After attribute orders this mode relative to ApprovalFromRulersMapMode.
	/// </summary>
	[After(typeof(ApprovalFromRulersMapMode))]
	internal class ApprovalFromLeadersMapMode : ApprovalMapMode
	{
		/// <summary>
		/// The tooltip wraps the words green and red in colour tags built from
		/// ColorLibrary.Positive and ColorLibrary.Negative. The two trailing true values are
		/// showStates and showCapital in the base constructor.
		/// </summary>
		public ApprovalFromLeadersMapMode(Game game) : base(game, new SimpleImageRef("leftrightarrows"), LazyText.Get("Opinion of Faction Rulers" + Environment.NewLine + Environment.NewLine + "The rulers of factions highlighted in <" + ColorLibrary.Positive
			+ ">green</color> have a good opinion of the focused character, those in factions highlighted in <" + ColorLibrary.Negative + ">red</color> have a bad opinion of the focused character." + Environment.NewLine + Environment.NewLine + "If there is no focused character, the opinions shown are of you"), true, true)
		{
		}

		public override void GetColors(StarSystem starSystem, out RGBColor color, out RGBColor contrastColor, Entity focus)
		{
			// The entity's own character is used when a focus exists; with no focus the player is
			// the subject.
			var focusCharacter = focus == null ? Game.PlayerCharacter : focus.GetCharacter();
			// A focus without a character, or one that is not visible, also falls back to the
			// player.
			if (focusCharacter == null || !focusCharacter.IsVisible())
				focusCharacter = Game.PlayerCharacter;
			// A null result leaves nothing to colour, so both outputs become transparent.
			var systemWithLeader = PoliticsDom.GetNearestStarSystemIfEmpty(starSystem);
			if (systemWithLeader == null)
				contrastColor = color = RGBColors.Transparent;
			else
			{
				// Fill and contrast share one colour; FromApproval already returns transparent for
				// a missing leader or one who is unaware of the focus.
				color = contrastColor = FromApproval(systemWithLeader.GetCurrentLeader(), focusCharacter);
			}
		}

		public override RGBColor GetBorderColor(Faction faction, bool forceVisibility, Entity focus)
		{
			var focusCharacter = focus == null ? Game.PlayerCharacter : focus.GetCharacter();
			if (focusCharacter == null || !focusCharacter.IsVisible())
				focusCharacter = Game.PlayerCharacter;
			// A faction in a league is judged by its archon, and one outside any league by its
			// leader.
			return FromApproval(faction.League == null ? faction.GetCurrentLeader() : faction.GetCurrentArchon(), focusCharacter);
		}

		public override LazyText GetTooltip(StarSystem starSystem, Entity focus)
		{
			var focusCharacter = focus == null ? Game.PlayerCharacter : focus.GetCharacter();
			if (focusCharacter == null || !focusCharacter.IsVisible())
				focusCharacter = Game.PlayerCharacter;
			var systemWithLeader = PoliticsDom.GetNearestStarSystemIfEmpty(starSystem);
			if (systemWithLeader != null)
			{
				var leader = systemWithLeader.GetCurrentLeader();
				// The self case is checked before the null check on the leader.
				if (leader == focusCharacter)
				{
					if (focusCharacter == Game.PlayerCharacter)
						return LazyText.Get("You have a very high opinion of yourself!");
					return LazyText.Get(focusCharacter, " has a very high opinion of themself!");
				}
				if (leader != null)
				{
					if (focusCharacter == Game.PlayerCharacter)
					{
						// Visibility is checked before awareness, so a hidden leader never reveals
						// an opinion. A shown value is approval times 100, so 0.35 reads as 35.
						if (!leader.IsVisible())
							return LazyText.Get("You do not know ", leader, "'s opinion of you");
						else if (leader.IsAwareOf(Game.PlayerCharacter))
							return LazyText.Get(leader, "'s opinion of you is ").Append((RelationshipsDom.GetApprovalTowards(leader, focusCharacter) * 100));
						else
							return LazyText.Get(leader, " does not know of you");
					}
					else
					{
						// Same three outcomes as the player branch, but naming the focused
						// character instead of you.
						if (!leader.IsVisible())
							return LazyText.Get("You do not know ", leader, "'s opinion of ", focusCharacter);
						else if (leader.IsAwareOf(focusCharacter))
							return LazyText.Get(leader, "'s opinion of ", focusCharacter, " is ").Append((RelationshipsDom.GetApprovalTowards(leader, focusCharacter) * 100));
						else
							return LazyText.Get(leader, " does not know of ", focusCharacter);
					}
				}
			}
			// Reached when there is no system or it has no leader, so no tooltip is shown.
			return null;
		}
	}
}
