/*
 * Reports at most one marriage-related state for a character. A married character gets a married
 * state whose tooltip depends on who holds authority over their marriage. An unmarried character
 * who can marry gets a state naming the relative who controls that marriage. Nothing is yielded
 * when the character cannot be married, or when their marriage authority is their own current
 * head. The domains are fetched once in the constructor and read on every query.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Marriage;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage
{
    /// <summary>
    /// Declares that this checker comes after CoreStateChecker in the domain component model.
    /// </summary>
    [After(typeof(CoreStateChecker))]
    internal class MarriageStateChecker : EntityStateChecker
    {
        private PersonalDom PersonalDom;
        private MarriageDom MarriageDom;
        private KinshipDom KinshipDom;

        public MarriageStateChecker(Game game) : base(game)
        {
            PersonalDom = Game.Domains.Get<PersonalDom>();
            MarriageDom = Game.Domains.Get<MarriageDom>();
            KinshipDom = Game.Domains.Get<KinshipDom>();
        }

        /// <summary>
        /// Because this is an iterator, the marriage authority is looked up only when the caller
        /// first enumerates the result. It is identified with null as the second argument and
        /// reused by both branches.
        /// </summary>
        protected override IEnumerable<IEntityState> Get(Character character, WorldTime atTime)
        {
            Character marriageAuthority = MarriageDom.IdentifyMarriageAuthority(character, null);
            if (PersonalDom.IsMarried(character))
            {
                // When the authority is the current head, the tooltip names only the character.
                // Otherwise it also names the head and the authority, and whether
                // IsDescendant(marriageAuthority, character, false) holds picks the key. Every
                // married state links to the spouse's view.
                if (marriageAuthority == character.GetCurrentHead())
                {
                    yield return new SimpleEntityState(
                        false,
                        "statemarried",
                        "Married",
                        Game.ParsingManager.AppendParsedTextByKey("Personal.State.Married.Tooltip", "Character", character),
                        Game.ViewManager.GetView<CharacterView>(PersonalDom.GetSpouse(character)),
                        3000);
                }
                else if (KinshipDom.IsDescendant(marriageAuthority, character, false))
                {
                    yield return new SimpleEntityState(
                        false,
                        "statemarried",
                        "Married",
                        Game.ParsingManager.AppendParsedTextByKey("Personal.State.Married.AuthorityAncestor.Tooltip", "Character", character, "Head", character.GetCurrentHead(), "Authority", marriageAuthority),
                        Game.ViewManager.GetView<CharacterView>(PersonalDom.GetSpouse(character)),
                        3000);
                }
                else
                {
                    yield return new SimpleEntityState(
                        false,
                        "statemarried",
                        "Married",
                        Game.ParsingManager.AppendParsedTextByKey("Personal.State.Married.AuthorityRelative.Tooltip", "Character", character, "Head", character.GetCurrentHead(), "Authority", marriageAuthority),
                        Game.ViewManager.GetView<CharacterView>(PersonalDom.GetSpouse(character)),
                        3000);
                }
            }
            else if (MarriageDom.CanBeMarried(character) && marriageAuthority != character.GetCurrentHead())
            {
                // Reached only for an unmarried, marriageable character whose authority is not the
                // current head. The same IsDescendant test picks the ancestor or relative wording,
                // and the state links to the authority's view.
                if (KinshipDom.IsDescendant(marriageAuthority, character, false))
                {
                    yield return new SimpleEntityState(
                        false,
                        "icon_unmarriedkin",
                        "Ancestor Controls Marriage",
                        Game.ParsingManager.AppendParsedTextByKey("Personal.State.MarriageAuthorityAncestor.Tooltip", "Head", character.GetCurrentHead(), "Authority", marriageAuthority),
                        Game.ViewManager.GetView<CharacterView>(marriageAuthority),
                        3000);
                }
                else
                {
                    yield return new SimpleEntityState(
                        false,
                        "icon_unmarriedkin",
                        "Relative Controls Marriage",
                        Game.ParsingManager.AppendParsedTextByKey("Personal.State.MarriageAuthorityRelative.Tooltip", "Head", character.GetCurrentHead(), "Authority", marriageAuthority),
                        Game.ViewManager.GetView<CharacterView>(marriageAuthority),
                        3000);
                }
            }
        }
    }
}
