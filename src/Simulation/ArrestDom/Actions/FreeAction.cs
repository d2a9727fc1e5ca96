/*
 * Lets the player's character free prisoners held by the player's house. FreePlayerActionFactory
 * offers one FreeAction per character the house holds. Each FreeAction checks CanBeFreedBy on the
 * target's CharacterArrest component and calls Free with the actor when performed. Unlike
 * ArrestAction, it adds no text parameters or moral acts.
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
using GameEntity = Telmetra.StarDynasties.Engine.DomainComponentModel.Entity;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Actions
{
    internal class FreeAction : CharacterActionOnTargetCharacter
    {
        public override string Name { get { return "Arrest.FreeAction"; } }
        public override Cost Cost { get { return Cost.AP_Small; } }

        public FreeAction(Game game, Character actor, Character targetCharacter)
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

        public override string GetCategory(GameEntity context)
        {
            if (context is Character)
                return "Subject";

            return base.GetCategory(context);
        }

        /// <summary>
        /// False for a missing target or a missing CharacterArrest component; otherwise
        /// CanBeFreedBy decides for this actor.
        /// </summary>
        protected override bool IsValidSimple()
        {
            if (TargetCharacter != null)
            {
                var arrest = TargetCharacter.Get<CharacterArrest>();
                return arrest != null && arrest.CanBeFreedBy(Actor);
            }

            return false;
        }

        /// <summary>
        /// Rechecks validity first so a stale action does nothing. The actor goes into the same
        /// Free argument that the release story effect fills with its blamed character.
        /// </summary>
        public override void Do()
        {
            if(IsValidSimple())
            {
                var arrest = TargetCharacter.Get<CharacterArrest>();
                arrest.Free(Actor);
            }
        }
    }

    internal class FreePlayerActionFactory : PlayerActionFactory
    {
        public FreePlayerActionFactory(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Yields one action for every entry in the player house's arrested list without checking
        /// CanBeFreedBy; that check happens when each action's validity is tested.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions()
        {
            var houseArrest = Game.PlayerHouse.Get<HouseArrest>();
            for(int i = 0; i < houseArrest.ArrestedCharacterList.Count; ++i)
                yield return new FreeAction(Game, Game.PlayerCharacter, houseArrest.ArrestedCharacterList[i]);

        }

        /// <summary>
        /// Yields an action only when the character's arrest component names the player house as
        /// the arresting house; freeability is again left to IsValidSimple.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions(Character character)
        {
            var arrest = character.Get<CharacterArrest>();
            if(arrest!=null && arrest.ArrestingHouse == Game.PlayerHouse)
                yield return new FreeAction(Game, Game.PlayerCharacter, character);
        }
    }
}
