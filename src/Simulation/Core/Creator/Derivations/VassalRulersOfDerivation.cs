using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    /// <summary>
    /// Returns the vassal rulers (barons or dukes depending on context) of a character.  Only the first level, i.e. the entity's direct vassal's and not their vassals, etc.
    /// </summary>
    internal class VassalRulersOfDerivation : Derivation<Character, Character>
    {
        private CoreDom CoreDom;

        /// <summary>
        /// A single buffer reused across Derive calls to avoid creating a new list for each
        /// character.
        /// </summary>
        private List<Character> VassalRulerList = new List<Character>();

        public VassalRulersOfDerivation()
        {
            HelpInfo = _helpInfo;
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // A null game keeps the CoreDom from the previous update rather than clearing it.
            if (Game != null)
            {
                CoreDom = Game.Domains.Get<CoreDom>();
            }
        }

        protected override void Derive(Character character)
        {
            CoreDom.Traversal.AppendVassalRulers(character, VassalRulerList);
            AddDerived(VassalRulerList);
            // Cleared only after AddDerived has been given the list, so each call starts from an
            // empty buffer instead of piling up earlier characters' vassals.
            VassalRulerList.Clear();
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the vassals of ";
        }

        private static string _helpInfo = "Note: This will return vassal barons AND dukes in the case of archons";
    }
}
