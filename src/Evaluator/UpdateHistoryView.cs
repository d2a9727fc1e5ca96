/*
 * Fills a pooled, reusable list of visible updates drawn from the game's update history, either
 * for a time window or for a given subject entity. Each UpdateBy method clears the list and walks
 * every graph's update trees recursively, parent before children. It keeps only nodes whose
 * abstraction is LeakyDependent or LeakyIndependent. Subject filtering asks whether the update's
 * location, or any related character, was linked to the entity at the time the update occurred.
 * Other variants also apply an inclusive importance threshold and report the importance range
 * found. Get binds the game and its core and visibility domains, and OnRelease drops them.
 */
using System.Collections;
using System.Collections.Generic;
using log4net;
using System;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Views;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Evaluator
{
    public class UpdateHistoryView : DisposablePooledObject
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UpdateHistoryView));

        private Game Game;
        private CoreDom CoreDom;
        private VisibilityDom VisibilityDom;

        #region Constructors/Static Creation
        internal static UpdateHistoryView Get(Game game)
        {
            // Recycled instances come back from the pool, so every field that depends on the game
            // is assigned here rather than in the constructor.
            var result = DisposablePooledObject.Get(() => { return new UpdateHistoryView(); }, 128);

            result.Game = game;
            result.CoreDom = game.Domains.Get<CoreDom>();
            result.VisibilityDom = game.Domains.Get<VisibilityDom>();

            return result;
        }
        #endregion

        #region Variables

        private XList<VisibleUpdate> _UpdateList = new XList<VisibleUpdate>();
        public IList<VisibleUpdate> UpdateList
        {
            get { return _UpdateList.AsReadOnlyReuse(); }
        }

        #endregion

        #region Constructors
        private UpdateHistoryView()
        {
        }
        #endregion

        #region Pool Methods
        protected override void OnRelease()
        {
            Game = null;
            CoreDom = null;
            VisibilityDom = null;
            // The list is cleared so a released view holds no updates while it waits in the pool.
            _UpdateList.Clear();
        }
        #endregion

        #region Public Methods
        public void UpdateByTimePeriod(WorldTime fromTime, WorldTime toTime = null)
        {
            // A null bound means open-ended, so passing null alone returns every graph.
            if (fromTime == null)
                fromTime = WorldTime.MinValue;

            if (toTime == null)
                toTime = WorldTime.MaxValue;

            _UpdateList.Clear();

            IList<VisibleUpdateGraph> allUpdates = Game.UpdateHistory.GetGraphList();
            for (int updatePageIndex = 0; updatePageIndex < allUpdates.Count; updatePageIndex++)
            {
                VisibleUpdateGraph updateGraph = allUpdates[updatePageIndex];
                // A graph is judged only by the time of its first tree, inclusive at both ends,
                // and if it passes, all of its trees contribute. Each graph must hold at least one
                // tree, or this index throws.
                if (updateGraph.UpdateTreeList[0].TimeOccurred.IsLaterThanOrTheSame(fromTime) &&
                    toTime.IsLaterThanOrTheSame(updateGraph.UpdateTreeList[0].TimeOccurred))
                {
                    for (int updateTreeIndex = 0; updateTreeIndex < updateGraph.UpdateTreeList.Count; updateTreeIndex++)
                    {
                        AddAllUpdates(updateGraph.UpdateTreeList[updateTreeIndex]);
                    }
                }
            }
        }

        public void UpdateByContext(ViewBase subject)
        {
            // A model that is not an Entity is passed on as a null subject.
            UpdateByContext(subject.Model as Entity);
        }

        public void UpdateByContext(ViewBase subject, int importanceThreshold)
        {
            UpdateByContext(subject.Model as Entity, importanceThreshold);
        }

        #endregion

        #region Internal Methods
        internal void UpdateByContext(Entity entity)
        {
            // Unlike the time query, every graph is searched; the relation is tested per update
            // rather than per graph.
            _UpdateList.Clear();

            IList<VisibleUpdateGraph> allUpdates = Game.UpdateHistory.GetGraphList();
            for (int updatePageIndex = 0; updatePageIndex < allUpdates.Count; updatePageIndex++)
            {
                VisibleUpdateGraph updateGraph = allUpdates[updatePageIndex];
                for (int updateTreeIndex = 0; updateTreeIndex < updateGraph.UpdateTreeList.Count;
                     updateTreeIndex++)
                {
                    AddAllRelatedUpdates(updateGraph.UpdateTreeList[updateTreeIndex], entity);
                }
            }
        }

        internal void UpdateByContext(Entity entity, int importanceThreshold)
        {
            _UpdateList.Clear();

            IList<VisibleUpdateGraph> allUpdates = Game.UpdateHistory.GetGraphList();
            for (int updatePageIndex = 0; updatePageIndex < allUpdates.Count; updatePageIndex++)
            {
                VisibleUpdateGraph updateGraph = allUpdates[updatePageIndex];
                for (int updateTreeIndex = 0; updateTreeIndex < updateGraph.UpdateTreeList.Count; updateTreeIndex++)
                {
                    AddAllRelatedUpdates(updateGraph.UpdateTreeList[updateTreeIndex], entity, importanceThreshold);
                }
            }
        }

        internal void UpdateByContext(Entity entity, int importanceThreshold,
            out int minImportance, out int maxImportance)
        {
            _UpdateList.Clear();

            // The start values are the extremes, so any real importance replaces them. If nothing
            // related is found, min stays int.MaxValue and max stays int.MinValue, which marks an
            // empty range.
            minImportance = int.MaxValue;
            maxImportance = int.MinValue;

            IList<VisibleUpdateGraph> allUpdates = Game.UpdateHistory.GetGraphList();
            for (int updatePageIndex = 0; updatePageIndex < allUpdates.Count; updatePageIndex++)
            {
                VisibleUpdateGraph updateGraph = allUpdates[updatePageIndex];
                for (int updateTreeIndex = 0; updateTreeIndex < updateGraph.UpdateTreeList.Count; updateTreeIndex++)
                {
                    int treeMin, treeMax;
                    AddAllRelatedUpdates(updateGraph.UpdateTreeList[updateTreeIndex], entity, importanceThreshold,
                                         out treeMin, out treeMax);
                    minImportance = Math.Min(minImportance, treeMin);
                    maxImportance = Math.Max(maxImportance, treeMax);
                }
            }
        }
        #endregion

        #region Private Methods
        private void AddAllUpdates(VisibleUpdate update, bool forceAddRoot = false)
        {
            // forceAddRoot applies only to this node. Children are visited with the default, so
            // each child is judged by its own abstraction.
            if (forceAddRoot || 
                update.Abstraction == StoryAbstraction.LeakyDependent ||
                update.Abstraction == StoryAbstraction.LeakyIndependent)
            {
                _UpdateList.Add(update);
            }

            // Children are visited after their parent, so the list comes out in depth-first
            // pre-order.
            for (int i = 0; i < update.ChildList.Count; ++i)
            {
                AddAllUpdates(update.ChildList[i]);
            }
        }

        private void AddAllRelatedUpdates(VisibleUpdate update, Entity subject)
        {
            // A node that is not leaky is skipped itself, but its children are still searched.
            if (update.Abstraction == StoryAbstraction.LeakyDependent ||
                update.Abstraction == StoryAbstraction.LeakyIndependent)
            {
                if (IsRelated(update, subject))
                {
                    _UpdateList.Add(update);
                }
            }

            for (int i = 0; i < update.ChildList.Count; ++i)
            {
                AddAllRelatedUpdates(update.ChildList[i], subject);
            }
        }

        private void AddAllRelatedUpdates(VisibleUpdate update, Entity subject, int importanceThreshold)
        {
            if (update.Abstraction == StoryAbstraction.LeakyDependent ||
                update.Abstraction == StoryAbstraction.LeakyIndependent)
            {
                // The threshold is inclusive: an update of importance 5 is kept when the threshold
                // is 5.
                if (IsRelated(update, subject) && importanceThreshold <= update.Importance)
                {
                    _UpdateList.Add(update);
                }
            }

            for (int i = 0; i < update.ChildList.Count; ++i)
            {
                AddAllRelatedUpdates(update.ChildList[i], subject, importanceThreshold);
            }
        }

        private void AddAllRelatedUpdates(VisibleUpdate update, Entity subject, int importanceThreshold,
                                          out int minImportance, out int maxImportance)
        {
            minImportance = int.MaxValue;
            maxImportance = int.MinValue;

            if (update.Abstraction == StoryAbstraction.LeakyDependent ||
                update.Abstraction == StoryAbstraction.LeakyIndependent)
            {
                if (IsRelated(update, subject))
                {
                    // The range covers every related leaky update, whether or not it passes the
                    // threshold. Example: related importances 3 and 7 with threshold 5 add only
                    // the 7, yet report min 3 and max 7.
                    int updateImportance = update.Importance;
                    minImportance = Math.Min(minImportance, updateImportance);
                    maxImportance = Math.Max(maxImportance, updateImportance);

                    if (importanceThreshold <= updateImportance)
                    {
                        _UpdateList.Add(update);
                    }
                }
            }

            for (int i = 0; i < update.ChildList.Count; ++i)
            {
                int treeMin, treeMax;
                // Each child subtree reports its own range, which is folded into this node's; an
                // empty subtree returns the extremes and so changes nothing.
                AddAllRelatedUpdates(update.ChildList[i], subject, importanceThreshold, out treeMin, out treeMax);
                minImportance = Math.Min(minImportance, treeMin);
                maxImportance = Math.Max(maxImportance, treeMax);
            }
        }

        private bool IsRelated(VisibleUpdate update, Entity subject)
        {
            // The location is checked first and short-circuits; a null location skips straight to
            // the characters.
            if (update.Update.Location != null && IsRelated(update.Update.Location, subject, update.TimeOccurred))
            {
                return true;
            }

            var characters = update.RelatedCharacterList;
            for (int i = 0; i < characters.Count; i++)
            {
                // Membership is tested at the update's own time, so a character who has since
                // changed house, faction, league or home system still matches the subject they
                // belonged to then.
                if (IsRelated(characters[i], subject: subject, atTime: update.TimeOccurred))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsRelated(Character character, Entity subject, WorldTime atTime)
        {
            if (character == subject)
            {
                return true;
            }

            // A subject that is none of the four types below matches only by identity.
            var house = subject as House;
            if (house != null)
            {
                if (character.GetHouseAtTime(atTime) == house)
                {
                    return true;
                }
            }

            var starSystem = subject as StarSystem;
            if (starSystem != null)
            {
                // Home system, faction and league all come from the core domain's traversal,
                // resolved at atTime.
                if (CoreDom.Traversal.GetHomeSystemAtTime(character, atTime) == starSystem)
                {
                    return true;
                }
            }

            var faction = subject as Faction;
            if (faction != null)
            {
                if (CoreDom.Traversal.GetFactionAtTime(character, atTime) == faction)
                {
                    return true;
                }
            }

            var league = subject as League;
            if (league != null)
            {
                if (CoreDom.Traversal.GetLeagueAtTime(character, atTime) == league)
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsRelated(StarSystem starSystem, Entity subject, WorldTime atTime)
        {
            // Unlike the character check, this one has no House case, so a House subject never
            // matches through a location.
            if (starSystem == subject)
            {
                return true;
            }

            // Related to system because it happened in a system owned by the faction
            var faction = subject as Faction;
            if (faction != null)
            {
                if (starSystem.GetFactionAtTime(atTime) == faction)
                {
                    return true;
                }
            }

            var league = subject as League;
            if (league != null)
            {
                // League membership of a system comes from the traversal, while the faction
                // ownership above is read from the system itself.
                if (CoreDom.Traversal.GetLeagueAtTime(starSystem, atTime) == league)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
