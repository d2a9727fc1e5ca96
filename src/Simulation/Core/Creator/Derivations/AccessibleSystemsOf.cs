/*
 * Derives, for a House, the star systems it can access. OnRefsUpdated caches CoreDom from the
 * current game. Derive asks CoreDom.Traversal to append the accessible systems to a pooled list,
 * applying the exclusion option chosen in the Exclude child. It then hands the list to AddDerived.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    class AccessibleSystemsOf : ComplexDerivation<StarSystem, House>
    {
        #region Fixed Children
        /// <summary>
        /// A selection of which kinds of systems to leave out; its value is read on each Derive.
        /// </summary>
        readonly StoryEnumSelectionNode<CoreNetworkTraversal.ExcludeFromAccessible> Exclude;
        #endregion

        #region Non-Initialize Refs
        CoreDom CoreDom;
        #endregion

        public AccessibleSystemsOf()
        {
            HelpInfo = "Returns the systems that are either in the domain of the given house, or that\r\nare nearby to it, potentially excluding foreign systems or systems from factions\r\nthat are at war. When excluding systems, considers a system as 'foreign' if it\r\nis empty but contained within a foreign faction.";
            AddFixedChild(Exclude = new StoryEnumSelectionNode<CoreNetworkTraversal.ExcludeFromAccessible>());
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // This is null when there is no game. Derive dereferences it, so refs must be updated
            // with a game before Derive runs.
            CoreDom = Game == null ? null : Game.Domains.Get<CoreDom>();
        }

        protected override void Derive(House house)
        {
            // The pooled list is disposed at the end of the using block, right after AddDerived
            // has received it.
            using (var list = Memory.Collections.PooledList<StarSystem>.Get())
            {
                CoreDom.Traversal.AppendAccessible(house, list, Exclude.GetSelectedItem());
                AddDerived(list);
            }            
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return Parameters.GetString("Prediction.Derivation.AccessibleSystemsOf", true, null);
        }
    }
}
