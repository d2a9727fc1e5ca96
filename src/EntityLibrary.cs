/*
 * Builds one config object for each name found in the loaded parameter keys. A config class
 * carries an EntityConfigAttribute holding a regex. ConfigFactory matches that regex against every
 * parameter key and passes each captured name to the class's string constructor, which then reads
 * its own fields from Parameters. RoleConfigSet is the one such set here, and it is built during
 * type initialisation. Lookups by name are tracked, so names that were never looked up can be
 * listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Telmetra.StarDynasties.Engine
{
    internal static class EntityLibrary
    {
        public static readonly ConfigFactory<RoleConfig> RoleConfigSet = new ConfigFactory<RoleConfig>();
        public static void Initialize() { }
        public class ConfigFactory<T> : IEnumerable<T>
            where T : class
        {
            private readonly List<T> List;
            private readonly Dictionary<string, T> Dictionary;
            private readonly HashSet<string> Requested;

            /// <summary>
            /// Only the first EntityConfigAttribute found is used. For a type without one,
            /// Dictionary and Requested are created empty and the constructor returns before List
            /// is assigned.
            /// </summary>
            internal ConfigFactory()
            {
                var keyRegexPattern = string.Empty;
                var attributes = typeof(T).GetCustomAttributes(true);
                for (var i = 0; i < attributes.Length; i++)
                {
                    if (attributes[i] is EntityConfigAttribute)
                    {
                        keyRegexPattern = ((EntityConfigAttribute)attributes[i]).GetNameRegex();
                        break;
                    }
                }
                Requested = new HashSet<string>();
                Dictionary = new Dictionary<string, T>();
                if (keyRegexPattern == string.Empty)
                {
                    return;
                }
                // Capture group 1 is the name: for RoleConfig the key "Role.X.AreaName" yields
                // "Role.X". The match is not anchored. Assigning through the indexer keeps one
                // object per name when two keys yield the same substring.
                var nameSet = Parameters.GetKeySubstringList(keyRegexPattern);
                foreach (var name in nameSet)
                {
                    // T needs a public constructor taking a single string, or CreateInstance
                    // throws.
                    Dictionary[name] = Activator.CreateInstance(typeof(T), name) as T;
                }
                List = Dictionary.Values.ToList();
            }

            public int Count
            {
                get
                {
                    return List.Count;
                }
            }

            public T this[int index]
            {
                get
                {
                    return List[index];
                }
            }

            public T GetConfig(string name)
            {
                try
                {
                    // The name is recorded before the lookup, so a missing name still counts as
                    // requested. The KeyNotFoundException is wrapped with the name in its message.
                    Requested.Add(name);
                    return Dictionary[name];
                }
                catch (Exception exception)
                {
                    throw new Exception("name = " + name, exception);
                }
            }

            public IEnumerator<T> GetEnumerator()
            {
                return List.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return List.GetEnumerator();
            }

            /// <summary>
            /// Lists names built from the parameters but never passed to GetConfig. Except is
            /// evaluated lazily, so the result reflects every request made before enumeration.
            /// </summary>
            public IEnumerable<string> GetUnrequestedConfigs()
            {
                return Dictionary.Keys.Except(Requested);
            }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class EntityConfigAttribute : Attribute
        {
            public EntityConfigAttribute(string nameRegex)
            {
                NameRegex = nameRegex;
            }
            private string NameRegex;
            public string GetNameRegex() { return NameRegex; }
        }

        [EntityConfigAttribute(@"(Role[.].*)[.]AreaName")]
        public class RoleConfig
        {
            public readonly string AreaName;
            public readonly string Title;
            public readonly string RulingCouncilMemberTitle;
            public readonly string LeadingCouncilMemberTitle;
            public readonly string RoleDescription;
            public readonly string CouncilMemberDescription;
            public readonly string RoleImageRef;
            /// <summary>
            /// roleName is the prefix captured by the attribute's regex, and each field reads
            /// roleName plus a suffix. RoleImageRef is read from ".ImageRef". A missing key leaves
            /// its field null, and Parameters logs an error.
            /// </summary>
            public RoleConfig(string roleName)
            {
                AreaName = Parameters.GetString(roleName + ".AreaName");
                Title = Parameters.GetString(roleName + ".Title");
                RulingCouncilMemberTitle = Parameters.GetString(roleName + ".RulingCouncilMemberTitle");
                LeadingCouncilMemberTitle = Parameters.GetString(roleName + ".LeadingCouncilMemberTitle");
                RoleDescription = Parameters.GetString(roleName + ".RoleDescription");
                CouncilMemberDescription = Parameters.GetString(roleName + ".CouncilMemberDescription");
                RoleImageRef = Parameters.GetString(roleName + ".ImageRef");
            }
        }
    }
}
