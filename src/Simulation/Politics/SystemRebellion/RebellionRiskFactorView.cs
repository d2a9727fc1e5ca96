/*
 * Gives UI code one shape for a rebellion risk entry. The entry wraps either a decaying
 * RebellionRiskChangeEvent or an IRebellionRiskFactor paired with the system it is evaluated for.
 * Each property checks whether ChangeEvent is set: if so it forwards to the event, and otherwise
 * it forwards to the factor with the stored system.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion {
    class RebellionRiskFactorView : DisposablePooledObject {

        public static RebellionRiskFactorView Get(RebellionRiskChangeEvent changeEvent) {
            var view = Get<RebellionRiskFactorView>(() => new RebellionRiskFactorView());
            view.ChangeEvent = changeEvent;
            return view;
        }
        public static RebellionRiskFactorView Get(IRebellionRiskFactor factor, StarSystem starSystem) {
            var view = Get<RebellionRiskFactorView>(() => new RebellionRiskFactorView());
            view.Factor = factor;
            view.StarSystem = starSystem;
            return view;
        }

        /// <summary>
        /// Each Get overload sets only its own source. A non-null ChangeEvent is what selects the
        /// event path in every property.
        /// </summary>
        private RebellionRiskChangeEvent ChangeEvent;
        private IRebellionRiskFactor Factor;
        private StarSystem StarSystem;

        public float Probability { 
            get {
                if (ChangeEvent == null) {
                    return Factor.GetProbability(StarSystem);
                } else {
                    return ChangeEvent.GetProbability();
                }
            }
        }

        public LazyText Summary {
            get {
                if (ChangeEvent == null) {
                    return Factor.GetShownReason(StarSystem);
                } else {
                    return ChangeEvent.GetSummary();
                }
            }
        }
        public LazyText Description {
            get {
                if (ChangeEvent == null) {
                    return Factor.GetDescription(StarSystem);
                } else {
                    return ChangeEvent.GetDescription();
                }
            }
        }

        private RebellionRiskFactorView() {
        }

        /// <summary>
        /// Neither Get overload clears the other overload's fields, so all three are cleared here.
        /// Without this, a pooled view reused through the factor overload would still dispatch to
        /// an old event.
        /// </summary>
        protected override void OnRelease() {
            ChangeEvent = null;
            Factor = null;
            this.StarSystem = null;
        }
    }
}
