/*
 * Lets the player's character arrest a character hosted by the player's house.
 * ArrestPlayerActionFactory offers one ArrestAction per eligible character. Each ArrestAction
 * checks the target's CharacterArrest component through CanBeArrestedBy, reports the arrest
 * crime's moral acts, and calls Arrest when performed. The factory alone limits targets to
 * characters hosted by the player house; the action's own validity check does not look at
 * location.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using GameEntity = Telmetra.StarDynasties.Engine.DomainComponentModel.Entity;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Actions
{
    internal class ArrestAction : CharacterActionOnTargetCharacter
    {
        public override string Name { get { return "Arrest.ArrestAction"; } }
        /// <summary>
        /// Static, so the cost can be read without building an action; the Cost property returns
        /// this same value.
        /// </summary>
        public static readonly Cost FixedCost = Cost.AP_Small;

        public override Cost Cost { get { return FixedCost; } }

        public ArrestAction(Game game, Character actor, Character targetCharacter)
            : base(game, actor, targetCharacter)
        {
            TutorialLock = TutorialLock.ArrestAndRelease;
        }

        public override String[] GetHierarchy()
        {
            return new String[]
                       {
                           "Justice and Direct Punishment"
                       };
        }

        /// <summary>
        /// Adds a "Location" text parameter taken from the actor's house home system, not from
        /// where the target is.
        /// </summary>
        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            var d = base.GetTextParameterDictionary();
            d["Location"] = Actor.House.HomeSystem;

            return d;
        }

        public override string GetCategory(GameEntity context)
        {
            if (context is Character)
                return "Subject";

            return base.GetCategory(context);
        }

        /// <summary>
        /// False when there is no target or the target has no CharacterArrest component; otherwise
        /// the component decides through CanBeArrestedBy for this actor.
        /// </summary>
        protected override bool IsValidSimple()
        {
            if (TargetCharacter != null)
            {
                var arrest = TargetCharacter.Get<CharacterArrest>();
                return arrest != null &&
                    arrest.CanBeArrestedBy(Actor);
            }

            return false;
        }

        /// <summary>
        /// The false argument matches the flag that DoArrestCharacterEffect fills from its "Caught
        /// Red Handed" option, so a player arrest is never treated as caught red-handed here.
        /// </summary>
        public override IEnumerable<MoralAct> GetMoralActs()
        {
            var crime = Game.Domains.Get<ArrestDom>().ArrestCrime;
            return crime.AppendMoralActs(Actor, TargetCharacter, false, new List<MoralAct>());
        }

        /// <summary>
        /// Validity is checked again at execution, so an action whose conditions no longer hold
        /// does nothing. Arrest gets false in the same position where the story effect passes its
        /// caught-red-handed flag.
        /// </summary>
        public override void Do()
        {
            if(IsValidSimple())
            {
                var arrest = TargetCharacter.Get<CharacterArrest>();
                arrest.Arrest(false);
            }
        }
    }

    internal class ArrestPlayerActionFactory : PlayerActionFactory
    {
        public ArrestPlayerActionFactory(Game game) : base(game)
        {
        }

        /// <summary>
        /// Walks the player house's hosted characters by index and yields an action for each one
        /// whose CharacterArrest allows arrest by the player character; characters without the
        /// component are skipped.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions()
        {
            var locHouse = Game.PlayerHouse.Get<HouseCore>();
            for(int i = 0; i < locHouse.HostedCharacterList.Count; ++i)
            {
                var arrest = locHouse.HostedCharacterList[i].Get<CharacterArrest>();
                if (arrest != null && arrest.CanBeArrestedBy(Game.PlayerCharacter))
                    yield return new ArrestAction(Game, Game.PlayerCharacter, locHouse.HostedCharacterList[i]);
            }
        }

        /// <summary>
        /// Yields at most one action, and only when the character is hosted by the player house and
        /// arrestable by the player character.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions(Character character)
        {
            if(character.Get<CharacterCore>().HostingHouse == Game.PlayerHouse)
            {
                var arrest = character.Get<CharacterArrest>();
                if (arrest != null && arrest.CanBeArrestedBy(Game.PlayerCharacter))
                    yield return new ArrestAction(Game, Game.PlayerCharacter, character);
            }
        }
    }
}
