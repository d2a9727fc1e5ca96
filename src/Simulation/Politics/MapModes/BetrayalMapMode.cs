/*
 * Colors star systems on the map by how likely their ruler is to rebel against their master, using
 * the rebellion likelihood heuristics of the AI nodes created in the constructor. GetColors
 * resolves a system, or the nearest one if the given system is empty. Only when both the ruler and
 * their master are visible does it pick the leader or ruler node and map its value through FromP.
 * In every other case it falls back to the default map mode colors.
 */
using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using static Telmetra.StarDynasties.Engine.Simulation.Politics.AI.ConsiderBetrayingLeader;
using static Telmetra.StarDynasties.Engine.Simulation.Politics.AI.ConsiderBetrayingArchon;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.MapModes
{
    [After(typeof(DefaultMapMode))]
    class BetrayalMapMode : DefaultMapMode
    {
        CoreDom CoreDom;
        StartARulerRebellion RulerRebellionNode;
        StartALeaderRebellion LeaderRebellionNode;

        /// <summary>
        /// Maps p onto a red to yellow to green ramp at 0.3 alpha: p = 0 gives (1, 0, 0), p = 0.25
        /// gives (1, 0.5, 0), p = 0.5 gives (1, 1, 0) and p = 1 gives (0, 1, 0). Values outside 0
        /// to 1 are not clamped here.
        /// </summary>
        static RGBColor FromP(float p)
        {
            if (p < .5f)
                return new RGBColor(1f, p * 2f, 0f, .3f);
            else
                return new RGBColor((1f - p) * 2f, 1f, 0f, .3f);
        }

        public BetrayalMapMode(Game game) :
            base
            (
                game,
                overrideImage: new SimpleImageRef("icon_revoltvassal"),
                overrideTooltip: LazyText.Get("Betrayal" + Environment.NewLine + Environment.NewLine + "An indicator of how likely the given ruler is to rebel against their master. You must be aware of both the ruler and their master." + Environment.NewLine + Environment.NewLine + "Note that even loyal vassals may be swayed given the right offer."),
                showStates: true,
                showCapital: true,
                showVassalWars: false
            )
        {
            this.CoreDom = Game.Domains.Get<CoreDom>();
            this.RulerRebellionNode = new StartARulerRebellion(Game);
            this.LeaderRebellionNode = new StartALeaderRebellion(Game);
        }

        public override void GetColors(StarSystem starSystem, out RGBColor color, out RGBColor contrastColor, Entity focus)
        {
            var system = this.PoliticsDom.GetNearestStarSystemIfEmpty(starSystem);

            if (system != null)
            {
                var legalRuler = system.GetCurrentRuler();
                if (legalRuler != null && VisibilityDom.IsVisible(legalRuler))
                {
                    var master = this.CoreDom.Traversal.GetMaster(legalRuler);
                    if (master != null && VisibilityDom.IsVisible(master))
                    {
                        // Leaders are scored with the leader rebellion node and all other rulers
                        // with the ruler rebellion node; both paths use the same color for fill
                        // and contrast.
                        if (legalRuler.IsLeader())
                        {
                            color = contrastColor = FromP(LeaderRebellionNode.GetLikelihoodHeuristic(legalRuler));
                            return;
                        }
                        else
                        {
                            color = contrastColor = FromP(RulerRebellionNode.GetLikelihoodHeuristic(legalRuler));
                            return;
                        }
                    }
                }
            }
            base.GetColors(starSystem, out color, out contrastColor, focus);
        }
    }
}
