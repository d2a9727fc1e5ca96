/*
 * Decides the moral weight of one character arresting another. Both public entry points funnel
 * into AppendMoralActs. It adds a single MoralAct only when the target carries a CharacterArrest
 * component whose CanBeArrestedBy accepts the actor; otherwise the list comes back unchanged. The
 * act starts at -4 as a crime and collects rules for the target's house standing, heir status and
 * kinship. An offsetting rule can then be added when the target was caught red-handed or the two
 * heads lead factions at war.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom
{
	class ArrestMoralActFactory : IMoralActFactory
	{
		private readonly Game Game;
		public ArrestMoralActFactory(Game game) { Game = game; }

		public IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary)
		{
			// This overload always treats the arrest as not caught red-handed.
			return AppendMoralActs(actor, targetCharacter, false, new List<MoralAct>());
		}

		public IList<MoralAct> AppendMoralActs(Character actor, Character targetCharacter, bool caughtRedHanded, IList<MoralAct> actList)
		{
			var arrestWarranted = targetCharacter.Get<CharacterArrest>();
			if (arrestWarranted != null && arrestWarranted.CanBeArrestedBy(actor))
			{
				// The current head is only needed for the war check further down.
				var currHead = targetCharacter.GetCurrentHead();
				var ma = new MoralAct(Game, "Arrest.ArrestCrime", MoralActType.Crime, actor, targetCharacter,
					-4);

				if (targetCharacter.House.IsLeading())
					ma.AddMoralRule(new MoralRule(Game, "Arrest.ArrestLeadingMoralRule", -2));
				else
					ma.AddMoralRule(new MoralRule(Game, "Arrest.ArrestMoralRule", -1));

				var heirOfHouse = targetCharacter.Get<CharacterInheritance>().HighestRankingRulingHouseWhereHeir;
				if (heirOfHouse != null)
				{
					if (heirOfHouse.IsLeading())
						ma.AddMoralRule(new MoralRule(Game, "Arrest.ArrestLeadingHeirMoralRule", -2));
					else if (heirOfHouse.IsRuling())
						ma.AddMoralRule(new MoralRule(Game, "Arrest.ArrestRulingHeirMoralRule", -1));
				}

				KinshipMoralRuleFactory.ApplyRule(Game, ma, -2, 1);

				// These rules pass the negated current Strength, so they must come after every
				// other rule; if Strength reads -7 here, the added rule gets 7. Being caught
				// red-handed takes precedence, and the war check runs only when it is false.
				if (caughtRedHanded)
					ma.AddMoralRule(new MoralRule(Game, "Arrest.CaughtRedHandedMoralRule", (-1 * ma.Strength)));
				else if (actor.IsLeader() && currHead.IsLeader())
				{
					var faction = actor.GetFaction();
					var charFaction = currHead.GetFaction();
					// The war check compares the actor's faction with the faction of the target's
					// current head, not the target's own faction.
					if (faction.Get<FactionWars>().IsConsideredAtWarWith(charFaction))
					{
						ma.AddMoralRule(new MoralRule(Game, "Arrest.ArrestWarOpponentAgentMoralRule", -1 * ma.Strength));
					}
				}

				actList.Add(ma);
			}
			return actList;
		}

		/// <summary>
		/// Same logic as the other overload, but fills a list taken from the PooledList pool.
		/// </summary>
		public PooledList<MoralAct> GetMoralActs(Character actor, Character targetCharacter, bool caughtRedHanded)
		{
			return AppendMoralActs(actor, targetCharacter, caughtRedHanded, PooledList<MoralAct>.Get()) as PooledList<MoralAct>;
		}

		private static ILog Log = LogManager.GetLogger(typeof(ArrestMoralActFactory));
	}
}
