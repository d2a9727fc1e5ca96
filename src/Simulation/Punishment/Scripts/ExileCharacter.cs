/*
 * Exiles a character from the actor's home system and moves them into another house. The
 * single-argument overloads use the ruler of the target's location as the actor and call the
 * two-character versions. The check method explains most refusals through invalidReason. Do
 * records the exile as an event with an emotion, a status event and moral acts. Before closing
 * that event, Do calls ExileFindsRefuge, which picks the new house and records the move as a
 * nested update. The new house is the closest suitable relative's house, or otherwise a random
 * house with room in a more distant system.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Punishment;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Punishment.Morality;
using Telmetra.StarDynasties.Engine.Simulation.SocialRank.Components;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Scripts
{
    internal class ExileCharacter
    {
        private Game Game;
        /// <summary>
        /// Built once in the constructor as a crime whose general rule and kinship rule both score
        /// through bonusFunc. The kinship factory is also given the argument 1.
        /// </summary>
        public MoralActFactory ExileCharacterCrime { get; private set; }
        private PersonalDom PersonalDom;

        public ExileCharacter(Game game)
        {
            this.Game = game;
            this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
            // Penalty grows with the target's rank: Insignificant -1, Low and Medium -2, High -3, and any
            // other rank -4. The same function feeds both the general rule and the kinship rule.
            Func<Character, Character, Dictionary<string, object>, int> bonusFunc = (Character a, Character t, Dictionary<string, object> d) =>
            {
                switch (t.Get<CharacterSocialRank>().Rank)
                {
                    case Rank.Insignificant:
                        return -1;
                    case Rank.Low:
                        return -2;
                    case Rank.Medium:
                        return -2;
                    case Rank.High:
                        return -3;
                    default:
                        return -4;
                }
            };

            ExileCharacterCrime = new SimpleMoralActFactory(Game, "Punishment.ExileCharacterCrime", MoralActType.Crime,
                new MoralRuleFactory(Game, "Punishment.ExileCharacterCrimeMoralRule", bonusFunc),
                new KinshipMoralRuleFactory(Game, bonusFunc, 1));
        }

        /// <summary>
        /// Returns false when the target is null or has no location, since then there is no ruler
        /// to act.
        /// </summary>
        internal bool CanBeExiledByRuler(Character targetCharacter)
        {
            if (targetCharacter?.Location != null)
            {
                Character actor = targetCharacter.Location.GetCurrentRuler();
                return CanExileCharacter(actor, targetCharacter);
            }
            return false;
        }
        internal bool CanExileCharacter(Character actor, Character targetCharacter)
        {
            return CanExileCharacter(actor, targetCharacter, null) == VisibleValidity.Valid;
        }
        /// <summary>
        /// The first checks return InvalidHide with no text. From the home-system check onward,
        /// each failure returns InvalidShow and appends a reason to invalidReason when one is
        /// given, so the player can see why exile is unavailable.
        /// </summary>
        internal VisibleValidity CanExileCharacter(Character actor, Character targetCharacter, LazyText invalidReason)
        {
            if (actor == null || targetCharacter == null || actor == targetCharacter)
            {
                return VisibleValidity.InvalidHide;
            }
            // The actor qualifies by being either current or a ruler; one of the two is enough.
            if (!actor.IsCurrent() && !actor.IsRuler())
            {
                return VisibleValidity.InvalidHide;
            }
            if (!targetCharacter.IsAlive())
            {
                return VisibleValidity.InvalidHide;
            }
            if (actor.Location != targetCharacter.Location)
            {
                return VisibleValidity.InvalidHide;
            }
            // Both characters must share a home system, so an actor can only exile residents of
            // their own home.
            if (targetCharacter.GetHomeSystem() != actor.GetHomeSystem())
            {
                invalidReason?.Append(actor, " can only exile characters whose home is ", actor.GetHomeSystem());
                return VisibleValidity.InvalidShow;
            }
            if (targetCharacter.Get<CharacterArrest>().IsUnderArrest)
            {
                invalidReason?.Append(targetCharacter, " is under arrest and cannot be exiled");
                return VisibleValidity.InvalidShow;
            }
            if (!PersonalDom.IsAdult(targetCharacter))
            {
                invalidReason?.Append(targetCharacter, " is not an adult");
                return VisibleValidity.InvalidShow;
            }
            if (targetCharacter.IsLegal())
            {
                invalidReason?.Append(targetCharacter, " is the legal head of a house and cannot be exiled");
                return VisibleValidity.InvalidShow;
            }
            if (targetCharacter.IsAmbassador())
            {
                invalidReason?.Append(targetCharacter, " is an ambassador and cannot be exiled (they can be expelled instead)");
                return VisibleValidity.InvalidShow;
            }
            // The actor's own spouse is excluded. Other relatives are not blocked by this check.
            if (PersonalDom.GetSpouse(actor) == targetCharacter)
            {
                invalidReason?.Append(targetCharacter, " is married to ", actor);
                return VisibleValidity.InvalidShow;
            }
            return VisibleValidity.Valid;
        }

        public void Do(Character targetCharacter)
        {
            if (targetCharacter?.Location != null)
            {
                Character actor = targetCharacter.Location.GetCurrentRuler();
                Do(actor, targetCharacter);
            }
        }
        /// <summary>
        /// After the checks pass, the target gets an exile emotion that blames only the actor, plus
        /// a social status event. The crime's moral acts are then triggered, and both characters
        /// are listed before the move to a new house.
        /// </summary>
        public void Do(Character actor, Character targetCharacter)
        {
            if (CanExileCharacter(actor, targetCharacter))
            {
                if (actor.IsPlayerCharacter())
                {
                    Game.Domains.Get<TutorialDom>().EnsureShown<PunishmentTutorial>();
                }
                EventUpdate update = Game.Events.OpenUpdate("Punishment.ExileCharacterUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                update.SetLocation(actor.Location, "StarSystem");
                EmotionDom emotionDom = Game.Domains.Get<EmotionDom>();
                emotionDom.AddEventEmotion(update, "Punishment.ExiledEmotion", targetCharacter, ResponsibleParty.Solely(actor));
                SocialStatusDom statusDom = Game.Domains.Get<SocialStatusDom>();
                statusDom.AddEvent("Punishment.ExiledStatusEvent", update, targetCharacter);
                PunishmentDom punishDom = Game.Domains.Get<PunishmentDom>();
                IEnumerable<MoralActOutcome> outcomes = punishDom.ExileCharacter.ExileCharacterCrime.TriggerMoralActs(update, actor, targetCharacter);
                // The actor's minimum importance is Medium when any moral outcome has a nonzero
                // strength, and High when all are zero or there are none.
                update.AddRelatedCharacter(actor,
                    (outcomes.Any(o => o.Strength != 0) ? MinimumImportance.Medium : MinimumImportance.High),
                    "Character");
                update.AddRelatedCharacter(targetCharacter, MinimumImportance.Medium, "TargetCharacter");
                // Runs while the exile update is still open, so the refuge update it opens is
                // recorded inside this one before it closes.
                ExileFindsRefuge(actor, targetCharacter);
                
                Game.Events.CloseUpdate(update);
            }
        }

        /// <summary>
        /// Moves the exile into a new house. The first choice is the nearest related legal head
        /// whose house lies in another home system and has room. Otherwise a house with room is
        /// picked at random from farther systems. If no house is found, the target keeps their
        /// current house and no refuge update is opened.
        /// </summary>
        private void ExileFindsRefuge(Character actor, Character targetCharacter)
        {
            // Counts everyone who would move with the target, plus the target. For example, two
            // dependents give numMoving 3.
            int numMoving = Game.Domains.Get<PoliticsDom>().House.GetNumDependentIfChangeHouse(targetCharacter)+1;
            // A relative's house qualifies only if it is outside the target's current home system
            // and its fair population limit covers its living members plus the movers. For
            // example, a limit of 10 with 7 members accepts 3 movers but not 4.
            IEnumerable<Character> relativesHeads = Game.Domains.Get<KinshipDom>().GetRelatedLegalHeads(targetCharacter).Where(
                c => c.House.HomeSystem != targetCharacter.House.HomeSystem
                && c.House.Get<HouseChildrenComponent>().GetFairPopulationLimit() >= c.House.LivingMemberList.Count() + numMoving);
            House house;
            if (relativesHeads.Any())
            {
                // Kin take precedence: the house of the relative closest by kin distance is
                // chosen.
                house = Game.Domains.Get<KinshipDom>().SortByKinDistance(targetCharacter, relativesHeads).First().House;
            }
            else
            {
                List<House> houses = new List<House>();
                // Candidate systems are populated ones other than the actor's location, sorted by
                // step distance. The five nearest are skipped, so the fallback refuge lies farther
                // away.
                foreach (StarSystem system in Game.Galaxy.AllStarSystemList.Where(s => s != actor.Location && s.IsPopulated()).OrderBy(s => actor.Location.GetStepDistance(s)).Skip(5))
                {
                    foreach (House h in system.ResidentHouseList)
                    {
                        if (h.Get<HouseChildrenComponent>().GetFairPopulationLimit() >= h.LivingMemberList.Count() + numMoving)
                        {
                            houses.Add(h);
                        }
                    }
                    // The count is checked only after a whole system has been scanned, so the list
                    // can go past five. For example, 3 houses followed by 4 more gives 7
                    // candidates.
                    if (houses.Count >= 5)
                    {
                        break;
                    }
                }
                // If no system supplies a house with room, houses is empty and the exile stays in
                // their current house.
                if (houses.Count == 0)
                {
                    return;
                }
                // Each collected house has an equal chance of being chosen.
                house = houses[Game.Random.Next(houses.Count)];
            }
            // The refuge gets its own update, set in the new house's home system, naming the
            // target and listing the new house head for the player only.
            EventUpdate update = Game.Events.OpenUpdate("Punishment.ExileFoundRefugeUpdate", StoryAbstraction.LeakyDependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(house.HomeSystem, "StarSystem");
            update.AddRelatedCharacter(targetCharacter, MinimumImportance.Medium, "Character");
            update.AddRelatedCharacter(house.GetCurrentHead(), MinimumImportance.PlayerOnly);
            // The edge is set just before ChangeHouse, so it applies to the next child event
            // recorded during the move.
            Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
            Game.Domains.Get<PoliticsDom>().House.ChangeHouse(targetCharacter, house, actor);
            Game.Events.CloseUpdate(update);

        }
    }
}
