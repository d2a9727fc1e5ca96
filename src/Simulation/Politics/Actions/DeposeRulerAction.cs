/*
 * Lets a character depose the ruler of a target star system. Its cost is read from the politics
 * domain's DeposeRuler component on every access. The constructor applies the same tutorial lock
 * as leader deposition, and the help topic is the same too. Validity, the moral cost aimed at the
 * system's legal ruler, and the effect all come from that component.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
    internal class DeposeRulerAction : CharacterActionOnTargetSystem
    {
        public DeposeRulerAction(Game game, Character actor, StarSystem targetSystem) :
            base(game, actor, targetSystem)
        {
            // Set in the constructor, so every instance is gated by the same tutorial step as
            // DeposeLeaderAction.
            TutorialLock = TutorialLock.DeposeRebellionAndIndependence;
        }

        public override string Name => "Politics.DeposeRulerAction";

        /// <summary>
        /// Read through on each access, so any change in the domain's cost shows immediately.
        /// </summary>
        public override Cost Cost => Game.Domains.Get<PoliticsDom>().DeposeRuler.Cost;
        public override string HelpTopic => "deposevassal";

        public override string[] GetHierarchy()
        {
            return new[] {"Politics - Internal", TargetSystem.GetName(true)};
        }

        /// <summary>
        /// Any non-null context places the action in the Subject category; only a null context uses
        /// the base category.
        /// </summary>
        public override string GetCategory(Entity context)
        {
            if (context != null)
                return "Subject";
            return base.GetCategory(context);
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return Game.Domains.Get<PoliticsDom>().DeposeRuler.CanDeposeRuler(Actor, TargetSystem, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            var list = new List<SuggestedInfo>();
            // The system's legal ruler is shown with the justice panel, while the rulers panel
            // opens for the owning faction rather than the system.
            list.Add(new SuggestedInfo(TargetSystem.GetLegalRuler(), typeof(JusticePanel)));
            list.Add(new SuggestedInfo<RulersPanel>(TargetSystem.Faction));
            return list;
        }

        public override IEnumerable<MoralAct> GetMoralActs()
        {
            // The crime is weighed against the system's legal ruler, the same character the
            // justice panel shows.
            return Game.Domains.Get<PoliticsDom>().DeposeRuler.DeposedRulerCrime.GetMoralActs(Actor,
                TargetSystem.GetLegalRuler(),
                null, false, true, false);
        }

        public override void Do()
        {
            // Only the system is passed; the actor is not handed to the domain here.
            Game.Domains.Get<PoliticsDom>().DeposeRuler.Do(TargetSystem, true);
        }
    }
}
