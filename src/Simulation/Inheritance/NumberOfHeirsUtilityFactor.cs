/*
 * Scores inheritance security by counting up to three natural heirs and looking up ValueOfNumHeir
 * at that count, which requires the table to have at least four entries. Heirs are found by
 * calling IdentifyNaturalHeir repeatedly, each time passing the heirs found so far. GetValueMasked
 * counts only heirs believed alive through MaskedIsAlive, while GetPrototypicalUtility counts the
 * first three heirs found whether alive or not. GetValue returns the masked score minus the
 * prototypical one.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance
{
    class NumberOfHeirsUtilityFactor : UtilityFactor
    {
        static readonly float[] ValueOfNumHeir = PrototypicalUtility.ValueOfNumHeir;

        readonly InheritanceDom InheritanceDom;

        public NumberOfHeirsUtilityFactor(Game game)
			: base(game, "Inheritance Security")
        {
            InheritanceDom = Game.Domains.Get<InheritanceDom>();
        }

        /// <summary>
        /// Registers this factor in a caller-supplied list of utility factors.
        /// </summary>
        public void AddTo(IList<IUtilityFactor> factorList)
        {
            factorList.Add(this);
        }

        public override float GetValue(Character character)
        {
            // Example: heirs A (dead), B and C. Masked counts B and C, giving ValueOfNumHeir[2],
            // while unmasked gives [3], so GetValue = V[2] - V[3].
            return GetValueMasked(character) - GetValueUnmasked(character);
        }

        public float GetValueMasked(Character character)
        {
            float value = 0;
            // The numbers 30 and 3 are starting capacities of the pooled lists; the using blocks
            // return the lists to the pool.
            using (var historicalHeirs = PooledList<Character>.Get(30))
            {
                // Count the number of living heirs
                using (var livingHeirs = PooledList<Character>.Get(3))
                {
                    for (;;)
                    {
                        // Passing every heir found so far, dead ones included, makes each call
                        // return a new heir, so the search moves past dead heirs until none remain
                        // or three living heirs are found.
                        Character nextHeir = InheritanceDom.IdentifyNaturalHeir(character, historicalHeirs);
                        if (nextHeir == null) break;

                        historicalHeirs.Add(nextHeir);

                        CharacterCore nextHeirCore = nextHeir.Get<CharacterCore>();
                        if (nextHeirCore.MaskedIsAlive.Value)
                        {
                            livingHeirs.Add(nextHeir);
                            if (livingHeirs.Count == 3) break;
                        }
                    }
                    value += ValueOfNumHeir[livingHeirs.Count];
                }
            }
            return value;
        }

        public float GetValueUnmasked(Character character)
        {
            return GetPrototypicalUtility(character);
        }

        /// <summary>
        /// Inheritance doesn't change over time, so this is also the prototypical estimate.
        /// </summary>
        public float GetPrototypicalUtility(Character character)
        {
            float value = 0;
            using (var historicalHeirs = PooledList<Character>.Get(3))
            {
                // Stops after three heirs or when IdentifyNaturalHeir returns null, so the index
                // into ValueOfNumHeir is always 0 to 3.
                for (;;)
                {
                    Character nextHeir = InheritanceDom.IdentifyNaturalHeir(character, historicalHeirs);
                    if (nextHeir == null) break;

                    historicalHeirs.Add(nextHeir);
                    //no masking in this version
                    if (historicalHeirs.Count == 3) break;
                }
                value += ValueOfNumHeir[historicalHeirs.Count];
            }
            return value;
        }
    }
}
