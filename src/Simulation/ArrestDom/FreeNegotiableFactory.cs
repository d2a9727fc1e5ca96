/*
 * Builds requests to free prisoners. Between two current rulers, it makes one FreeNegotiable of
 * the requested type for each prisoner the actor's house holds from the target's house and may
 * free. For the player, it makes one request about a focused, enabled member of the player's house
 * who is under arrest.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom
{
    internal class FreeNegotiableFactory : NegotiableFactory
    {
        public FreeNegotiableFactory(Game game) : base(game)
        {
            TutorialLock = RevisedTutorial.TutorialLock.ArrestAndRelease;
        }

        public override void AppendNegotiables(Character actor, Character targetCharacter, NegotiableType negType, IList<Negotiable> negotiableList)
        {
            if (actor.IsCurrent() && actor.IsRuler() && targetCharacter.IsCurrent() && targetCharacter.IsRuler())
            {
                HouseArrest houseArrest = actor.House.Get<HouseArrest>();

                for (int i = 0; i < houseArrest.ArrestedCharacterList.Count; i++)
                {
                    if (houseArrest.ArrestedCharacterList[i].House == targetCharacter.House
                        && houseArrest.ArrestedCharacterList[i].Get<CharacterArrest>().CanBeFreedBy(actor))
                    {
                        negotiableList.Add(FreeNegotiable.Get(Game, actor, targetCharacter, negType, houseArrest.ArrestedCharacterList[i]));
                    }
                }
            }
        }

        public override void AppendPlayerRequests(Entity focusedEntity, IList<Negotiable> requestList)
        {
            Character character = focusedEntity as Character;
            // Only enabled characters of the player's own house get a request; other characters
            // and non-character entities get none.
            if (character != null && character.IsEnabled && character.House == Game.PlayerHouse)
            {
                CharacterArrest arrest = character.Get<CharacterArrest>();

                if (arrest != null && arrest.IsUnderArrest)
                {
                    // As in AppendNegotiables, the actor comes from the holding house, here its
                    // current head. The player character is the target, and the type is fixed to
                    // Request.
                    requestList.Add(FreeNegotiable.Get(Game, arrest.ArrestingHouse.GetCurrentHead(), Game.PlayerCharacter, NegotiableType.Request, character));
                }
            }
        }
    }
}
