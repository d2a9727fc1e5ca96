/*
 * Picks random first and last names from three word lists, each read from a file whose path comes
 * from a configuration key. Each list is loaded once, when the class is first used. Every name is
 * normalised to a capital initial followed by lowercase letters.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;
namespace Telmetra.StarDynasties.Engine
{
    public static class CharacterNameGenerator
    {
        private static List<string> GetNameList(string configKey)
        {
            // The config value is a file path, not the names. LoadStringList already trims each
            // line, so index 0 below is the first visible character: "mARIA" becomes "Maria".
            List<string> returnList = Parameters.LoadStringList(Parameters.GetString(configKey));
            for (int i = 0; i < returnList.Count; ++i)
            {
                returnList[i] = Char.ToUpper(returnList[i][0]) + returnList[i].Trim().ToLower().Substring(1);
            }
            return returnList;
        }
        private static readonly List<string> MaleFirstNameList = GetNameList("Character.MaleNameList");
        private static readonly List<string> FemaleFirstNameList = GetNameList("Character.FemaleNameList");
        private static readonly List<string> LastNameList = GetNameList("Character.LastNameList");
        public static string GetFirstName(Random random, BiologicalSex sex)
        {
            // Any value other than Male takes the female list.
            if (sex == BiologicalSex.Male)
            {
                return MaleFirstNameList[random.Next(MaleFirstNameList.Count)];
            }
            return FemaleFirstNameList[random.Next(FemaleFirstNameList.Count)];
        }
        public static string GetLastName(Random random)
        {
            return LastNameList[random.Next(LastNameList.Count)];
        }
    }
}
