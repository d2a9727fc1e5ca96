/*
 * Keeps a fixed set of traits together with a weighted draw over them that includes an empty
 * outcome, so a character can get one trait of the group or none.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits
{
    /// <summary>
    /// Wraps a ProbabilityDistribution of traits
    /// Provides capacity for null trait for character groups with a possiblity of no traits at all(TraitList can be 0)
    /// </summary>
    abstract class TraitGroup
    {
        IList<Trait> _TraitList;
        /// <summary>
        /// Read-only copy of the constructor's traits, without the null entry.
        /// </summary>
        public IList<Trait> TraitList { get; private set; }

        private readonly ProbabilityDistribution<Trait> TraitSet;

        public double NullFrequency { get; private set; }

        /// <summary>
        /// Every element of traits must be non-null, since its FrequencyInGroup is read as its
        /// weight; the null entry is weighted by nullFrequency. With the default 0.676 and two
        /// traits weighted 0.162 each, the weights total 1.0.
        /// </summary>
        public TraitGroup(double nullFrequency, params Trait[] traits)
        {
            NullFrequency = nullFrequency;
            var tempL = new List<Trait>();
            for (int i = 0; i < traits.Length; i++)
            {
                tempL.Add(traits[i]);
            }
            TraitList = _TraitList = tempL.AsReadOnly();
            TraitSet = new ProbabilityDistribution<Trait>(null);
            TraitSet.Add(null, nullFrequency);
            for (int i = 0; i < traits.Length; i++)
            {
                TraitSet.Add(traits[i], traits[i].FrequencyInGroup);
            }
        }

        public TraitGroup(params Trait[] traits)
            : this(TraitDom.StandardTraitNullFrequency, traits)
        {

        }

        public IEnumerable<Trait> Traits
        {
            get
            {
                return TraitSet;
            }
        }

        /// <summary>
        /// Points the distribution at the game's random source before every draw, so results follow
        /// that game's Random; a null result means no trait.
        /// </summary>
        public Trait Sample(Game game)
        {
            TraitSet.SetRandom(game.Random);
            return TraitSet.Sample();
        }
    }
}
