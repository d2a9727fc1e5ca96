/*
 * Story properties that expose combat odds to the story system. WinChanceAgainst compares two
 * fleets' projected strengths through CombatPrediction and scales the 0..1 estimate up to the
 * 0..100 range set in its constructor. AttackerWinChance reads a faction's CombatMap prediction
 * for attacking a system. WinChanceOfLeastFavourableDefense asks a faction's or league's combat
 * map for the worst defensive prediction, narrowed by three optional links. The last two return
 * the PWC field of a CombatMap prediction.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Creator
{
	class WinChanceAgainst : NumericPropertyOfRelationship<Simulation.Military.Fleet, Simulation.Military.Fleet>
	{
		public WinChanceAgainst() : base(0, 100)
		{
			HelpInfo = "The probability that this fleet will win a combat against the other fleet";
		}

		protected override float GetValue (Simulation.Military.Fleet fleet, Simulation.Military.Fleet other)
		{
			// Example: an estimate of 0.35 becomes 35, matching the 0..100 bounds passed to the
			// base constructor.
			return CombatPrediction.EstimateProbWinCombat(fleet.ProjectedStrength, other.ProjectedStrength)*100;
		}

		public override string GetDescriptionScript ()
		{
			return "probability of winning a combat against " + Link.GetDescriptionScript();
		}

	}
	class AttackerWinChance : NumericPropertyOfRelationship<StarSystem, Faction>
	{
		public AttackerWinChance() : base(
			null, 
			"Chance of the given faction winning a combat against the sovereign owner of the given system (0..1)",
			0, 1, 
			"Faction")
		{}

		protected override float GetValue (StarSystem starSystem, Faction faction)
		{
			var combatMap = faction.Get<CombatMap>();
			// A faction without a CombatMap component yields 0, the bottom of this property's 0..1
			// range, instead of failing.
			if(combatMap == null)
				return 0f;

			CombatMap.CombatPrediction probAttack = combatMap.GetAttack(starSystem);
			return probAttack.PWC;
		}
		
		public override string GetDescriptionScript ()
		{
			return "probability of being conquered by " + Link.GetDescriptionScript();
		}


	}

	class WinChanceOfLeastFavourableDefense : NumericProperty<Faction>
	{
		Link<Faction> AttackingFactionLink;
		Link<Faction> DefendingFactionLink;
		Link<StarSystem> DefendingSystemLink;

		public WinChanceOfLeastFavourableDefense() : base(null, null, -100, 100) 
		{
		//Help
			HelpInfo = "Finds the least favourable defensive combat that matches the given parameters\r\n" + 
				       "and returns the win chance (0..1) of that combat.";

			// Each link is built with a trailing true flag and help text that calls it optional;
			// whatever Get returns for an unset link, null included, is passed straight on to
			// GetLeastFavourableAttackFrom.
			AddFixedChild(AttackingFactionLink = new Link<Faction>("Attacking Faction", 
					"If set, considers attacks only from this faction", true));

			AddFixedChild(DefendingFactionLink = new Link<Faction>("Defending Sub Faction", 
					"If set, considers attacks only on this faction.  This is only relevant when \r\n" +
					"applied to a defending league, and you want to consider defenses on one faction\r\n" +
					"within the league.  If left unset, will consider attacks on this faction, or any\r\n" +
					"of its vassals if it is a master faction.", true));

			AddFixedChild(DefendingSystemLink = new Link<StarSystem>("Defending System", 
					"If set, considers attacks only on this system", true));
			
		}
		
		public override float GetValue (Faction faction)
		{
			Faction attackingFaction = AttackingFactionLink.Get();
			Faction defendingFaction = DefendingFactionLink.Get();
			StarSystem defendingSystem = DefendingSystemLink.Get();

			CombatMap combatMap;
			// A master faction is judged through its league's LeagueCombatMap, and any other
			// faction through its own FactionCombatMap.
			if(faction.IsMasterFaction())
				combatMap = faction.League.Get<LeagueCombatMap>();
			else
				combatMap = faction.Get<Simulation.Combat.Components.FactionCombatMap>();

			CombatMap.CombatPrediction combatChance = combatMap.GetLeastFavourableAttackFrom(attackingFaction, defendingFaction, defendingSystem);
			return combatChance.PWC;
		}
		
		public override string GetDescriptionScript()
		{
			var attackingFaction = AttackingFactionLink.Get();
			var defendingFaction = DefendingFactionLink.Get();
			var defendingSystem = DefendingSystemLink.Get();

			using(var text = TextBuilder.Get())
			{
				text.Append("win probability in the least favourable defense");

				// Example: with a system, a defending faction and an attacker all set, the text
				// reads "win probability in the least favourable defense on <system> in <faction>
				// when attacked by <attacker>". With only the defending faction set, it uses " on
				// <faction>" instead.
				if(defendingSystem != null)
				{
					text.Append(" on ").Append(defendingSystem.GetName(false));
					
					if(defendingFaction != null)
						text.Append(" in ").Append(defendingFaction.GetName(false));
				}
				else if(defendingFaction != null)
					text.Append(" on ").Append(defendingFaction.GetName(false));

				if(attackingFaction != null)
					text.Append(" when attacked by ").Append(attackingFaction.GetName(false));

				return text.ToString();
			}
		}
	}
}
