using System;

namespace Telmetra.StarDynasties.Engine.Persistence {
    /// <summary>
    /// Marks a class or struct as saved with the game.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class PersistableObject : Attribute {
    }
}
