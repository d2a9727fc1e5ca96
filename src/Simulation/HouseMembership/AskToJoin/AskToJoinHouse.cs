/*
 * Lets a character invite a blood relative from another house into their own house, and produces
 * the matching player suggestion and action. The constructor caches the domain services it needs,
 * registers an action factory with the house membership domain and adds itself to the suggestion
 * generator. CanAskToJoinHouse decides whether an invitation is possible, or whether a rejected
 * one should still be shown. WillAccept scores the target's willingness from approval values. Ask
 * runs both checks in that order, then either records a refusal event for the player or moves the
 * target into the actor's house inside an event update.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Utility;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.HouseMembership.AskToJoin
{
    internal class AskToJoinHouse : ISuggestionGenerator
    {
        private readonly Game Game;
        private readonly HouseMembershipDom HouseMembershipDom;
        private readonly KinshipDom KinshipDom;
        private readonly PersonalDom PersonalDom;
        private readonly PoliticsDom PoliticsDom;
        private readonly RelationshipsDom RelationshipsDom;
        private readonly EmotionDom EmotionDom;
        private readonly RolesDom RolesDom;

        public AskToJoinHouse(Game game)
        {
            Game = game;

            HouseMembershipDom = Game.Domains.Get<HouseMembershipDom>();
            KinshipDom = Game.Domains.Get<KinshipDom>();
            PersonalDom = Game.Domains.Get<PersonalDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            RolesDom = Game.Domains.Get<RolesDom>();

            // The factory reaches CanAskToJoinHouse through HouseMembershipDom.AskToJoin rather
            // than through a direct reference to this object.
            HouseMembershipDom.AddPlayerActionFactory(new AskToJoinPlayerActionFactory(Game));

            Game.Domains.Get<SuggestionGenerator>()
                   .Add(this);
        }

        IEnumerable<IPlayerSuggestion> ISuggestionGenerator.GetSuggestions()
        {
            // The pooled list goes back to the pool when the using block ends, which for this
            // iterator happens when enumeration finishes or the enumerator is disposed.
            using (var validKin = PooledList<Character>.Get(16))
            {
                foreach (var c in KinshipDom.GetAllCloseKin(Game.PlayerCharacter))
                    if (CanAskToJoinHouse(Game.PlayerCharacter, c))
                        validKin.Add(c);
                // One valid relative gives a suggestion that names that character. Two or more
                // give a single suggestion listing them all, built from a plain List copy of the
                // pooled list. No valid relatives give no suggestion.
                if (validKin.Count == 1)
                    yield return new SimplePlayerSuggestion(Game, 
                                            "icon_kinclose",
                                            SuggestionGenerator.IconInfo,
                                            LazyText.Get(validKin[0], " (your ", KinshipDom.Verbalizer.VerbaliseGeneticRelationship(Game.PlayerCharacter, validKin[0]), ") could be asked to join your house, as you are a closer blood relative than his current master"),
                                            new SuggestedInfo(validKin[0]));
                else if (validKin.Count > 1)
                    yield return new SimplePlayerSuggestion(Game,
                                            "icon_kinclose",
                                            SuggestionGenerator.IconInfo,
                                            LazyText.Get(new ParamedScript(Game, "We could ask the following blood relatives to join our house;" + Environment.NewLine + "{listAsList(0)}", new List<Character>(validKin))));
            }
        }

        /// <summary>
        /// Returns InvalidHide when the action should not appear at all. Returns InvalidShow when
        /// it should appear but fail, and in that case appends a reason to invalidReason if one was
        /// passed. Checks run in a fixed order, so the first rule that fails decides the result and
        /// the reason text.
        /// </summary>
        public VisibleValidity CanAskToJoinHouse(Character actor, Character targetCharacter, LazyText invalidReason)
        {
            // A target with no house has no head to compare against, so it is hidden.
            if (actor == null || targetCharacter == null || targetCharacter.House == null)
                return VisibleValidity.InvalidHide;
            // The actor must be current and legal, and heads of house and dead characters are
            // never offered.
            if (!actor.IsCurrent() || !actor.IsLegal() || targetCharacter.IsHead() || !targetCharacter.IsAlive())
                return VisibleValidity.InvalidHide;

            // Characters who already share the actor's house are hidden.
            if (actor.House == targetCharacter.House)
                return VisibleValidity.InvalidHide;

            var targetGeneticDistance = KinshipDom.GetGeneticDistanceBetween(actor, targetCharacter);
            // Targets whose genetic distance from the actor is 1000000 or more are hidden rather
            // than shown as invalid.
            if (targetGeneticDistance >= 1000000)
                return VisibleValidity.InvalidHide;

            if (targetCharacter.IsUnderArrest())
                return VisibleValidity.InvalidHide;
            // The target's legal head is the relative the actor has to compete with. If there is
            // none, the target is hidden.
            var headCurrentCharacter = targetCharacter.GetLegalHead();

            if (headCurrentCharacter == null)
                return VisibleValidity.InvalidHide;

            // The actor must be at least as close a relative as the current head. For example, a
            // head at distance 2 and an actor at distance 3 gives InvalidShow, while equal
            // distances pass.
            if (KinshipDom.GetGeneticDistanceBetween(headCurrentCharacter, targetCharacter) < targetGeneticDistance)
            {
                if (invalidReason != null)
                    invalidReason.Append(headCurrentCharacter, " is a closer relative to ", targetCharacter, " than ", actor);
                return VisibleValidity.InvalidShow;
            }
            if (!targetCharacter.IsAdult())
            {
                if (invalidReason != null)
                    invalidReason.Append(targetCharacter, " is still a child");
                return VisibleValidity.InvalidShow;
            }

            // Only a spouse in the same house blocks the move; a spouse in another house does not.
            if (PersonalDom.IsMarried(targetCharacter) && PersonalDom.GetSpouse(targetCharacter).House == targetCharacter.House)
            {
                if (invalidReason != null)
                    invalidReason.Append(targetCharacter, " is married to another member of ", targetCharacter.House);
                return VisibleValidity.InvalidShow;
            }
            // Every dependent who would move with the target must be no closer to the current head
            // than to the actor. The first dependent that fails this check ends the loop with
            // InvalidShow.
            var someCharacters = PoliticsDom.House.GetChangeHouseDependents(targetCharacter, targetCharacter.House);
            foreach (var dependent in someCharacters)
                if (KinshipDom.GetGeneticDistanceBetween(dependent, headCurrentCharacter) < KinshipDom.GetGeneticDistanceBetween(dependent, actor))
                {
                    if (invalidReason != null)
                        invalidReason.Append(targetCharacter, " has a dependent (", dependent, "), who is a closer relative to ", headCurrentCharacter, " than to ", actor);
                    return VisibleValidity.InvalidShow;
                }
            return VisibleValidity.Valid;
        }

        /// <summary>
        /// A shorthand with no reason text. Only Valid counts as true, so both kinds of invalid
        /// result give false.
        /// </summary>
        public bool CanAskToJoinHouse(Character actor, Character targetCharacter)
        {
            return CanAskToJoinHouse(actor, targetCharacter, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// Adds four approval terms mapped through ExtraMath.LinearMapClamp and a council penalty,
        /// and accepts only when the total is strictly above zero. A council member loses 0.75, so
        /// the other four terms must add up to more than 0.75 for that member to accept.
        /// </summary>
        public bool WillAccept(Character actor, Character targetCharacter)
        {
            var targetHead = targetCharacter.GetLegalHead();
            var actorHead = targetCharacter.GetCurrentHead();
            return 
                //I like them?
                +ExtraMath.LinearMapClamp(RelationshipsDom.GetAdjApprovalTowards(targetCharacter, actor), -1, 1, 0, 2)
                //they like me?
                + ExtraMath.LinearMapClamp(RelationshipsDom.GetAdjApprovalTowards(actor, targetCharacter), -1, 0, 1, 0, 1, 1.5f)
                //I like my master?
                + ExtraMath.LinearMapClamp(RelationshipsDom.GetAdjApprovalTowards(targetCharacter, targetHead), -1, 1, 0, -2)
                //my master likes me?
                + ExtraMath.LinearMapClamp(RelationshipsDom.GetAdjApprovalTowards(targetHead, targetCharacter), -1, 0, 1, 0, -1, -1.5f)
                //I'm in a job, so I dont want my master competition
                + (RolesDom.IsCouncilMember(targetCharacter) ? -.75f : 0)
                > 0f;
        }

        /// <summary>
        /// Returns without effect when CanAskToJoinHouse fails. A refusal only creates an event
        /// when the actor is the player character, so refusals between AI characters leave no
        /// record.
        /// </summary>
        public void Ask(Character actor, Character targetCharacter)
        {
            if (!CanAskToJoinHouse(actor, targetCharacter))
                return;
            if (!WillAccept(actor, targetCharacter))
            {
                if (actor.IsPlayerCharacter())
                {
                    // The refusal update is hidden and gives the actor an emotion that blames only
                    // the target. It is opened and then closed once it has been filled in.
                    var data = Game.Events.OpenUpdate("HouseMembership.RefusedToJoinUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                    data.SetLocation(targetCharacter.Location);
                    data.AddRelatedCharacter(targetCharacter);
                    data.AddRelatedCharacter(actor, MinimumImportance.PlayerOnly);
                    data.IsHidden = true;
                    EmotionDom.AddEventEmotion(data, "HouseMembership.RefusedToJoinEmotion", actor, ResponsibleParty.Solely(targetCharacter, 1), 1);
                    Game.Events.CloseUpdate(data);
                }
                return;
            }

            // Read before ChangeHouse moves the target, so the related characters and emotions use
            // the head of the house the target is leaving.
            var targetHead = targetCharacter.GetCurrentHead();
            // Player actors and AI actors get different event keys.
            var update = Game.Events.OpenUpdate(actor.IsPlayerCharacter() ? "HouseMembership.JoinYourHouseUpdate" : "HouseMembership.JoinHouseOfKinUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(actor.Location);
            update.AddRelatedCharacter(targetCharacter, MinimumImportance.High);
            update.AddRelatedCharacter(actor, MinimumImportance.PlayerOnly, "Head");
            update.AddRelatedCharacter(targetHead, MinimumImportance.PlayerOnly);
            // Set while the target is still a member, so the parameter names the house being left.
            update.SetParameter("House", targetCharacter.House);
            EmotionDom.AddEventEmotion(update, "HouseMembership.JoinedOnAskedEmotion", targetCharacter, ResponsibleParty.Solely(actor, 1), 1);
            // The old head's emotion splits responsibility equally between the actor and the
            // target, while the other two emotions each blame one party.
            EmotionDom.AddEventEmotion(update, "HouseMembership.JoinedOnSrcHeadEmotion", targetHead, ResponsibleParty.Equal(actor, targetCharacter), 1);
            EmotionDom.AddEventEmotion(update, "HouseMembership.JoinedOnDstHeadEmotion", actor, ResponsibleParty.Solely(targetCharacter, 1), 1);
            // The move happens while the update is still open, before CloseUpdate, so it is
            // recorded as part of this event.
            PoliticsDom.House.ChangeHouse(targetCharacter, actor.House, targetCharacter);
            Game.Events.CloseUpdate(update);
        }
    }
}
