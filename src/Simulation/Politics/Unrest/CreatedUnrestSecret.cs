/*
 * Records, as a secret that starts inactive, that a house head secretly created unrest in a system
 * through an ambassador. The constructor fixes the perpetrators and the victim, including the
 * ruler at creation time, and Initialize caches the two domains that the reveal and outcome
 * methods use. When the ruler learns of it, by becoming aware or through any reveal, the ruler
 * gets an emotion blaming head and ambassador equally. A reveal also triggers the crime's moral
 * acts.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
    using System.Collections.Generic;
    using Telmetra.StarDynasties.Engine;
    using Telmetra.StarDynasties.Engine.Evaluator;
    using Telmetra.StarDynasties.Engine.Persistence;
    using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
    using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
    using Telmetra.StarDynasties.Engine.SecuritySys;

    internal class CreatedUnrestSecret : Secret
    {
        #region Fields

        /// <summary>
        /// Persisted with the other marked properties; the cached domain fields further down are
        /// not marked and are filled by Initialize instead.
        /// </summary>
        [PersistableProperty]
        public Character Ambassador { get; private set; }

        [PersistableProperty]
        public Character CurrentRuler { get; private set; }

        [PersistableProperty]
        public Character CreatingHead { get; private set; }

        [PersistableProperty]
        public WorldTime CreatedTime { get; private set; }

        [PersistableProperty]
        public StarSystem TargetSystem { get; private set; }

        #endregion

        #region Constructors and Destructors

        public CreatedUnrestSecret(Game game, Character creatingHead, StarSystem targetSystem, Character ambassador)
            : base(game, "Unrest.CreatedUnrestSecret")
        {
            CreatedTime = game.Galaxy.CurrentTime;
            CreatingHead = creatingHead;
            Ambassador = ambassador;
            TargetSystem = targetSystem;
            // The victim is the ruler at creation time, so a later change of ruler does not move
            // the secret onto the new one.
            CurrentRuler = targetSystem.GetCurrentRuler();

            TrackPerpetrator(CreatingHead);
            TrackPerpetrator(ambassador);
            TrackVictim(CurrentRuler);

            // Starts inactive; CreateUnrestAssignment passes it to SecurityDom.TriggerSecret right
            // after creating it.
            MarkInactive();
        }

        #endregion

        #region Properties

        public override SecretDiscoveryDifficulty BaseDiscoveryDifficulty
        {
            get
            {
                return SecretDiscoveryDifficulty.Medium;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Not persisted; Initialize must have run before RevealedExt or AppendOutcomes, since both
        /// read these fields.
        /// </summary>
        private UnrestDom UnrestDom;

        private Telmetra.StarDynasties.Engine.Simulation.Morality.MoralityDom MoralityDom;

        #endregion

        #region Public Methods and Operators

        public override void Initialize(Game game)
        {
            base.Initialize(game);

            UnrestDom = Game.Domains.Get<UnrestDom>();
            MoralityDom = Game.Domains.Get<Telmetra.StarDynasties.Engine.Simulation.Morality.MoralityDom>();
        }
        #endregion

        #region Methods

        protected override Dictionary<string, object> GetParameterDictionary()
        {
            var dict = base.GetParameterDictionary();
            dict["Ambassador"] = Ambassador;
            dict["CreatingHead"] = CreatingHead;
            dict["TargetSystem"] = TargetSystem;
            return dict;
        }

        protected override void BecomeAwareExt(Character character, EventUpdate containingUpdate)
        {
            // Only the victim's awareness has a side effect here; any other character becoming
            // aware does nothing in this override.
            if (character == CurrentRuler)
            {
                CurrentRulerBecomesAware(containingUpdate);
            }
        }

        protected override void RevealedExt(Character revealingCharacter, EventUpdate containingUpdate)
        {
            // Gives the ruler the emotion even when someone else reveals the secret, and skips it
            // when the ruler already knew.
            if (!AwareCharacterList.Contains(CurrentRuler))
            {
                CurrentRulerBecomesAware(containingUpdate);
            }

            MoralityDom.TriggerMoralActs(containingUpdate, UnrestDom.CreatedUnrestCrime.GetMoralActs(CreatingHead, CurrentRuler, null));
        }

        /// <summary>
        /// Only CreatingHead receives outcomes; the ambassador and everyone else get none from this
        /// secret.
        /// </summary>
        public override void AppendOutcomes(Character other, List<Telmetra.StarDynasties.Engine.Simulation.Morality.MoralActOutcome> list)
        {
            if (other == CreatingHead)
            {
                list.AddRange(MoralityDom.GetOutcomes(UnrestDom.CreatedUnrestCrime.GetMoralActs(CreatingHead, CurrentRuler, null)));
            }
        }

        /// <summary>
        /// Writes the system and the head into the update's parameters, then ends any existing
        /// emotion of this kind on the ruler before adding a fresh one with head and ambassador
        /// equally responsible.
        /// </summary>
        private void CurrentRulerBecomesAware(EventUpdate containingUpdate)
        {
            containingUpdate.SetParameter("StarSystem", TargetSystem);
            containingUpdate.SetParameter("Character", CreatingHead);

            EmotionDom.EndEmotion(CurrentRuler, "Unrest.RulerSpreadUnrestEmotion");
            EmotionDom.AddEventEmotion(containingUpdate, "Unrest.RulerSpreadUnrestEmotion", CurrentRuler, ResponsibleParty.Equal(CreatingHead, Ambassador));
        }
        #endregion
    }
}
