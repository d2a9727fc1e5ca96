/*
 * Declares an internal priority queue of untyped objects that is also a non-generic ICollection,
 * IList and ICloneable, with push, pop, peek and an update that takes an int index.
 */
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Utility.Voronoi
{
    interface IPriorityQueue:System.Collections.ICollection,System.ICloneable,System.Collections.IList
    {
        int Push(Object O);
        Object Pop();
        Object Peek();
        void Update(int i);
    }
}
