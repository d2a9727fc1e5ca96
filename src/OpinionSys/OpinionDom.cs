/*
 * A domain that records opinions characters earn from events and turns them into approval.
 * AddOpinion attaches a new Opinion to the responsible character's CharacterOpinion component and
 * immediately adds its current intensity to each relationship that living characters hold toward
 * that character. Each observer's starting intensity is the source value scaled by modifier
 * impacts and by contact level, and it is cached on the opinion. It then decays geometrically with
 * every tick since the opinion started. GetGeneralOpinion sums the observer-independent
 * intensities together with the static opinions kept by the relationships domain. Awake must run
 * first, because it resolves the sibling domains and registers the flag approval manager.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.Negotiation;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;
using Telmetra.StarDynasties.Engine.Relationships.Contact;

namespace Telmetra.StarDynasties.Engine.OpinionSys
{
    class OpinionDom : Domain
    {
        private static readonly log4net.ILog Log = LogManager.GetLogger(typeof(OpinionDom));
        /// <summary>
        /// This constant is false, so the trace debug messages below are neither built nor logged.
        /// </summary>
        private static readonly bool IsTraceLoggingEnabled = false;
        private VisibilityDom Visibility;
        private RelationshipsDom RelationshipsDom;
        private EmotionDom Emotion;
        private PersonalDom Personal;

        /// <summary>
        /// Mapping of ContactLevel to multiplier to apply to opinions 
        /// based on their distance from the character having those opinions.
        /// Indexed by ContactLevel.
        /// </summary>
        private static readonly float[] ContactLevelMapping = new float[Enum.GetValues(typeof (ContactLevel)).Length] ;

        /// <summary>
        /// The table is filled once per process. Its length equals the number of ContactLevel
        /// values, so any value not assigned here stays 0.
        /// </summary>
        static OpinionDom()
        {
            ContactLevelMapping[(int) ContactLevel.Highest] = 1.0f;
            ContactLevelMapping[(int) ContactLevel.High] = 0.75f;
            ContactLevelMapping[(int) ContactLevel.Medium] = 0.5f;
            ContactLevelMapping[(int) ContactLevel.Low] = 0.25f;
            // Lowest maps to 0, so an observer at that contact level gets no approval at all
            // from the opinion.
            ContactLevelMapping[(int) ContactLevel.Lowest] = 0.0f;
        }

        public OpinionViewManager ViewManager { get; private set; }
        public GeneralOpinionUtilityFactor GeneralOpinionUtilityFactor { get; private set; }

        #region Overrides
        /// <summary>
        /// Resolves the sibling domains used by the other members; AddOpinion and GetGeneralOpinion
        /// read RelationshipsDom, so they depend on this having run.
        /// </summary>
        public override void Awake()
        {
            Visibility = Game.Domains.Get<VisibilityDom>();
            this.RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            Emotion = Game.Domains.Get<EmotionDom>();
            Personal = Game.Domains.Get<PersonalDom>();
            ViewManager = new OpinionViewManager(Game);
            // Registered as updated by triggers rather than before each tick; it is rebuilt here on
            // every Awake.
            this.RelationshipsDom.AddStaticOpinion(new OpinionFlagApprovalManager(Game), isPreTickUpdated: false);
            GeneralOpinionUtilityFactor = new GeneralOpinionUtilityFactor(Game);
        }
        #endregion

        #region API
        internal void AddOpinion(EventUpdate relatedUpdate, Character responsibleCharacter, IOpinionSource source)
        {
            Opinion newOpinion = new Opinion(Game, responsibleCharacter, relatedUpdate, source);

            CharacterOpinion characterOpinion = responsibleCharacter.Get<CharacterOpinion>();
            // The component is created the first time a character becomes responsible for an
            // opinion.
            if (characterOpinion == null)
            {
                characterOpinion = responsibleCharacter.Add<CharacterOpinion>();
            }
            characterOpinion.AddOpinion(newOpinion);

            /*Go through every relationship and add the initial intensity value into the approvals.
            Really this should be an UpdateApproval, but we can no longer iterate through the list when adding a new Opinion.*/
            IList<CharacterRelationship> reversedRelationships = newOpinion.ResponsibleCharacter.ReverseRelationshipList;
            // Each relationship in the responsible character's reverse list is held by another
            // character looking at them. Each living holder gets the opinion's current intensity
            // for that observer, and computing it also computes and caches the initial intensity.
            for (int i = 0; i < reversedRelationships.Count; i++)
            {
                if (reversedRelationships[i].SourceCharacter.IsAlive())
                {
                    if (IsTraceLoggingEnabled)
                    {
                        Log.Debug("Adding approval for newly triggered {" + newOpinion + "} on " +
                                  newOpinion.ResponsibleCharacter);
                    }
                    reversedRelationships[i].AddApproval(CalculateCurrentIntensity(newOpinion, reversedRelationships[i].SourceCharacter));
                }
            }
        }

        /// <summary>
        /// A convenience overload that resolves the named source through OpinionSource.Get,
        /// applying the given multiplier.
        /// </summary>
        internal void AddOpinion(EventUpdate relatedUpdate, Character responsibleCharacter, string opinionName,
            float intensityMultiplier = 1f)
        {
            this.AddOpinion(relatedUpdate, responsibleCharacter, OpinionSource.Get(Game, opinionName, relatedUpdate, intensityMultiplier));
        }

        internal void AddOpinion(EventUpdate relatedUpdate, IEnumerable<Character> responsibleCharacters, string opinionName,
            float intensityMultiplier = 1f)
        {
            // Each character gets its own Opinion and its own source lookup; an empty sequence
            // adds nothing.
            foreach (var responsibleCharacter in responsibleCharacters)
            {
                this.AddOpinion(relatedUpdate, responsibleCharacter, opinionName, intensityMultiplier);
            }
        }
        #endregion

        #region Calculations

        internal float CalculateInitialIntensity(Opinion opinion, Character observingCharacter)
        {
            // The starting value for one observer is the source intensity × the modifier scaling
            // for this observer and the responsible character × the contact-level multiplier. For
            // example, 10 × 1.2 × 0.5 = 6 at Medium contact, and at Lowest contact the result is
            // 0.
            return opinion.Source.InitialIntensity *
                   ModifierImpact.GetModifierScaling(opinion.Source.ModifierImpactList, observingCharacter,
                       opinion.ResponsibleCharacter) *
                   ContactLevelMapping[(int) observingCharacter.GetRelationship(opinion.ResponsibleCharacter).GetContactLevel()];
        }

        private float CalculateCurrentIntensity(float initialIntensity, int ticksSinceStart)
        {
            // The term index is ticksSinceStart + 1, so at zero elapsed ticks the result is the
            // initial intensity itself. Each further tick multiplies it once by the neutral
            // retained fraction, and very small results are rounded to zero.
            float intensity = ExtraMath.NthTermOfGeometricSeries(initialIntensity, EmotionDom.IntensityFractionRetainedPerTickNeutral, ticksSinceStart + 1);
            return EmotionDom.RoundToZeroIfSmall(intensity);
        }

        public float CalculateCurrentIntensity(IOpinionSource opinionSource, WorldTime startTime)
        {
            // Used for sources that are not tied to an Opinion object, with elapsed time measured
            // from the given start time.
            return CalculateCurrentIntensity(opinionSource.InitialIntensity, Game.Galaxy.CurrentTime.Tick - startTime.Tick);
        }

        internal float CalculateCurrentIntensity(Opinion opinion, Character character)
        {
            // The initial intensity is cached per observer on the opinion, so modifiers and
            // contact level are sampled only on first use, and later changes to them do not alter
            // it.
            float? initIntensity = ((IOpinionDataAccess)opinion).GetInitialIntensity(character);
            if (initIntensity == null)
            {
                initIntensity = CalculateInitialIntensity(opinion, character);
                ((IOpinionDataAccess)opinion).SetInitialIntensity(character, initIntensity.Value);
            }
            return CalculateCurrentIntensity(initIntensity.Value, Game.Galaxy.CurrentTime.Tick - opinion.StartTick);
        }

        internal float CalculateCurrentIntensity(Opinion opinion)
        {
            // The observer-independent form, used for general opinion, with no modifier or contact
            // scaling.
            return CalculateCurrentIntensity(opinion.Source.InitialIntensity, Game.Galaxy.CurrentTime.Tick - opinion.StartTick);
        }

        internal float CalculateMaxCurrentIntensity(Opinion opinion)
        {
            // The largest possible current value across observers. It uses the maximum modifier
            // scaling and leaves out the contact multiplier, whose table entries are at most 1.
            return CalculateCurrentIntensity(
                opinion.Source.InitialIntensity * ModifierImpact.GetMaxModifierScaling(opinion.Source.ModifierImpactList),
                Game.Galaxy.CurrentTime.Tick - opinion.StartTick);
        }
        #endregion

        #region Queries

        public bool IsGeneratingApproval(Opinion opinion, Character character)
        {
            // Comparing with exact zero works because small values are rounded to zero. This call
            // can also fill the per-observer cache.
            return CalculateCurrentIntensity(opinion, character) != 0;
        }

        public bool IsGeneratingGeneralApproval(Opinion opinion)
        {
            return CalculateCurrentIntensity(opinion) != 0;
        }

        internal List<ModifierImpact> GetOpinionTraitImpactList(Opinion opinion, Character effectedCharacter)
        {
            if (IsTraceLoggingEnabled && Log.IsDebugEnabled)
            {
                Log.Debug("GetOpinionTraitImpactList(opinion = " + opinion + ", effectedCharacter = " +
                          effectedCharacter + ")");
            }
            return ModifierImpact.FilterModifierImpactsFor(opinion.Source.ModifierImpactList, effectedCharacter, opinion.ResponsibleCharacter);
        }

        public float GetGeneralOpinion(Character character)
        {
            // The sum starts at zero, so a character with no CharacterOpinion component and no
            // static opinions gets 0.
            float generalOpinion = 0f;
            CharacterOpinion characterOpinion = character.Get<CharacterOpinion>();
            if (characterOpinion != null)
            {
                IList<Opinion> opinionList = characterOpinion.OpinionList;
                for (int i = 0; i < opinionList.Count; i++)
                {
                    generalOpinion += CalculateCurrentIntensity(opinionList[i]);
                }
            }

            // Static opinions from both relationship-domain lists are added, whether they are
            // updated before each tick or by triggers.
            IList<IStaticOpinion> preTickUpdatedStaticOpinionList = RelationshipsDom.PreTickUpdatedStaticOpinionList;
            for (int i = 0; i < preTickUpdatedStaticOpinionList.Count; i++)
            {
                generalOpinion += preTickUpdatedStaticOpinionList[i].CalculateGeneralApproval(character);
            }

            IList<IStaticOpinion> triggerChangedStaticOpinionList = RelationshipsDom.TriggerChangedStaticOpinionList;
            for (int i = 0; i < triggerChangedStaticOpinionList.Count; i++)
            {
                generalOpinion += triggerChangedStaticOpinionList[i].CalculateGeneralApproval(character);
            }

            return generalOpinion;
        }
        #endregion
    }
}
