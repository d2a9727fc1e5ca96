using System;

namespace Telmetra.StarDynasties.Engine.Persistence {
    /// <summary>
    /// Marks the constructor of a persisted object that is used when it is created, as opposed to
    /// when it is loaded.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public class ConstructionAttribute : Attribute {
    }
}
