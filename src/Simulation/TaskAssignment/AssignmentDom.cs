/*
 * Keeps a registry of assignment factories and answers queries over it: lookups by name, by
 * factory type and by assignment type, plus lists of candidate assignments, possible assignees and
 * player actions. Awake installs the player action factories, the legality checker, this object as
 * a suggestion source and the map mode, then caches RolesDom and creates the AI, so it must run
 * before GetAssigneeDrivenPlayerActions. Each query walks the factories in registration order and
 * collects into a pooled list that is returned undisposed, leaving its release to the caller.
 * PlayerChooseLocationAndDo may open a travel-or-stay decision event before it performs an
 * assignment.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Utility;
using Environment = System.Environment;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
	[ModifyInNextMajorRelease]
	internal class AssignmentDom : Domain, ISuggestionGenerator
	{
		/// <summary>
		/// Read-only wrapper over _FactoryList, built once in the constructor, so it shows
		/// factories registered later without letting callers add to the list.
		/// </summary>
		public IList<AssignmentFactory> FactoryList { get; private set; }

		public AssignmentAI AI { get; private set; }

		/// <summary>
		/// The name and type maps are overwritten by a later factory with the same Name or runtime
		/// type, while _FactoryList keeps both, so list scans and map lookups can return different
		/// factories.
		/// </summary>
		private Dictionary<string, AssignmentFactory> FactoryNameMap = new Dictionary<string, AssignmentFactory>();
		private Dictionary<System.Type, AssignmentFactory> FactoryTypeMap = new Dictionary<System.Type, AssignmentFactory>();
		private List<AssignmentFactory> _FactoryList = new List<AssignmentFactory>();
		
		private RolesDom RolesDom;

		// the base initial cost
		public static readonly Cost BaseInitialCost = Cost.AP_Small;

		// the additional cost of changing an assignee's location
		public static readonly Cost ChangeAssigneeLocationCost = Cost.AP_Trivial;

		public AssignmentDom()
		{
			FactoryList = _FactoryList.AsReadOnly();
		}

		public override void Awake()
		{
			// install assignment factories
			AddPlayerActionFactory(new AssignmentPlayerActionFactory(Game));
			AddPlayerActionFactory(new AssigneePlayerActionFactory(Game));
			AddPlayerActionFactory(new StopAssignmentPlayerActionFactory(Game));
			AddPlayerActionFactory(new MoveAssignmentPlayerActionFactory(Game));

			// legality checker
			Game.Domains.Get<StateDom>().AddChecker(new AssignmentStateChecker(Game,true));

			// can suggest
			Game.Domains.Get<SuggestionGenerator>().Add(this);

			// can map
			Game.Domains.Get<MapDom>().AddMapMode(new AssignmentMapMode(Game));

			// useful later
			RolesDom = Game.Domains.Get<RolesDom>();

			// ai generator authority
			AI = new AssignmentAI(Game);
		}

		// ISuggestionGenerator
		public IEnumerable<IPlayerSuggestion> GetSuggestions()
		{
			// Because this is an iterator, the pooled list goes back to the pool only when
			// enumeration finishes or the enumerator is disposed, not when the method is first
			// called.
			using (PooledList<Character> assigneeList = PooledList<Character>.Get(Game.PlayerHouse.LivingMemberList.Count)) {
				for (int iMember = 0; iMember < Game.PlayerHouse.LivingMemberList.Count; iMember++) {
					Character member = Game.PlayerHouse.LivingMemberList[iMember];

					// A member counts as idle only if they pass CanBeAssigned and hold no current
					// assignment, so heads, minors, arrested and disabled members never trigger
					// the warning.
					if (CanBeAssigned(member) && member.Get<CharacterAssignment>().CurrentAssignment == null) {
						assigneeList.Add(member);
					}
				}
			
				// The count picks the wording: one idle member gives a single named warning, two
				// or more give one listed warning, and zero yields nothing.
				if (assigneeList.Count == 1) {
					yield return new SimplePlayerSuggestion(
						Game,
						"person",
						SuggestionGenerator.IconWarning,
						LazyText.Get(assigneeList[0], " has not been given an assignment"),
						new SuggestedInfo<RevisedMembersPanel>(Game.PlayerHouse)
						);
				}
				else if (assigneeList.Count > 1) {
					// The names are copied into a new List before being handed to the script text,
					// so the text does not keep a reference to the pooled list that is released
					// when the using block ends.
					yield return new SimplePlayerSuggestion(
						Game,
						"people",
						SuggestionGenerator.IconWarning,
						LazyText.Get(new ParamedScript(Game,@"The following members of your house have not been given an assignment;" + Environment.NewLine + @"{listAsList(0)}" + Environment.NewLine + Environment.NewLine + @"Note that council members can also be given assignments", new List<Character>(assigneeList))),
						new SuggestedInfo<RevisedMembersPanel>(Game.PlayerHouse)
						);
				}
			}
		}

		public void RegisterFactory(AssignmentFactory factory)
		{
			// Duplicates are detected by list membership of the same factory object, and a null
			// factory is ignored without error.
			if (factory != null && !_FactoryList.Contains(factory)) {
				FactoryNameMap[factory.Name] = factory;
				FactoryTypeMap[factory.GetType()] = factory;
				_FactoryList.Add(factory);
			}
		}

		/// <summary>
		/// The icon of the first registered factory that makes assignments of this type, or null.
		/// </summary>
		public IImage GetIcon(System.Type assignmentType)
		{
			for (int i = 0; i < _FactoryList.Count; i++) {
				// The Type comparison is exact, so an assignment type that only derives from a
				// factory's AssignmentType does not match it.
				if (_FactoryList[i].AssignmentType == assignmentType)
					return _FactoryList[i].Icon;
			}
			return null;
		}

		public AssignmentFactory GetFactory(string name)
		{
			if (!string.IsNullOrEmpty(name)) {
				// The dictionary indexer is used here, so a non-empty name with no registered
				// factory throws KeyNotFoundException instead of returning null.
				return FactoryNameMap[name];
			}
			else {
				return null;
			}
		}

		public T GetFactory<T>() where T : AssignmentFactory
		{
			AssignmentFactory storage;
			// Lookup is by the exact runtime type used at registration, so asking for a base class
			// finds nothing unless a factory of exactly that class was registered; a miss leaves
			// storage null.
			FactoryTypeMap.TryGetValue(typeof(T), out storage);
			return storage as T;
		}

		public bool CanBeAssigned(Character character)
		{
			//not arrested, adult, not head, and is alive and well
			return character.IsEnabled && character.IsAdult() && !character.IsHead() && !character.IsUnderArrest();
		}

		public string GetName(System.Type assignmentType)
		{
			for (int i = 0; i < _FactoryList.Count; i++) {
				if (assignmentType == _FactoryList[i].AssignmentType) {
					// The first registered factory for the type supplies the name key; later
					// factories for the same type are never consulted.
					return Parameters.GetString(_FactoryList[i].AssignmentNameScriptKey);
				}
			}
			return null;
		}

		public PooledList<Assignment> GetUnassignedValidAI(House house)
		{

			// Returns an empty list, not null, when the house has no HouseAssignment component.
			PooledList<Assignment> collectList = PooledList<Assignment>.Get(1024);

			HouseAssignment houseAssignment = house.Get<HouseAssignment>();

			if (houseAssignment != null) {
				using (PooledList<Assignment> assignmentBase = PooledList<Assignment>.Get(1000)) {

					for (int iFactory = 0; iFactory < _FactoryList.Count; iFactory++) {
						// Every factory appends its AI-filtered candidates into one shared scratch
						// list, which is then filtered below.
						_FactoryList[iFactory].AppendUnassignedFilteredAI(house, assignmentBase);
					}

					// enumerate all unassigned, this looks hideous, but does the job
					for (int i = 0; i < assignmentBase.Count; i++) {
						// A candidate survives only if valid and not the same as any active
						// assignment; for example, three candidates where one is invalid and one
						// matches an active assignment leave one result. The nested scan costs
						// candidates times active assignments.
						if (assignmentBase[i].IsValid(null) == VisibleValidity.Valid) {
							bool isAlreadyAssigned = false;

							for (int j = 0; j < houseAssignment.ActiveAssignmentList.Count; j++) {

								if (houseAssignment.ActiveAssignmentList[j].IsSameAssignment(assignmentBase[i])) {
									isAlreadyAssigned = true;
									break;
								}
							}
							if (!isAlreadyAssigned) {
								collectList.Add(assignmentBase[i]);
							}
						}
					}
				}
			}
			return collectList;
		}

		// this is for resultant unassigned player ui page

		public PooledList<Assignment> GetUnassignedValidPlayer()
		{

			PooledList<Assignment> collectList = PooledList<Assignment>.Get(1024);

			HouseAssignment houseAssignment = Game.PlayerHouse.Get<HouseAssignment>();

			if (houseAssignment != null) {

				// collecting base
				using (PooledList<Assignment> assignmentBase = PooledList<Assignment>.Get(1000)) {

					for (int iFactory = 0; iFactory < _FactoryList.Count; iFactory++) {
						// Same filtering as GetUnassignedValidAI but always for the player house
						// and with each factory's player-side candidate method.
						_FactoryList[iFactory].AppendUnassignedValidPlayer(assignmentBase);
					}

					// enumerate all unassigned, this looks hideous, but does the job
					for (int i = 0; i < assignmentBase.Count; i++) {
						if (assignmentBase[i].IsValid(null) == VisibleValidity.Valid) {
							bool isAlreadyAssigned = false;

							for (int j = 0; j < houseAssignment.ActiveAssignmentList.Count; j++) {

								if (houseAssignment.ActiveAssignmentList[j].IsSameAssignment(assignmentBase[i])) {
									isAlreadyAssigned = true;
									break;
								}
							}
							if (!isAlreadyAssigned) {
								collectList.Add(assignmentBase[i]);
							}
						}
					}
				}
			}
			return collectList;
		}

		// this is for entity based right click system

		public PooledList<ICharacterAction> GetUnassignedPlayer(Entity target)
		{
			// No validity or duplicate filtering happens here; each factory decides what to append
			// for the target.
			PooledList<ICharacterAction> listCollect = PooledList<ICharacterAction>.Get(1000);

			for (int iFactory = 0; iFactory < _FactoryList.Count; iFactory++) {
				_FactoryList[iFactory].AppendPlayerActions(target, listCollect);
			}

			return listCollect;
		}

		/// <summary>
		/// knownInvalid is skipped by reference; for a house with a head and one adult, passing
		/// that adult returns false since the head is never assignable.
		/// </summary>
		public bool HasPossibleAssignees(House house, Character knownInvalid = null)
		{
			for (int i = 0; i < house.LivingMemberList.Count; i++) {
				if (house.LivingMemberList[i] != knownInvalid && CanBeAssigned(house.LivingMemberList[i])) {
					return true;
				}
			}
			return false;
		}

		public PooledList<Character> GetPossibleAssignees(House house)
		{
			// Sized to the member count because at most every living member can qualify.
			var list = PooledList<Character>.Get(house.LivingMemberList.Count);
			for (int i = 0; i < house.LivingMemberList.Count; i++) {
				if (CanBeAssigned(house.LivingMemberList[i])) {
					list.Add(house.LivingMemberList[i]);
				}
			}
			return list;
		}

		public PooledList<ICharacterAction> GetAssigneeDrivenPlayerActions(Character assignee)
		{
			var list = PooledList<ICharacterAction>.Get(8);
			if (assignee.House.IsPlayerHouse() && CanBeAssigned(assignee)) {
				// Administration is the fallback role, kept if the role list is empty.
				var pRole = HouseRole.Administration;
				// A character who is the sitting council member for their own role uses that role
				// rather than their best skill.
				if (assignee.Role != null && RolesDom.GetCouncilMember(assignee.House, assignee.Role.Value) == assignee) {
					pRole = assignee.Role.Value;
				}
				else {
					var pSkillVal = float.MinValue;
					CharacterRoles charaRoles = assignee.Get<CharacterRoles>();
					var roleList = RolesDom.GetRoles();
					using (var skillRoles = PooledList<HouseRole>.Get(roleList.Count))
					using (var skillVals = PooledList<float>.Get(roleList.Count)) {
						for (int i = 0; i < roleList.Count; i++) {
							skillRoles.Add(roleList[i]);
							skillVals.Add(charaRoles.GetSkillLevel(skillRoles[i]));
							// Strict greater-than means ties keep the earliest role in GetRoles
							// order; with skills 3, 5, 5 the second role wins.
							if (skillVals[i] > pSkillVal) {
								pSkillVal = skillVals[i];
								pRole = skillRoles[i];
							}
						}
					}
				}

				// Every factory whose RelatedSkill matches the chosen role contributes one action,
				// so several actions can appear.
				for (int i = 0; i < _FactoryList.Count; i++) {
					if (_FactoryList[i].RelatedSkill == pRole) {
						list.Add(_FactoryList[i].GetAssigneeDrivenPlayerAction(assignee));
					}
				}
			}
			return list;
		}

		// the way the player chooses the location before actually initiating the assignment in certain cases
		public bool PlayerChooseLocationAndDo(Assignment assignment)
		{
			// Only the cancel choice clears this flag; every other path performs the assignment.
			var done = true;
			if (assignment.IsLocationSensitive) {
				// The dialog is skipped when the target is the home system, unless the assignment
				// is variable-location, which always asks.
				if (assignment.GetTargetLocation() != Game.PlayerHouse.HomeSystem || assignment.IsVariableLocation) {
					// the isVariableLocation thing is to support a % based chance for move vs home location assignments, which initially must be chosen by the player for the start

					// we have to pop the choice of moving or not
					if (!assignment.CanMove(assignment.Assignee)) {
						assignment.SetAssigneeLocation(AssigneeLocation.NotMoving);
					}
					else {
						var refEvent = Game.Events.OpenUpdate(assignment.IsVariableLocation ? "Assignment.VariableLocationDecisionUpdate" : "Assignment.PickLocationDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);

						refEvent.SetLocation(assignment.GetTargetLocation(), "StarSystem");
						refEvent.AddRelatedCharacter(assignment.Assignee, "Assignee");

						var pContextText = LazyText.Get();

						// Effectiveness is computed twice, once travelling and once staying home,
						// so each choice can show its own figures.
						var pEffectiveValTravel = assignment.CalculateEffectiveness(assignment.Assignee, true, pContextText, "");
						var pDynamicTextTravel = LazyText.Get();
						pDynamicTextTravel.Append(pContextText);
						pDynamicTextTravel.Append(Environment.NewLine);

						// Ongoing assignments show their effect at that effectiveness, while
						// finite ones show an estimated completion time from CalculateTurnsLeft.
						if (assignment.IsOngoing) {
							pDynamicTextTravel.Append(Environment.NewLine + "Effect at ").AppendNeutral(pEffectiveValTravel).Append(" effectiveness:" + Environment.NewLine);
						}
						else {
							var pTurnsLeft = assignment.CalculateTurnsLeft(pEffectiveValTravel);
							pDynamicTextTravel.Append(Environment.NewLine + "Completed in ~").AppendNeutral(pTurnsLeft).Append(" turns:" + Environment.NewLine);
						}

						assignment.AppendEffectDescription(pDynamicTextTravel, TextContext.Default, pEffectiveValTravel);

						// A fresh text object is taken so the home description does not carry the
						// travel context text.
						pContextText = LazyText.Get();

						var pEffectiveValHome = assignment.CalculateEffectiveness(assignment.Assignee, false, pContextText, "");
						var pDynamicTextHome = LazyText.Get();
						pDynamicTextHome.Append(pContextText);
						pDynamicTextHome.Append(Environment.NewLine);

						if (assignment.IsOngoing) {
							pDynamicTextHome.Append(Environment.NewLine + "Effect at ").AppendNeutral(pEffectiveValHome).Append(" effectiveness:" + Environment.NewLine);
						}
						else {
							var pTurnsLeft = assignment.CalculateTurnsLeft(pEffectiveValHome);
							pDynamicTextHome.Append(Environment.NewLine + "Completed in ~").AppendNeutral(pTurnsLeft).Append(" turns:" + Environment.NewLine);
						}

						assignment.AppendEffectDescription(pDynamicTextHome, TextContext.Default, pEffectiveValHome);

						var decision = new Decision(Game.PlayerCharacter, null, null);

						// Cancelling is disabled until the assignment tutorial lock is unlocked.
						decision.AddChoice(new DecisionChoice(Game, "Assignment.TravelCancelChoice",() => {
							done = false;
						}, new DecisionChoice.Config {
							IsDisabled = !Game.TutorialStateManager.IsUnlocked(TutorialLock.AssignmentTutorialComplete)
						}));

						var pTravelKey = assignment.IsVariableLocation ? "Assignment.TravelVariableYesChoice" : "Assignment.TravelYesChoice";

						decision.AddChoice(new DecisionChoice(Game, pTravelKey, () => assignment.SetAssigneeLocation(AssigneeLocation.Moving), new DecisionChoice.Config {
							ParameterDictionary = new Dictionary<string, object>() {
								{ "Assignee", assignment.Assignee },
								{ "StarSystem", assignment.GetTargetLocation() },
								{ "Effectiveness", (int)System.Math.Round(pEffectiveValTravel) },
								{ "DynamicDesc", pDynamicTextTravel }
							}
						}));

						var pHomeKey = assignment.IsVariableLocation ? "Assignment.TravelVariableNoChoice" : "Assignment.TravelNoChoice";
						decision.AddChoice(new DecisionChoice(Game, pHomeKey, () => assignment.SetAssigneeLocation(AssigneeLocation.NotMoving), new DecisionChoice.Config {
							ParameterDictionary = new Dictionary<string, object>() {
								{ "Assignee", assignment.Assignee },
								{ "HomeSystem", Game.PlayerHouse.HomeSystem },
								{ "Effectiveness", (int)System.Math.Round(pEffectiveValHome) },
								{ "DynamicDesc", pDynamicTextHome }
							}
						}));


						Game.Events.CloseAsDecision(refEvent,
							decision, false
						);

					}

				}
			}

			// the do
			if (done) {
				// Do runs for every non-cancelled path, including assignments that never needed a
				// location choice.
				assignment.Do();
			}
			return done;
		}
	}
}
