/*
 * Manages a house's council seats. It checks who may sit on the council or take a role, builds the
 * player's decision with appoint, replace, move and swap options, and performs the state change
 * behind each option. Each change opens and closes its own event update, and emotions, status
 * events and moral acts are attached to that update. SetCouncilMember re-checks validity when a
 * choice is carried out, routing non-members to AppointOrReplace and sitting members to
 * MoveOrSwap. FireCouncilMember and replacement go through Fire, which triggers predicted crime
 * acts before calling RemovedFromCouncil. A firing is recorded against the character, and that
 * record blocks reappointment by the same head for two years.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Roles;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Scripts
{
    internal class CouncilMemberManagement
    {
        private readonly Game Game;
        private readonly RolesDom RolesDom;
        private readonly MoralityDom MoralityDom;
        private readonly EmotionDom EmotionDom;
        private readonly SocialStatus.SocialStatusDom SocialStatusDom;
        private readonly PersonalDom PersonalDom;

        public CouncilMemberManagement(Game game)
        {
            Game = game;
            RolesDom = Game.Domains.Get<RolesDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            SocialStatusDom = Game.Domains.Get<SocialStatus.SocialStatusDom>();
            PersonalDom = Game.Domains.Get<PersonalDom>();
        }

        public bool CanBeOnCouncil(Character character)
        {
            // The bool overloads pass a null reason, and only an exact Valid result counts as
            // true.
            return CanBeOnCouncil(character, null) == VisibleValidity.Valid;
        }

        public VisibleValidity CanBeOnCouncil(Character character, LazyText invalidReason)
        {
            // These failures are hidden: a null or dead character, one without a house or in a
            // disabled house, a non-adult, or the head never appears as a candidate.
            if (character == null || character.House == null || !character.IsAlive() || !character.House.IsEnabled || !PersonalDom.IsAdult(character) || character.IsHead())
            {
                return VisibleValidity.InvalidHide;
            }
            if (character.IsAmbassador())
            {
                // Ambassadors are shown as invalid with a reason that points to a recall.
                // invalidReason may be null, as it is when called through the bool overload.
                invalidReason?.Append(character, " is currently an ambassador for ", character.House, " and would need to be recalled before they can be placed on the council");
                return VisibleValidity.InvalidShow;
            }
            return VisibleValidity.Valid;
        }

        public bool CanBeAssignedToCouncilForRole(Character character, HouseRole role)
        {
            return CanBeAssignedToCouncilForRole(character, role, null) == VisibleValidity.Valid;
        }

        public VisibleValidity CanBeAssignedToCouncilForRole(Character character, HouseRole role, LazyText invalidReason)
        {
            VisibleValidity visibleValidity = CanBeOnCouncil(character, invalidReason);
            if (visibleValidity != VisibleValidity.Valid)
            {
                return visibleValidity;
            }
            // With no current head there is no one to make the appointment, so the option is
            // hidden.
            Character currentHead = character.GetCurrentHead();
            if (currentHead == null)
            {
                return VisibleValidity.InvalidHide;
            }
            // A character who already holds this very role is hidden, so a sitting member is only
            // offered seats they do not hold.
            if (RolesDom.GetCouncilMember(character.House, role) == character)
            {
                return VisibleValidity.InvalidHide;
            }
            CharacterRoles characterRoles = character.Get<CharacterRoles>();
            // Example: if fired at tick T, the same head is blocked while T >= now −
            // YearsToTicks(2). One year later the block still applies, and just over two years
            // later it lifts. A different head is not blocked.
            if (characterRoles.LastCharacterToFireMeFromCouncil == currentHead && characterRoles.LastCharacterToFireMeFromCouncil_Tick >= Game.Galaxy.CurrentTime.Tick - TimeDom.YearsToTicks(2f))
            {
                invalidReason?.Append(currentHead, " cannot promote ", character, " to their council because they recently fired them from it");
                return VisibleValidity.InvalidShow;
            }
            return VisibleValidity.Valid;
        }

        public void ChoosePlayerCouncilMember(HouseRole role, bool canKeepCurrent = true)
        {
            Character councilMember = RolesDom.GetCouncilMember(Game.PlayerHouse, role);
            // The update is opened before the decision is built and closed as that decision at the
            // end, so every choice belongs to this one event.
            EventUpdate eventUpdate = Game.Events.OpenUpdate("Roles.ChangeOrAppointCouncilMemberDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            eventUpdate.SetLocation(Game.PlayerHouse.HomeSystem);
            if (councilMember != null)
            {
                eventUpdate.AddRelatedCharacter(councilMember, MinimumImportance.PlayerOnly);
            }
            eventUpdate.SetParameter("Role", role);
            Decision decision = new Decision(Game.PlayerCharacter);
            // With canKeepCurrent, a choice that does nothing is added, leaving the seat as it is,
            // whether empty or filled.
            if (canKeepCurrent)
            {
                if (councilMember == null)
                {
                    decision.AddChoice(new DecisionChoice(Game, "ChangeOrAppointCouncilMember.KeepEmptyChoice", delegate
                    {
                    }));
                }
                else
                {
                    decision.AddChoice(new DecisionChoice(Game, "ChangeOrAppointCouncilMember.KeepCurrentChoice", delegate
                    {
                    }, new DecisionChoice.Config
                    {
                        RelatedCharacter = councilMember,
                        ParameterDictionary = new Dictionary<string, object>
                        {
                            { "Character", councilMember },
                            {
                                "Skill",
                                (int)Math.Round(councilMember.Get<CharacterRoles>().GetSkillLevel(role))
                            }
                        }
                    }));
                }
            }
            // Candidates and their skills are gathered in parallel pooled lists, which are
            // returned when the using block ends.
            using (PooledList<Character> candidateList = PooledList<Character>.Get(Game.PlayerHouse.LivingMemberList.Count))
            using (PooledList<float> skillLevelList = PooledList<float>.Get(candidateList.Count))
            {
                // Iterates the real living members of the player's house, skipping anyone
                // CanBeAssignedToCouncilForRole rejects, including the current holder of this
                // role.
                for (int i = 0; i < Game.PlayerHouse.LivingMemberList.Count; i++)
                {
                    Character character = Game.PlayerHouse.LivingMemberList[i];
                    if (CanBeAssignedToCouncilForRole(character, role))
                    {
                        candidateList.Add(character);
                        skillLevelList.Add(character.Get<CharacterRoles>().GetSkillLevel(role));
                    }
                }
                // The lists are sorted as a pair and then both reversed, which keeps index j
                // matching each candidate with their own skill level.
                Sorting.QuickSort(skillLevelList, candidateList);
                MemoryHelper.ReverseList(skillLevelList);
                MemoryHelper.ReverseList(candidateList);
                for (int j = 0; j < candidateList.Count; j++)
                {
                    // The loop-local copy gives each delegate its own candidate, so the delegates
                    // never read the pooled list after it is released.
                    Character member = candidateList[j];
                    // Non-members get Appoint or Replace choices carrying the predicted moral
                    // outcomes. Existing members, who hold a different seat, get Move or Swap
                    // choices without outcomes.
                    if (!RolesDom.IsCouncilMember(member))
                    {
                        if (councilMember == null)
                        {
                            decision.AddChoice(new DecisionChoice(Game, "ChangeOrAppointCouncilMember.AppointChoice", delegate
                            {
                                // The fixed cost is paid only when this choice is picked, before
                                // the seat change.
                                ChangeOrAppointCouncilMemberPlayerAction.FixedCost.Pay(Game.PlayerCharacter);
                                SetCouncilMember(member, role);
                            }, new DecisionChoice.Config
                            {
                                RelatedCharacter = member,
                                MoralActOutcomes = RolesDom.PromoteToCouncilMoralActFactory.GetOutcomes(Game.PlayerCharacter, member, role),
                                ParameterDictionary = new Dictionary<string, object>
                                {
                                    { "Character", member },
                                    {
                                        "Skill",
                                        (int)Math.Round(skillLevelList[j])
                                    }
                                }
                            }));
                        }
                        else
                        {
                            decision.AddChoice(new DecisionChoice(Game, "ChangeOrAppointCouncilMember.ReplaceChoice", delegate
                            {
                                ChangeOrAppointCouncilMemberPlayerAction.FixedCost.Pay(Game.PlayerCharacter);
                                SetCouncilMember(member, role);
                            }, new DecisionChoice.Config
                            {
                                RelatedCharacter = member,
                                MoralActOutcomes = RolesDom.PromoteToCouncilMoralActFactory.GetOutcomes(Game.PlayerCharacter, member, role),
                                ParameterDictionary = new Dictionary<string, object>
                                {
                                    { "Character", member },
                                    { "PrevCharacter", councilMember },
                                    {
                                        "Skill",
                                        (int)Math.Round(skillLevelList[j])
                                    }
                                }
                            }));
                        }
                    }
                    else if (councilMember == null)
                    {
                        decision.AddChoice(new DecisionChoice(Game, "ChangeOrAppointCouncilMember.MoveChoice", delegate
                        {
                            ChangeOrAppointCouncilMemberPlayerAction.FixedCost.Pay(Game.PlayerCharacter);
                            SetCouncilMember(member, role);
                        }, new DecisionChoice.Config
                        {
                            RelatedCharacter = member,
                            ParameterDictionary = new Dictionary<string, object>
                            {
                                { "Character", member },
                                {
                                    "Skill",
                                    (int)Math.Round(skillLevelList[j])
                                }
                            }
                        }));
                    }
                    else
                    {
                        decision.AddChoice(new DecisionChoice(Game, "ChangeOrAppointCouncilMember.SwapChoice", delegate
                        {
                            ChangeOrAppointCouncilMemberPlayerAction.FixedCost.Pay(Game.PlayerCharacter);
                            SetCouncilMember(member, role);
                        }, new DecisionChoice.Config
                        {
                            RelatedCharacter = member,
                            ParameterDictionary = new Dictionary<string, object>
                            {
                                { "Character", member },
                                { "OtherCouncilMember", councilMember },
                                {
                                    "Skill",
                                    (int)Math.Round(skillLevelList[j])
                                }
                            }
                        }));
                    }
                }
            }
            Game.Events.CloseAsDecision(eventUpdate, decision);
        }

        public void SetCouncilMember(Character member, HouseRole role)
        {
            // Invalid calls are ignored without a message. The check also keeps a character from
            // being assigned to a seat they already hold.
            if (CanBeAssignedToCouncilForRole(member, role))
            {
                if (!RolesDom.IsCouncilMember(member))
                {
                    AppointOrReplace(member, role);
                }
                else
                {
                    MoveOrSwap(member, role);
                }
            }
        }

        public void FireCouncilMember(Character councilMember)
        {
            Fire(councilMember, null);
        }

        public void RemovedFromCouncil(Character councilMember, Character blamedCharacter, bool applyEmotion = true)
        {
            // .Value throws InvalidOperationException if the character has no role, so callers
            // must pass a current council member.
            HouseRole role = RolesDom.GetRole(councilMember).Value;
            EventUpdate eventUpdate = Game.Events.OpenUpdate("Roles.RemovedFromCouncilUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            // The update is located where the character is, not at the home system used by
            // promotions and role changes.
            eventUpdate.SetLocation(councilMember.Location);
            eventUpdate.AddRelatedCharacter(councilMember, MinimumImportance.High, "Character");
            if (blamedCharacter != null)
            {
                eventUpdate.AddRelatedCharacter(blamedCharacter, MinimumImportance.PlayerOnly);
            }
            RolesDom.SetCouncilMember(councilMember.House, null, role);
            RolesDom.SetRole(councilMember, councilMember.GetCurrentHead(), null);
            // The blamed character is passed on to CharacterRoles. A null one also leaves the
            // emotion below with no responsible party.
            councilMember.Get<CharacterRoles>().CharacterFiredMeFromCouncil(blamedCharacter);
            if (applyEmotion)
            {
                // Fire passes false here when a head removes themselves, so no emotion is added in
                // that case.
                EmotionDom.AddEventEmotion(eventUpdate, "RemovedFromCouncilEmotion", councilMember, (blamedCharacter == null) ? null : ResponsibleParty.Solely(blamedCharacter), 1f);
            }
            Game.Events.CloseUpdate(eventUpdate);
        }

        private void AppointOrReplace(Character member, HouseRole role)
        {
            House house = member.House;
            StarSystem homeSystem = house.HomeSystem;
            Character currentHead = house.GetCurrentHead();
            EventUpdate eventUpdate = Game.Events.OpenUpdate("PromotedToCouncilUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            eventUpdate.SetLocation(homeSystem);
            eventUpdate.AddRelatedCharacter(member, MinimumImportance.High, "Character");
            eventUpdate.AddRelatedCharacter(currentHead, MinimumImportance.PlayerOnly);
            eventUpdate.SetParameter("Role", role);
            Character councilMember = RolesDom.GetCouncilMember(house, role);
            // The occupant is fired first, with member as beneficiary so the firing acts are
            // grouped with them. Doing this after SetCouncilMember would let Fire's removal clear
            // the seat just given to member.
            if (councilMember != null)
            {
                Fire(councilMember, member);
            }
            if (RolesDom.GetRole(member) != role)
            {
                RolesDom.SetRole(member, currentHead, role);
            }
            RolesDom.SetCouncilMember(house, member, role);
            // The head is named as solely responsible for the promotion emotion. The status event
            // and favour acts are attached to the same update.
            EmotionDom.AddEventEmotion(eventUpdate, "PromotedToCouncilEmotion", member, ResponsibleParty.Solely(currentHead), 1f);
            SocialStatusDom.AddEvent("Roles.BecomeCouncilMemberStatusEvent", eventUpdate, member);
            // Only favour acts are triggered here, because the crime acts for the replaced holder
            // were already triggered inside Fire.
            MoralityDom.TriggerMoralActs(eventUpdate, RolesDom.PromotedToCouncilFavour.GetMoralActs(currentHead, member));
            Game.Events.CloseUpdate(eventUpdate);
        }

        private void MoveOrSwap(Character councilMember, HouseRole role)
        {
            House house = councilMember.House;
            // .Value throws if the member has no role. That role is the seat they vacate.
            HouseRole oldRole = RolesDom.GetRole(councilMember).Value;
            Character occupant = RolesDom.GetCouncilMember(house, role);
            Character currentHead = house.GetCurrentHead();
            // The update key distinguishes a plain move from a swap, and the swap parameters name
            // the displaced character and the role they receive.
            EventUpdate eventUpdate = Game.Events.OpenUpdate((occupant == null) ? "CouncilMemberRoleChangedUpdate" : "CouncilMemberRoleSwappedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            eventUpdate.SetLocation(house.HomeSystem);
            eventUpdate.AddRelatedCharacter(councilMember, MinimumImportance.High, "Character");
            if (occupant != null)
            {
                eventUpdate.AddRelatedCharacter(occupant, MinimumImportance.PlayerOnly);
            }
            eventUpdate.AddRelatedCharacter(currentHead, MinimumImportance.PlayerOnly);
            eventUpdate.SetParameter("Role", role);
            if (occupant != null)
            {
                eventUpdate.SetParameter("SwappedChar", occupant);
                eventUpdate.SetParameter("SwappedRole", oldRole);
            }
            // Example: A sits in role X and B in role Y. Moving A to Y sets A's role and seat to
            // Y, overwriting B's seat, and then B is given X and A's old seat. If Y is empty, A
            // moves and seat X is cleared instead.
            RolesDom.SetRole(councilMember, currentHead, role);
            RolesDom.SetCouncilMember(house, councilMember, role);
            if (occupant == null)
            {
                RolesDom.SetCouncilMember(house, null, oldRole);
            }
            else
            {
                RolesDom.SetRole(occupant, currentHead, oldRole);
                RolesDom.SetCouncilMember(house, occupant, oldRole);
            }
            Game.Events.CloseUpdate(eventUpdate);
        }

        private void Fire(Character character, Character beneficiary)
        {
            // The head is read from the fired character's house. The head is both the one blamed
            // and, through PredictMoralActsFromRemoveFromCouncil, the one committing the crime,
            // unless they fire themselves.
            Character currentHead = character.House.GetCurrentHead();
            HouseRole role = RolesDom.GetRole(character).Value;
            // A head removing themselves gets the "personally" update, no crime acts and, through
            // the last argument to RemovedFromCouncil, no emotion.
            EventUpdate eventUpdate = Game.Events.OpenUpdate((character != currentHead) ? "Roles.FiredFromCouncilUpdate" : "Roles.FiredFromCouncilPersonallyUpdate", StoryAbstraction.LeakyDependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            eventUpdate.SetLocation(character.Location);
            eventUpdate.AddRelatedCharacter(character, MinimumImportance.High, "Character");
            eventUpdate.AddRelatedCharacter(currentHead, MinimumImportance.PlayerOnly);
            IEnumerable<MoralAct> moralActs = PredictMoralActsFromRemoveFromCouncil(character, currentHead);
            if (beneficiary != null)
            {
                // Grouping the acts with the beneficiary ties the firing to the person who takes
                // the seat.
                MoralityDom.GroupInConspiracy(moralActs, new Character[] { beneficiary });
            }
            MoralityDom.TriggerMoralActs(eventUpdate, moralActs);
            // This is set just before RemovedFromCouncil, so the edge applies to the removal
            // update opened there as a child of this one.
            Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
            RemovedFromCouncil(character, currentHead, character != currentHead);
            Game.Events.CloseUpdate(eventUpdate);
        }

        private IEnumerable<MoralAct> PredictMoralActsFromRemoveFromCouncil(Character character, Character blamedCharacter)
        {
            // Example: a head firing another member of their house yields the crime acts, while a
            // removal blamed on nobody, or on the removed character themselves, yields an empty
            // sequence.
            if (blamedCharacter != null && blamedCharacter != character && blamedCharacter == character.GetCurrentHead())
            {
                return RolesDom.FiredFromCouncilCrime.GetMoralActs(blamedCharacter, character);
            }
            return Enumerable.Empty<MoralAct>();
        }
    }
}
