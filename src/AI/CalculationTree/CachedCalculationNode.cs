using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree
{
    /// <summary>
    /// A specialized version of calculation node that allows us to cache calculations per key type
    /// </summary>
    abstract class CachedCalculationNode<TKey> : CalculationNode where TKey : class
    {
        private readonly Dictionary<TKey, float> CachedValueMap = new Dictionary<TKey, float>();
        private WorldTime CacheTimestamp;

        public CachedCalculationNode( string name, IEnumerable<ICalculationNode> children ) : this(null, name, children)
        {
        }

        public CachedCalculationNode( Game game, string name, IEnumerable<ICalculationNode> children  )
            : base( game, name, children )
        {
        }

        public CachedCalculationNode( Game game )
            : this( game, null, new ICalculationNode[0] )
        {
        }

        public CachedCalculationNode( IEnumerable<ICalculationNode> children ) 
            : this( null, null, children )
        {
        }

        protected float GetValue( TKey key )
        {
            // Early out 0.0, cached functions would be dependent on character settlement values
            if ( key == null )
            {
                return 0.0f;
            }

            float value;

            // If we are cleared out as a result of a time change, generate value
            if ( CacheTimestamp == null || this.Game.Galaxy.CurrentTime.IsLaterThan( CacheTimestamp ) )
            {
                // invalidate cache
                CachedValueMap.Clear();

                // update timestamp
                CacheTimestamp = this.Game.Galaxy.CurrentTime;

                // calculate current value for this key
                CachedValueMap[key] = value = CalculateCachedValue( key );
            }
            else if ( !CachedValueMap.TryGetValue( key, out value ) )
            {
                CachedValueMap[key] = value = CalculateCachedValue( key );
            }

            return value;
        }

        protected abstract float CalculateCachedValue( TKey key );
    }
}
