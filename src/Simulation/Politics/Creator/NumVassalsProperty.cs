/*
 * Story property that counts the direct vassal rulers of a faction's current leader, gathering
 * them into a list that is reused between calls.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Creator
{
    internal class NumVassalsProperty : NumericProperty<Faction>
    {
        #region Constructors

        public NumVassalsProperty()
            : base(null, _helpInfo, 0, 100f)
        {
        }

        #endregion

        #region Public/Base Overrides

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // The core domain is looked up whenever references are refreshed, and it stays null
            // while no game is set.
            CoreDom = Game == null ? null : Game.Domains.Get<CoreDom>();
        }

        public override float GetValue(Faction faction)
        {
            // AppendVassalRulers adds to VassalList instead of replacing its contents, so the list
            // must be empty before this call for the count to be correct.
            CoreDom.Traversal.AppendVassalRulers(faction.GetCurrentLeader(), VassalList);

            float value = VassalList.Count;
            // The list is emptied right after counting so the next call starts from zero and no
            // character references are held between calls.
            VassalList.Clear();

            return value;
        }

        public override string GetDescriptionScript()
        {
            return "vassals";
        }

        #endregion

        #region Private Fields

        private static string _helpInfo =
            "Note: The number of direct vassals of this faction's leader";

        /// <summary>
        /// Scratch list shared by every call to GetValue on this instance.
        /// </summary>
        private List<Character> VassalList = new List<Character>();
        private CoreDom CoreDom;

        #endregion
    }
}
