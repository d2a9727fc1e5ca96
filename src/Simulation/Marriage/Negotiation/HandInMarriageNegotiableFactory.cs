/*
 * Builds every marriage proposal an actor could make to a target. It returns early if their
 * factions are at war. It then collects each side's eligible characters under their marriage
 * authority. Finally it adds one negotiable for every pair PersonalDom allows to marry. Pooled
 * lists hold the candidates and are disposed when the method exits.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Marriage;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.Negotiation
{
    class HandInMarriageNegotiableFactory : NegotiableFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HandInMarriageNegotiableFactory));
        private readonly KinshipDom KinshipDom;
        private readonly PersonalDom PersonalDom;
        private readonly MarriageDom MarriageDom;
        private readonly VisibilityDom VisibilityDom;
        private readonly WarDom WarDom;

        public HandInMarriageNegotiableFactory(Game game) : base(game)
        {
            KinshipDom = Game.Domains.Get<KinshipDom>();
            PersonalDom = Game.Domains.Get<PersonalDom>();
            MarriageDom = Game.Domains.Get<MarriageDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
            WarDom = Game.Domains.Get<WarDom>();

            // Keeps this factory behind the marriage-and-children tutorial lock.
            TutorialLock = TutorialLock.MarriageChildren;
        }

        public override void AppendNegotiables(Character actor, Character targetCharacter, NegotiableType negType, IList<Negotiable> negotiableList)
        {
            // Leader pairs are tested for implicit war between factions, and all other pairs use
            // WarDom. Either way, a war stops the method before the costly candidate search.
            if (actor.IsLeader() && targetCharacter.IsLeader())
            {
                if (actor.GetFaction().Get<FactionWars>().IsImplicitlyAtWarWith(targetCharacter.GetFaction()))
                {
                    return;
                }
            }
            // Check if the two are at war before doing the massively inefficient stuff of checking acceptable marriages
            else if (WarDom.AreAtWar(actor.GetFaction(), targetCharacter.GetFaction()))
            {
                return;
            }

            // Both candidate lists come from a pool and are returned by the using blocks on every
            // exit path, including the early returns.
            using (PooledList<Character> actorOptionList = PooledList<Character>.Get(32))
            using (PooledList<Character> targetOptionList = PooledList<Character>.Get(32))
            {
                if (actor.IsCurrent())
                {
                    using (PooledList<Character> marriageList = MarriageDom.GetCharactersForWhichAuthority(actor))
                    {
                        for (int i = 0; i < marriageList.Count; i++)
                        {
                            // An actor-side candidate must be known to the target, marriageable,
                            // within the actor's normal kin distance, and not acting. Target-side
                            // candidates do not need the actor's awareness.
                            if (targetCharacter.IsAwareOf(marriageList[i]) && MarriageDom.CanBeMarried(marriageList[i]) && KinshipDom.GetKinDistanceBetween(actor, marriageList[i]) <= KinshipDom.NormalKinAtDistanceLE && marriageList[i].IsActing() == false)
                            {
                                actorOptionList.Add(marriageList[i]);
                            }
                        }
                    }
                }

                // If the actor has no one to marry off, get out 
                if (actorOptionList.Count == 0)
                {
                    // With no actor candidates, the target's list is never built.
                    return;
                }

                if (targetCharacter.IsCurrent())
                {
                    using (PooledList<Character> marriageList = MarriageDom.GetCharactersForWhichAuthority(targetCharacter))
                    {
                        for (int i = 0; i < marriageList.Count; i++)
                        {
                            if (MarriageDom.CanBeMarried(marriageList[i]) && KinshipDom.GetKinDistanceBetween(targetCharacter, marriageList[i]) <= KinshipDom.NormalKinAtDistanceLE && marriageList[i].IsActing() == false)
                            {
                                targetOptionList.Add(marriageList[i]);
                            }
                        }
                    }
                }

                // If the target has no one to marry off, get out 
                if (targetOptionList.Count == 0)
                {
                    return;
                }

                for (int i = 0; i < actorOptionList.Count; i++)
                {
                    for (int j = 0; j < targetOptionList.Count; j++)
                    {
                        // The war test has already run at the top of this method, so pairs are
                        // checked with the variant that ignores war.
                        if (MarriageDom.CanBeMarriedToEachOtherIgnoreWar(actorOptionList[i], targetOptionList[j]))
                        {
                            // Each compatible pair becomes its own negotiable. For example, 2
                            // actor candidates and 3 target candidates give up to 6 proposals.
                            negotiableList.Add(HandInMarriageNegotiable.Get(Game, actor, targetCharacter, negType, actorOptionList[i], targetOptionList[j]));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds no player requests for marriage.
        /// </summary>
        public override void AppendPlayerRequests(Engine.DomainComponentModel.Entity focusedEntity, IList<Negotiable> openerList)
        {
        }
    }
}
