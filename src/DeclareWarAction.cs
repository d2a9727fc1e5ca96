/*
 * Wraps a war declaration as a character action aimed at a faction, locked behind the
 * war-and-attack tutorial stage. Validity, moral consequences and execution are all delegated to
 * the WarDom domain, which is looked up from Game.Domains on each call. Do acts for the actor's
 * faction, not for the character alone.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine
{
    internal class DeclareWarAction : CharacterActionOnTargetFaction
    {
        public DeclareWarAction(Game game, Character actor, Faction targetFaction)
            : base(game, actor, targetFaction)
        {
            TutorialLock = TutorialLock.WarAndAttackSystem;
        }

        public override string Name
        {
            get
            {
                return "War.DeclareWarAction";
            }
        }

        /// <summary>
        /// Static, so the cost can be read without building an action. The Cost property returns
        /// this same value for every instance.
        /// </summary>
        public static readonly Cost FixedCost = Cost.AP_Medium;

        public override Cost Cost
        {
            get
            {
                return FixedCost;
            }
        }

        #region CharacterAction Implementation

        public override string[] GetHierarchy()
        {
            // The menu path is a fixed military group followed by the target faction's name from
            // GetName(true).
            return new[] {"Military and War", TargetFaction.GetName(true)};
        }

        public override string GetCategory(Entity context)
        {
            // Any non-null context makes the category "Political". Only a null context falls back
            // to the base category.
            if (context != null) return "Political";
            return base.GetCategory(context);
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            var warDom = Game.Domains.Get<WarDom>();
            // The invalidReason text is passed through to WarDom's DeclareWar check, which alone
            // decides validity and visibility.
            return warDom.DeclareWar.CanDeclareWar(Actor, TargetFaction, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            return new List<SuggestedInfo>() {
                new SuggestedInfo<WarsPanel, RulersPanel>(TargetFaction)
            };
        }
        #endregion CharacterAction Implementation

        #region CharacterActionOnTargetFaction Implementation
        public override IEnumerable<MoralAct> GetMoralActs()
        {
            var warDom = Game.Domains.Get<WarDom>();
            // Moral acts are judged against the target faction's legal leader rather than the
            // faction itself. The third argument is left null.
            return warDom.DeclareWarCrime.GetMoralActs(Actor, TargetFaction.GetLegalLeader(), null);
        }
        public override void Do()
        {
            var warDom = Game.Domains.Get<WarDom>();
            // Validity is checked with the Actor character, but the war is declared between the
            // actor's faction and the target faction.
            warDom.DeclareWar.Do(Actor.GetFaction(), TargetFaction);
        }
        #endregion
    }
}
