/*
 * Supplies the factory base whose CanOnlyTargetDomainSystems and CanOnlyTargetDomainNearbySystems
 * flags drive the rules in AssignmentOnSystem, plus a player action that picks a target system.
 * The action binds the assignee to each unassigned assignment from the factory. It then lists
 * every distinct target system that validity does not hide and opens the star-system chooser once.
 * The chosen system goes to the subclass's GetAssignment(StarSystem), and if nothing is chosen the
 * action returns null.
 */
using System;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    internal abstract class AssignmentOnSystemFactory : AssignmentFactory
    {
        /// <summary>
        /// Set by subclasses; AssignmentOnSystem reads it for validation, integrity checks,
        /// subscriptions and event handling.
        /// </summary>
        public bool CanOnlyTargetDomainSystems { get; protected set; }
        /// <summary>
        /// Set by subclasses; it requires a foreign target near the domain, and it also decides
        /// whether neighbour-change events are subscribed.
        /// </summary>
        public bool CanOnlyTargetDomainNearbySystems { get; protected set; }

        public AssignmentOnSystemFactory(Game game, string name, HouseRole relatedSkill, Type assignmentType, string assignmentNameScriptKey)
            : base(game, name, relatedSkill, assignmentType, assignmentNameScriptKey)
        {
        }

        protected abstract class AssigneePlayerActionOnSystem<TFactory> : AssigneePlayerAction<TFactory> 
            where TFactory : AssignmentOnSystemFactory
        {
            /// <summary>
            /// Builds the assignment for one system; it is used for the result and for each
            /// system's info text.
            /// </summary>
            protected abstract AssignmentOnSystem GetAssignment(StarSystem targetSystem);

            public AssigneePlayerActionOnSystem(Game game, TFactory factory, Character assignee)
                : base(game, factory, assignee)
            {
            }

            protected override Assignment GetAssignment()
            {
                StarSystem chosenSystem = null;

                using (var assList = Factory.GetUnassignedValidPlayer())
                using (var systemHashSet = PooledHashSet<StarSystem>.Get())
                using (var systemList = PooledList<StarSystem>.Get(assList.Count))
                {
                    for (int i = 0; i < assList.Count; i++)
                    {
                        assList[i].SetAssignee(TargetCharacter);
                        // Unlike the house variant, InvalidShow targets are also listed here; the
                        // chooser predicate then returns false for them because it requires Valid.
                        if (assList[i].IsValid(null) != VisibleValidity.InvalidHide)
                        {
                            StarSystem system = (assList[i] as AssignmentOnSystem).TargetSystem;

                            // The set drops duplicate targets, while the list keeps first-seen
                            // order.
                            if (systemHashSet.Add(system))
                            {
                                systemList.Add(system);
                            }
                        }
                    }

                    chosenSystem = Game.ShowChooseStarSystemRequest(true,
                        systemList, GetChooseStarSystemTitle(), AppendInfo, s =>
                        {
                            // Only the first assignment aiming at s is checked; it must be fully
                            // Valid and its cost payable by the actor, and a system with no match
                            // returns false.
                            for (int i = 0; i < assList.Count; i++)
                            {
                                if ((assList[i] as AssignmentOnSystem).TargetSystem == s)
                                {
                                    return assList[i].IsValid(null) == VisibleValidity.Valid
                                        && assList[i].GetCost().CanPay(Actor);
                                }
                            }

                            return false;
                        });

                    // Null means the chooser returned no system, so no assignment is built.
                    if (chosenSystem == null)
                    {
                        return null;
                    }
                }

                return GetAssignment(chosenSystem);
            }

            /// <summary>
            /// Because the field is static inside a generic class, each closed TFactory type has
            /// its own cached mapper, which appends ".ChooseSystemTitle".
            /// </summary>
            private static CachedStringOperation GetChooseSystemTitleKey =
                new CachedStringOperation(s => s + ".ChooseSystemTitle");

            protected virtual string GetTitleScriptKey()
            {
                // A factory-specific title, such as "Raid.ChooseSystemTitle" for a Name of "Raid",
                // is used only when Parameters holds a value for it; otherwise the generic system
                // title is used.
                string key = GetChooseSystemTitleKey.Map(Name);

                if (Parameters.IsKeyPresentWithValue(key))
                {
                    return key;
                }
                else
                {
                    return "Assignment.ChooseTargetSystemTitle";
                }
            }

            protected virtual void AppendInfo(StarSystem targetSystem, LazyText text)
            {
                // Writes the system as a header line, then appends the info of a newly built
                // assignment for that system.
                text.Append(targetSystem, Environment.NewLine);

                Assignment assignment = GetAssignment(targetSystem);

                AppendInfo(assignment, text);
            }

            protected LazyText GetChooseStarSystemTitle()
            {
                return Game.ParsingManager.AppendParsedTextByKey(GetTitleScriptKey(),
                    LazyText.Get());
            }
        }
    }
}
