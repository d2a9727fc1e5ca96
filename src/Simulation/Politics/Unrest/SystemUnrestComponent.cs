/*
 * Keeps a per-system unrest value that fades each turn and can trigger unrest events. Each
 * pre-turn event multiplies Unrest by 0.85 on a populated system, or clears it on an empty one. On
 * a populated system it may then roll against the rebellion probability and call UnrestDom.Unrest.
 * OnCreateUnrest and OnSuppressUnrest move the value up by 0.1 or down by 0.05, and the value is
 * saved as a persistable property.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
    [AttachOnCreate(typeof(StarSystem), false)]
    [After(typeof(SystemRebellionComponent))]
    class SystemUnrestComponent : StarSystemComponent, IPreTurnEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled, IPersistable, IDebugActionFactory
    {
        /// <summary>
        /// OnCreateUnrest and OnSuppressUnrest add literals equal to these constants rather than
        /// reading them.
        /// </summary>
        public const float UnrestAmountIncrease = 0.1f;
        public const float SuppressUnrestAmountIncrease = -0.05f;
        private TutorialDom TutorialDom;
        private SystemRebellionDom SystemRebellionDom;
        private UnrestDom UnrestDom;

        [PersistableProperty]
        public float Unrest { get; private set; }

        public override void OnAttach()
        {
            this.TutorialDom = this.Game.Domains.Get<TutorialDom>();
            this.SystemRebellionDom = this.Game.Domains.Get<SystemRebellionDom>();
            this.UnrestDom = this.Game.Domains.Get<UnrestDom>();
        }

        public void PreTurnEvent()
        {
            if (this.StarSystem.IsPopulated())
            {
                // Decay example: 0.1 becomes 0.085 after one turn and about 0.072 after two.
                this.Unrest *= 0.85f;
                // Because && stops early, the random number is drawn only once the unrest tutorial
                // was shown and rebellion is unlocked.
                if (this.TutorialDom.WasShown<UnrestTutorial>() && this.Game.TutorialStateManager.IsUnlocked(TutorialLock.SystemRebellion) && this.Game.Random.NextDouble() < (double) this.SystemRebellionDom.GetProb(this.StarSystem))
                    this.UnrestDom.Unrest(this.StarSystem);
            }
            else
                this.Unrest = 0.0f;
        }

        public IEnumerable<DebugAction> GetDebugActions()
        {
            if (this.StarSystem.IsPopulated())
                yield return new DebugAction("Politics: Unrest", (System.Action) (() => this.UnrestDom.Unrest(this.StarSystem)));
        }

        public void OnCreateUnrest()
        {
            this.Unrest += 0.1f;
        }

        public void OnSuppressUnrest()
        {
            this.Unrest += -0.05f;
        }
    }
}
