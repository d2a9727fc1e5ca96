/*
 * Character action in which an unmarried adult petitions for marriage to another unmarried adult
 * of the same house. The actor must not be the house head. Validity is layered: basic life, age
 * and marriage checks first, then a partner test on orientation traits and whether the two
 * factions are at war. Doing the action only files a petition through the marriage events.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.Marriage;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.Actions {
	internal class AskForMarriageAction : CharacterActionOnTargetCharacter {
		readonly PersonalDom PersonalDom;
		readonly MarriageDom MarriageDom;
		readonly KinshipDom KinshipDom;
		readonly WarDom WarsDom;
		readonly NegotiationDom NegotiationDom;

		public AskForMarriageAction(Game game, Character actor, Character targetCharacter) : base(game, actor, targetCharacter) {
			PersonalDom = Game.Domains.Get<PersonalDom>();
			MarriageDom = Game.Domains.Get<MarriageDom>();
			KinshipDom = Game.Domains.Get<KinshipDom>();
			WarsDom = Game.Domains.Get<WarDom>();
			NegotiationDom = Game.Domains.Get<NegotiationDom>();
		}

		public static readonly int MinGeneticDistance = Parameters.GetInt("Marriage.MinGeneticDistance");

		public override string Name {
			get { return "Marriage.AskForMarriageAction"; }
		}

		public override Cost Cost {
			get { return Cost.AP_Large; }
		}

		protected override bool IsValidSimple() {
			// The house head is excluded here, as are actors who are ill or unaware of the target.
			return Actor != null && 
					Actor.IsAlive() && 
					TargetCharacter != null &&
					TargetCharacter.IsAlive() &&
					Actor.House == TargetCharacter.House &&
					! Actor.IsHead() &&
			       Actor.IsAdult() &&
			       ! PersonalDom.IsMarried(Actor) && 
			       ! Actor.IsIll() &&
			       Actor.IsAwareOf(TargetCharacter) &&
			       TargetCharacter.IsAdult() &&
			       ! PersonalDom.IsMarried(TargetCharacter) &&
			       IsValidTargetPartner(Actor, TargetCharacter);
		}
		/// <summary>
		/// &amp;&amp; binds tighter than ||, so three alternatives apply: bisexual with any
		/// partner, opposite sex when not Gay, or same sex when Gay. A non-Gay man asking a woman
		/// passes through the second alternative.
		/// </summary>
		bool IsValidTargetPartner(Character character, Character targetCharacter) {
			EntityTraits myTraits = character.Get<EntityTraits>();
			return (myTraits.Is<Bisexual>() || character.Sex != targetCharacter.Sex && !myTraits.Is<Gay>() || character.Sex == targetCharacter.Sex && myTraits.Is<Gay>())
			       && !WarsDom.AreAtWar(character.GetFaction(), targetCharacter.GetFaction());
		}
	    public override void Do() {
			MarriageDom.MarriageEvents.PetitionMarriage(Actor, TargetCharacter);
		}
	}
}
