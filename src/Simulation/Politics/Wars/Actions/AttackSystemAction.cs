/*
 * Defines the action of attacking a star system and the player factory that offers it. Both the
 * validity check and the attack itself are handed to the war domain's attack-on-system handler,
 * using the actor's faction. The factory offers attacks on nearby systems whose faction is at war
 * with the player's faction. It takes the nearby systems from the league when the player is an
 * archon and from the player's faction otherwise.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Actions
{
	internal class AttackSystemAction : CharacterActionOnTargetSystem
	{
		public static readonly Cost FixedCost = new Cost( 4, 0f );

		public override string Name => "War.AttackSystemAction";
		public override Cost Cost => FixedCost;
		public override string HelpTopic => "combat";

		public AttackSystemAction( Game game, Character actor, StarSystem targetSystem )
			: base( game, actor, targetSystem )
		{
			TutorialLock = TutorialLock.WarAndAttackSystem;
		}

		public override string[] GetHierarchy()
		{
			return new string[] { "Military and War", TargetSystem.Faction.GetName(true) };
		}

		public override string GetCategory( DomainComponentModel.Entity context )
		{
			if ( context is StarSystem ) return "Military";
			return base.GetCategory(context);
		}

		protected override Dictionary<string, object> GetTextParameterDictionary()
		{
			var d = base.GetTextParameterDictionary();
			CombatMap combatMap;
			var faction = Actor.GetFaction();
			// A master faction reads its combat map from its league, and any other faction from
			// itself, matching the league/faction split the factory uses for nearby systems.
			if ( faction.IsMasterFaction() ) combatMap = faction.League.Get<CombatMap>();
			else combatMap = faction.Get<CombatMap>();
			// PWC goes to the text as a whole-number percentage: a value of 0.374 becomes
			// Math.Round(37.4) = 37.
			d["PWC"] = (int)Math.Round( combatMap.GetAttack( TargetSystem ).PWC * 100f );
			return d;
		}

		public override VisibleValidity GetValidityExt( LazyText invalidReason )
		{
			return Game.Domains.Get<WarDom>().AttackOnSystem.CanAttackSystem( Actor, TargetSystem, invalidReason );
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
		{
			var l = new List<SuggestedInfo>();
			l.Add( new SuggestedInfo( TargetSystem, typeof(SystemClaimsPanel) ) );
			l.Add( new SuggestedInfo( TargetSystem.GetCurrentLeader() ) );
			return l;
		}

		public override void Do()
		{
			Game.Domains.Get<WarDom>().AttackOnSystem.Do( Actor.GetFaction(), TargetSystem );
		}


	}

	internal class AttackSystemPlayerActionFactory : PlayerActionFactory
	{
		private Telmetra.StarDynasties.Engine.ProximitySys.ProximityDom ProximityDom;
		private WarDom WarDom;

		public AttackSystemPlayerActionFactory(Game game)
			: base(game)
		{
			ProximityDom = Game.Domains.Get<Telmetra.StarDynasties.Engine.ProximitySys.ProximityDom>();
			WarDom = Game.Domains.Get<WarDom>();
		}

		public override IEnumerable<ICharacterAction> GetActions()
		{
			IList<StarSystem> l;
			if ( Game.PlayerCharacter.IsArchon() ) l = Game.PlayerCharacter.GetLeague().Get<Simulation.ProximitySys.Components.LeagueProximity>().NearbySystemList;
			else l = Game.PlayerCharacter.GetFaction().Get<Telmetra.StarDynasties.Engine.ProximitySys.FactionProximity>().NearbySystemList;

			for ( int i = 0; i < l.Count; i++ )
			{
				// Systems without a faction are skipped before the war check, and war is always
				// tested against the player's own faction, even when the list came from the
				// league.
				if ( l[i].Faction != null && WarDom.AreAtWar( l[i].Faction, Game.PlayerCharacter.GetFaction() ) )
					yield return new AttackSystemAction( Game, Game.PlayerCharacter, l[i] );
			}
		}

		public override IEnumerable<ICharacterAction> GetActions( StarSystem starSystem )
		{
			// No war or distance check is made here, so this can yield an attack the player cannot
			// perform; GetValidityExt decides whether it is allowed.
			yield return new AttackSystemAction( Game, Game.PlayerCharacter, starSystem );
		}


	}

}
