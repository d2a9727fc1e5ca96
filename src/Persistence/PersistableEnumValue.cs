using System;

namespace Telmetra.StarDynasties.Engine.Persistence {
    /// <summary>
    /// Records the number an enum field is saved under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PersistableEnumValue : Attribute {
        public PersistableEnumValue(int value) {
            this.Value = value;
        }

        public int Value { get; private set; }
    }
}
