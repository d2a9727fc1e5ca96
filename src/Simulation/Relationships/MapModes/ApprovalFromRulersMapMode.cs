/*
 * Colours each star system by how its current ruler regards a focused character and gives hover
 * text with that opinion. The focus is resolved the same way in every method: the focused entity's
 * character, or the player when there is no focus, no character or a hidden one. Colours come from
 * the shared FromApproval, which reads the ruler's approval of the focus. Unlike the cells,
 * faction borders use the faction's leader, or its archon when it belongs to a league.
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
	internal class ApprovalFromRulersMapMode : ApprovalMapMode
	{
		/// <summary>
		/// The two trailing true values are showStates and showCapital in the base constructor. The
		/// tooltip colour tags come from ColorLibrary.Positive and ColorLibrary.Negative.
		/// </summary>
		public ApprovalFromRulersMapMode(Game game) : base(game, new SimpleImageRef("leftarrow"), LazyText.Get("Opinion of Colony Rulers" + Environment.NewLine + Environment.NewLine + "The rulers of star systems highlighted in <" + ColorLibrary.Positive
			+ ">green</color> have a good opinion of the focused character, those in systems highlighted in <" + ColorLibrary.Negative + ">red</color> have a bad opinion of the focused character." + Environment.NewLine + Environment.NewLine + "If there is no focused character, the opinions shown are of you"), true, true)
		{
		}

		public override void GetColors(StarSystem starSystem, out RGBColor color, out RGBColor contrastColor, Entity focus)
		{
			// No focus means the player is the subject.
			var focusCharacter = focus == null ? Game.PlayerCharacter : focus.GetCharacter();
			// A character-less or hidden focus also falls back to the player.
			if (focusCharacter == null || !focusCharacter.IsVisible())
				focusCharacter = Game.PlayerCharacter;
			// An empty system borrows a nearby one; a null result means both outputs become
			// transparent.
			var systemWithLeader = PoliticsDom.GetNearestStarSystemIfEmpty(starSystem);
			if (systemWithLeader == null)
				contrastColor = color = RGBColors.Transparent;
			else
				color = contrastColor = FromApproval(systemWithLeader.GetCurrentRuler(), focusCharacter);
		}

		/// <summary>
		/// Border colour follows the faction head, not the colony ruler used for the cells.
		/// </summary>
		public override RGBColor GetBorderColor(Faction faction, bool forceVisibility, Entity focus)
		{
			var focusCharacter = focus == null ? Game.PlayerCharacter : focus.GetCharacter();
			if (focusCharacter == null || !focusCharacter.IsVisible())
				focusCharacter = Game.PlayerCharacter;
			// A league member is judged by its archon, otherwise by its leader.
			return FromApproval(faction.League == null ? faction.GetCurrentLeader() : faction.GetCurrentArchon(), focusCharacter);
		}

		public override LazyText GetTooltip(StarSystem starSystem, Entity focus)
		{
			var focusCharacter = focus == null ? Game.PlayerCharacter : focus.GetCharacter();
			if (focusCharacter == null || !focusCharacter.IsVisible())
				focusCharacter = Game.PlayerCharacter;
			// systemWithLeader is null-checked here, as in GetColors.
			var systemWithLeader = PoliticsDom.GetNearestStarSystemIfEmpty(starSystem);
			if (systemWithLeader == null)
				return null;
			// Ruling your own system gets a fixed self-opinion line instead of a number.
			if (systemWithLeader.GetCurrentRuler() == focusCharacter)
			{
				if (focusCharacter == Game.PlayerCharacter)
					return LazyText.Get("You have a very high opinion of yourself!");
				return LazyText.Get(focusCharacter, " has a very high opinion of themself!");
			}
			// GetCurrentRuler is read again here; a null ruler falls through to the final null.
			var leader = systemWithLeader.GetCurrentRuler();
			if (leader != null)
			{
				if (focusCharacter == Game.PlayerCharacter)
				{
					// Visibility first, then awareness: approval 0.6 shows as 60.
					if (!leader.IsVisible())
						return LazyText.Get("You do not know ", leader, "'s opinion of you");
					else if (leader.IsAwareOf(Game.PlayerCharacter))
						return LazyText.Get(leader, "'s opinion of you is ").Append((RelationshipsDom.GetApprovalTowards(leader, focusCharacter) * 100));
					else
						return LazyText.Get(leader, " does not know of you");
				}
				else
				{
					// Mirrors the player branch but names the focused character.
					if (!leader.IsVisible())
						return LazyText.Get("You do not know ", leader, "'s opinion of ", focusCharacter);
					else if (leader.IsAwareOf(focusCharacter))
						return LazyText.Get(leader, "'s opinion of ", focusCharacter, " is ").Append((RelationshipsDom.GetApprovalTowards(leader, focusCharacter) * 100));
					else
						return LazyText.Get(leader, " does not know of ", focusCharacter);
				}
			}
			// Reached only when the system has no ruler.
			return null;
		}
	}
}
