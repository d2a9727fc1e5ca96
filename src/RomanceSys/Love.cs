/*
 * Tracks which single character a character is romantically attracted to, and keeps a reverse list
 * of who is attracted to each character. Each post-tick, an adult may fall out of love with its
 * current target and may then scan its relationships to form a new attraction; both outcomes are
 * random rolls against a mean time to happen in years. Falling in or out of love goes through
 * FallInLove and FallOutOfLove. These adjust skill bonuses, contact and approval, story updates,
 * telemetry and, for a non-spouse target, a secret RomanticAttraction. Pregnancy and spouse-change
 * events feed jealousy emotions and turn a secret attraction into a marriage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Personal;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator;
using Telmetra.StarDynasties.Engine.Simulation.SocialRank.Components;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Components;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.RomanceSys;

namespace Telmetra.StarDynasties.Engine.RomanceSys
{
	/// <summary>
	/// Component holding one character's attraction. It also holds the list of characters whose
	/// LovedCharacter is this one, which other instances' LovedCharacter setters edit directly.
	/// </summary>
	[AttachOnEnable(typeof(Character))]
	[DetachOnDisable(true)]
	[After(typeof(CharacterSecrets))]
	[Before(typeof(CharacterOpinion))]
	class Love : CharacterComponent, IPostTickEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled, IPersistable, IDebugActionFactory, IDebugActionWithTargetFactory, IDebugGetDataFactory, IIntegrityChecker, IEntityEventSubscriber<CharacterPregnantEventArgs>, IEntityEventSubscriber<CharacterSpouseChangedEventArgs>
	{
		#region Constants - Private

		/// <summary>
		/// Indexed by a rank difference clamped to 0..2, so a difference of 2 or more halves the
		/// MTTH and a negative difference leaves it unchanged.
		/// </summary>
		private static readonly float[] RankDifferenceToMTTHYearsMultiplier = new[] { 1.0f, 0.75f, 0.50f };
		private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Love));

		#endregion


		#region Fields - Instance - Private

		private CoreDom CoreDom;
		private RelationshipsDom RelationshipsDom;
		private KinshipDom KinshipDom;
		private EmotionDom EmotionDom;
		private PersonalDom PersonalDom;
		private SecurityDom SecurityDom;
		private VisibilityDom VisibilityDom;
		private RolesDom RolesDom;
		private RomanceDom RomanceDom;

		/// <summary>
		/// The same character's romance component, used to test whether the love is fulfilled by an
		/// affair rather than by marriage.
		/// </summary>
		private CharacterRomance CharacterRomance;

		/// <summary>
		/// Candidate story events for the player forming a love interest; FallInLove picks one by
		/// weight.
		/// </summary>
		private IList<StoryEventOnFormLoveInterest> StoryEventOnFormLoveInterestList;

		/// <summary>
		/// This character's social debts, scanned for favours or grievances created in the current
		/// tick.
		/// </summary>
		private IList<SocialDebt> SocialDebtList;

		/// <summary>
		/// Not persisted: OnStart rebuilds it from each character's persisted LovedCharacter, and
		/// the LovedCharacter setter keeps it in step afterwards.
		/// </summary>
		private PooledEnumeratorList<Character> AttractedCharacterList = new PooledEnumeratorList<Character>();
		#endregion

		/// <summary>
		/// Null when there is no love, when the loved character was the spouse at the moment of
		/// falling in love, or after the loved character became the spouse.
		/// </summary>
		[PersistableField]
		private RomanticAttraction CurrentRomanticAttraction;

		#region Fields - Instance - Can be set

		[PersistableField]
		private Character _LovedCharacter; /// Don't set this field directly. Use the LovedCharacter property because it maintains proper AttractedCharacterList :-)

		[PersistableField]
		private int LastLovedTick; /// Don't set this field directly. Use the LovedCharacter property because it maintains this field :-)
		#endregion


		#region Properties - Intance - Publicly accessible

		/// <summary>
		/// Assigning this property also moves this character between the old and new targets'
		/// AttractedCharacterList, so each entry there matches exactly one LovedCharacter.
		/// </summary>
		public Character LovedCharacter
		{
			get
			{
				return _LovedCharacter;
			}
			private set // Use FallInLove or FallOutOfLove instead of this property so the proper evaluator operations stay intact :-)
			{
				// Only clearing records the tick. FallInLove runs FallOutOfLove before assigning a
				// new target, so replacing a love records it too.
				if (_LovedCharacter != null && value == null)
				{
					LastLovedTick = Game.Galaxy.CurrentTime.Tick;
				}

				if (_LovedCharacter != null)
				{
					_LovedCharacter.Get<Love>().AttractedCharacterList.Remove(Character);
				}

				_LovedCharacter = value;

				if (_LovedCharacter != null)
				{
					_LovedCharacter.Get<Love>().AttractedCharacterList.Add(Character);
				}
			}
		}

		/// <summary>
		/// Read-only view of the characters currently attracted to this one.
		/// </summary>
		public IEnumerable<Character> AttractedCharacters { get { return AttractedCharacterList; } }

		/// <summary>
		/// A null attraction counts as visible and revealed, because love for a spouse carries no
		/// secret.
		/// </summary>
		public bool ExistsVisibleRomanticAttraction { get { return LovedCharacter != null && (CurrentRomanticAttraction == null || CurrentRomanticAttraction.IsVisible); } }
		public bool IsLoveInterestSecret { get { return LovedCharacter != null && CurrentRomanticAttraction != null && !CurrentRomanticAttraction.IsRevealed; } }
		public bool IsLoveInterestRevealed { get { return LovedCharacter != null && (CurrentRomanticAttraction == null || CurrentRomanticAttraction.IsRevealed); } }

		/// <summary>
		/// Fulfilled when the loved character is the spouse, or when CharacterRomance reports a
		/// romance with them.
		/// </summary>
		public bool IsLoveFulfilled
		{
			get
			{
				return _LovedCharacter != null && (PersonalDom.GetSpouse(Character) == _LovedCharacter || CharacterRomance.GetRomanceWith(LovedCharacter) != null);
			}
		}

		/// <summary>
		/// Like IsLoveFulfilled, except that a romance only counts when it is visible.
		/// </summary>
		public bool IsLoveFulfilledAndVisible
		{
			get
			{
				return _LovedCharacter != null && (PersonalDom.GetSpouse(Character) == _LovedCharacter || (CharacterRomance.GetRomanceWith(LovedCharacter) != null && CharacterRomance.GetRomanceWith(LovedCharacter).IsVisible));
			}
		}

		#endregion


		#region Methods - Instance - Public

		/// <summary>
		/// Caches domain and component lookups used by every other method, so it must run before
		/// OnStart and the tick handlers.
		/// </summary>
		public override void OnAttach()
		{
			CoreDom = Game.Domains.Get<CoreDom>();
			KinshipDom = Game.Domains.Get<KinshipDom>();
			RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
			EmotionDom = Game.Domains.Get<EmotionDom>();
			PersonalDom = Game.Domains.Get<PersonalDom>();
			SecurityDom = Game.Domains.Get<SecurityDom>();
			VisibilityDom = Game.Domains.Get<VisibilityDom>();
			RolesDom = Game.Domains.Get<RolesDom>();
			RomanceDom = Game.Domains.Get<RomanceDom>();

			CharacterRomance = Character.Get<CharacterRomance>();
		}

		/// <summary>
		/// Subscribes to pregnancy and spouse-change events. It then re-registers this character in
		/// the loved character's reverse list, since only LovedCharacter survives persistence.
		/// </summary>
		public override void OnStart()
		{
			PregnancyComponent PregnancyComponent = Character.Get<PregnancyComponent>();
			if (PregnancyComponent != null)
			{
				PregnancyComponent.Subscribe(this);
			}

			Character.Get<CharacterSpouseChangedEvent>().Subscribe(this);

			// The setter is bypassed here because the field is already set; only the reverse list
			// needs adding to.
			if (LovedCharacter != null)
			{
				LovedCharacter.Get<Love>().AttractedCharacterList.Add(Character);
			}

			// Both lists are kept by reference, so later changes to them are seen without
			// re-fetching.
			StoryEventOnFormLoveInterestList = Game.Domains.Get<RomanceDom>().StoryEventsOnFormLoveInterest.EventList;

			SocialDebtList = Character.Get<CharacterSocialDebt>().SocialDebtList;
		}

		/// <summary>
		/// Ends this character's love and then everyone's love for this character, before the
		/// component detaches.
		/// </summary>
		public override void OnDisable()
		{
			if (LovedCharacter != null)
			{
				Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
				FallOutOfLove();
			}

			// Each FallOutOfLove call clears that character's LovedCharacter, whose setter removes
			// it from this list, so the loop shrinks the list until it is empty.
			while (AttractedCharacterList.Count > 0)
			{
				Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
				AttractedCharacterList[0].Get<Love>().FallOutOfLove();
			}
		}

		/// <summary>
		/// Children never gain or lose attractions. Falling out is checked before falling in, so a
		/// love ended this tick can be replaced in the same tick.
		/// </summary>
		public void PostTickEvent()
		{
			if (Character.IsAdult())
			{
				if (LovedCharacter != null)
				{
					// Losing sexual attraction ends the love at once. Otherwise a roll against the
					// fall-out MTTH is made only on a 10% chance, or whenever the loved one was
					// unattractive this tick.
					if (!PersonalDom.IsSexuallyAttractedTo(Character, LovedCharacter)
						|| ((Game.Random.NextFloat() < 0.1f || WasUnattractiveThisTick(LovedCharacter)) && Game.Random.NextFloat() < Probability.FromMTTH(TimeDom.YearsToTicks(GetFallOutOfLoveMTTHIfUnattractive()))))
					{
						FallOutOfLove();
					}
				}

				// New attractions wait until the Love tutorial lock is open; existing ones can
				// still end before then.
				if (Game.TutorialStateManager.IsUnlocked(TutorialLock.Love))
				{
					PotentiallyFallInLove();
				}
			}
		}

		/// <summary>
		/// Debug action to end the current attraction, offered only while one exists.
		/// </summary>
		public IEnumerable<DebugAction> GetDebugActions()
		{
			if (LovedCharacter != null)
			{
				yield return new DebugAction("Love: End attraction to " + LovedCharacter.GetName(true), delegate { FallOutOfLove(); });
			}
		}

		/// <summary>
		/// Debug action to force an attraction to the targeted entity's character, if it has one.
		/// </summary>
		public IEnumerable<DebugAction> GetDebugActions(Entity targetEntity)
		{
			Character targetCharacter = targetEntity.GetCharacter();
			if (targetCharacter != null)
			{
				yield return new DebugAction("Love: Set attracted to " + targetCharacter.GetName(true), delegate { FallInLove(targetCharacter); });
			}
		}

		/// <summary>
		/// Lists each attracted character and whether this character knows of that attraction,
		/// using the attracted character's secret.
		/// </summary>
		IEnumerable<DebugGetData> IDebugGetDataFactory.GetDebugGetDatas()
		{
			yield return new DebugGetData("Love: Show attracted chars", () =>
				{
					LazyText result = LazyText.Get();
					foreach (Character character in AttractedCharacterList)
					{
						result.Append(Environment.NewLine, character, " (", (character.Get<Love>().IsAwareOfLoveInterest(Character) ? "Aware" : "Unaware"), ")");
					}
					return result;
				});
		}

		/// <summary>
		/// Flags duplicates in the reverse list; the setter should add each admirer only once.
		/// </summary>
		void IIntegrityChecker.IntegrityCheck(IntegrityReport report)
		{
			if (AttractedCharacterList.Distinct().Count() < AttractedCharacterList.Count)
			{
				report.AddFailure("AttractedCharacterList for " + Character.ToString() + " contains duplicates");
			}
		}

		/// <summary>
		/// Run for both parents in turn, so admirers of either parent become jealous, except the
		/// other parent.
		/// </summary>
		public void HandleEvent(Entity entity, CharacterPregnantEventArgs eventArgs)
		{
			AddJealousyEmotions(eventArgs.PartialUpdate, eventArgs.Mother, eventArgs.Father);
			AddJealousyEmotions(eventArgs.PartialUpdate, eventArgs.Father, eventArgs.Mother);
		}

		/// <summary>
		/// Marrying the loved character hands the secret attraction its marriage outcome and drops
		/// it. The love stays, now as an open spouse love.
		/// </summary>
		void IEntityEventSubscriber<CharacterSpouseChangedEventArgs>.HandleEvent(Entity entity, CharacterSpouseChangedEventArgs eventArgs)
		{
			if (eventArgs.NewSpouse == LovedCharacter)
			{
				if (CurrentRomanticAttraction != null)
				{
					CurrentRomanticAttraction.MarriedLoveInterest();
					CurrentRomanticAttraction = null;
				}
			}
		}

		/// <summary>
		/// Reveals only a secret attraction that is still hidden and is marked revealable.
		/// </summary>
		public void RevealLoveInterest()
		{
			if (CurrentRomanticAttraction != null && !CurrentRomanticAttraction.IsRevealed && CurrentRomanticAttraction.IsRevealable)
			{
				CurrentRomanticAttraction.Revealed(null);
			}
		}

		/// <summary>
		/// True for anyone when there is no secret attraction or it is revealed; otherwise only for
		/// characters in its aware list.
		/// </summary>
		public bool IsAwareOfLoveInterest(Character observer)
		{
			return CurrentRomanticAttraction == null || CurrentRomanticAttraction.IsRevealed || CurrentRomanticAttraction.AwareCharacterList.Contains(observer);
		}

		#endregion


		#region Methods - Instance - Private

		/// <summary>
		/// parent is the character whose admirers are examined. The own reverse list is used when
		/// parent is this character; otherwise parent's Love component supplies it.
		/// </summary>
		private void AddJealousyEmotions(EventUpdate pregnancyUpdate, Character parent, Character otherParent)
		{
			foreach (Character attractedCharacter in (parent == Character ? AttractedCharacterList : parent.Get<Love>().AttractedCharacterList))
			{
				if (attractedCharacter != otherParent)
				{
					Love attractedCharacterLove = attractedCharacter.Get<Love>();
					// An open attraction only needs the emotion hung on the existing pregnancy
					// update.
					if (attractedCharacterLove.CurrentRomanticAttraction == null || attractedCharacterLove.CurrentRomanticAttraction.IsRevealed)
					{
						EmotionDom.AddEventEmotion(pregnancyUpdate, "ChildrenSys.ExpectingJealousyEmotion", attractedCharacter, null, 0.25f);
					}
					else
					{
						// A secret attraction gets its own hidden update, tracked by the
						// attraction so it can surface if the secret is revealed.
						EventUpdate jealousyUpdate = Game.Events.OpenUpdate("Romance.LoverExpectingChildUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
						jealousyUpdate.SetLocation(parent.Location);
						// The parent is named only for a player admirer, or when the parent
						// already knows of the admirer's love.
						if (attractedCharacter.IsPlayerCharacter() || attractedCharacterLove.IsAwareOfLoveInterest(parent))
						{
							jealousyUpdate.AddRelatedCharacter(parent, MinimumImportance.PlayerOnly, "Parent");
						}
						jealousyUpdate.AddRelatedCharacter(attractedCharacter, MinimumImportance.Highest, "Character");
						jealousyUpdate.SetParameter("OtherParent", otherParent);
						jealousyUpdate.IsHidden = true;
						if (attractedCharacterLove.CurrentRomanticAttraction != null)
						{
							attractedCharacterLove.CurrentRomanticAttraction.TrackRevealableUpdate(jealousyUpdate);
						}
						// The other parent is held solely responsible, with a 0.5 weight.
						EmotionDom.AddEventEmotion(jealousyUpdate, "ChildrenSys.ExpectingJealousyEmotion", attractedCharacter, ResponsibleParty.Solely(otherParent, 0.5f), 0.25f);
						Game.Events.CloseUpdate(jealousyUpdate);
					}
				}
			}
		}

		/// <summary>
		/// Public entry for forming an attraction; triggerStories false suppresses the player story
		/// event.
		/// </summary>
		public void FallInLove(Character targetCharacter, bool triggerStories = true)
		{
			if (targetCharacter.IsPlayerCharacter())
			{
				if (KinshipDom.IsIncestDistance(Character, targetCharacter))
				{
					Game.Telemetry.IncrementCounter("Romance", "Player.Attraction.SomeoneFallsInLoveWithPlayer.Incest");
				}
				else
				{
					Game.Telemetry.IncrementCounter("Romance", "Player.Attraction.SomeoneFallsInLoveWithPlayer.NonIncest");
				}
			}
			else if (Character.IsPlayerCharacter())
			{
				if (KinshipDom.IsIncestDistance(Character, targetCharacter))
				{
					Game.Telemetry.IncrementCounter("Romance", "Player.Attraction.FallsInLove.Incest");
				}
				else
				{
					Game.Telemetry.IncrementCounter("Romance", "Player.Attraction.FallsInLove.NonIncest");
				}
			}

			// Only one love at a time, so an existing one is ended first with all its side
			// effects.
			if (LovedCharacter != null)
			{
				Game.Telemetry.IncrementCounter("Romance", "EndAttraction.ReplacedLoveAttraction");
				if (Character.IsPlayerCharacter())
				{
					Game.Telemetry.IncrementCounter("Romance", "Player.EndAttraction.ReplacedLoveAttraction");
				}
				FallOutOfLove();
			}

			// The flag is true when the target is not the current spouse; in that case a secret
			// RomanticAttraction is created below.
			bool hasSpouseAsLoveInterest = PersonalDom.GetSpouse(Character) != targetCharacter;

			// Called before the setter so the target is known to this character when the
			// attraction is recorded.
			VisibilityDom.EnsureAwarenessOf(targetCharacter, Character);
			LovedCharacter = targetCharacter;

			// One LoveSkillBonus per house role. FallOutOfLove removes them by type.
			CharacterRoles CharacterRoles = Character.Get<CharacterRoles>();
			CharacterRoles.AddSkillBonus(LoveSkillBonus.Get(Game, Character, HouseRole.Administration));
			CharacterRoles.AddSkillBonus(LoveSkillBonus.Get(Game, Character, HouseRole.Military));
			CharacterRoles.AddSkillBonus(LoveSkillBonus.Get(Game, Character, HouseRole.Security));
			CharacterRoles.AddSkillBonus(LoveSkillBonus.Get(Game, Character, HouseRole.Diplomacy));
			CharacterRoles.AddSkillBonus(LoveSkillBonus.Get(Game, Character, HouseRole.Technology));

			if (hasSpouseAsLoveInterest)
			{
				CurrentRomanticAttraction = new RomanticAttraction(Game, Character, targetCharacter);
				SecurityDom.TriggerSecret(CurrentRomanticAttraction);
			}
			else
			{
				CurrentRomanticAttraction = null;
			}

			RelationshipsDom.RecalculateContactAndApproval(Character, targetCharacter);

			// The player path plays one weighted story event and receives the attraction, or null
			// for a spouse target. Others get a generic story update.
			if (Character.IsPlayerCharacter() & triggerStories)
			{
				using (PooledList<float> possibilityWeightings = PooledList<float>.Get(StoryEventOnFormLoveInterestList.Count))
				{
					for (int i = 0; i < StoryEventOnFormLoveInterestList.Count; i++)
					{
						possibilityWeightings.Add(StoryEventOnFormLoveInterestList[i].GetSelectionWeight());
					}
					// WeightedOutcome returns an index into the weights, which were built in the
					// same order as the event list.
					StoryEventOnFormLoveInterestList[Game.Probability.WeightedOutcome(possibilityWeightings)].Do(CurrentRomanticAttraction);
				}
			}
			else
			{
				// The spouse-specific story key is used only when the target is the spouse and is
				// not the player.
				EventUpdate fallInLoveUpdate = Game.Events.OpenUpdate(!targetCharacter.IsPlayerCharacter() && PersonalDom.GetSpouse(Character) == targetCharacter ? "RomancySys.FallInLoveUpdate.Spouse" : "RomancySys.FallInLoveUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				fallInLoveUpdate.IsHidden = hasSpouseAsLoveInterest;
				fallInLoveUpdate.SetLocation(Character.Location);
				fallInLoveUpdate.AddRelatedCharacter(Character, MinimumImportance.Highest, "Character");
				// Love for the spouse is public, so others react now; a non-spouse love stays
				// hidden and only starts the secret.
				if (!hasSpouseAsLoveInterest)
				{
					fallInLoveUpdate.AddRelatedCharacter(targetCharacter, MinimumImportance.Highest, "TargetCharacter");
					RomanceDom.ReactionsOnLoveInterestPublic(null, fallInLoveUpdate, Character, targetCharacter, null);
				}
				else
				{
					fallInLoveUpdate.SetParameter("TargetCharacter", targetCharacter);
					CurrentRomanticAttraction.StartAttraction(fallInLoveUpdate);
				}
				Game.Events.CloseUpdate(fallInLoveUpdate);
			}

			// The "id|id" key must match the one FallOutOfLove builds to close this interval.
			Game.Telemetry.StartInterval("Romance.Attraction", Character.ID.ToString() + "|" + LovedCharacter.ID.ToString());
			if (Character.IsPlayerCharacter())
			{
				Game.Telemetry.StartInterval("Romance.Attraction.Player", Character.ID.ToString() + "|" + LovedCharacter.ID.ToString());
			}
		}

		/// <summary>
		/// Requires a current LovedCharacter. The clearing steps come after the story update is
		/// opened, so the update can still name the loved character.
		/// </summary>
		private void FallOutOfLove()
		{
			Game.Telemetry.EndInterval("Romance.Attraction", Character.ID.ToString() + "|" + LovedCharacter.ID.ToString());
			if (Character.IsPlayerCharacter())
			{
				Game.Telemetry.EndInterval("Romance.Attraction.Player", Character.ID.ToString() + "|" + LovedCharacter.ID.ToString());
			}

			Game.Telemetry.IncrementCounter("Romance", "EndAttraction");
			if (_LovedCharacter.IsPlayerCharacter())
			{
				if (KinshipDom.IsIncestDistance(Character, _LovedCharacter))
				{
					Game.Telemetry.IncrementCounter("Romance", "Player.EndAttraction.SomeoneFallsOutOfLoveWithPlayer.Incest");
				}
				else
				{
					Game.Telemetry.IncrementCounter("Romance", "Player.EndAttraction.SomeoneFallsOutOfLoveWithPlayer.NonIncest");
				}
			}
			else if (Character.IsPlayerCharacter())
			{
				if (KinshipDom.IsIncestDistance(Character, _LovedCharacter))
				{
					Game.Telemetry.IncrementCounter("Romance", "Player.EndAttraction.FallsOutOfLove.Incest");
				}
				else
				{
					Game.Telemetry.IncrementCounter("Romance", "Player.EndAttraction.FallsOutOfLove.NonIncest");
				}
			}

			EventUpdate fallFromLoveUpdate = Game.Events.OpenUpdate("RomancySys.FallOutOfLoveUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			fallFromLoveUpdate.SetLocation(Character.Location);
			fallFromLoveUpdate.AddRelatedCharacter(Character, MinimumImportance.Highest, "Character");
			// The loved character is only a related character if it knows of this love, or if this
			// character is the player; otherwise it is just a parameter.
			if (IsAwareOfLoveInterest(LovedCharacter) || Character.IsPlayerCharacter())
			{
				fallFromLoveUpdate.AddRelatedCharacter(LovedCharacter, MinimumImportance.Highest, "TargetCharacter");
			}
			else
			{
				fallFromLoveUpdate.SetParameter("TargetCharacter", LovedCharacter);
			}
			// Ending a still-secret attraction keeps the whole update hidden.
			if (CurrentRomanticAttraction != null && !CurrentRomanticAttraction.IsRevealed)
			{
				CurrentRomanticAttraction.EndAttraction(fallFromLoveUpdate);
				fallFromLoveUpdate.IsHidden = true;
			}

			// The loved character only grieves if it knows of this love and loves this character
			// back.
			if (Character.IsAlive() && IsAwareOfLoveInterest(LovedCharacter))
			{
				Love loveIntrest = LovedCharacter.Get<Love>();
				if (loveIntrest != null && loveIntrest.LovedCharacter == Character)
				{
					EmotionDom.AddEventEmotion(fallFromLoveUpdate, "Romance.LoveInterestFellOutOfLoveEmotion", LovedCharacter, null, 1);
				}
			}

			// Kept so contact and approval can be recalculated after the fields are cleared.
			Character formerlyLovedCharacter = LovedCharacter;
			LovedCharacter = null;
			CurrentRomanticAttraction = null;

			// Removes every LoveSkillBonus, disposing each one, which undoes all five bonuses
			// added by FallInLove.
			Character.Get<CharacterRoles>().RemoveSkillBonus(delegate (ISkillBonus b) { return b is LoveSkillBonus; }, delegate (ISkillBonus b) { (b as LoveSkillBonus).Dispose(); });

			RelationshipsDom.RecalculateContactAndApproval(Character, formerlyLovedCharacter);

			Game.Events.CloseUpdate(fallFromLoveUpdate);
		}

		/// <summary>
		/// Forms at most one new attraction per tick, taking the first relationship in list order
		/// that passes every filter and both rolls.
		/// </summary>
		private void PotentiallyFallInLove()
		{
			Rank thisCharRank = Character.Get<CharacterSocialRank>().Rank;

			// An existing love halves how often a replacement is even sought.
			if (LovedCharacter != null && Game.Random.NextFloat() < 0.5f)
			{
				return;
			}

			IList<CharacterRelationship> relationshipList = Character.RelationshipList;
			HouseDiplomacy characterHouseDiplomacy = (Character.House == null ? null : Character.House.Get<HouseDiplomacy>());
			for (int i = 0; i < relationshipList.Count; i++)
			{
				CharacterRelationship relationship = relationshipList[i];
				Character target = relationship.TargetCharacter;
				// Requires approval of at least 0.1 and at least Medium contact, which sets the
				// range used by the MTTH mapping.
				if (target != LovedCharacter && target.IsAlive() && target.IsAdult() && PersonalDom.IsSexuallyAttractedTo(Character, target)
					&& relationship.GetApproval() >= 0.1f && relationship.GetContactLevel() >= ContactLevel.Medium)
				{
					// The two must share a house or sovereign, or this house must have sent an
					// ambassador to the target's house.
					if (Character.House == target.House || CoreDom.Traversal.GetSovereignOf(Character.House) == CoreDom.Traversal.GetSovereignOf(target.House) || (characterHouseDiplomacy != null && target.House != null && characterHouseDiplomacy.HasSentAmbassadorTo(target.House)))
					{
						Faction thisCharFaction = Character.GetFaction();
						Faction otherCharFaction = target.GetFaction();
						// Factions at war block it unless the two share a location; a missing
						// faction never blocks.
						if (Character.Location == target.Location || thisCharFaction == null || otherCharFaction == null || !thisCharFaction.Get<FactionWars>().IsConsideredAtWarWith(otherCharFaction))
						{
							// The MTTH roll comes first, and even a success needs a positive event
							// this tick from WasAttractiveThisTick.
							if (Game.Random.NextFloat() < Probability.FromMTTH(TimeDom.YearsToTicks(GetLoveInterestMTTHIfAttractive(relationship, thisCharRank)))
								&& WasAttractiveThisTick(target))
							{
								FallInLove(target);
								if (KinshipDom.IsIncestDistance(Character, target))
								{
									Game.Telemetry.IncrementCounter("Romance", "Attraction.Incest");
								}
								else
								{
									Game.Telemetry.IncrementCounter("Romance", "Attraction.NotIncest");
								}
								// Stops scanning after the first new attraction.
								return;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns years. For example, approval 0.4 lies halfway between 0.2 and 0.6, giving 1.5
		/// years. A rank of Insignificant with Medium contact then makes that 1.5 × 4 × 2 = 12 years.
		/// </summary>
		private float GetLoveInterestMTTHIfAttractive(CharacterRelationship relationship, Rank thisCharRank)
		{
			Character target = relationship.TargetCharacter;

			// An MTTH in years is chosen by approval, because sometimes people don't form a pairbond based on charm: Opportunity and proximity counts. You could even interpret the rolling of the dice
			// here as a meeting between the characters. Higher approval gives shorter MTTH, so it's more likely they'll form an attraction to each other.
			float MTTHYears = ExtraMath.LinearMapClamp(relationship.GetApproval(), 0.1f, 0.2f, 0.6f, 1.0f, 4f, 2f, 1f, 0.5f);

			// Approval at least 0.1 caps the base at 4 years; low rank stretches it further.
			if (thisCharRank == Rank.Insignificant)
			{
				MTTHYears *= 4f;
			}
			else if (thisCharRank == Rank.Low)
			{
				MTTHYears *= 2f;
			}

			// Being in frequent contact with someone gives an opportunity to form an attraction to that person.
			if (relationship.GetContactLevel() < ContactLevel.High)
			{
				MTTHYears *= 2f;
			}

			// If the target character is already known to love this character, an attraction forms sooner.
			Love targetChar_Love = target.Get<Love>();

			if (targetChar_Love.LovedCharacter == Character && targetChar_Love.IsAwareOfLoveInterest(Character))
			{
				MTTHYears /= 4f;
			}

			// Positive when the target outranks this character, so aiming higher shortens the
			// MTTH. Example: a target two ranks up gives a multiplier of 0.5.
			int rankDifference = target.Get<CharacterSocialRank>().Rank - thisCharRank;
			MTTHYears *= RankDifferenceToMTTHYearsMultiplier[Math.Max(0, Math.Min(2, rankDifference))];

			// You can develop closer bonds with people that you see using your skills. It's more likely you'll have an attraction to people you use your skillsets with.
			HouseRole targetBestRole;
			float targetBestSkillLevel;
			RolesDom.GetBestSkillset(target, out targetBestRole, out targetBestSkillLevel);

			// Target skill from 0 to max maps to a factor of 1.0 down to 0.75. Example: 2 years
			// from approval 0.2, ×2 for Low rank, ×2 for Medium contact, ×0.5 for a rank two
			// higher and ×0.75 at max skill gives 3 years.
			MTTHYears *= ExtraMath.LinearMapClamp(targetBestSkillLevel, 0.0f, RolesDom.MaxSkillLevel, 1.0f, 0.75f);

			// At distance 2 or less both multipliers apply, making ×64.
			int geneticDistance = KinshipDom.GetGeneticDistanceBetween(Character, target);

			// Close relatives get a drastically longer MTTH. No one wants to fall in love with their parent or offspring. :)
			if (geneticDistance <= 4)
			{
				MTTHYears *= 32f;
			}

			// The closer the relation, the longer the MTTH becomes.
			if (geneticDistance <= 2)
			{
				MTTHYears *= 2f;
			}

			// 55 marks the age when it's less likely for older people to form new attractions.
			if (PersonalDom.GetAgeInYears(target) >= 55)
			{
				MTTHYears *= 4f;
			}

			// Replacing an existing love interest shouldn't be so flippant and frequent.
			if (LovedCharacter != null)
			{
				MTTHYears *= 8f;
			}

			return MTTHYears;
		}

		/// <summary>
		/// True if, since last tick, approval rose by more than 0.1 or contact level rose. Also
		/// true if the target granted a favour debt this tick, or the target has an opinion started
		/// this tick from a positive SocialStatusEvent.
		/// </summary>
		private bool WasAttractiveThisTick(Character targetCharacter)
		{
			CharacterRelationship relationship = Character.GetRelationship(targetCharacter);
			if (relationship.GetApproval() > relationship.ApprovalLastTick + 0.1f)
			{
				return true;
			}

			if (relationship.GetContactLevel() > relationship.ContactLevelLastTick)
			{
				return true;
			}

			for (int i = 0; i < SocialDebtList.Count; i++)
			{
				if (SocialDebtList[i].Actor == targetCharacter && SocialDebtList[i].IsFavour && SocialDebtList[i].CreatedTime.Tick == Game.Galaxy.CurrentTime.Tick)
				{
					return true;
				}
			}

			// These are the target's own opinions, checked only for ones that began in the current
			// tick.
			IList<Opinion> targetCharacterOpinions = targetCharacter.Get<CharacterOpinion>().OpinionList;

			for (int i = 0; i < targetCharacterOpinions.Count; i++)
			{
				if (targetCharacterOpinions[i].StartTick == Game.Galaxy.CurrentTime.Tick)
				{
					SocialStatusEvent sourceEvent = targetCharacterOpinions[i].Source as SocialStatusEvent;
					if (sourceEvent != null && sourceEvent.Strength > 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns years, with shorter values making a break-up likelier per tick.
		/// </summary>
		private float GetFallOutOfLoveMTTHIfUnattractive()
		{
			Rank thisCharRank = Character.Get<CharacterSocialRank>().Rank;
			CharacterRelationship thisCharRelToLovedChar = Character.GetRelationship(LovedCharacter);

			// Approval points -1, -0.2, 0.2 and 1 map to 0, 1, 3 and 18 years. Example: approval
			// 0.6 gives 10.5; Medium contact halves it to 5.25, and an unfulfilled love quarters
			// it to about 1.31 years.
			float MTTHYears = ExtraMath.LinearMapClamp(thisCharRelToLovedChar.GetApproval(), -1.0f, -0.2f, 0.2f, 1.0f, 0.0f, 1f, 3f, 18f);

			// Attractions fade as a result of drift: with less contact, the MTTH to fall out of love becomes shorter.
			if (thisCharRelToLovedChar.GetContactLevel() < ContactLevel.Medium)
			{
				MTTHYears /= 4f;
			}
			else if (thisCharRelToLovedChar.GetContactLevel() == ContactLevel.Medium)
			{
				MTTHYears /= 2f;
			}

			// If the love is neither fulfilled by marriage nor by a romance, the MTTH is shorter.
			if (!IsLoveFulfilled)
			{
				MTTHYears /= 4f;
			}

			// If the loved one is known to love this character back, breaking up is harder to do.
			Love loveIntrest = LovedCharacter.Get<global::Telmetra.StarDynasties.Engine.RomanceSys.Love>();
			if (loveIntrest.LovedCharacter == Character && loveIntrest.IsAwareOfLoveInterest(Character))
			{
				MTTHYears *= 4f;
			}

			// Reversed from the fall-in case, so outranking the loved one shortens the time to
			// fall out.
			int rankDifference = thisCharRank - LovedCharacter.Get<CharacterSocialRank>().Rank;
			MTTHYears *= RankDifferenceToMTTHYearsMultiplier[Math.Max(0, Math.Min(2, rankDifference))];

			// We fall out of love sooner when loved-ones lack successful role skills!
			HouseRole lovedCharBestRole;
			float lovedCharBestSkillLevel;
			RolesDom.GetBestSkillset(LovedCharacter, out lovedCharBestRole, out lovedCharBestSkillLevel);

			// Low skill in the loved one cuts the MTTH to as little as 0.75 of its value.
			MTTHYears *= ExtraMath.LinearMapClamp(lovedCharBestSkillLevel, 0.0f, RolesDom.MaxSkillLevel, 0.75f, 1.0f);

			return MTTHYears;
		}

		/// <summary>
		/// Mirror of WasAttractiveThisTick: an approval drop of more than 0.1, falling contact, a
		/// grievance created this tick with the target as actor or conspirator, or a negative
		/// SocialStatusEvent opinion started this tick.
		/// </summary>
		public bool WasUnattractiveThisTick(Character targetCharacter)
		{
			// A null target counts as not unattractive.
			if (targetCharacter != null)
			{
				CharacterRelationship relationship = Character.GetRelationship(targetCharacter);
				if (relationship.GetApproval() < relationship.ApprovalLastTick - 0.1f)
				{
					return true;
				}

				if (relationship.GetContactLevel() < relationship.ContactLevelLastTick)
				{
					return true;
				}

				for (int i = 0; i < SocialDebtList.Count; i++)
				{
					if (SocialDebtList[i].IsActorOrConspirator(targetCharacter) && SocialDebtList[i].IsGrievance && SocialDebtList[i].CreatedTime.Tick == Game.Galaxy.CurrentTime.Tick)
					{
						return true;
					}
				}

				IList<Opinion> targetCharacterOpinions = targetCharacter.Get<CharacterOpinion>().OpinionList;
				for (int i = 0; i < targetCharacterOpinions.Count; i++)
				{
					if (targetCharacterOpinions[i].StartTick == Game.Galaxy.CurrentTime.Tick)
					{
						SocialStatusEvent sourceEvent = targetCharacterOpinions[i].Source as SocialStatusEvent;
						if (sourceEvent != null && sourceEvent.Strength < 0)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		#endregion
	}
}
