/*
 * Repeatable class attribute naming another type; the ordering graphs add an edge from that type
 * to the attributed class.
 */
using System;

namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class After : Attribute
    {
        public Type OtherType
        {
            get; private set;
        }

        public After(Type otherType)
        {
            this.OtherType = otherType;
        }
    }
}
