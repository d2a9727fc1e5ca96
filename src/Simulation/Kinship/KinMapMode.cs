/*
 * Colours star systems by how closely the focus character, or the player when there is no focus,
 * is kin to the system's leader and its ruler, and builds a matching tooltip. GetColors starts
 * from the base map colours. It sets the main colour from the leader's kin tier and the contrast
 * colour from the ruler's, checking close, normal, then distant, so the closest tier wins.
 * GetTooltip describes only a kin-related ruler and leader and returns null when neither applies.
 */
using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship
{
	/// <summary>
	/// Colours any systems ruled by a <see cref="Character"/> which is a relation up to a certain Kin distance from the current focus.
	/// </summary>
	/// <seealso cref="DefaultMapMode" />
	class KinMapMode : DefaultMapMode
	{
		private KinshipDom KinshipDom;

		/// <summary>
		/// Constructor.
		/// </summary>
		public KinMapMode(Game game) : base(game, new SimpleImageRef("icon_kinclose"), LazyText.Get("Kin" + Environment.NewLine + Environment.NewLine + "Highlights systems that are ruled by a relative of the focused character, or the player character if there is no focused character."), showStates: true, showCapital: true, showVassalWars: false)
		{
			this.KinshipDom = this.Game.Domains.Get<KinshipDom>();
			// Direct wars are hidden along with vassal wars, which the base constructor turns off.
			this.ShowDirectWars = false;
		}

		/// <see cref="DefaultMapMode.GetColors"/>
		public override void GetColors(StarSystem starSystem, out RGBColor color, out RGBColor contrastColor, Entity focus)
		{
			Character character = focus == null ? this.Game.PlayerCharacter : focus.GetCharacter();
			if (!character.IsVisible()) // I.e. unknown
				focus = this.Game.PlayerCharacter;
			// Lookups use the system returned by PoliticsDom.GetNearestStarSystemIfEmpty; when it
			// is null, owner and leader stay null and both fall through to the neutral case below.
			StarSystem nearestStarSystem = PoliticsDom.GetNearestStarSystemIfEmpty(starSystem);
			Character owner = nearestStarSystem == null ? null : nearestStarSystem.GetCurrentRuler();
			Character leader = nearestStarSystem == null ? null : nearestStarSystem.GetCurrentLeader();
			base.GetColors(starSystem, out color, out contrastColor, focus);
			// leaderColored is set true when the leader yields no kin colour (null, not visible,
			// or not kin at any tier), in which case color keeps its base value.
			bool leaderColored = false;
			if (leader == null || !leader.IsVisible())
				leaderColored = true; // i.e. it's neutral, or unknown
			else if (this.KinshipDom.AreCloseKin(character, leader))
				color = new RGBColor(KinshipStateChecker.CloseKinColor, 0.5f);
			else if (this.KinshipDom.AreNormalKin(character, leader))
				color = new RGBColor(KinshipStateChecker.NormalKinColor, 0.5f);
			else if (this.KinshipDom.AreDistantKin(character, leader))
				color = new RGBColor(KinshipStateChecker.DistantKinColor, 0.5f);
			else
				leaderColored = true; // i.e. it's come up blank
			// ownerColored follows the same rule for the ruler and contrastColor.
			bool ownerColored = false;
			if (owner == null || !owner.IsVisible()) // i.e. the empty set if private
				ownerColored = true;
			else if (this.KinshipDom.AreCloseKin(character, owner))
				contrastColor = new RGBColor(KinshipStateChecker.CloseKinColor, 0.5f);
			else if (this.KinshipDom.AreNormalKin(character, owner))
				contrastColor = new RGBColor(KinshipStateChecker.NormalKinColor, 0.5f);
			else if (this.KinshipDom.AreDistantKin(character, owner))
				contrastColor = new RGBColor(KinshipStateChecker.DistantKinColor, 0.5f);
			else
				ownerColored = true; // i.e. it's come up blank
			// If only the ruler is kin, the main colour takes the ruler's kin colour, so a system
			// whose leader is a stranger but whose ruler is close kin still shows the close-kin
			// colour.
			if (leaderColored && !ownerColored)
				color = contrastColor;
		}

		/// <see cref="DefaultMapMode.GetTooltip"/>
		public override LazyText GetTooltip(StarSystem starSystem, Entity focus)
		{
			Character character = focus == null ? this.Game.PlayerCharacter : focus.GetCharacter();
			if (!character.IsVisible()) // I.e. unknown
				focus = this.Game.PlayerCharacter;
			StarSystem nearestStarSystem = PoliticsDom.GetNearestStarSystemIfEmpty(starSystem);
			Character owner = nearestStarSystem == null ? null : nearestStarSystem.GetCurrentRuler();
			Character leader = nearestStarSystem == null ? null : nearestStarSystem.GetCurrentLeader();
			// With no visible ruler only a leader line can appear, and only when the leader
			// differs from the ruler and is kin; otherwise the result is null.
			if (owner == null || !owner.IsVisible()) // i.e. the empty set if private
			{
				if(owner != leader && this.KinshipDom.AreKinRelated(character, leader))
				{
					if(leader == character)
					{
						// The player is addressed as yourself; any other focus character is named.
						if(character == this.Game.PlayerCharacter)
							return LazyText.Get(LazyText.Get(nearestStarSystem.Faction).UpperFirst(), " is led by yourself");
						else
							return LazyText.Get(LazyText.Get(nearestStarSystem.Faction).UpperFirst(), " is led by ", character);
					}
					else
					{
						if (character == this.Game.PlayerCharacter)
							return LazyText.Get(LazyText.Get(nearestStarSystem.Faction).UpperFirst(), " is led by ", leader, ", your ", this.KinshipDom.Verbalizer.VerbaliseRelationship(character, leader));
						else
							return LazyText.Get(LazyText.Get(nearestStarSystem.Faction).UpperFirst(), " is led by ", leader, ", ", character, "'s ", this.KinshipDom.Verbalizer.VerbaliseRelationship(character, leader));
					}
				}
				return null;
			}
			else
			{
				// When the focus character rules the system, the method returns at once, so no
				// leader line is added in that case.
				if (owner == character)
				{
					if (character == this.Game.PlayerCharacter)
						return LazyText.Get(nearestStarSystem, " is ruled by yourself");
					else
						return LazyText.Get(nearestStarSystem, " is ruled by ", character);
				}
				// Builds up to two lines: the ruler line when the ruler is kin, then the leader
				// line when the leader is a different kin member.
				if (this.KinshipDom.AreKinRelated(character, owner) || this.KinshipDom.AreKinRelated(character, leader))
				{
					LazyText tooltip = LazyText.Get();
					if (this.KinshipDom.AreKinRelated(character, owner))
					{
						if (character == this.Game.PlayerCharacter)
							tooltip.Append(nearestStarSystem, " is ruled by ", owner, ", your ", this.KinshipDom.Verbalizer.VerbaliseRelationship(character, owner));
						else
							tooltip.Append(nearestStarSystem, " is ruled by ", owner, ", ", character, "'s ", this.KinshipDom.Verbalizer.VerbaliseRelationship(character, owner));
					}
					if (owner != leader && this.KinshipDom.AreKinRelated(character, leader))
					{
						// The blank-line separator is added only when the ruler line was written
						// first.
						if (!tooltip.IsEmpty)
							tooltip.Append(Environment.NewLine + Environment.NewLine);
						if (leader == character)
						{
							if (character == this.Game.PlayerCharacter)
								tooltip.Append(LazyText.Get(nearestStarSystem.Faction).UpperFirst(), " is led by yourself");
							else
								tooltip.Append(LazyText.Get(nearestStarSystem.Faction).UpperFirst(), " is led by ", character);
						}
						else
						if (character == this.Game.PlayerCharacter)
							tooltip.Append(LazyText.Get(nearestStarSystem.Faction).UpperFirst(), " is led by ", leader, ", your ", this.KinshipDom.Verbalizer.VerbaliseRelationship(character, leader));
						else
							tooltip.Append(LazyText.Get(nearestStarSystem.Faction).UpperFirst(), " is led by ", leader, ", ", character, "'s ", this.KinshipDom.Verbalizer.VerbaliseRelationship(character, leader));
					}
					return tooltip;
				}
				return null;
			}
		}
	}
}
