using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Obfuscation
{
    /// <summary>
    /// ISSUE: stuff gets obfuscated that is in some way persisted (e.g. via json or serialization or when the stuff is dereferenced by scripts in the story files)
    /// See: https://docs.microsoft.com/en-us/visualstudio/code-quality/obfuscated-member
    /// </summary>
    [Obfuscation(StripAfterObfuscation = true)]
    static class ObfuscationHelper
    {
        public static readonly bool IsObfuscatedBuild = typeof(ObfuscationHelper).GetCustomAttributes(typeof(ObfuscationAttribute), inherit: false).Any() == false;

        [ThreadStatic]
        private static Dictionary<Type, bool> ObfuscatedTypes;

        public static bool WillBeObfuscated(Type type)
        {
            if (IsObfuscatedBuild)
            {
                return false;
            }

            if (ObfuscatedTypes == null)
            {
                ObfuscatedTypes = new Dictionary<Type, bool>();
            }
            else if (ObfuscatedTypes.ContainsKey(type))
            {
                return ObfuscatedTypes[type];
            }

            var obfuscated = true;
            if (type.IsPublic || typeof(IPersistable).IsAssignableFrom(type) || typeof(IStoryNode).IsAssignableFrom(type) || typeof(EntitySubPanelSubController).IsAssignableFrom(type))
            {
                obfuscated = false;
            }
            else
            {
                var underlyingType = Nullable.GetUnderlyingType(type);
                if (underlyingType != null)
                {
                    type = underlyingType;
                }

                // Only attributes on the type itself count, not those on its base types, and a
                // Nullable<T> is judged by T.
                obfuscated = type.GetCustomAttributes(typeof(ObfuscationAttribute), false).Where(a => ((ObfuscationAttribute)a).Exclude).Any() == false;
            }

            ObfuscatedTypes[type] = obfuscated;
            return obfuscated;
        }
    }
}
