/*
 * Describes an action a character can take: its cost, actor, title and description text, moral
 * acts, related characters, validity and execution. VisibleValidity separates a valid action from
 * invalid ones that are either hidden or still shown. The IsValid extension reduces this to a
 * yes-or-no answer.
 */
using System.Collections.Generic;
using System.Reflection;

using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Actions
{
    [Obfuscation(Exclude = true)]
    enum VisibleValidity
    {
        Valid,
        InvalidHide,
        InvalidShow,
    }

    interface ICharacterAction : IPersistable
    {
        string Name { get; }
        Cost Cost { get; }
        Character Actor { get; }
        bool IsDangerous { get; }
        string HelpTopic { get; }

        string[] GetHierarchy();
        string GetCategory(Entity context);
        LazyText GetTitle(Entity context, bool forceVisibility);
        LazyText GetDescription(bool forceVisibility);
        IEnumerable<SuggestedInfo> GetSuggestedInfo();
        IEnumerable<MoralAct> GetMoralActs();

        VisibleValidity GetValidity(LazyText invalidReason);
        void Do();
        bool IsSubsetOf(ICharacterAction otherAction);
        IEnumerable<Character> GetRelatedCharacters();
    }

    static class ICharacterActionExtension
    {
        /// <summary>
        /// Passes no reason text, and both InvalidHide and InvalidShow count as not valid.
        /// </summary>
        public static bool IsValid(this ICharacterAction action)
        {
            return action.GetValidity(null) == VisibleValidity.Valid;
        }
    }
}
