/*
 * Builds the catalog of installation blueprints from the loaded config bundles and sorts it into
 * pools for random generation. The pools are the always-present blueprints, a ranged pool and a
 * non-ranged pool, and each random pool keeps a parallel list of rarity weights. The constructor
 * loads the catalog once and hooks the mods-reloaded event, which reloads the catalog and then
 * relinks existing installations. Callers can look blueprints up by ID or ask for weighted random
 * draws from one pool. A draw never picks the same entry twice in one call, and it skips
 * blueprints already used by installations in the exclude list.
 */
using System.Collections.Generic;
using LumenWorks.Framework.IO.Csv;
using log4net;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations {
    /// <summary>
    /// Loads the catalog of blueprints from csv.
    /// </summary>
    class InstallationBlueprints {
        /// <summary>
        /// Each rarity step weighs 2.7 times the one below it, so Common weighs 7.29 times as much
        /// as Rare.
        /// </summary>
        const double WeightRare = 1;
        const double WeightUncommon = 2.7;
        const double WeightCommon = 7.290000000000001;
        
        /// <summary>
        /// Maps a rarity to its draw weight. Always and Special get 0, and any unlisted value
        /// throws. The reload never passes Always or Special here.
        /// </summary>
        static double GetWeight(InstallationRarity rarity) {
            switch(rarity) {
                case InstallationRarity.Always:
                    return 0;
                case InstallationRarity.Common:
                    return WeightCommon;
                case InstallationRarity.Uncommon:
                    return WeightUncommon;
                case InstallationRarity.Rare:
                    return WeightRare;
                case InstallationRarity.Special:
                    return 0;
                default:
                    throw new System.ArgumentOutOfRangeException("rarity");
            }
        }

        static ILog Log = LogManager.GetLogger(typeof(InstallationBlueprints));

        Game Game;
        Telmetra.StarDynasties.Engine.Simulation.StoryEvents.StoryEventsDom StoryEventsDom;
        InstallationsDom InstallationsDom;

        /// <summary>
        /// Full catalog, cleared and refilled in place on every reload.
        /// </summary>
        List<InstallationBlueprintElement> _InstallationBlueprintList = new List<InstallationBlueprintElement>();

        /// <summary>
        /// Read-only view over _AlwaysList. Reloading refills that same list, so the view stays
        /// current without being reassigned.
        /// </summary>
        public IList<InstallationBlueprintElement> AlwaysList { get; private set; }

        List<InstallationBlueprintElement> _AlwaysList = new List<InstallationBlueprintElement>();
        /// <summary>
        /// Index-aligned with NonRangedWeightList: the weight at position i belongs to the
        /// blueprint at position i, and the random draw relies on that pairing. RangedList and
        /// RangedWeightList follow the same rule.
        /// </summary>
        List<InstallationBlueprintElement> NonRangedList = new List<InstallationBlueprintElement>();
        List<double> NonRangedWeightList = new List<double>();
        List<InstallationBlueprintElement> RangedList = new List<InstallationBlueprintElement>();
        List<double> RangedWeightList = new List<double>();

        public InstallationBlueprints(Game game) {
            Game = game;
            StoryEventsDom = Game.Domains.Get<Telmetra.StarDynasties.Engine.Simulation.StoryEvents.StoryEventsDom>();
            InstallationsDom = Game.Domains.Get<InstallationsDom>();

            AlwaysList = _AlwaysList.AsReadOnly();

            // On every mods reload the catalog is rebuilt first and relinking runs after it, in
            // that order.
            StoryEventsDom.ModsReloadedInternal += () => {
                ReloadInstallationBlueprints();
                InstallationsDom.RelinkInstallationsWithBlueprints();
            };

            ReloadInstallationBlueprints();
        }

        /// <summary>
        /// Linear scan that returns the first blueprint whose ID matches exactly, or null when none
        /// does.
        /// </summary>
        public InstallationBlueprintElement GetBlueprint(string blueprintID) {
            for(int i = 0; i < _InstallationBlueprintList.Count; i++) {
                if(_InstallationBlueprintList[i].ID == blueprintID) {
                    return _InstallationBlueprintList[i];
                }
            }

            return null;
        }

        public void AppendWeightedRandomNonRanged(int numAppend, IList<InstallationBlueprintElement> blueprintList, IList<Installation> excludeList) {
            AppendWeightedRandomFromList(numAppend, blueprintList, NonRangedList, NonRangedWeightList, excludeList);
        }

        public void AppendWeightedRandomRanged(int numAppend, IList<InstallationBlueprintElement> blueprintList, IList<Installation> excludeList) {
            AppendWeightedRandomFromList(numAppend, blueprintList, RangedList, RangedWeightList, excludeList);
        }

        /// <summary>
        /// Clears every derived list before partitioning, so a reload never leaves blueprints from
        /// the previous catalog in a pool.
        /// </summary>
        void ReloadInstallationBlueprints() {
            _InstallationBlueprintList.Clear();
            StoryEventsDom.ConfigBundles.Append(_InstallationBlueprintList);

            _AlwaysList.Clear();
            NonRangedList.Clear();
            NonRangedWeightList.Clear();
            RangedList.Clear();
            RangedWeightList.Clear();

            for(int i = 0; i < _InstallationBlueprintList.Count; i++) {
                var blueprint = _InstallationBlueprintList[i];
                // Always blueprints go only to AlwaysList. Special ones enter no pool, so they
                // never come out of a random draw and are reachable only through GetBlueprint.
                if(blueprint.Rarity == InstallationRarity.Always) {
                    _AlwaysList.Add(blueprint);
                } else if(blueprint.Rarity != InstallationRarity.Special) {
                    if(blueprint.IsRanged) {
                        RangedList.Add(blueprint);
                        // Adding the weight right after the blueprint keeps both lists the same
                        // length and aligned.
                        RangedWeightList.Add(GetWeight(blueprint.Rarity));
                    } else {
                        NonRangedList.Add(blueprint);
                        NonRangedWeightList.Add(GetWeight(blueprint.Rarity));
                    }
                }
            }
        }

        /// <summary>
        /// Appends weighted random picks from one pool to appendList. The loop stops when
        /// appendList's total count, including anything it held on entry, equals numAppend.
        /// </summary>
        void AppendWeightedRandomFromList(int numAppend, IList<InstallationBlueprintElement> appendList, List<InstallationBlueprintElement> sourceList, List<double> sourceWeightList, IList<Installation> excludeList) {

            // When the pool is no larger than numAppend, every non-excluded entry is added with no
            // randomness, so the result can hold fewer than numAppend.
            if(sourceList.Count <= numAppend) {
                // There are fewer blueprints than necessary - just add everything
                for(int i = 0; i < sourceList.Count; i++) {
                    if(!IsExcluded(sourceList[i], excludeList)) {
                        appendList.Add(sourceList[i]);
                    }
                }
                return;
            }

            // Clone the weight list so we can modify it
            var weightListClone = new List<double>();
            weightListClone.AddFromList(sourceWeightList);

            do {
                // The drawn index is used directly on sourceList because the two lists share
                // positions.
                int index = Game.Probability.WeightedOutcome(weightListClone);
                // A zero weight at the drawn index is treated as the pool being used up. The loop
                // then ends early, having added fewer than numAppend.
                if(weightListClone[index] == 0) {
                    // We cannot get any more blueprints - the list has been exhausted
                    break;
                }
                if(!IsExcluded(sourceList[index], excludeList)) {
                    appendList.Add(sourceList[index]);
                }
                // Zeroing the weight, even for an excluded pick, stops a blueprint from being
                // drawn twice. For example, with an empty appendList, 5 blueprints, numAppend 2
                // and one excluded pick, the loop keeps drawing until two non-excluded picks land.
                weightListClone[index] = 0;
            } while(appendList.Count != numAppend);
        }

        /// <summary>
        /// Matches on blueprint ID, so any installation built from that blueprint excludes it.
        /// </summary>
        bool IsExcluded(InstallationBlueprintElement blueprint, IList<Installation> excludeList) {
            for(int i = 0; i < excludeList.Count; i++) {
                if(excludeList[i].BlueprintID == blueprint.ID) {
                    return true;
                }
            }
            return false;
        }
    }
}
