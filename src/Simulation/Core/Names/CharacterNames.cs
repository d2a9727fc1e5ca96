using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Names
{
    internal class CharacterNames : ICharacterNames
    {
        private readonly StoryEventsDom StoryEventsDom;

        /// <summary>
        /// Provider of character first names. Passing the Dom is optional (if not available) but when Dom
        /// is provided, first names can be picked up from an external source.
        /// </summary>
        public CharacterNames(StoryEventsDom storyEventsDom)
        {
            StoryEventsDom = storyEventsDom;
        }

        public string GetFirstName(int randomNumber, BiologicalSex sex)
        {
            EnsureNamesFetched();
            if (sex == BiologicalSex.Female)
            {
                // A negative randomNumber gives a negative index and throws; callers must pass 0
                // or more. An empty list gives a division by zero.
                return FemaleFirstNameList[randomNumber % FemaleFirstNameList.Count];
            }
            else
            {
                return MaleFirstNameList[randomNumber % MaleFirstNameList.Count];
            }
        }

        public string GetLastName(int randomNumber)
        {
            EnsureNamesFetched();
            return LastNameList[randomNumber % LastNameList.Count];
        }

        private List<string> MaleFirstNameList;
        private List<string> FemaleFirstNameList;
        private List<string> LastNameList;

        /// <summary>
        /// Get from both Root.txt, local parameters and StoryEventsDom
        /// </summary>
        private void EnsureNamesFetched()
        {
            // All three lists load together the first time; checking only the male list stands for
            // all of them. This is not thread-safe.
            if (MaleFirstNameList == null)
            {
                if (StoryEventsDom != null)
                {
                    MaleFirstNameList = StoryEventsDom.NamesRepository.GetNameList(StoryEvents.Names.NameCategory.MaleCharacterFirstNames).ToList();
                }
                // Each list falls back to the built-in parameters on its own, so the repository
                // can replace only some of them.
                if (MaleFirstNameList == null || MaleFirstNameList.Count == 0)
                {
                    // Empty list from repo, load from Root.txt instead
                    MaleFirstNameList = Parameters.LoadStringList(Parameters.GetInvariant("Character.MaleNameList"));
                }

                if (StoryEventsDom != null)
                {
                    FemaleFirstNameList = StoryEventsDom.NamesRepository.GetNameList(StoryEvents.Names.NameCategory.FemaleCharacterFirstNames).ToList();
                }
                if (FemaleFirstNameList == null || FemaleFirstNameList.Count == 0)
                {
                    // Empty list from repo, load from Root.txt instead
                    FemaleFirstNameList = Parameters.LoadStringList(Parameters.GetInvariant("Character.FemaleNameList"));
                }

                if (StoryEventsDom != null)
                {
                    LastNameList = StoryEventsDom.NamesRepository.GetNameList(StoryEvents.Names.NameCategory.CharacterLastNames).ToList();
                }
                if (LastNameList == null || LastNameList.Count == 0)
                {
                    // Empty list from repo, load from Root.txt instead
                    LastNameList = Parameters.LoadStringList(Parameters.GetInvariant("Character.LastNameList"));
                }
            }
        }
    }
}
