/*
 * Tracks whether one character is ill and runs their illness each turn. BecameIllTick is the only
 * persisted state, and int.MinValue in it means healthy. PreTurnEvent takes an ill character
 * through a fixed death roll, then a healing roll from HealthDom. A healthy character instead gets
 * a roll to fall ill from HealthDom, once the Health tutorial lock is open. Falling ill adds
 * IllSkillBonus entries to the character's roles and publishes CharacterIllEvent. Both ways of
 * ending an illness clear the tick, remove and dispose those bonuses, and publish
 * CharacterNoLongerIllEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.HealthSys;
using Telmetra.StarDynasties.Engine.Simulation.HealthSys.Events;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.HealthSys
{
	/// <summary>
	/// A character's health: becoming ill, recovering, or becoming sickly.
	/// </summary>
	[AttachOnEnable(typeof(Character))]
	[DetachOnDisable(true)]
	[After(typeof(EntityTraits))]
	class CharacterHealth : CharacterComponent, IPersistable, IPreTurnEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled, IDebugActionFactory
	{
        /// <summary>
        /// At 0.005 per turn, a character who stays ill for 100 turns dies from this roll with a
        /// chance of about 1 - 0.995^100, or 39%.
        /// </summary>
        private const float IllnessPerTickDeathChance = 0.005f;
        /// <summary>
        /// The share of healings that leave the Sickly trait; the other 90% end with no lasting
        /// effect.
        /// </summary>
        private const float IllnessEndSicklyChance = 0.1f;
        private static readonly float IllnessBaseMTTHYears = Parameters.GetFloat("HealthSys.IllnessBaseMTTHYears");
        private static readonly float IllnessAdditionalMTTHYearsWithMedical = Parameters.GetFloat("HealthSys.IllnessAdditionalMTTHYearsWithMedical");
        private static readonly float IllnessSicklyMTTHMultiplier = Parameters.GetFloat("HealthSys.IllnessSicklyMTTHMultiplier");
        private static readonly float IllnessProbEndsPerTick = Parameters.GetFloat("HealthSys.IllnessProbEndsPerTick");
        private static readonly float IllnessAdditionalProbEndsPerTickWithMedical = Parameters.GetFloat("HealthSys.IllnessAdditionalProbEndsPerTickWithMedical");
        private static readonly float IllnessEndNoIllEffectsWeight = Parameters.GetFloat("HealthSys.IllnessEndNoIllEffectsWeight");
        private static readonly float IllnessEndNoIllEffectsAdditionalWeightWithMedical = Parameters.GetFloat("HealthSys.IllnessEndNoIllEffectsAdditionalWeightWithMedical");
        private static readonly float IllnessEndBecomeSicklyWeight = Parameters.GetFloat("HealthSys.IllnessEndBecomeSicklyWeight");
        private static readonly float IllnessEndDeathWeight = Parameters.GetFloat("HealthSys.IllnessEndDeathWeight");
        private static readonly List<float> IllnessEndWeightsNotSickly = new List<float>() { IllnessEndNoIllEffectsWeight, IllnessEndBecomeSicklyWeight, IllnessEndDeathWeight };
        private static readonly List<float> IllnessEndWeightsSickly = new List<float>() { IllnessEndNoIllEffectsWeight, 0, IllnessEndDeathWeight };
		/// <summary>
		/// These references are cached in OnAttach, so PreTurnEvent and the illness transitions
		/// must not run before the component is attached.
		/// </summary>
		private HealthDom HealthDom;
		private EmotionDom Emotion;
		private CoreDom Core;
		private PoliticsDom PoliticsDom;
		private TutorialDom TutorialDom;
		private RolesDom RolesDom;
		private EntityTraits Traits;
		private CharacterRoles CharRoles;
        /// <summary>
        /// The tick on which the current illness began, or int.MinValue when the character is
        /// healthy. IsIll and the same-tick guard in PreTurnEvent both read it.
        /// </summary>
        [PersistableField]
        int BecameIllTick = int.MinValue;

        /// <summary>
        /// PreTurnEvent does not use this; it takes its healing chance from
        /// HealthDom.GetProbHealed.
        /// </summary>
        public static float GetProbabilityOfBeingHealed(float medicalCareQuality)
        {
            return ExtraMath.LinearMapClamp(medicalCareQuality, 0f, 6f, 15f, 0.5f, 0.7f, 0.9f);
        }

        /// <summary>
        /// Sickly characters get shorter mean-time-to-happen spans (4, 20 or 60 years instead of
        /// 10, 50 or 150), so they fall ill more often at the same care quality. The span in ticks
        /// is turned into a probability by Probability.FromMTTH.
        /// </summary>
        public static float GetProbabilityGettingIll(float medicalCareQuality, bool isSickly)
        {
            if (isSickly)
            {
                return Probability.FromMTTH(ExtraMath.LinearMapClamp(medicalCareQuality, 0f, 5f, 15f,
                        TimeDom.YearsToTicks(4f),
                        TimeDom.YearsToTicks(20f),
                        TimeDom.YearsToTicks(60f))
                    );
            }
            else
            {
                return Probability.FromMTTH(ExtraMath.LinearMapClamp(medicalCareQuality, 0f, 5f, 15f,
                        TimeDom.YearsToTicks(10f),
                        TimeDom.YearsToTicks(50f),
                        TimeDom.YearsToTicks(150f))
                    );
            }
        }

        public bool IsIll { get { return this.BecameIllTick != int.MinValue; } }

		public override void OnAttach()
		{
			this.HealthDom = Game.Domains.Get<HealthDom>();
			Emotion = Game.Domains.Get<EmotionDom>();
			Core = Game.Domains.Get<CoreDom>();
			PoliticsDom = Game.Domains.Get<PoliticsDom>();
			TutorialDom = Game.Domains.Get<TutorialDom>();
			RolesDom = Game.Domains.Get<RolesDom>();
			Traits = Character.Get<EntityTraits>();
			CharRoles = Character.Get<CharacterRoles>();
        }

        public void PreTurnEvent()
        {
            // Both ill paths return early, so an ill character never rolls to fall ill again in
            // the same call.
            if (IsIll)
            {
                // The death roll comes before healing. On death, inheritance runs and the method
                // returns with BecameIllTick unchanged.
                if (Game.Random.NextFloat() < IllnessPerTickDeathChance)
                {
                    Game.Domains.Get<InheritanceDom>().DeathInheritance.CharacterDied(this.Character);
                    return;
                }

                // Can't end the same tick we became ill
                if (this.BecameIllTick != Game.Galaxy.CurrentTime.Tick)
                {
                    // The guard matters when BecomeIll already ran this tick through another
                    // caller, such as the debug action.
                    float probEnds = HealthDom.GetProbHealed(this.Character);

                    // Two rolls in a row: with probEnds 0.5 the character becomes Sickly 5% of the
                    // time and recovers cleanly 45% of the time each turn.
                    if (Game.Random.NextFloat() < probEnds)
                    {
                        if (Game.Random.NextFloat() < IllnessEndSicklyChance)
                        {
                            IllnessEndsBecomeSickly(this.Character);
                        }
                        else
                        {
                            IllnessEndsNoIllEffects(this.Character);
                        }
                    }
                }

                return;
            }

            // Only falling ill is held back by the tutorial lock; the death and healing rolls
            // above run whenever the character is ill.
            if (Game.TutorialStateManager.IsUnlocked(TutorialLock.Health))
            {
                float probBecomeIll = HealthDom.GetProbBecomeIll(this.Character);

                if (Game.Random.NextFloat() < probBecomeIll)
                {
                    BecomeIll();
                }
            }
        }

        /// <summary>
        /// The blamed character, if given, is set as solely responsible for the illness emotion.
        /// simulIllCharList names others who fell ill at the same time, so listeners get one event
        /// that covers all of them.
        /// </summary>
        public void BecomeIll(Character blamedCharacter = null, IList<Character> simulIllCharList = null)
        {
            this.BecameIllTick = Game.Galaxy.CurrentTime.Tick;

            // The update opens before the emotion is added and closes last, so the emotion is tied
            // to this update.
            EventUpdate update = Game.Events.OpenUpdate("HealthSys.BecameIllUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);

            update.SetLocation(Character.Location);
            update.AddRelatedCharacter(this.Character, MinimumImportance.Highest);

            Emotion.AddEventEmotion(update, "HealthSys.IllEmotion", Character, blamedCharacter == null ? null : ResponsibleParty.Solely(blamedCharacter));

            // Adds one IllSkillBonus for each of the five house roles. The illness-ending paths
            // remove them all with a type test.
            CharRoles.AddSkillBonus(IllSkillBonus.Get(HouseRole.Administration));
            CharRoles.AddSkillBonus(IllSkillBonus.Get(HouseRole.Military));
            CharRoles.AddSkillBonus(IllSkillBonus.Get(HouseRole.Diplomacy));
            CharRoles.AddSkillBonus(IllSkillBonus.Get(HouseRole.Security));
            CharRoles.AddSkillBonus(IllSkillBonus.Get(HouseRole.Technology));

            // This character goes first unless the list already holds it, then the whole list
            // follows: for character C and list [A, B] the event carries [C, A, B]; for A it
            // carries [A, B].
            using(PooledList<Character> characters = PooledList<Character>.Get(simulIllCharList == null ? 1 : simulIllCharList.Count + 1))
            {
                if (simulIllCharList == null)
                {
                    characters.Add(Character);
                }
                else
                {
                    if(simulIllCharList.Contains(Character) == false)
                    {
                        characters.Add(Character);
                    }

                    characters.AddFromList<Character, Character>(simulIllCharList);
                }
                Character.Get<CharacterIllEvent>().Publish(new CharacterIllEventArgs(characters));
            }

            Game.Events.CloseUpdate(update);
		}

        /// <summary>
        /// Public entry points for ending an illness from outside; both act on this component's own
        /// character.
        /// </summary>
        public void IllnessEndsRemainsSickly()
        {
            IllnessEndsBecomeSickly(this.Character);
        }

        public void IllnessEndsNoIllEffects()
        {
            IllnessEndsNoIllEffects(this.Character);
        }

        private void IllnessEndsNoIllEffects(Character character)
        {
            // The tick is cleared first, so IsIll is already false when CharacterNoLongerIllEvent
            // handlers run.
            this.BecameIllTick = int.MinValue;

            EventUpdate update = Game.Events.OpenUpdate("HealthSys.IllnessEndsNoIllEffectsUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);

            update.SetLocation(character.Location);
            update.AddRelatedCharacter(character, MinimumImportance.Highest);

            Emotion.EndEmotion(character, "HealthSys.IllEmotion");
            Emotion.AddEventEmotion(update, "HealthSys.IllnessEndsNoEffectsEmotion", character, null);

            // Removes every IllSkillBonus present, however many sets BecomeIll added, and disposes
            // each one.
            CharRoles.RemoveSkillBonus(s => s is IllSkillBonus, s => { (s as IllSkillBonus).Dispose(); });

            character.Get<CharacterNoLongerIllEvent>().Publish(new CharacterNoLongerIllEventArgs());

            // For a council member, the update is also shown to the character's current head.
            if (RolesDom.IsCouncilMember(character))
            {
                update.AddShownAdditionalToCharacter(character.GetCurrentHead(), true);
            }

            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// Follows the same steps as IllnessEndsNoIllEffects, but also adds the Sickly trait and
        /// uses its own update and emotion keys.
        /// </summary>
        private void IllnessEndsBecomeSickly(Character character)
        {
            this.BecameIllTick = int.MinValue;

            character.Get<EntityTraits>().Add<Sickly>();

            EventUpdate update = Game.Events.OpenUpdate("HealthSys.IllnessEndsBecameSicklyUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);

            update.SetLocation(character.Location);
            update.AddRelatedCharacter(character, MinimumImportance.Highest);

            Emotion.EndEmotion(character, "HealthSys.IllEmotion");
            Emotion.AddEventEmotion(update, "HealthSys.IllnessEndsWithEffectsEmotion", character, null);

            CharRoles.RemoveSkillBonus(s => s is IllSkillBonus, s => { (s as IllSkillBonus).Dispose(); });

            character.Get<CharacterNoLongerIllEvent>().Publish(new CharacterNoLongerIllEventArgs());

            if (RolesDom.IsCouncilMember(character))
            {
                update.AddShownAdditionalToCharacter(character.GetCurrentHead(), true);
            }

            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// Only the actions that fit the current state are offered: the two illness endings while
        /// ill, or falling ill while healthy.
        /// </summary>
        public IEnumerable<DebugAction> GetDebugActions()
        {
            if (this.IsIll)
            {
                yield return new DebugAction("Health: Illness Ends No Ill Effects", () => { this.IllnessEndsNoIllEffects(this.Character); });
                yield return new DebugAction("Health: Illness Ends Become Sickly", () => { this.IllnessEndsBecomeSickly(this.Character); });
            }
            else
            {
                yield return new DebugAction("Health: Become Ill", () => this.BecomeIll());
            }
        }
	}
}
