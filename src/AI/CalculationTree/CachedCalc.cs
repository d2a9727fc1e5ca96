/*
 * Memoizes a child calculation for each combination of selected context values, and discards every
 * stored value when the galaxy time changes or the Reset parameter is set.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree
{
    class CachedCalc : CalculationNode
    {
        private readonly string[] Keys;
        private readonly BoolCalcParam ResetParam;

        private readonly Dictionary<int, float> Cache = new Dictionary<int, float>();
        private WorldTime CacheTime;

        public CachedCalc( Game game, ICalculationNode baseCalculation, params string[] keys )
            : base( game, baseCalculation )
        {
            Keys = keys;

            CacheTime = Game.Galaxy.CurrentTime;

            AddParams( ResetParam = new BoolCalcParam( "Reset", false ) );
        }

        public override float GetValue( Dictionary<string, object> context )
        {
            // Folds the hash codes of the context values named in Keys into one int, starting at
            // 17 and multiplying by 23 each step. With one key whose value hashes to 5, the key is
            // 17*23+5 = 396. Null values are skipped. Each named key must be present in the
            // context, because the dictionary indexer throws on a missing key.
            int key = 17;
            for ( int i = 0; i < Keys.Length; i++ )
            {
                object contextValue = context[Keys[i]];
                if ( contextValue != null )
                {
                    key = key * 23 + contextValue.GetHashCode();
                }
            }

            // If we are forcing a reload, recalc
            // or the citime has changed
            if ( ResetParam.ValueAsBool || !CacheTime.IsTheSameAs(Game.Galaxy.CurrentTime) )
            {
                // Reset parameter
                ResetParam.Value = 0.0f;

                // Reset cache
                Cache.Clear();
                // Storing the new time lets later calls at this same time reuse the refilled
                // cache. The reset flag cleared above forces only one recalculation.
                CacheTime = Game.Galaxy.CurrentTime;
            }
            else
            {
                // Use cache
                float cachedValue;
                if ( Cache.TryGetValue( key, out cachedValue ) )
                    return cachedValue;
            }

            // No cache, calc value, populate cache
            float value = BaseCalculation.GetValue( context );
            Cache[key] = value;

            return value;
        }
    }
}
