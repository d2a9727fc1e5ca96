/*
 * Repeatable class attribute naming another type; the ordering graphs add an edge from the
 * attributed class to that type.
 */
using System;

namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class Before : Attribute
    {
        public Type OtherType { get; private set; }

        public Before(Type otherType)
        {
            this.OtherType = otherType;
        }
    }
}
