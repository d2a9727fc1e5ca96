/*
 * Ties a flag to a named rebellion risk on a star system. When the flag is added, the effect adds
 * a risk event to the system's SystemRebellionComponent, and when the flag is removed, the events
 * under that risk name are removed. Only the config name and the system are persisted. Initialize
 * resolves the EffectConfig from Parameters and falls back to a zero-amount default when the name
 * is missing or maps to another config type. The description methods show the amount as a signed
 * percentage.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion {
    class RebellionRiskFlagEffect : DisposablePooledObject, IFlagEffect, IPersistable, IInitializable {
        public class EffectConfig {
            /// <summary>
            /// Fallback config, so Added then adds an event of amount 0 under the name
            /// "BrokenReference".
            /// </summary>
            public static readonly EffectConfig Default = new EffectConfig(0, "BrokenReference");

            public readonly float Amount;
            public readonly string RiskName;


            public EffectConfig(float amount, string riskName) {
                this.Amount = amount;
                this.RiskName = riskName;
            }
        }

        /// <summary>
        /// ConfigName must be set before Initialize, because Initialize reads it to look up Config.
        /// </summary>
        public static RebellionRiskFlagEffect Get(Game game, string configName, StarSystem starSystem) {
            RebellionRiskFlagEffect effect = Get<RebellionRiskFlagEffect>(() => new RebellionRiskFlagEffect());
            effect.ConfigName = configName;
            effect.StarSystem = starSystem;
            ((IInitializable)effect).Initialize(game);
            return effect;
        }

        [PersistableField]
        private string ConfigName;
        [PersistableField]
        private StarSystem StarSystem;
        private Game Game;
        private EffectConfig Config;

        private RebellionRiskFlagEffect() {
        }

        void IInitializable.Initialize(Game game) {
            this.Game = game;
            // The "as" cast also yields null when the name resolves to a config of another type,
            // which then takes the Default path below.
            Config = Parameters.GetConfig(ConfigName) as EffectConfig;
            if (Config == null) {
                Config = EffectConfig.Default;
            }
        }


        protected override void OnRelease() {
            Game = null;
            this.StarSystem = null;
        }


        public LazyText GetDescription() {
            // An amount of 0.15 renders as +15, -0.1 renders as -10 with the minus sign coming
            // from formatting, and 0 renders as 0 with no sign.
            return LazyText.Get("<v>" + (Config.Amount > 0 ? "+" : "") + (Config.Amount * 100).ToString("n0") + "</v> to rebellion risk on ", StarSystem);
        }

        /// <summary>
        /// The description without the star system.
        /// </summary>
        public LazyText GetShortDescription() {
            return LazyText.Get("<v>" + (Config.Amount > 0 ? "+" : "") + (Config.Amount * 100).ToString("n0") + "</v> to rebellion risk");
        }


        public void Added() {
            // A missing system or component makes Added a no-op rather than an error; Removed
            // below handles both cases the same way.
            if (StarSystem != null) {
                var component = StarSystem.Get<SystemRebellionComponent>();
                if (component != null) {
                    component.AddEvent(Config.RiskName, Config.Amount, 0);
                }
            }
        }

        public void Removed() {
            if (StarSystem != null) {
                var component = StarSystem.Get<SystemRebellionComponent>();
                if (component != null) {
                    // Removal goes by risk name rather than by a handle to the event Added
                    // created, so every event sharing that name is removed.
                    component.RemoveAllEvents(Config.RiskName);
                }
            }
        }
    }
}
