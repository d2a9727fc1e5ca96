using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Persistence
{
    /// <summary>
    /// Class-level attribute that denotes metadata about this class's persistence
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PersistenceMetadata : Attribute
    {
        /// <summary>
        /// Maps member names to the version in which each was added.
        /// </summary>
        private Dictionary<string, Version> AddedInVersionMap = new Dictionary<string, Version>();

        /// <summary>
        /// Creates a persistence metadata attribute for a member added in the given version
        /// </summary>
        /// <param name="member0">_ZERO_ or a future member name to denote member names introduced later</param>
        /// <param name="version0">The first version for which this member exists</param>
        public PersistenceMetadata(string member0, string version0)
        {
            AddedInVersionMap[member0] = Version.Get(version0);
        }

        /// <summary>
        /// Returns null when the member is not recorded.
        /// </summary>
        public Version GetAddedInVersion(string memberName)
        {
            Version version;
            AddedInVersionMap.TryGetValue(memberName, out version);
            return version;
        }
    }
}
