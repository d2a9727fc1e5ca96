/*
 * Offers execution threats from the actor to a current ruler, covering prisoners that the actor's
 * house holds from the ruler's house. It makes one threat per prisoner and, when there are at
 * least two, one more covering them all; for example, three such prisoners give four negotiables.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom
{
    internal class ExecuteArrestedNegotiableFactory : NegotiableFactory
    {
        public ExecuteArrestedNegotiableFactory(Game game) : base(game)
        {
            // This factory yields threats only, never asks or responses.
            GeneratesAsks = false;
            GeneratesResponses = false;
            GeneratesThreats = true;
            TutorialLock = RevisedTutorial.TutorialLock.ArrestAndRelease;
        }

        public override void AppendNegotiables(Character actor, Character targetCharacter, NegotiableType negType, IList<Negotiable> negotiableList)
        {
            if (targetCharacter.IsCurrent() && targetCharacter.IsRuler())
            {
                HouseArrest houseArrest = actor.House.Get<HouseArrest>();
                // Capacity is the full arrest count, which is an upper bound on the matching
                // prisoners.
                using (PooledList<Character> prisonerList = PooledList<Character>.Get(houseArrest.ArrestedCharacterList.Count))
                {
                    for (int i = 0; i < houseArrest.ArrestedCharacterList.Count; i++)
                    {
                        if (houseArrest.ArrestedCharacterList[i].House == targetCharacter.House)
                        {
                            prisonerList.Add(houseArrest.ArrestedCharacterList[i]);
                            // The single-prisoner list can go back to the pool after Get, because
                            // Get copies its characters into the negotiable.
                            using (PooledList<Character> individualPrisonerList = PooledList<Character>.Get(1))
                            {
                                individualPrisonerList.Add(houseArrest.ArrestedCharacterList[i]);
                                negotiableList.Add(ExecuteArrestedNegotiable.Get(Game, actor, targetCharacter, individualPrisonerList));
                            }
                        }
                    }

                    // With a single prisoner the combined threat would duplicate the individual
                    // one, so it is added only from two prisoners up.
                    if (prisonerList.Count > 1)
                    {
                        negotiableList.Add(ExecuteArrestedNegotiable.Get(Game, actor, targetCharacter, prisonerList));
                    }
                }
            }
        }
    }
}
