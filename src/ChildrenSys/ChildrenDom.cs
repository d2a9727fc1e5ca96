/*
 * Decides who in a house may conceive, whether a ruler may grant, request or revoke permission for
 * additional children, how many fertile years a person or couple has left, and how likely a
 * childbirth is to go badly. Awake must run first: it caches KinshipDom and PersonalDom, registers
 * the story event lists, and builds the moral-act factories, permit actions, state checker and
 * Technology role line that other systems read. The fertility helpers chain from
 * CalcPersonalFertilityYears up through CalcPairwiseFertilityYears and CalcMarriageFertilityYears
 * to CanHaveChildrenWithSpouse. IsPermittedToHaveNextChild and the validity checks build on that
 * chain. Per-character permission state is kept in each house's HouseChildrenComponent, not in
 * this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.ChildrenSys;
using Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator;
using Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Events;
using Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.HealthSys;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.ChildrenSys
{
	/// <summary>
	/// These attributes declare that this domain is ordered after EconomyDom and TraitDom.
	/// </summary>
	[After(typeof(EconomyDom))]
    [After(typeof(TraitDom))]
	class ChildrenDom : Domain, ISuggestionGenerator 
	{

		private KinshipDom  	Kinship;
	
        /// <summary>
        /// The house Technology score range that is mapped onto the base bad-childbirth
        /// probability; scores outside it are clamped to its ends.
        /// </summary>
        private const  float BadChildbirth_HouseScoreMin = 0f;
        private const  float BadChildbirth_HouseScoreMax = 250f;

        /// <summary>
        /// The probability falls as the score rises: a score of 0 gives 0.15, 250 gives 0.05, and
        /// 125 gives 0.10.
        /// </summary>
        private const  float BadChildbirth_BaseProbAtScoreMin = 0.15f;
        private const  float BadChildbirth_BaseProbAtScoreMax = 0.05f;
        /// <summary>
        /// An absolute increase, so a Sickly character with a 0.10 base ends at 0.20 before flag
        /// effects.
        /// </summary>
        private const  float BadChildbirth_SicklyTraitProbIncrement = 0.10f;


		
		/// <summary>
		/// These are read once, when the type is initialised, and give the three kinship tiers used
		/// by GetSociallyAcceptableMaximumChildren.
		/// </summary>
		private static readonly int MaxAcceptableChildrenCloseKin = Parameters.GetInt("ChildrenSys.MaxAcceptableChildrenCloseKin");
		private static readonly int MaxAcceptableChildrenNormalKin = Parameters.GetInt("ChildrenSys.MaxAcceptableChildrenNormalKin");
		private static readonly int MaxAcceptableChildrenDistantOrNotKin = Parameters.GetInt("ChildrenSys.MaxAcceptableChildrenDistantOrNotKin");
		
		
		internal StoryEventsList<StoryEventWhenCharacterComesOfAge, Character> StoryEventsOnComingOfAge { get; private set; }
	    public StoryEventsList<StoryEventWhenCharacterBecomesPregnant, Character, Character> StoryEventsOnBecomePregnant { get; private set; }
	    internal StoryEventsList<StoryEventWhenCharacterBorn, Character> StoryEventsOnBirth { get; private set; }
		
	    internal PermitEventLogic	PermitEventLogic { get; private set; }
	    
		internal RequestNextChildPermit		RequestNextChildPermit { get; private set; }
		internal RequestToHaveMoreChildren	RequestToHaveMoreChildrenAsHeadSpouse { get; private set; }
		internal RevokeNextChildPermit		RevokeNextChildPermit { get; private set; }
	
        public SimpleMoralActFactory AllowedPopOverflowShaltNot { get; private set; }
        public SimpleMoralActFactory RefusedNextChildRequestCrime { get; private set; }
        public SimpleMoralActFactory UnpermittedChildCrime { get; private set; }

        private	PersonalDom PersonalDom;

        public HouseComfortUtilityFactor HouseComfortUtilityFactor { get; private set; }

		public override void Awake()
        {
            // Each list is created, stored in its property and registered with StoryEventsDom in a
            // single expression, so the property and the registered instance are the same object.
            Game.Domains.Get<StoryEventsDom>().Add(StoryEventsOnComingOfAge  = new StoryEventsList<StoryEventWhenCharacterComesOfAge, Character>(Game));

            Game.Domains.Get<StoryEventsDom>().Add(StoryEventsOnBirth        = new StoryEventsList<StoryEventWhenCharacterBorn, Character>(Game));

            Game.Domains.Get<StoryEventsDom>().Add(StoryEventsOnBecomePregnant = new StoryEventsList<StoryEventWhenCharacterBecomesPregnant, Character, Character>(Game));

            // Most later methods read these cached domains, so they hold null until Awake has run.
            Kinship  		= Game.Domains.Get<KinshipDom>();
            PersonalDom 	= Game.Domains.Get<PersonalDom>();

            // PermitEventLogic gets a reference back to this domain.
            PermitEventLogic = new PermitEventLogic(Game, this);

            RefusedNextChildRequestCrime = 
                    new SimpleMoralActFactory(Game, "ChildrenSys.RefusedNextChildRequestCrime", MoralActType.Crime, MoralAmount.Minor);
				
			
            // The moral amount is worked out for each act from the house of the rule lambda's
            // second argument: Minor when that house is leading, otherwise Trivial.
            UnpermittedChildCrime = 
                    new SimpleMoralActFactory(Game, "ChildrenSys.UnpermittedChildCrime", MoralActType.Crime,
                        new MoralRuleFactory(Game, "Children.DoNotHaveUnpermittedChildRule", (a, t, d) => 
                                                        t.House.IsLeading() ? MoralAmount.Minor : MoralAmount.Trivial)
                                                        );
				
			// Unlike the previous factory, this rule uses a fixed Minor amount.
			AllowedPopOverflowShaltNot = 
                    new SimpleMoralActFactory(Game, "ChildrenSys.AllowedPopOverflowShaltNot", MoralActType.ThouShaltNot,
                        new MoralRuleFactory(Game, "Children.DoNotAllowPopOverflowRule", MoralAmount.Minor));

            RequestNextChildPermit      	= new RequestNextChildPermit(Game);
            RequestToHaveMoreChildrenAsHeadSpouse 	= new RequestToHaveMoreChildren(Game);
            RevokeNextChildPermit       	= new RevokeNextChildPermit(Game);

            Game.Domains.Get<StateDom>().AddChecker(new ChildrenStateChecker(Game));

            // Adds a line to the house role display only for the Technology role; for every other
            // role the callback returns null. A base probability of 0.1 is shown as 10.0%.
            Game.Domains.Get<RolesDom>().AddHouseRoleLine((h, r, s) =>
            {
                if (r == HouseRole.Technology)
                {
                    return $"<v>{GetBaseProbBadChildbirth(h)*100f:n1}%</v> Chance of Bad Childbirth";
                }
                return null;
            });

            HouseComfortUtilityFactor = new HouseComfortUtilityFactor(Game);
		}

		/// <summary>
		/// An iterator, so nothing is evaluated until the caller enumerates it, and each
		/// enumeration rechecks the player house.
		/// </summary>
		public IEnumerable<IPlayerSuggestion> GetSuggestions() 
		{
            if (Game.PlayerHouse.IsEnabled)
            {
                // Fires when the house is below 70% of its fair population limit; with a limit of
                // 10, that means fewer than 7 living members.
                if (Game.PlayerHouse.LivingMemberList.Count() < Game.PlayerHouse.Get<HouseChildrenComponent>().GetFairPopulationLimit() * .7f)
                {
                    // A suggestion is yielded for each qualifying member, so several adults can
                    // produce several suggestions with the same text.
                    for (int m = 0; m < Game.PlayerHouse.LivingMemberList.Count; m++)
                    {
                        var member = Game.PlayerHouse.LivingMemberList[m];
                        if (member.IsAdult())
                        {
                            // single or female of fertile age
                            if (!PersonalDom.IsMarried(member) || 
                                (member.Sex == BiologicalSex.Female && CanPermitNextChild(Game.PlayerCharacter,member)))
                            {
                                yield return new SimplePlayerSuggestion(Game,
                                    "icon_housesmall",
                                    SuggestionGenerator.IconInfo,
                                    LazyText.Get("Your current income could support a larger house"),
                                    new SuggestedInfo(Game.PlayerHouse));
                            }
                        }
                    }
                }

                // Reaching the fair limit exactly gives a warning and going above it gives an
                // urgent notice; both use the same text.
                if (Game.PlayerHouse.LivingMemberList.Count() == Game.PlayerHouse.Get<HouseChildrenComponent>().GetFairPopulationLimit())
                {
                    yield return new SimplePlayerSuggestion(Game,
                        "icon_houselarge",
                        SuggestionGenerator.IconWarning,
                        LazyText.Get("The size of your house is generating whispers about the unfair consumption of scarce colony resources"));

                }
                else if (Game.PlayerHouse.LivingMemberList.Count() > Game.PlayerHouse.Get<HouseChildrenComponent>().GetFairPopulationLimit())
                {
                    yield return new SimplePlayerSuggestion(Game,
                        "icon_houselarge",
                        SuggestionGenerator.IconUrgent,
                        LazyText.Get("The size of your house is generating whispers about the unfair consumption of scarce colony resources"));
                }
            }
		}

		/// <summary>
		/// Men count down to age 60 and women to ConceptionMaxAgeInYears, floored at 0, so a
		/// 45-year-old man has 15 years left and a 70-year-old has 0.
		/// </summary>
		internal float CalcPersonalFertilityYears(Character character)
		{
			return character.Sex == BiologicalSex.Male?
				Math.Max(0, 60 - PersonalDom.GetAgeInYears(character)) :
				Math.Max(0, PregnancyComponent.ConceptionMaxAgeInYears - PersonalDom.GetAgeInYears(character));
		}
		
		/// <summary>
		/// Same-sex pairs get 0; otherwise the shorter window limits the pair. A man with 15 years
		/// and a woman with 8 give 8.
		/// </summary>
		internal float CalcPairwiseFertilityYears(Character character, Character otherCharacter)
		{
			if (character.Sex == otherCharacter.Sex)
				return 0;
			return Math.Min(
				CalcPersonalFertilityYears(character),
				CalcPersonalFertilityYears(otherCharacter));
		}
		
		/// <summary>
		/// Returns 0 for a dead or unmarried character. The male partner is passed first, but the
		/// result is a minimum, so the order does not change it.
		/// </summary>
		internal float CalcMarriageFertilityYears(Character character)
		{
            if (!character.IsAlive())
            {
                return 0;
            }
            var spouse = PersonalDom.GetSpouse(character);
			if(spouse == null)
				return 0;
			return CalcPairwiseFertilityYears(
				character.Sex == BiologicalSex.Male ? character : spouse, 
				character.Sex == BiologicalSex.Male ? spouse : character);
		}
		
		internal bool CanHaveChildrenWithSpouse(Character character)
		{
			return CalcMarriageFertilityYears(character) > 0;
		}

		/// <summary>
		/// Close kin is tested first, against both the current and the legal head, so it wins over
		/// the normal tier; anyone who is neither gets the distant-or-not-kin limit.
		/// </summary>
		internal int GetSociallyAcceptableMaximumChildren(Character character)
		{
			var house = character.House;
			var currentHead = house.GetCurrentHead();
			var legalHead = house.LegalHead;
		    return Kinship.AreCloseKin(character,currentHead) || Kinship.AreCloseKin(character,legalHead) ? MaxAcceptableChildrenCloseKin: 
                Kinship.AreNormalKin(character,currentHead) || Kinship.AreNormalKin(character,legalHead) ? MaxAcceptableChildrenNormalKin : MaxAcceptableChildrenDistantOrNotKin;
		}
		
		/// <summary>
		/// These three permission helpers only delegate to the HouseChildrenComponent of the given
		/// character's house.
		/// </summary>
		internal bool HasHeadPermissionForAdditionalChild(Character character)
		{
			return character.House.Get<HouseChildrenComponent>().HasPermission(character);
		}
		
		internal void GiveHeadPermissionForAdditionalChild(Character character)
		{
            character.House.Get<HouseChildrenComponent>().AddPermission(character);
        }

        internal void RemoveHeadPermissionForAdditionalChild(Character eitherSpouse)
        {
            eitherSpouse.House.Get<HouseChildrenComponent>().RemovePermission(eitherSpouse);
        }

        /// <summary>
        /// Counts only women, so each fertile, permitted couple in the house is counted once
        /// through its wife.
        /// </summary>
        internal int GetNumPermittedPotentialChildren(House house)
        {
            return house.LivingMemberList.Where(m => m.Sex == BiologicalSex.Female && CanHaveChildrenWithSpouse(m) && IsPermittedToHaveNextChild(m)).Count();
        }

        /// <summary>
        /// A married, opposite-sex, still-fertile couple may always try for a first child together.
        /// Every later child needs a stored head permission.
        /// </summary>
        public bool IsPermittedToHaveNextChild(Character character)
        {
            if (character.IsAlive() &&
                PersonalDom.IsMarried(character) &&
                (character.Sex != PersonalDom.GetSpouse(character).Sex) &&
                CanHaveChildrenWithSpouse(character))
            {
                // Only children with the current spouse are counted, so a remarriage allows a new
                // first child without permission.
                if (PersonalDom.GetChildrenWithCurrentSpouse(character).Count() == 0)
                {
                    return true;
                }
                else
                {
                    return HasHeadPermissionForAdditionalChild(character);
                }
            }

            return false;
        }
		
		/// <summary>
		/// The checks run in order and stop at the first failure.
		/// </summary>
		public bool CanBecomePregnant(Character character)
		{
			if (character == null)
				return false;
			if (!character.IsEnabled)
				return false;
			if (!character.IsAdult())
				return false;
			if (character.Sex != BiologicalSex.Female)
				return false;
			
			var pregnancy = character.Get<PregnancyComponent>();
			// A character without a PregnancyComponent is treated as unable to conceive.
			if (pregnancy == null || pregnancy.IsPregnant())
				return false;
			
			// Both age bounds are exclusive: being exactly the minimum or the maximum age blocks
			// conception.
			if (PersonalDom.GetAgeInYears(character) <= PregnancyComponent.ConceptionMinAgeInYears)
				return false;

			if (PersonalDom.GetAgeInYears(character) >= PregnancyComponent.ConceptionMaxAgeInYears)
				return false;

            var arrest = character.Get<CharacterArrest>();
            // A missing CharacterArrest component also blocks pregnancy, just like an active
            // arrest.
            if (arrest == null || arrest.IsUnderArrest)
                return false;
            if (character.House == null)
                return false;
			return true;
		}
		
		/// <summary>
		/// This reuses every check on the mother, then applies the father's own enabled, adult and
		/// arrest checks.
		/// </summary>
		public bool CanBecomePregnantWith(Character mother, Character father)
		{
			if (!CanBecomePregnant(mother))
				return false;
			if (father == null)
				return false;
			if (!father.IsEnabled)
				return false;
			if (!father.IsAdult())
				return false;
			// Only Female is rejected here, so any other sex value passes as a father.
			if (father.Sex == BiologicalSex.Female)
				return false;

            var arrest = father.Get<CharacterArrest>();
            if (arrest == null || arrest.IsUnderArrest)
                return false;
            return true;
		}

        /// <summary>
        /// The bool overload passes a null reason, so no text is built.
        /// </summary>
        internal bool CanPermitNextChild(Character actor, Character character)
        {
            return CanPermitNextChild(actor, character, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// InvalidHide marks cases where the option should not appear at all. InvalidShow marks
        /// cases worth showing as unavailable, with a reason added to invalidReason when one is
        /// supplied. Hide checks run first so that no reason is built for irrelevant targets.
        /// </summary>
        internal VisibleValidity CanPermitNextChild(Character actor, Character character, LazyText invalidReason)
		{
			if(actor == null || character == null || actor == character || !character.IsAlive())
				return VisibleValidity.InvalidHide;
				
            // A ruler cannot permit their own spouse through this path.
            if (PersonalDom.GetSpouse(actor) == character)
            {
                return VisibleValidity.InvalidHide;
            }
            if (!actor.IsCurrent() || !actor.IsRuler())
                return VisibleValidity.InvalidHide;
			
			if(actor.House != character.House)
				return VisibleValidity.InvalidHide;
				
			if (!PersonalDom.IsMarried(character))
				return VisibleValidity.InvalidHide;

			// A character who is already permitted needs no new permit, so the option is hidden.
			if (IsPermittedToHaveNextChild(character))
				return VisibleValidity.InvalidHide;

            // The head and the head's spouse are excluded. GetSpouse is non-null here because
            // marriage was checked above.
            if (character.IsHead() || PersonalDom.GetSpouse(character).IsHead())
                return VisibleValidity.InvalidHide;
            
			if(character.House != PersonalDom.GetSpouse(character).House)
			{
				if(invalidReason != null)
					invalidReason.Append(character, " and their spouse are members of a different house");
				return VisibleValidity.InvalidShow;
			}
			
			if(!CanHaveChildrenWithSpouse(character))
			{
				if(invalidReason != null)
					invalidReason.Append(character, " or their spouse are too old to have more children");
				return VisibleValidity.InvalidShow;
			}


            // Unlike CanBecomePregnant, a missing arrest component does not block this check; only
            // an active arrest does.
            var arrest = character.Get<CharacterArrest>();
            if (arrest != null && arrest.IsUnderArrest)
            {
                if (invalidReason != null)
                    invalidReason.Append(character, " is currently under arrest in ", arrest.ArrestingHouse.HomeSystem);
                return VisibleValidity.InvalidShow;
            }

			return VisibleValidity.Valid;
		}

        internal bool CanResolveToHaveMoreChildren(Character actor)
        {
            return CanResolveToHaveMoreChildren(actor, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// This check is for a ruler deciding about their own marriage, and it mirrors
        /// CanPermitNextChild.
        /// </summary>
        internal VisibleValidity CanResolveToHaveMoreChildren(Character actor, LazyText invalidReason)
        {
            if (actor == null)
                return VisibleValidity.InvalidHide;

            if (!actor.IsCurrent() || !actor.IsRuler())
                return VisibleValidity.InvalidHide;

            if (!PersonalDom.IsMarried(actor))
                return VisibleValidity.InvalidHide;

            // A couple with no child yet together is already free to try, so the reason explains
            // that no decision is needed.
            if (PersonalDom.GetChildrenWithCurrentSpouse(actor).Count() == 0)
            {
                if (invalidReason != null)
                    invalidReason.Append("You have not yet had your first child with ", PersonalDom.GetSpouse(actor), ". You will always try to have your first child with a partner.");
                return VisibleValidity.InvalidShow;
            }

            // An existing permission makes the resolution redundant, so the option is hidden.
            if (IsPermittedToHaveNextChild(actor))
                return VisibleValidity.InvalidHide;
            
            if (!CanHaveChildrenWithSpouse(actor))
            {
                if (invalidReason != null)
                    invalidReason.Append(actor, " or their spouse are too old to have more children");
                return VisibleValidity.InvalidShow;
            }
            return VisibleValidity.Valid;
        }

        internal bool CanResolveToStopHavingChildren(Character actor)
        {
            return CanResolveToStopHavingChildren(actor, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// This is the reverse of the resolve-to-have-more check: it needs an existing head
        /// permission and refuses while a child is expected.
        /// </summary>
        internal VisibleValidity CanResolveToStopHavingChildren(Character actor, LazyText invalidReason)
        {
            if (actor == null)
                return VisibleValidity.InvalidHide;

            if (!actor.IsCurrent() || !actor.IsRuler())
                return VisibleValidity.InvalidHide;

            if (!PersonalDom.IsMarried(actor))
                return VisibleValidity.InvalidHide;

            if (!HasHeadPermissionForAdditionalChild(actor))
                return VisibleValidity.InvalidHide;

            if (!CanHaveChildrenWithSpouse(actor))
            {
                if (invalidReason != null)
                    invalidReason.Append(actor, " or their spouse are too old to have more children anyway");
                return VisibleValidity.InvalidShow;
            }

            // IsExpectingChild also covers a male actor whose wife is pregnant.
            if (IsExpectingChild(actor))
            {
                if (invalidReason != null)
                    invalidReason.Append(actor, " cannot change their mind about having more children while they are expecting a child");
                return VisibleValidity.InvalidShow;
            }

            return VisibleValidity.Valid;
        }

        /// <summary>
        /// For a woman, her own pregnancy decides. For anyone else, the answer is true only if the
        /// spouse is a pregnant woman; an unmarried man gets false.
        /// </summary>
        public bool IsExpectingChild(Character character)
		{
			if(character.Sex == BiologicalSex.Female)
				return character.IsPregnant();
			var spouse = PersonalDom.GetSpouse( character);	
			return spouse != null && spouse.Sex == BiologicalSex.Female && spouse.IsPregnant();
		}

        /// <summary>
        /// Adds the house base, the Sickly increment and each character flag effect, where flag
        /// amounts are percentages. A base of 0.10 with Sickly and a +5 flag gives 0.25. The result
        /// is floored at 0 but has no upper cap.
        /// </summary>
        public float GetProbBadChildbirth(Character character)
        {
            float prob = 0;
            // A null character gives 0.
            if (character != null)
            {
                prob += GetBaseProbBadChildbirth(character.House);

                var traits = character.Get<CharacterTraits>();
                if (traits != null && traits.Is<Sickly>())
                {
                    prob += BadChildbirth_SicklyTraitProbIncrement;
                }

                var eFlags = character.Get<EntityFlags>();
                if (eFlags != null)
                {
                    // The using block disposes the effects collection once the loop ends.
                    using (var effects = eFlags.GetAllFlagEffects<BadChildbirthProbFlagEffectOnCharacter>())
                    {
                        for (int m = 0; m < effects.Count; m++)
                        {
                            BadChildbirthProbFlagEffectOnCharacter effect = effects[m];
                            // A negative flag amount lowers the probability, and Math.Max at the
                            // end stops the total from going below zero.
                            prob += effect.GetAmount() / 100f;
                        }
                    }
                }
            }
            return Math.Max(0, prob);
        }

        /// <summary>
        /// A missing house or missing HouseAreaScores gives 0. House flag effects are applied only
        /// when scores exist.
        /// </summary>
        private float GetBaseProbBadChildbirth(House house)
        {
            float prob = 0;
            if (house != null)
            {
                var hScores = house.Get<HouseAreaScores>();
                if (hScores != null)
                {

                    // The map is clamped, so a score of 200 gives 0.15 - 0.8 × 0.10 = 0.07, and
                    // any score above 250 stays at 0.05.
                    prob = ExtraMath.LinearMapClamp(hScores.GetRoleScore(HouseRole.Technology), BadChildbirth_HouseScoreMin, BadChildbirth_HouseScoreMax, BadChildbirth_BaseProbAtScoreMin, BadChildbirth_BaseProbAtScoreMax);

                    var eFlags = house.Get<EntityFlags>();
                    if (eFlags != null)
                    {
                        using (var effects = eFlags.GetAllFlagEffects<BadChildbirthProbFlagEffectOnHouse>())
                        {
                            for (int m = 0; m < effects.Count; m++)
                            {
                                BadChildbirthProbFlagEffectOnHouse effect = effects[m];
                                // House effects read their amount from the effect's Config, while
                                // character effects call GetAmount(); both are divided by 100.
                                prob += effect.Config.Amount / 100f;
                            }
                        }
                    }
                }
            }
            return Math.Max(0, prob);
        }
    }
}
