/*
 * Repeatable class attribute telling ComponentLibrary to attach a component to the given entity
 * type at creation; the flag also attaches it on load even if it is persistable.
 */
using System;

namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    class AttachOnCreate : Attribute
    {
        public readonly Type ToEntityType;
        public readonly bool AttachOnLoadEvenIfPersistable;

        public AttachOnCreate(Type toEntityType, bool attachOnLoadEvenIfPersistable = false)
        {
            this.ToEntityType = toEntityType;
            this.AttachOnLoadEvenIfPersistable = attachOnLoadEvenIfPersistable;
        }
    }
}
