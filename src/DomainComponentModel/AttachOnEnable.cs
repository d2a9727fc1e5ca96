/*
 * Repeatable class attribute telling ComponentLibrary to attach a component when an entity of the
 * given type is enabled; the flag also attaches it on load even if it is persistable.
 */
using System;

namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    class AttachOnEnable : Attribute
    {
        public readonly Type ToEntityType;
        public readonly bool AttachOnLoadEvenIfPersistable;

        public AttachOnEnable(Type toEntityType, bool attachOnLoadEvenIfPersistable = false)
        {
            this.ToEntityType = toEntityType;
            this.AttachOnLoadEvenIfPersistable = attachOnLoadEvenIfPersistable;
        }
    }
}
