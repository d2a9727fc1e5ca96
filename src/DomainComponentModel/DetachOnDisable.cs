/*
 * Single-use class attribute; ComponentLibrary marks the component detach-on-disable only when
 * IsSet is true, which is the default.
 */
using System;

namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    class DetachOnDisable : Attribute
    {
        public readonly bool IsSet;

        public DetachOnDisable(bool isSet = true)
        {
            IsSet = isSet;
        }
    }
}
