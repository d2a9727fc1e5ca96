/*
 * Declares a marker attribute that a class can carry at most once and that subclasses do not
 * inherit.
 */
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    class AutoEnable : Attribute { }
}
