/*
 * Tracks the covert investigations a house runs against characters or other houses, and the houses
 * investigating it. The head starts one through StartInvestigationOn, which opens a decision whose
 * pick choices call StartInvestigation. That method records a pooled Investigation here and
 * mirrors it on the subject: a character's CharacterInvestigation, or a subject house's
 * _InvestigatedByList. EndInvestigation undoes both sides. Each pre-turn, investigations on
 * disabled subjects are dropped; then, for the player's house only, each investigation spends its
 * investigator's Security skill plus carried-over effort on discovering elements, and the
 * discoveries are reported as event updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Visibility;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Components
{
	[AttachOnEnable(typeof(House), false)]
	[DetachOnDisable(true)]
	internal class HouseInvestigation : HouseComponent, IPersistable, IPreTurnEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled, IIntegrityChecker,
		IEntityEventSubscriber<CharacterRoleChangedEventArgs>, IEntityEventSubscriber<CouncilMemberChangedEventArgs>
	{
		/// <summary>
		/// Each step of distance between investigator and subject adds 10% to an element's base
		/// effort; see GetDiscoveryEffort.
		/// </summary>
		private const float MultiplierPerStepDistance = 0.1f;
		private static readonly ILog Log = LogManager.GetLogger(typeof (HouseInvestigation));
		public static readonly Cost InvestigationCost = Cost.AP_Small;

		/// <summary>
		/// Base effort per element difficulty. GetDiscoveryEffort indexes this dictionary directly,
		/// so a difficulty an element returns that has no entry here would throw
		/// KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<InvestigationDifficulty, float> DifficultyToEffortMap =
			new Dictionary<InvestigationDifficulty, float>
			{
				{InvestigationDifficulty.None, 0.0f},
				{InvestigationDifficulty.Low, 15.0f},
				{InvestigationDifficulty.Medium, 30.0f},
				{InvestigationDifficulty.High, 60.0f}
			};


		/// <summary>
		/// AI weights for the pick-investigator decision: the back choice weighs 0 and each pick
		/// choice weighs 1.
		/// </summary>
		private static readonly ICalculationNode AIBackChoiceWeight = new ConstantValue(0);
		private static readonly ICalculationNode AIPickChoiceWeight = new ConstantValue(1);
		
		private CoreDom CoreDom;
		private RolesDom RolesDom;
		private VisibilityDom VisibilityDom;
		private RelationshipsDom RelationshipsDom;
		private SecurityDom SecurityDom;

		/// <summary>
		/// Houses currently investigating this house. The investigating side maintains it:
		/// StartInvestigation and EndInvestigation on other instances write this private field
		/// directly, and IntegrityCheck compares it with their InvestigationList.
		/// </summary>
		private readonly XList<House> _InvestigatedByList = new XList<House>();
		/// <summary>
		/// This house's active investigations. There is at most one per subject, because
		/// CanInvestigateSubject rejects a subject already present. StartInvestigation ends an
		/// investigator's earlier entry before adding a new one.
		/// </summary>
		private readonly XList<Investigation> InvestigationList = new XList<Investigation>();
		/// <summary>
		/// Cached lazily from SecurityDom on the first InvestigationStep call.
		/// </summary>
		private IList<InvestigationElement> InvestigationElementList;

		public IList<House> InvestigatedByList
		{
			get { return _InvestigatedByList.AsReadOnlyReuse(); }
		}
		#region Persistence
		#pragma warning disable 169
		/// <summary>
		/// Pooled record of one investigation. It is persisted with the house, so effort carried
		/// between turns survives save and load.
		/// </summary>
		private class Investigation : DisposablePooledObject, IPersistable
		{
			[PersistableField]
			public float CarriedOverEffort;

			/// <summary>
			/// Instances come from a pool, so CarriedOverEffort is reset here; otherwise a reused
			/// instance would start with a previous investigation's leftover effort.
			/// </summary>
			public static Investigation Get(Character investigator, Entity subject)
			{
				Investigation investigation = Get(() => new Investigation(), 128);

				investigation.Investigator = investigator;
				investigation.Subject = subject;

				investigation.CarriedOverEffort = 0;

				return investigation;
			}

			[PersistableProperty]
			public Character Investigator { get; private set; }

			[PersistableProperty]
			public Entity Subject { get; private set; }

			private Investigation() { }

			/// <summary>
			/// Runs when the instance is disposed back to the pool. After EndInvestigation disposes
			/// an instance, its Investigator and Subject are null, so nothing may read them
			/// afterwards.
			/// </summary>
			protected override void OnRelease()
			{
				Investigator = null;
				Subject = null;
			}
		}

		/// <summary>
		/// Per-turn, unpersisted record of one element discovered by InvestigationStep. The
		/// Discovered* methods group and report these, and they are disposed at the end of that
		/// step.
		/// </summary>
		private class DiscoveredElement : DisposablePooledObject
		{
			private readonly List<Character> _InfoCharList = new List<Character>();

			/// <summary>
			/// The related characters are copied into this instance's own list because the caller's
			/// pooled list is disposed as soon as this method returns.
			/// </summary>
			public static DiscoveredElement Get(Investigation investigation, StarSystem location,
				EventUpdateChangeRecord record, IList<Character> relatedCharacterList)
			{
				DiscoveredElement discoveredElement = Get(() => new DiscoveredElement(), 128);

				discoveredElement.Investigation = investigation;
				discoveredElement.Location = location;
				discoveredElement.Record = record;

				discoveredElement._InfoCharList.AddFromList(relatedCharacterList);

				return discoveredElement;
			}

			public Investigation Investigation { get; private set; }
			public StarSystem Location { get; private set; }
			public EventUpdateChangeRecord Record { get; private set; }

			public IList<Character> InfoCharList { get; private set; }

			/// <summary>
			/// The read-only wrapper is built once over _InfoCharList, so it stays valid across
			/// pool reuse; OnRelease only clears the underlying list.
			/// </summary>
			private DiscoveredElement()
			{
				InfoCharList = _InfoCharList.AsReadOnly();
			}

			protected override void OnRelease()
			{
				Investigation = null;
				Location = null;
				Record = null;

				_InfoCharList.Clear();
			}
		}

		/// <summary>
		/// On load, the setter appends the saved investigations to the existing list instead of
		/// replacing it. The getter hands the live list to the saver.
		/// </summary>
		[PersistableProperty]
		private IEnumerable<Investigation> InvestigationListPersistence
		{
			get { return InvestigationList; }
			set
			{
				InvestigationList.AddRange(value);
			}
		}

		/// <summary>
		/// Same pattern, for the houses investigating this one.
		/// </summary>
		[PersistableProperty]
		private IEnumerable<House> InvestigatedByListPersistence
		{
			get { return _InvestigatedByList; }
			set
			{
				_InvestigatedByList.AddRange(value);
			}
		}
		#pragma warning restore 169
		#endregion

		/// <summary>
		/// The Can*, Start and End methods use these cached domains, so they depend on attach
		/// having run first.
		/// </summary>
		public override void OnAttach()
		{
			base.OnAttach();

			CoreDom = Game.Domains.Get<CoreDom>();
			RolesDom = Game.Domains.Get<RolesDom>();
			VisibilityDom = Game.Domains.Get<VisibilityDom>();
			RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
			SecurityDom = Game.Domains.Get<SecurityDom>();
		}

		/// <summary>
		/// Listens to this house's role and council events, so an investigator who changes role or
		/// joins the council loses the assignment.
		/// </summary>
		public override void OnStart()
		{
			House.Get<CharacterRoleChangedEvent>().Subscribe(this);
			House.Get<CouncilMemberChangedEvent>().Subscribe(this);
		}

		/// <summary>
		/// Each EndInvestigation call removes its entry, so looping on index 0 drains the list. For
		/// a house investigating this one, its entry is removed before its investigation is ended.
		/// This keeps the loop advancing even if that house has no component or no matching
		/// investigation, and its EndInvestigation then finds nothing left to remove here.
		/// </summary>
		public override void OnDisable()
		{
			while (InvestigationList.Count > 0)
				EndInvestigation(InvestigationList[0]);

			while (_InvestigatedByList.Count > 0)
			{
				HouseInvestigation investigation = _InvestigatedByList[0].Get<HouseInvestigation>();
				_InvestigatedByList.RemoveAt(0);

				if (investigation != null)
				{
					for (int i = 0; i < investigation.InvestigationList.Count; i++)
					{
						if (investigation.InvestigationList[i].Subject == House)
						{
							investigation.EndInvestigation(investigation.InvestigationList[i]);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// EndInvestigation removes the entry at i, so i is stepped back to revisit the item that
		/// shifted into its place. Discovery then runs only when this is the player's house.
		/// </summary>
		void IPreTurnEventHandler.PreTurnEvent()
		{
			for (int i = 0; i < InvestigationList.Count; i++)
			{
				Investigation investigation = InvestigationList[i];
				if (!investigation.Subject.IsEnabled)
				{
					EndInvestigation(investigation);
					i--;
				}
			}

			if (House == Game.PlayerHouse)
				InvestigationStep();
		}

		/// <summary>
		/// Checks that each investigation is mirrored on its subject: a character subject's
		/// CharacterInvestigation must list this house, and a house subject's _InvestigatedByList
		/// must contain it. Subjects of other types are not checked.
		/// </summary>
		void IIntegrityChecker.IntegrityCheck(IntegrityReport report)
		{
			for (int i = 0; i < InvestigationList.Count; i++)
			{
				Investigation investigation = InvestigationList[i];
				if (investigation.Subject is Character)
				{
					if (!investigation.Subject.Get<CharacterInvestigation>().InvestigatingHouseList.Contains(House))
					{
						report.AddFailure(House + " is tracking an investigation on " + investigation.Subject + " but the latter does not track the same");
					}
				}
				else if (investigation.Subject is House)
				{
					if (!investigation.Subject.Get<HouseInvestigation>()._InvestigatedByList.Contains(House))
					{
						report.AddFailure(House + " is tracking an investigation on " + investigation.Subject + " but the latter does not track the same");
					}
				}
			}
		}

		/// <summary>
		/// A role change of an investigator ends that investigation. The loop stops at the first
		/// match because StartInvestigation leaves each investigator at most one investigation.
		/// </summary>
		void IEntityEventSubscriber<CharacterRoleChangedEventArgs>.HandleEvent(Entity entity,
			CharacterRoleChangedEventArgs eventArgs)
		{
			for (int i = 0; i < InvestigationList.Count; i++)
			{
				Investigation investigation = InvestigationList[i];
				if (eventArgs.Character == investigation.Investigator)
				{
					EndInvestigation(investigation);
					break;
				}
			}
		}

		/// <summary>
		/// Council members can't investigate (see CanBeInvestigator), so a member who joins the
		/// council loses the assignment.
		/// </summary>
		void IEntityEventSubscriber<CouncilMemberChangedEventArgs>.HandleEvent(Entity entity,
			CouncilMemberChangedEventArgs eventArgs)
		{
			for (int i = 0; i < InvestigationList.Count; i++)
			{
				Investigation investigation = InvestigationList[i];
				if (eventArgs.NewCouncilMember == investigation.Investigator)
				{
					EndInvestigation(investigation);
					break;
				}
			}
		}

		/// <summary>
		/// Only the current head may start investigations, and only if at least one living member
		/// is eligible.
		/// </summary>
		public bool CanStartAnyInvestigation(Character actor)
		{
			if (actor == null) return false;
			if (House.GetCurrentHead() != actor) return false;

			return House.LivingMemberList.Any(m => CanBeInvestigator(m));
		}

		public bool CanBeInvestigator(Character investigator)
		{
			return CanBeInvestigator(investigator, null) == VisibleValidity.Valid;
		}

		/// <summary>
		/// Any member of this house who is not on the council qualifies, including one already
		/// investigating something else. invalidReason is not used, and every failure is hidden.
		/// </summary>
		public VisibleValidity CanBeInvestigator(Character investigator, LazyText invalidReason)
		{
			if (investigator == null) return VisibleValidity.InvalidHide;
			if (investigator.House != House) return VisibleValidity.InvalidHide;

			if (RolesDom.IsCouncilMember(investigator)) return VisibleValidity.InvalidHide;
			return VisibleValidity.Valid;
		}

		public bool CanInvestigateSubject(Entity subject)
		{
			return CanInvestigateSubject(House.GetCurrentHead(), subject, null) == VisibleValidity.Valid;
		}

		/// <summary>
		/// All failures are hidden except one. When no eligible member other than the subject
		/// exists, the result is InvalidShow, and the reason is appended if a LazyText was given. A
		/// subject this house already investigates is hidden, which keeps one investigation per
		/// subject.
		/// </summary>
		public VisibleValidity CanInvestigateSubject(Character actor, Entity subject,
			LazyText invalidReason)
		{
			if (actor == null) return VisibleValidity.InvalidHide;
			if (subject == null) return VisibleValidity.InvalidHide;
			if (!subject.IsEnabled) return VisibleValidity.InvalidHide;
			if (House.GetCurrentHead() != actor) return VisibleValidity.InvalidHide;

			if (InvestigationList.Any(i => i.Subject == subject)) return VisibleValidity.InvalidHide;

			if (!House.LivingMemberList.Any(m => CanBeInvestigator(m) && m != subject))
			{
				if (invalidReason != null)
					invalidReason.Append("You have no one that can be assigned to investigate ", subject);

				return VisibleValidity.InvalidShow;
			}

			return VisibleValidity.Valid;
		}

		public bool CanEndInvestigation(Entity subject)
		{
			return CanEndInvestigation(subject, null) == VisibleValidity.Valid;
		}

		public VisibleValidity CanEndInvestigation(Entity subject, LazyText invalidReason)
		{
			if (subject == null) return VisibleValidity.InvalidHide;
			if (!InvestigationList.Any(i => i.Subject == subject)) return VisibleValidity.InvalidHide;
			return VisibleValidity.Valid;
		}

		public bool IsInvestigating(Character investigator)
		{
			return InvestigationList.Any(i => i.Investigator == investigator);
		}

		internal bool IsBeingInvestigated(Entity subject)
		{
			return InvestigationList.Any(i => i.Subject == subject);
		}
		
		public Character GetInvestigator(Entity subject)
		{
			for (int i = 0; i < InvestigationList.Count; i++)
			{
				if (InvestigationList[i].Subject == subject)
					return InvestigationList[i].Investigator;
			}

			return null;
		}

		public Entity GetSubjectOfInvestigation(Character investigator)
		{
			Investigation investigation = InvestigationList.FirstOrDefault(i => i.Investigator == investigator);
			if (investigation != null)
				return investigation.Subject;

			return null;
		}

		/// <summary>
		/// Appends to the caller's list without clearing it.
		/// </summary>
		public void GetInvestigatedSubjects(List<Entity> subjectList)
		{
			for (int i = 0; i < InvestigationList.Count; i++)
			{
				subjectList.Add(InvestigationList[i].Subject);
			}
		}

		/// <summary>
		/// Opens the pick-investigator decision for the head. Refund is called on the head before
		/// the decision is built; each pick choice carries InvestigationCost as its cost, while the
		/// back choice carries none. Nothing is recorded until a pick choice runs
		/// StartInvestigation.
		/// </summary>
		public void StartInvestigationOn(Entity subject)
		{
			if (CanInvestigateSubject(subject))
			{
				Character actor = House.GetCurrentHead();

				InvestigationCost.Refund(actor);

				EventUpdate update =
					Game.Events.OpenUpdate("Security.Investigation.PickInvestigatorDecisionUpdate",
						ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				update.SetLocation(subject.GetStarSystem());
				update.SetParameter("Subject", subject);

				Decision decision = new Decision(actor, null);

				decision.AddChoice(new DecisionChoice(Game,
					"Security.Investigation.BackChoice", () => {}, new DecisionChoice.Config
					{
						DoNotFilter = true,
						ParameterDictionary = new Dictionary<string, object>
						{
							{"Subject", subject},
						},
						WeightCalculation = AIBackChoiceWeight,
					}));

				// The subject is excluded, so a member under investigation can't investigate
				// themselves. A member who is already busy gets a busy choice naming the other
				// subject; choosing it moves them, because StartInvestigation ends their current
				// investigation.
				foreach (Character member in House.LivingMemberList.Where(m => CanBeInvestigator(m) && m != subject))
				{
					Investigation otherInvestigation = InvestigationList.FirstOrDefault(i => i.Investigator == member);

					Dictionary<string, object> localParam = new Dictionary<string, object>
					{
						{"Subject", subject},
						{"Investigator", member}
					};

					if (otherInvestigation != null)
					{
						localParam["OtherSubject"] = otherInvestigation.Subject;
					}

					// Probabilities are shown as percentages with one decimal through the n1
					// format; for example, 0.375 becomes "37.5". House subjects use the overload
					// that also takes the house. Subjects of other types get no probability
					// parameters.
					if (subject is Character)
					{
						localParam["EasyProb"] =
							(SecurityDom.GetProbabilityOfDiscoveringSecret(member,
								SecretDiscoveryDifficulty.Easy) * 100).ToString("n1");
						localParam["MediumProb"] =
							(SecurityDom.GetProbabilityOfDiscoveringSecret(member,
								SecretDiscoveryDifficulty.Medium) * 100).ToString("n1");
						localParam["HardProb"] =
							(SecurityDom.GetProbabilityOfDiscoveringSecret(member,
								SecretDiscoveryDifficulty.Hard) * 100).ToString("n1");
						localParam["VeryHardProb"] =
							(SecurityDom.GetProbabilityOfDiscoveringSecret(member,
								SecretDiscoveryDifficulty.VeryHard)*100).ToString("n1");
					}
					else if (subject is House)
					{
						House subjectHouse = subject as House;
						localParam["EasyProb"] =
							(SecurityDom.GetProbabilityOfDiscoveringSecret(member, subjectHouse,
								SecretDiscoveryDifficulty.Easy) * 100).ToString("n1");
						localParam["MediumProb"] =
							(SecurityDom.GetProbabilityOfDiscoveringSecret(member, subjectHouse,
								SecretDiscoveryDifficulty.Medium)*100).ToString("n1");
						localParam["HardProb"] =
							(SecurityDom.GetProbabilityOfDiscoveringSecret(member, subjectHouse,
								SecretDiscoveryDifficulty.Hard) * 100).ToString("n1");
						localParam["VeryHardProb"] =
							(SecurityDom.GetProbabilityOfDiscoveringSecret(member, subjectHouse,
								SecretDiscoveryDifficulty.VeryHard)*100).ToString("n1");
					}

					// The choice id depends on the subject type and on whether the member is free
					// or busy. Both variants run the same StartInvestigation.
					if (otherInvestigation == null)
					{
						String idSuffix;
						if (subject is Character)
							idSuffix = "Security.Investigation.Character.PickFreeChoice";
						else if (subject is House)
							idSuffix = "Security.Investigation.House.PickFreeChoice";
						else
							idSuffix = "Security.Investigation.PickFreeChoice";
						decision.AddChoice(new DecisionChoice(Game,
							idSuffix, () => StartInvestigation(member, subject), new DecisionChoice.Config
							{
								RelatedCharacter = member,
								Cost = InvestigationCost,
								ParameterDictionary = localParam,
								WeightCalculation = AIPickChoiceWeight,
							}));
					}
					else
					{
						String idSuffix;
						if (subject is Character)
							idSuffix = "Security.Investigation.Character.PickBusyChoice";
						else if (subject is House)
							idSuffix = "Security.Investigation.House.PickBusyChoice";
						else
							idSuffix = "Security.Investigation.PickBusyChoice";
						decision.AddChoice(new DecisionChoice(Game,idSuffix,
							() => StartInvestigation(member, subject), new DecisionChoice.Config
							{
								RelatedCharacter = member,
								Cost = InvestigationCost,
								ParameterDictionary = localParam,
								WeightCalculation = AIPickChoiceWeight,
							}));
					}
				}

				Game.Events.CloseAsDecision(update, decision, false);
			}
		}

		public void EndInvestigationOn(Entity subject)
		{
			if (CanEndInvestigation(subject))
			{
				EndInvestigation(InvestigationList.FirstOrDefault(i => i.Subject == subject));
			}
		}

		/// <summary>
		/// Rechecks every condition because it runs later, from a decision choice, when the head,
		/// roles or visibility may have changed. The player's house may only target subjects that
		/// VisibilityDom reports visible.
		/// </summary>
		public void StartInvestigation(Character investigator, Entity subject)
		{
			if (subject == null) return;
			if (!CanBeInvestigator(investigator)) return;
			if (!CanInvestigateSubject(subject)) return;
			if (House.IsPlayerHouse() && !VisibilityDom.IsVisible(subject)) return;

			EventUpdate update = Game.Events.OpenUpdate("Security.Investigation.StartUpdate");
			update.SetLocation(investigator.Location);
			update.AddRelatedCharacter(investigator, MinimumImportance.Medium, "Investigator");
			update.IsHidden = true;
			update.AddShownAdditionalToCharacter(House.GetCurrentHead(), false);

			update.SetParameter("Subject", subject);

			// An investigator handles one subject at a time, so any earlier investigation is ended
			// first. That opens its own end update while this start update is still open.
			Investigation oldInvestigation = InvestigationList.FirstOrDefault(i => i.Investigator == investigator);
			if (oldInvestigation != null)
				EndInvestigation(oldInvestigation);

			InvestigationList.Add(Investigation.Get(investigator, subject));

			// Mirrors the investigation on a character subject. It also recalculates contact
			// between that character and both the head and the investigator.
			Character subjectCharacter = subject as Character;
			if (subjectCharacter != null)
			{
				subjectCharacter.Get<CharacterInvestigation>().StartInvestigation(House);
				RelationshipsDom.RecalculateContact(House.GetCurrentHead(), subjectCharacter);
				RelationshipsDom.RecalculateContact(investigator, subjectCharacter);
			}
			House subjectHouse = subject as House;
			if (subjectHouse != null)
			{
				subjectHouse.Get<HouseInvestigation>()._InvestigatedByList.Add(House);
			}

			Game.Events.CloseUpdate(update);
		}

		/// <summary>
		/// Reverses StartInvestigation. The subject's component is null-checked because the subject
		/// may no longer carry it. The update is filled in before Dispose, since releasing to the
		/// pool nulls Investigator and Subject; the investigation must not be used after this call.
		/// </summary>
		private void EndInvestigation(Investigation investigation)
		{
			EventUpdate update = Game.Events.OpenUpdate("Security.Investigation.EndUpdate");
			update.SetLocation(investigation.Investigator.Location);
			update.AddRelatedCharacter(investigation.Investigator, MinimumImportance.Medium, "Investigator");
			update.IsHidden = true;
			update.AddShownAdditionalToCharacter(House.GetCurrentHead(), false);

			update.SetParameter("Subject", investigation.Subject);

			Character subject = investigation.Subject as Character;
			if (subject != null)
			{
				CharacterInvestigation subjectInvestigation = subject.Get<CharacterInvestigation>();
				if (subjectInvestigation != null)
					subjectInvestigation.EndInvestigation(House);
				RelationshipsDom.RecalculateContact(House.GetCurrentHead(), subject);
				RelationshipsDom.RecalculateContact(investigation.Investigator, subject);
			}
			House subjectHouse = investigation.Subject as House;
			if (subjectHouse != null)
			{
				HouseInvestigation subjectInvestigation = subjectHouse.Get<HouseInvestigation>();
				if (subjectInvestigation != null)
					subjectInvestigation._InvestigatedByList.Remove(House);
			}

			InvestigationList.Remove(investigation);
			investigation.Dispose();

			Game.Events.CloseUpdate(update);
		}

		/// <summary>
		/// Runs every investigation, collects the discoveries, then reports them in one of three
		/// ways: a single discovery, several whose subjects include exactly one character, or
		/// anything else. Only Character subjects count toward subjectCharList, so discoveries that
		/// all concern houses go to the multiple-subjects report. The initial capacity allows about
		/// four discoveries per investigation.
		/// </summary>
		private void InvestigationStep()
		{
			using (PooledList<DiscoveredElement> discoveredElementList = PooledList<DiscoveredElement>.Get(InvestigationList.Count * 4))
			{
				for (int i = 0; i < InvestigationList.Count; i++)
				{
					InvestigationStep(InvestigationList[i], discoveredElementList);
				}

				if (discoveredElementList.Count == 1)
				{
					DiscoveredSingleElementOfSingleSubject(discoveredElementList);
				}
				else if (discoveredElementList.Count > 1)
				{
					// Builds distinct lists of subject characters and of info characters across
					// all discoveries.
					using (PooledList<Character> subjectCharList = PooledList<Character>.Get(32))
					using (PooledList<Character> infoCharList = PooledList<Character>.Get(32))
					{
						for (int i = 0; i < discoveredElementList.Count; i++)
						{
							Character subjectChar = discoveredElementList[i].Investigation.Subject as Character;
							if (subjectChar != null && !subjectCharList.Contains(subjectChar))
								subjectCharList.Add(subjectChar);
							for (int j = 0; j < discoveredElementList[i].InfoCharList.Count; j++)
							{
								if (!infoCharList.Contains(discoveredElementList[i].InfoCharList[j]))
									infoCharList.Add(discoveredElementList[i].InfoCharList[j]);
							}
						}

						if (subjectCharList.Count == 1)
						{
							// With one subject character, the first discovery's investigation
							// supplies the subject and investigator for the report.
							DiscoveredMultipleElementsOfSingleSubject(discoveredElementList, infoCharList, discoveredElementList[0].Investigation);
						}
						else
						{
							DiscoveredMultipleElementsOfMultipleSubjects(discoveredElementList, subjectCharList, infoCharList);
						}
					}
				}
				// Returns each DiscoveredElement to the pool before the list itself is disposed.
				MemoryHelper.DisposeContentsAndClear(discoveredElementList);
			}
		}

		/// <summary>
		/// Uses the element's discovery location when it has one, otherwise the investigator's
		/// location. Info characters are attached only when there are at most two.
		/// </summary>
		private void DiscoveredSingleElementOfSingleSubject(IList<DiscoveredElement> discoveredElementList)
		{
			DiscoveredElement discoveredElement = discoveredElementList[0];

			EventUpdate update = Game.Events.OpenUpdate("Security.Investigation.DiscoveredSingleElement.Update");
			if (discoveredElement.Location != null)
			{
				update.SetLocation(discoveredElement.Location);
			}
			else
			{
				update.SetLocation(discoveredElement.Investigation.Investigator.Location);
			}
			update.AddRelatedCharacter(discoveredElement.Investigation.Investigator, MinimumImportance.Medium, "Investigator");
			update.AddRelatedCharacter(discoveredElement.Investigation.Subject.GetCharacter(),
				MinimumImportance.PlayerOnly);

			update.AddShownAdditionalToCharacter(Game.PlayerCharacter, false);
			update.SetParameter("Information", discoveredElement.Record);
			update.SetParameter("Subject", discoveredElement.Investigation.Subject);
			
			// This if has no braces; it governs the whole for loop below.
			if (discoveredElement.InfoCharList.Count <= 2)
			for (int i = 0; i < discoveredElement.InfoCharList.Count; i++)
			{
				update.AddInfoCharacter(discoveredElement.InfoCharList[i]);
			}
			
			update.IsHidden = true;
			Game.Events.AddChangeRecord(discoveredElement.Record);
			Game.Events.CloseUpdate(update);
		}

		/// <summary>
		/// The report is placed at the subject's star system if VisibilityDom reports it visible,
		/// otherwise at the investigator. Info characters are added only if related plus info
		/// characters stay under four: for example, 2 related plus 1 info gives 3 and adds it,
		/// while 2 plus 2 gives 4 and adds none. Every discovery's change record is added.
		/// </summary>
		private void DiscoveredMultipleElementsOfSingleSubject(IList<DiscoveredElement> discoveredElementList, PooledList<Character> infoCharList, Investigation investigation)
		{
			EventUpdate update = Game.Events.OpenUpdate("Security.Investigation.DiscoveredMultipleElements.Update");
			if (VisibilityDom.IsVisible(investigation.Subject.GetStarSystem()))
			{
				update.SetLocation(investigation.Subject.GetStarSystem());
			}
			else
			{
				update.SetLocation(investigation.Investigator.Location);
			}
			
			update.AddRelatedCharacter(investigation.Investigator, MinimumImportance.Medium, "Investigator");
			update.AddRelatedCharacter(investigation.Subject.GetCharacter(),
				MinimumImportance.PlayerOnly);

			update.AddShownAdditionalToCharacter(Game.PlayerCharacter, false);
			update.SetParameter("Subject", investigation.Subject);
			
			update.IsHidden = true;
			if (update.RelatedCharacterByMinImportanceList.Count + infoCharList.Count < 4)
			{
				for (int i = 0; i < infoCharList.Count; i++)
				{
					update.AddInfoCharacter(infoCharList[i]);
				}
			}

			for (int i = 0; i < discoveredElementList.Count; i++)
			{
				Game.Events.AddChangeRecord(discoveredElementList[i].Record);
			}
			Game.Events.CloseUpdate(update);
		}

		/// <summary>
		/// The report is placed at the player character, with the distinct subjects as a parameter.
		/// Subject characters are added only if the related count plus their number stays under
		/// four. Info characters are added only if those were added and the total is still under
		/// four.
		/// </summary>
		private void DiscoveredMultipleElementsOfMultipleSubjects(IList<DiscoveredElement> discoveredElementList, PooledList<Character> subjectCharList, PooledList<Character> infoCharList)
		{
			EventUpdate update = Game.Events.OpenUpdate("Security.Investigation.DiscoveredMultipleInvestigations.Update");
			update.SetLocation(Game.PlayerCharacter.Location);
			update.AddRelatedCharacter(Game.PlayerCharacter, MinimumImportance.PlayerOnly);
			update.SetParameter("Subjects", new PersistableList<Entity>(discoveredElementList.Select(e => e.Investigation.Subject).Distinct()));
			update.IsHidden = true;
			if (update.RelatedCharacterByMinImportanceList.Count + subjectCharList.Count < 4)
			{
				for (int i = 0; i < subjectCharList.Count; i++)
				{
					update.AddRelatedCharacter(subjectCharList[i], MinimumImportance.PlayerOnly);
				}

				if (update.RelatedCharacterByMinImportanceList.Count + infoCharList.Count < 4)
				{
					for (int i = 0; i < infoCharList.Count; i++)
					{
						update.AddInfoCharacter(infoCharList[i]);
					}
				}
			}

			for (int i = 0; i < discoveredElementList.Count; i++)
			{
				Game.Events.AddChangeRecord(discoveredElementList[i].Record);
			}
			Game.Events.CloseUpdate(update);
		}

		/// <summary>
		/// Spends carried-over effort plus the investigator's per-turn effort on elements in list
		/// order. An element that can't be discovered is skipped, but the first discoverable one
		/// that costs more than what remains stops the step, so later elements wait. After a
		/// discovery, i is stepped back so the same element is checked again; the loop moves on
		/// once that element no longer reports discoverable. Example: 35 carried plus skill 10
		/// gives 45. A Medium element three steps away costs 30 × 1.3 = 39, leaving 6. A following
		/// Low element at 19.5 stops the loop, and 6 carries over.
		/// </summary>
		private void InvestigationStep(Investigation investigation, IList<DiscoveredElement> discoveredElementList)
		{
			float effortAvailable = investigation.CarriedOverEffort + GetPerStepEffort(investigation.Investigator);
			bool allInvestigated = true;

			if (InvestigationElementList == null)
			{
				InvestigationElementList = Game.Domains.Get<SecurityDom>().InvestigationElementList;
			}

			for (int i = 0; i < InvestigationElementList.Count; i++)
			{
				InvestigationElement element = InvestigationElementList[i];

				if (!element.CanBeDiscovered(investigation.Subject))
					continue;

				allInvestigated = false;

				if (GetDiscoveryEffort(investigation, element) > effortAvailable)
					break;

				using (PooledList<Character> relatedCharacterList = PooledList<Character>.Get(4))
				{
					effortAvailable -= GetDiscoveryEffort(investigation, element);

					StarSystem location = element.GetDiscoveryLocation(investigation.Subject);
					EventUpdateChangeRecord tempRecord = element.Discover(investigation.Subject, relatedCharacterList);

					discoveredElementList.Add(
						DiscoveredElement.Get(investigation, location, tempRecord, relatedCharacterList));
				}

				i--;
			}

			// Effort resets only when no element was discoverable at all; otherwise leftover
			// effort carries to the next turn.
			if (allInvestigated)
			{
				investigation.CarriedOverEffort = 0;
				return;
			}

			investigation.CarriedOverEffort = effortAvailable;
		}

		/// <summary>
		/// The investigator's Security role skill level is the effort gained each turn.
		/// </summary>
		private float GetPerStepEffort(Character investigator)
		{
			return investigator.Get<CharacterRoles>().GetSkillLevel(HouseRole.Security);
		}

		/// <summary>
		/// Base effort from the difficulty map, scaled by distance as base × (1 + steps × 0.1).
		/// Example: High (60) at 2 steps gives 60 × 1.2 = 72, while 0 steps keeps the base.
		/// </summary>
		private float GetDiscoveryEffort(Investigation investigation, InvestigationElement element)
		{ 
			float baseEffort = DifficultyToEffortMap[element.GetDifficulty(investigation.Investigator, investigation.Subject)];
			StarSystem start = investigation.Investigator.Location;
			StarSystem end = investigation.Subject.GetStarSystem();
			return baseEffort * (1 + (start.GetStepDistance(end) * MultiplierPerStepDistance));
		}
	}
}
