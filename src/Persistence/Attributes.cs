/*
 * Declares attributes for fields and for properties that each store a Version built by Version.Get
 * from a string, plus one attribute that carries no data.
 */
using System;

namespace Telmetra.StarDynasties.Engine.Persistence {
    [AttributeUsage(AttributeTargets.Field)]
    public class PersistableField : Attribute {
        public PersistableField() : this("0.0.0.0") { }

        public PersistableField(string addedInVersion) {
            this.AddedInVersion = Version.Get(addedInVersion);
        }

        public Version AddedInVersion { get; private set; }
    }
    [AttributeUsage(AttributeTargets.Property)]
    public class PersistableProperty : Attribute {
        public PersistableProperty() : this("0.0.0.0") { }

        public PersistableProperty(string addedInVersion) {
            this.AddedInVersion = Version.Get(addedInVersion);
        }

        public Version AddedInVersion { get; private set; }
    }

    /// <summary>
    /// With no AttributeUsage of its own, this attribute may be placed on any kind of target.
    /// </summary>
    public class ModifyInNextMajorRelease : Attribute {
    }
}
