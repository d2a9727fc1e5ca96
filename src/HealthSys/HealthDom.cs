/*
 * Computes each character's chance per turn of falling ill or being healed, for CharacterHealth to
 * roll against. The house part is 1 divided by a mean time in turns, which depends on the house's
 * Technology role score. Flag effects on the house and on the character then add amounts scaled by
 * 100, and Sickly characters get an extra 0.1 to fall ill. Every result is clamped at zero but has
 * no upper cap. Awake wires health into other domains: a state checker, the Sickly trait, two
 * Technology role display lines and a medical care assignment factory.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using log4net;
using log4net.Config;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.HealthSys;
using Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;

namespace Telmetra.StarDynasties.Engine.HealthSys
{
	[After(typeof(CoreDom))]
    [After(typeof(TraitDom))]
	class HealthDom : Domain
	{
		private RolesDom Roles;
		private TutorialDom TutorialDom;
		private static readonly ILog Log = LogManager.GetLogger(typeof(HealthDom));

        private static readonly float MedicalCareScoreToQualityMultiplier = Parameters.GetFloat("HealthSys.MedicalCareScoreToQualityMultiplier");

		public override void Awake()
		{
			Roles = Game.Domains.Get<RolesDom>();
			TutorialDom = Game.Domains.Get<TutorialDom>();
            Game.Domains.Get<StateDom>().AddChecker(new HealthStateChecker(Game));
            Game.Domains.Get<TraitDom>().AddTrait(new Sickly(Game));
            RolesDom roles = Game.Domains.Get<RolesDom>();
            // Both lines appear only for the Technology role and return null for the others. The
            // probability is multiplied by 100 for display, so 0.05 reads as "5.0%".
            roles.AddHouseRoleLine((h, r, s) => r == HouseRole.Technology ? "<v>" + (this.GetBaseProbMemberBecomesIll(h) * BecomeIll_MTTHAtScoreMax).ToString("n1") + "%</v> Chance Each Member Getting Ill / Turn" : null);
			roles.AddHouseRoleLine((h, r, s) => r == HouseRole.Technology ? "<v>" + (this.GetBaseProbMemberHealed(h) * BecomeIll_MTTHAtScoreMax).ToString("n1") + "%</v> Chance Being Healed / Turn" : null);
            Game.Domains.Get<AssignmentDom>().RegisterFactory(new MedicalCareAssignmentFactory(Game));
		}

        /// <summary>
        /// The house's Technology score averaged over its living members; a null house gives 0.
        /// </summary>
        internal float GetMedicalCareQuality(House house)
        {
            if (house == null)
                return 0f;
            return house.Get<HouseAreaScores>().GetRoleScore(HouseRole.Technology) / house.LivingMemberList.Count();
        }

		private const float BecomeIll_HouseScoreMin = 0;
		private const float BecomeIll_HouseScoreMax = 250;
		private const float BecomeIll_MTTHAtScoreMin = 10; // Score is inversely proportional to turns
		private const float BecomeIll_MTTHAtScoreMax = 100;
		private const float BecomeIll_SicklyTraitProbIncrement = 0.1f;
		
		/// <summary>
		/// Worked example: a house scoring 0 gives a mean time of 10 turns, so 0.1. Sickly adds
		/// 0.1, making 0.2, and a character flag with amount 5 adds 0.05, giving 0.25.
		/// </summary>
		public float GetProbBecomeIll(Character character)
		{
			float prob = 0;

			if (character != null)
			{
				prob += this.GetBaseProbMemberBecomesIll(character.House);

				CharacterTraits characterTraits = character.Get<CharacterTraits>();
				if (characterTraits != null && characterTraits.Is<Sickly>())
					prob += BecomeIll_SicklyTraitProbIncrement;

				EntityFlags entityFlags = character.Get<EntityFlags>();
				if (entityFlags != null)
				{
                    using (PooledList<GetIllProbFlagEffectOnCharacter> charEffects = entityFlags.GetAllFlagEffects<GetIllProbFlagEffectOnCharacter>())
                    {
                        for (int i = 0; i < charEffects.Count; ++i)
                        {
                            // Flag amounts are divided by 100, so an amount counts in percentage
                            // points of chance per turn.
                            prob += charEffects[i].GetAmount() / BecomeIll_MTTHAtScoreMax; // We let the CharacterHealth add this up.
                        }
                    }
				}
			}

			return Math.Max(0, prob);
		}

		private const float Healed_HouseScoreMin = 0;
		private const float Healed_HouseScoreMax = 250;
		/// <summary>
		/// The mean time to heal falls from 4 to 2 turns as the score rises, so the base healing
		/// chance runs from 0.25 to 0.5 per turn.
		/// </summary>
		private const float Healed_MTTHAtScoreMin = 4; // Score is inversely proportional to turns
		private const float Healed_MTTHAtScoreMax = 2;
		
		public float GetProbHealed(Character character)
		{
			float prob = 0;

			if (character != null)
			{
				prob += this.GetBaseProbMemberHealed(character.House);

				EntityFlags entityFlags = character.Get<EntityFlags>();
				if (entityFlags != null)
				{
                    using (PooledList<GetWellProbFlagEffectOnCharacter> charEffects = entityFlags.GetAllFlagEffects<GetWellProbFlagEffectOnCharacter>())
                    {
                        for (int i = 0; i < charEffects.Count; ++i)
                        {
                            // Divides by 100 as well, the same percentage-point scale the illness
                            // flags use.
                            prob += charEffects[i].GetAmount() / BecomeIll_MTTHAtScoreMax; // We let the CharacterHealth add this up
                        }
                    }
				}
			}

			return Math.Max(0, prob);
		}

        private float GetBaseProbMemberBecomesIll(House house)
        {
            float prob = 0;

            if (house != null)
            {
                HouseAreaScores scores = house.Get<HouseAreaScores>();

                if (scores != null)
                {
                    // The score is mapped over the range 0 to 250. A score of 0 gives 10 turns
                    // (0.1 per turn), and 250 or more gives 100 turns (0.01 per turn).
                    float mttAt = ExtraMath.LinearMapClamp(scores.GetRoleScore(HouseRole.Technology), Healed_HouseScoreMin, Healed_HouseScoreMax, BecomeIll_MTTHAtScoreMin, BecomeIll_MTTHAtScoreMax);
                    prob = 1 / mttAt;

                    EntityFlags houseFlags = house.Get<EntityFlags>();

                    if (houseFlags != null)
                    {
                        using (PooledList<GetIllProbFlagEffectOnHouse> effects = houseFlags.GetAllFlagEffects<GetIllProbFlagEffectOnHouse>())
                        {
                            for (int i = 0; i < effects.Count; ++i)
                            {
                                // House flag effects give their amount through Config.Amount,
                                // while character flag effects use GetAmount().
                                prob += effects[i].Config.Amount / BecomeIll_MTTHAtScoreMax; // We let the CharacterHealth add this up.
                            }
                        }
                    }
                }
            }

            // A house with no HouseAreaScores gets 0 here, even if it has flags.
            return Math.Max(0, prob);
        }

        private float GetBaseProbMemberHealed(House house)
        {
            float prob = 0;

            if (house != null)
            {
                HouseAreaScores scores = house.Get<HouseAreaScores>();

                if (scores != null)
                {
                    float mttAt = ExtraMath.LinearMapClamp(scores.GetRoleScore(HouseRole.Technology), Healed_HouseScoreMin, Healed_HouseScoreMax, Healed_MTTHAtScoreMin, Healed_MTTHAtScoreMax);
                    prob = 1 / mttAt;

                    EntityFlags houseFlags = house.Get<EntityFlags>();

                    if (houseFlags != null)
                    {
                        using (PooledList<GetWellProbFlagEffectOnHouse> effects = houseFlags.GetAllFlagEffects<GetWellProbFlagEffectOnHouse>())
                        {
                            for (int i = 0; i < effects.Count; ++i)
                            {
                                prob += effects[i].Config.Amount / BecomeIll_MTTHAtScoreMax; // We let the CharacterHealth add this up.
                            }
                        }
                    }
                }
            }

            return Math.Max(0, prob);
        }
    }
}
