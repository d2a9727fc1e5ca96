/*
 * Static entry points for creator packs, plus the rule that turns a type into the name shown in
 * the editor. Packs are created, loaded or merged by delegating to CreatorPack. Readable names
 * come either from a UseReadableName attribute or from the type name with suffixes stripped and
 * spaces inserted. Suffix lists read from attributes are cached per type in a shared static map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator
{
    public static class CreatorHelper
    {
        public static ICreatorPack CreateNew()
        {
            return new CreatorPack();
        }

        public static ICreatorPack Load(string filename)
        {
            return CreatorPack.Load(filename);
        }

        /// <summary>
        /// Loads the file as a separate pack and copies into masterPack only the createables whose
        /// names it lacks; masterPack must be a CreatorPack.
        /// </summary>
        public static void Import(ICreatorPack masterPack, string filename)
        {
            var otherPack = CreatorPack.Load(filename);
            (masterPack as CreatorPack).Import(otherPack);
        }

        /// <summary>
        /// Caches the FilterSuffixInReadableNames suffixes per type, already split on ';', so
        /// attribute reflection runs once per type.
        /// </summary>
        static Dictionary<Type, string[]> NameSuffixesToRemoveMap =
            new Dictionary<Type, string[]>();

        internal static string GetReadableName(Type type, params string[] suffixesToRemove)
        {
            return GetReadableName(type, null, suffixesToRemove);
        }

        internal static string GetReadableName(this Type type, Type baseType, params string[] suffixesToRemove)
        {
            string name;

            // An explicit readable name is used nearly as written: only the caller's suffixes are
            // trimmed, and no spaces are added.
            var useReadableName = type.GetCustomAttributes(typeof(UseReadableName), false)
                .FirstOrDefault() as UseReadableName;
            if (useReadableName != null)
            {
                name = useReadableName.Name;
                name = TrimString(name, suffixesToRemove);
            }
            else
            {
                if (Obfuscation.ObfuscationHelper.WillBeObfuscated(type))
                {
                    throw new Exception(type.Name + " is an obfuscated type");
                }

                name = type.Name;
                string[] dropSuffixArr;
                if (!NameSuffixesToRemoveMap.TryGetValue(type, out dropSuffixArr))
                {
                    // Inherited attributes count here (true), so suffix filters declared on a base
                    // class also apply to its subclasses.
                    dropSuffixArr = type.GetCustomAttributes(typeof(FilterSuffixInReadableNames), true)
                        .SelectMany(a => (a as FilterSuffixInReadableNames).Suffix.Split(';')).ToArray();
                    NameSuffixesToRemoveMap[type] = dropSuffixArr;
                }

                if (baseType != null)
                {
                    string[] baseDropSuffixArr;
                    if (!NameSuffixesToRemoveMap.TryGetValue(baseType, out baseDropSuffixArr))
                    {
                        baseDropSuffixArr = baseType.GetCustomAttributes(typeof(FilterSuffixInReadableNames), true)
                            .SelectMany(a => (a as FilterSuffixInReadableNames).Suffix.Split(';')).ToArray();
                        NameSuffixesToRemoveMap[baseType] = baseDropSuffixArr;
                    }

                    dropSuffixArr = dropSuffixArr.Merge(baseDropSuffixArr);
                }

                if (suffixesToRemove != null && suffixesToRemove.Length > 0)
                {
                    dropSuffixArr = dropSuffixArr.Merge(suffixesToRemove);
                }

                name = TrimString(name, dropSuffixArr);

                name = name.AddSpacesToSentence(true);
            }

            return name;
        }

        static string TrimString(string value, string[] dropSuffixArr)
        {
            // Repeats full passes until no suffix matches, so stacked suffixes are removed too.
            // With suffixes Node and Story, FooStoryNode loses Node and then Story within the
            // first pass; a second pass finds nothing and stops, leaving Foo.
            bool recheck = true;
            while (recheck)
            {
                recheck = false;

                for (int i = 0; i < dropSuffixArr.Length; i++)
                {
                    if (value.EndsWith(dropSuffixArr[i]))
                    {
                        recheck = true;
                        value = value.Substring(0, value.LastIndexOf(dropSuffixArr[i]));
                    }
                }
            }

            return value;
        }
    }
}
