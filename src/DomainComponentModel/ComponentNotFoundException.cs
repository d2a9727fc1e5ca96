/*
 * Exception type with the three usual constructors, each passing its message and inner exception
 * straight to Exception.
 */
using System;

namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    class ComponentNotFoundException : Exception
    {
        public ComponentNotFoundException() : base() { }

        public ComponentNotFoundException(string message) : base(message) { }

        public ComponentNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }
}
