/*
 * Holds negotiation-time overrides of the kin distance between pairs of characters. The first Set
 * after a clear starts a masking session and registers the object with the negotiation mask
 * resetter. ClearMasking ends the session and drops every stored pair. Get returns an override
 * only while masking and returns -1 otherwise, which callers must treat as "no override".
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship.Negotiation
{
    class MaskedKinDistance : IResettableMask
    {
        readonly Game Game;
        readonly MaskResetter Resetter;
        bool IsMasking;

        struct CharPair
        {
            public readonly Character X;
            public readonly Character Y;

            public CharPair(Character x, Character y)
            {
                // performing a check in this constructor to make sure the 
                // pair is ordered makes it so that we know we won't
                // have problems comparing CharPair objects that are the 
                // same pair, but were constructed in different orders.
                if (x.ID < y.ID) {
                    X = x;
                    Y = y;
                } else {
                    X = y;
                    Y = x;
                }
            }

            /// <summary>
            /// Combines both ordered members, so (a, b) and (b, a) hash alike. The null checks
            /// cover a default-constructed pair.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked // Overflow is fine, just wrap
                {
                    int hash = 17;
                    if (X != null)
                        hash = hash * 23 + X.GetHashCode();
                    if (Y != null)
                        hash = hash * 23 + Y.GetHashCode();
                    return hash;
                }
            }

            public override bool Equals(object obj)
            {
                var c = (CharPair)obj;
                // Compares the ordered members by reference.
                return X == c.X && Y == c.Y;
            }
        }

        readonly Dictionary<CharPair, int> DistanceMap = new Dictionary<CharPair, int>();

        public MaskedKinDistance(Game game)
        {
            Game = game;
            Resetter = Game.Domains.Get<NegotiationDom>().MaskResetter;
        }

        public void ClearMasking()
        {
            IsMasking = false;
            DistanceMap.Clear();
        }

        public void Set(Character character, Character otherCharacter, int kinDistance)
        {
            // Registering once per session keeps this object from being added to the resetter on
            // every Set.
            if (!IsMasking) {
                IsMasking = true;

                Resetter.RegisterForReset(this);
            }

            // A later Set for the same pair, in either order, replaces the earlier distance.
            DistanceMap[new CharPair(character, otherCharacter)] = kinDistance;
        }

        public int Get(Character character, Character otherCharacter)
        {
            int kinDistance;

            if (IsMasking && DistanceMap.TryGetValue(new CharPair(character, otherCharacter), out kinDistance))
                return kinDistance;

            return -1;
        }
    }
}
