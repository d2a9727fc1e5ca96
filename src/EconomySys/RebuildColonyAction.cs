/*
 * Defines a character action that rebuilds in a target star system, at a large action-point cost
 * plus an exorbitant money cost. Whether it is allowed, and the reason shown when it is not, both
 * come from EconomyDom.CanRebuildColony. Doing it hands the work to EconomyDom's rebuild logic.
 * The suggested info points the player at the target system's claims panel.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Claims;

namespace Telmetra.StarDynasties.Engine.EconomySys
{
    internal class RebuildColonyAction : CharacterActionOnTargetSystem
    {
		/// <summary>
		/// Reads the same money amount that Cost charges, so changing Money_Exorbitant changes both
		/// values.
		/// </summary>
		internal static readonly float WealthInvested = Engine.Actions.Cost.Money_Exorbitant.Money;

        public RebuildColonyAction(Game game, Character actor, StarSystem targetSystem)
            : base(game, actor, targetSystem)
        {
        }

        public override string Name
        {
            get { return "Economy.RebuildColonyAction"; }
        }

        public override Cost Cost
        {
            get { return Cost.AP_Large + Cost.Money_Exorbitant; }
        }

        public override string HelpTopic
        {
            get { return "damagedcolony"; }
        }

        public override string[] GetHierarchy()
        {
            return new string[] { "Economy" };
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return this.Game.Domains.Get<EconomyDom>().CanRebuildColony(this.Actor, this.TargetSystem, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            List<SuggestedInfo> infoList = new List<SuggestedInfo>();
            infoList.Add(new SuggestedInfo(this.TargetSystem, typeof(SystemClaimsPanel)));
            return infoList;
        }

        public override void Do()
        {
            // The rebuild is credited to the actor's faction, not to the actor.
            Game.Domains.Get<EconomyDom>().RebuildEventLogic.Rebuild(Actor.GetFaction(), TargetSystem);
        }
    }
}
