/*
 * Shades each star system by how much contact a focused character has with its ruler, and faction
 * borders by contact with the faction leader, from clear to half-opaque cyan. The focus is
 * resolved the same way in each method: the focused entity's character, or the player when there
 * is no focus, no character or a hidden one. Contact runs from the focus toward the ruler, the
 * reverse of the approval modes. Tooltips state the contact level by name, converted from an enum
 * by MemoryHelper.EnumToString, and hide it when the system or ruler is not visible, or the focus
 * does not know them.
 */
using System;

using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Relationships.MapModes
{
	/// <summary>
	/// The After attributes order this mode relative to both approval map modes.
	/// </summary>
	[After(typeof(ApprovalFromRulersMapMode))]
	[After(typeof(ApprovalFromLeadersMapMode))]
	internal class ContactMapMode : DefaultMapMode
	{
		/// <summary>
		/// Strongest contact maps to cyan at alpha 0.5.
		/// </summary>
		private static readonly RGBColor HighestContactColor = new RGBColor(ColorLibrary.Cyan, 0.5f);
		/// <summary>
		/// No contact maps to fully transparent cyan, so unrelated systems stay uncoloured.
		/// </summary>
		private static readonly RGBColor LowestContactColor = new RGBColor(ColorLibrary.Cyan, 0);

		private RelationshipsDom RelationshipsDom;

		/// <summary>
		/// The base gets no icon here; one is built below and assigned to Icon, with the tooltip
		/// attached to it.
		/// </summary>
		public ContactMapMode(Game game) : base(game, true, true)
		{
			var tooltip = LazyText.Get("Contact" + Environment.NewLine + Environment.NewLine + "Systems are highlighted by how much contact the focused character (or yourself, if nothing is focused) has to its ruler." + Environment.NewLine + Environment.NewLine + "Contact is "
				+ "a measure of how frequently a character thinks about, talks about, or interacts directly with another character.  You will have more empathy with characters that you have a higher contact with.");

			Icon = new SimpleTextElement("Contact", new SimpleImageRef("contact_highest"), null, tooltip);
			RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
		}

		public override void GetColors(StarSystem starSystem, out RGBColor color, out RGBColor contrastColor, Entity focus)
		{
			// No focus means the player is the subject.
			var focusCharacter = focus == null ? Game.PlayerCharacter : focus.GetCharacter();
			// A character-less or hidden focus also falls back to the player.
			if (focusCharacter == null || !focusCharacter.IsVisible())
				focusCharacter = Game.PlayerCharacter;
			// An empty system borrows a nearby one. Both a missing system and a missing ruler give
			// transparency.
			var systemWithLeader = PoliticsDom.GetNearestStarSystemIfEmpty(starSystem);
			// The focus's contact value blends between the two cyan shades; GetCurrentRuler is
			// read twice.
			if (systemWithLeader == null || systemWithLeader.GetCurrentRuler() == null)
				contrastColor = color = RGBColors.Transparent;
			else
				contrastColor = color = RGBColor.Lerp(LowestContactColor, HighestContactColor, RelationshipsDom.GetLinearContactTo(focusCharacter, systemWithLeader.GetCurrentRuler()));
		}

		/// <summary>
		/// Borders use only the faction's leader; no archon check is made here.
		/// </summary>
		public override RGBColor GetBorderColor(Faction faction, bool forceVisibility, Entity focus)
		{
			var focusCharacter = focus == null ? Game.PlayerCharacter : focus.GetCharacter();
			if (focusCharacter == null || !focusCharacter.IsVisible())
				focusCharacter = Game.PlayerCharacter;
			var character = faction.GetCurrentLeader();
			// A faction with no leader gets a transparent border.
			if (character == null)
				return RGBColors.Transparent;
			return RGBColor.Lerp(LowestContactColor, HighestContactColor, RelationshipsDom.GetLinearContactTo(focusCharacter, character));
		}

		public override LazyText GetTooltip(StarSystem starSystem, Entity focus)
		{
			var focusCharacter = focus == null ? Game.PlayerCharacter : focus.GetCharacter();
			if (focusCharacter == null || !focusCharacter.IsVisible())
				focusCharacter = Game.PlayerCharacter;
			// systemWithLeader is null-checked before GetCurrentRuler.
			var systemWithLeader = PoliticsDom.GetNearestStarSystemIfEmpty(starSystem);
			if (systemWithLeader == null)
				return null;
			var leader = systemWithLeader.GetCurrentRuler();
			// The self case is tested before the null and visibility checks.
			if (leader == focusCharacter)
			{
				if (focusCharacter == Game.PlayerCharacter)
					return LazyText.Get("You are intimately aware of everything that happens to you!");
				return LazyText.Get(focusCharacter, " is intimately aware of everything that happens to them!");
			}
			// An invisible system, or one without a ruler, gives no tooltip.
			if (VisibilityDom.IsVisible(systemWithLeader) && leader != null)
			{
				if (focusCharacter == Game.PlayerCharacter)
				{
					// For the player only awareness is tested, not the ruler's own visibility.
					if (focusCharacter.IsAwareOf(leader))
						return LazyText.Get("Your contact to ", leader, " is <v>", MemoryHelper.EnumToString(RelationshipsDom.GetContactLevelTo(focusCharacter, leader)), "</v>");
					else
						return LazyText.Get("You do not know the ruler of ", systemWithLeader);
				}
				else
				{
					// A visible ruler is named; a hidden one is referred to as the ruler of the
					// system.
					if (leader.IsVisible())
					{
						if (focusCharacter.IsAwareOf(leader))
							return LazyText.Get(focusCharacter, "'s contact to ", leader, " is <v>", MemoryHelper.EnumToString(RelationshipsDom.GetContactLevelTo(focusCharacter, leader)), "</v>");
						else
							return LazyText.Get(focusCharacter, " does not know ", leader);
					}
					else
					{
						if (focusCharacter.IsAwareOf(leader))
							return LazyText.Get(focusCharacter, "'s contact to the ruler of ", systemWithLeader, " is <v>", MemoryHelper.EnumToString(RelationshipsDom.GetContactLevelTo(focusCharacter, leader)), "</v>");
						else
							return LazyText.Get(focusCharacter, " does not know the ruler of ", systemWithLeader);
					}
				}
			}
			// Reached when the system is not visible or has no ruler.
			return null;
		}
	}
}
