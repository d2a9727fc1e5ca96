/*
 * Builds one process-wide catalogue of trait groups, split into standard and non-standard lists,
 * plus a map from each trait's runtime type to its first instance. Everything is filled once in
 * the static constructor, and TraitDom.Awake reads these lists to load each game.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits
{
    /// <summary>
    /// Contains/manages the traits and groups of traits in the game.
    /// </summary>
    static class TraitLibrary
    {
        private static readonly List<TraitGroup> _StandardTraitGroupList = new List<TraitGroup>();
        public static IList<TraitGroup> StandardTraitGroupList { get; private set; }

        private static readonly List<TraitGroup> _NonStandardTraitGroupList = new List<TraitGroup>();
        public static IList<TraitGroup> NonStandardTraitGroupList { get; private set; }

        private static readonly Dictionary<Type, Trait> TypeTraitMap = new Dictionary<Type, Trait>();

        static TraitLibrary()
        {
            // The read-only views wrap the private lists, so they also show the groups added on
            // the following lines.
            StandardTraitGroupList = _StandardTraitGroupList.AsReadOnly();
            NonStandardTraitGroupList = _NonStandardTraitGroupList.AsReadOnly();
            AddTraitGroup(new AltruisimTraitGroup(), true);
            AddTraitGroup(new AggressionTraitGroup(), true);
            AddTraitGroup(new KinshipTraitGroup(), true);
            AddTraitGroup(new LoyaltyTraitGroup(), true);
            AddTraitGroup(new MaterialGainTraitGroup(), true);
            AddTraitGroup(new SocialInteractionTraitGroup(), true);
            AddTraitGroup(new SocialRulesTraitGroup(), true);
            AddTraitGroup(new SocialStandingTraitGroup(), true);
            AddTraitGroup(new SpiteTraitGroup(), true);
            AddTraitGroup(new IntelligenceTraitGroup(), true);
            AddTraitGroup(new SexualPreferenceTraitGroup()); //Not a Standard Group
            AddTraitGroup(new AttractionTraitGroup()); //Not a Standard Group
        }

        /// <summary>
        /// Null draw entries are skipped, and a trait type already mapped keeps its first instance.
        /// </summary>
        static void AddTraitGroup(TraitGroup group, bool isStandard = false)
        {
            if (isStandard)
                _StandardTraitGroupList.Add(group);
            else
                _NonStandardTraitGroupList.Add(group);

            foreach (Trait item in group.Traits)
            {
                if (item != null && !TypeTraitMap.ContainsKey(item.GetType()))
                {
                    TypeTraitMap[item.GetType()] = item;
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a type found in none of the groups.
        /// </summary>
        public static Trait GetTrait(Type traitType)
        {
            return TypeTraitMap[traitType];
        }
    }
}
