/*
 * Represents a temporary shift in a star system's rebellion risk. The shift starts at
 * InitialProbability and moves linearly toward zero by AbsDecayPerTick for every galaxy tick since
 * CreatedTick. Instances are pooled: Get takes one from the pool, binds the game, fills the fields
 * and stamps the current tick, and OnRelease drops the object references. The persisted fields are
 * enough to recompute the current value at any tick. Game is not persisted and must come through
 * Initialize before any value or text is read.
 */
using System;
using System.Linq;
using System.Text;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion {
    class RebellionRiskChangeEvent : DisposablePooledObject, IInitializable, IPersistable {
        public static RebellionRiskChangeEvent Get(Game game, string name, StarSystem starSystem, float probability, float absDecayPerTick) {
            var c = Get<RebellionRiskChangeEvent>(() => new RebellionRiskChangeEvent());
            c.Initialize(game);
            c.Name = name;
            c.StarSystem = starSystem;
            c.InitialProbability = probability;
            c.CreatedTick = game.Galaxy.CurrentTime.Tick;
            c.AbsDecayPerTick = absDecayPerTick;
            return c;
        }

        /// <summary>
        /// Tolerance added in IsFinished so that an event whose value has decayed to exactly zero
        /// counts as finished.
        /// </summary>
        private const float MinAbsValue = 0.00001f;

        private Game Game;
        [PersistableField]
        private StarSystem StarSystem;
        [PersistableField]
        private float InitialProbability;
        [PersistableField]
        private float AbsDecayPerTick;
        [PersistableField]
        private int CreatedTick;

        [PersistableProperty]
        public string Name { get; private set; }

        /// <summary>
        /// Finished once the accumulated decay reaches the initial magnitude. For example, with
        /// initial 0.3 and decay 0.05, after 5 ticks 0.3 &lt; 0.25001 is false, and after 6 ticks
        /// 0.3 &lt; 0.30001 is true. With zero decay, only a magnitude below 0.00001 counts as
        /// finished.
        /// </summary>
        public bool IsFinished {
            get {
                return Math.Abs(InitialProbability) < Math.Abs((Game.Galaxy.CurrentTime.Tick - CreatedTick) * AbsDecayPerTick + MinAbsValue);
            }
        }

        static CachedStringOperation GetSummaryScriptKeyParam = new CachedStringOperation(s => s + ".Summary");

        static CachedStringOperation GetDescriptionScriptKeyParam = new CachedStringOperation(s => s + ".Description");

        private RebellionRiskChangeEvent() {
        }

        public void Initialize(Game game) {
            this.Game = game;
        }

        protected override void OnRelease() {
            Game = null;
            this.StarSystem = null;
        }


        public float GetProbability() {
   
            // Subtracts the decay in the direction of the initial sign, so positive and negative
            // shifts both shrink toward zero. Initial 0.3 with decay 0.05 after 4 ticks gives 0.1,
            // and initial -0.2 after 2 ticks gives -0.1.
            float probability = InitialProbability - Math.Abs((Game.Galaxy.CurrentTime.Tick - CreatedTick) * AbsDecayPerTick) * Math.Sign(InitialProbability);
            // When the decay overshoots, the sign flips or becomes zero and the result is clamped
            // to 0. For example, 0.3 after 7 ticks would be -0.05, so 0 is returned.
            if (Math.Sign(probability) != Math.Sign(InitialProbability)) {
                return 0;
            }
            return probability;
        }


        /// <summary>
        /// The text key is Name plus ".Summary", and the text is parsed with this event's system
        /// bound as "StarSystem".
        /// </summary>
        public LazyText GetSummary() {
            return Game.ParsingManager.AppendParsedText(Parameters.GetString(GetSummaryScriptKeyParam.Map(Name)), "StarSystem", StarSystem);
        }
        public LazyText GetDescription() {
            var text = Game.ParsingManager.AppendParsedText(Parameters.GetString(GetDescriptionScriptKeyParam.Map(Name)),
                "StarSystem", StarSystem);
            // Shows the per-tick decay as a percentage carrying the sign of the initial shift: a
            // decay of 0.05 prints 5.00% on a positive shift and -5.00% on a negative one.
            text.Append(Environment.NewLine + Environment.NewLine + "Reduced by <v>" + (Math.Abs(AbsDecayPerTick)*Math.Sign(InitialProbability) * 100).ToString("n2") + "%</v> per turn");
            return text;
        }

    }
}
