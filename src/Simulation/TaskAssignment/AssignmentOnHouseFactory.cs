/*
 * Provides a factory base whose CanOnlyTargetVassalHouses flag drives the vassal rule in
 * AssignmentOnHouse, plus a player action that asks which house to target. The action takes the
 * factory's unassigned assignments, binds each one to the assignee and keeps the distinct target
 * houses that are fully valid. If any of those houses is not ruling, the player gets a decision
 * event with one choice per house. Otherwise each house is offered through its home system on the
 * star-system chooser. Either way, the chosen house is passed to the subclass's
 * GetAssignment(House).
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    internal abstract class AssignmentOnHouseFactory : AssignmentFactory
    {
        /// <summary>
        /// Set by subclasses; AssignmentOnHouse reads it when it validates, runs integrity checks
        /// and subscribes to events.
        /// </summary>
        public bool CanOnlyTargetVassalHouses { get; protected set; }

        public AssignmentOnHouseFactory(Game game, string name, HouseRole relatedSkill, Type assignmentType, string assignmentNameScriptKey)
            : base(game, name, relatedSkill, assignmentType, assignmentNameScriptKey)
        {
        }

        protected abstract class AssigneePlayerActionOnHouse<TFactory> : AssigneePlayerAction<TFactory>
            where TFactory : AssignmentOnHouseFactory
        {
            /// <summary>
            /// Builds the assignment for one house; it is used both for the final result and for
            /// the chooser's info text.
            /// </summary>
            protected abstract AssignmentOnHouse GetAssignment(House targetHouse);

            public AssigneePlayerActionOnHouse(Game game, TFactory factory, Character assignee)
                : base(game, factory, assignee)
            {
            }

            protected override Assignment GetAssignment()
            {
                House chosenHouse = null;

                // All three collections are pooled and disposed at the end of this block,
                // including assList, which the chooser predicate reads.
                using (var assList = Factory.GetUnassignedValidPlayer())
                using (var houseHashSet = PooledHashSet<House>.Get())
                using (var houseList = PooledList<House>.Get(assList.Count))
                {
                    bool foundNonRuler = false;

                    for (int i = 0; i < assList.Count; i++)
                    {
                        // Binding the assignee before IsValid makes the validity reflect this
                        // character.
                        assList[i].SetAssignee(TargetCharacter);

                        if (assList[i].IsValid(null) == VisibleValidity.Valid)
                        {
                            House house = (assList[i] as AssignmentOnHouse).TargetHouse;

                            // The hash set drops duplicate targets, while houseList keeps
                            // first-seen order for the choices and systems.
                            if (houseHashSet.Add(house))
                            {
                                houseList.Add(house);

                                if (!house.IsRuling())
                                {
                                    foundNonRuler = true;
                                }
                            }
                        }
                    }

                    // The system branch maps a pick back through RulingHouse, which can only
                    // recover ruling houses, so a single non-ruling valid house switches to a
                    // decision that lists every house.
                    if (foundNonRuler)
                    {
                        // Ask the player some questions

                        EventUpdate update = Game.Events.OpenUpdate("Assignment.ChooseTargetHouseDecisionUpdate");
                        update.SetLocation(Actor.Location, null);
                        update.AddRelatedCharacter(TargetCharacter, MinimumImportance.PlayerOnly, null);

                        Decision decision = new Decision(Actor);

                        for (int i = 0; i < houseList.Count; i++)
                        {
                            House house = houseList[i];

                            // Each iteration captures its own house local, so picking a choice
                            // writes that house into chosenHouse, the variable later passed to
                            // GetAssignment.
                            decision.AddChoice(new DecisionChoice(
                                Game,
                                "Assignment.ChooseTargetHouseChoice",
                                () => chosenHouse = house,
                                new DecisionChoice.Config
                                {
                                    ParameterDictionary = new Dictionary<string, object> {{"House", house}}
                                }
                            ));
                        }

                        Game.Events.CloseAsDecision(update, decision);
                    }
                    else
                    {
                        // No non-rulers; shortcut the process

                        using (var systemList = PooledList<StarSystem>.Get(houseList.Count))
                        {
                            for (int i = 0; i < houseList.Count; i++)
                            {
                                systemList.Add(houseList[i].HomeSystem);
                            }

                            // Each house contributes its home system to the list; the predicate
                            // decides which listed systems can be picked.
                            StarSystem system = Game.ShowChooseStarSystemRequest(true, systemList,
                                GetChooseStarSystemTitle(), AppendInfo, s =>
                                {
                                    // Only the first assignment whose target's home system is s
                                    // counts: it must be Valid and its cost payable by the actor,
                                    // and a system with no match returns false.
                                    for (int i = 0; i < assList.Count; i++)
                                    {
                                        if ((assList[i] as AssignmentOnHouse).TargetHouse.HomeSystem == s)
                                        {
                                            return assList[i].IsValid(null) == VisibleValidity.Valid
                                                && assList[i].GetCost().CanPay(Actor);
                                        }
                                    }

                                    return false;
                                });

                            // A null system means nothing was chosen, so the action yields no
                            // assignment.
                            if (system == null)
                            {
                                return null;
                            }

                            // Turns the chosen system back into a house through its ruling house.
                            chosenHouse = system.RulingHouse;
                        }
                    }
                }

                return GetAssignment(chosenHouse);
            }

            /// <summary>
            /// Because the field is static inside a generic class, each closed TFactory type has
            /// its own instance; it appends ".ChooseSystemTitle" to a name.
            /// </summary>
            private static CachedStringOperation GetChooseSystemTitleKey =
                new CachedStringOperation(s => s + ".ChooseSystemTitle");

            protected virtual string GetTitleScriptKey()
            {
                // For a Name of "Raid" the key is "Raid.ChooseSystemTitle"; the generic title key
                // is used when Parameters has no value for it.
                string key = GetChooseSystemTitleKey.Map(Name);

                if (Parameters.IsKeyPresentWithValue(key))
                {
                    return key;
                }
                else
                {
                    return "Assignment.ChooseTargetHouseTitle";
                }
            }

            protected virtual void AppendInfo(StarSystem targetSystem, LazyText text)
            {
                // Writes the ruling house as a header line, then builds a fresh assignment for
                // that house and appends its info through the Assignment overload.
                text.Append(targetSystem.RulingHouse, Environment.NewLine);

                Assignment assignment = GetAssignment(targetSystem.RulingHouse);

                AppendInfo(assignment, text);
            }

            protected LazyText GetChooseStarSystemTitle()
            {
                // Parses whichever title key was selected into a new LazyText.
                return Game.ParsingManager.AppendParsedTextByKey(GetTitleScriptKey(),
                    LazyText.Get());
            }
        }
    }
}
