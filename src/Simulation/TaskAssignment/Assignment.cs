/*
 * Runs one house task carried out by one character, from setup through completion or cancellation,
 * in pooled and persistable form. InitializeAssignment resets an instance to UnderConsideration.
 * SetAssignee and SetAssigneeLocation are then each set once, and Do pays the cost, stops the
 * assignee's previous task, registers this one with the character and the house, marks it Active
 * and subscribes to house, character and location events. Each PreTick adds the current
 * effectiveness to SunkDurationCost, and a finite task completes once that reaches Duration. Game
 * events or a failed PreTickSpecific call Stop, which undoes the subscriptions, brings a
 * travelling assignee home, refunds half the money of an unfinished finite task and disposes
 * non-player instances. Effectiveness scales skill by happiness, approval, location, flag effects
 * and difficulty, and is clamped to 1..100.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Map;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Views;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    /// <summary>
    /// Subclasses supply the utility model through GetUtility, and hook into the lifecycle through
    /// DoSpecific, StopSpecific, PreTickSpecific, CompleteSpecific and
    /// CalculateEffectivenessSpecific. The explicit event handlers and SubscribeToEvents must stay
    /// in step: each event subscribed to there is released in Stop or OnChangeLocation.
    /// </summary>
    internal abstract class Assignment : DisposablePooledObject, IInitializable,
        IPersistable, IIntegrityChecker,
        ITextAppendable,
        IEntityEventSubscriber<HouseTypeChangedEventArgs>,
        IEntityEventSubscriber<CurrentHeadChangedEventArgs>,
        IEntityEventSubscriber<StarSystemDepopulatedArgs>,
        IEntityEventSubscriber<CharacterDiedEventArgs>,
        IEntityEventSubscriber<CharacterHouseChangedEventArgs>,
        IEntityEventSubscriber<CouncilMemberChangedEventArgs>,
        IEntityEventSubscriber<ArrestedEventArgs>,
        IEntityEventSubscriber<RulingHouseChangedEventArgs>,
        IEntityEventSubscriber<HouseHomeSystemChangedEventArgs>
    {
        /// <summary>
        /// InitializeAssignment sets UnderConsideration, Do sets Active, and Stop and OnRelease set
        /// Inactive. Do accepts only UnderConsideration, PreTick only Active, and
        /// SetAssigneeLocation throws once Inactive.
        /// </summary>
        public enum AssignmentState
        {
            UnderConsideration,
            Active,
            Inactive
        }

        /// <summary>
        /// Happiness from the last tick is weighted asymmetrically. A happiness of -0.4 contributes
        /// -0.2, while +0.4 contributes only +0.1.
        /// </summary>
        public const float EmotionNegativeMultiplier = 0.5f;
        public const float EmotionPositiveMultiplier = 0.25f;
        /// <summary>
        /// Approval of the head is weighted the same way. An approval of -0.2 contributes -0.1, and
        /// +0.2 contributes +0.05.
        /// </summary>
        public const float ApprovalNegativeMultiplier = 0.5f;
        public const float ApprovalPositiveMultiplier = 0.25f;
        /// <summary>
        /// Added to the sum when a location-sensitive task is done away from its target. With skill
        /// 10 and no other terms, this gives 10 * (1 - 0.5) = 5.
        /// </summary>
        public const float LocationNotMovingModifier = -0.5f;

        private static readonly ILog Log = LogManager.GetLogger(typeof(Assignment));

        /// <summary>
        /// Turns a Name into its title text key by appending ".Title". For example, a Name of Spy
        /// gives Spy.Title.
        /// </summary>
        private static readonly CachedStringOperation GetTitleScriptKey = new CachedStringOperation(s => s + ".Title");

        /// <summary>
        /// Only the factory's name is saved. RelinkFactoryAfterLoad uses it to look the factory up
        /// again, because Factory itself is not persisted.
        /// </summary>
        [PersistableField]
        private string FactoryName;
        /// <summary>
        /// Created in the constructor through the abstract GetUtility. OnRelease resets it but
        /// keeps it for reuse. The subclass override runs before the subclass's own constructor
        /// body, so it must not depend on fields set there.
        /// </summary>
        [PersistableField]
        private IAssignmentUtility Utility;

        [PersistableProperty]
        public string Name { get; protected set; }
        [PersistableProperty]
        public House House { get; private set; }
        [PersistableProperty]
        public Character Assignee { get; private set; }
        /// <summary>
        /// Stays Undefined until SetAssigneeLocation is called during consideration. Moving sends
        /// the assignee to GetTargetLocation, and NotMoving keeps them at the house's home system.
        /// </summary>
        [PersistableProperty]
        public AssigneeLocation AssigneeLocation { get; private set; }
        [PersistableProperty]
        public AssignmentState State { get; private set; }
        /// <summary>
        /// Not persisted. Initialize sets it, and OnRelease clears it.
        /// </summary>
        public Game Game { get; private set; }
        /// <summary>
        /// The effectiveness accumulated over the ticks so far. It is compared against Duration to
        /// decide completion, and against it to count the turns left.
        /// </summary>
        [PersistableProperty]
        protected float SunkDurationCost { get; private set; }

        /// <summary>
        /// Not persisted. It is restored by RelinkFactoryAfterLoad and cleared by OnRelease, so
        /// these forwarding properties throw a NullReferenceException on a released instance.
        /// </summary>
        protected AssignmentFactory Factory { get; private set; }
        protected CoreDom CoreDom { get; private set; }
        protected RolesDom RolesDom { get; private set; }
        protected MapDom MapDom { get; private set; }

        public TutorialLock TutorialLock
        {
            get { return Factory.TutorialLock; }
        }

        public HouseRole RelatedSkill
        {
            get { return Factory.RelatedSkill; }
        }

        public bool IsLocationSensitive
        {
            get { return Factory.IsLocationSensitive; }
        }

        public bool IsVariableLocation
        {
            get { return Factory.IsVariableLocation; }
        }

        public bool IsOngoing
        {
            get { return Factory.IsOngoing; }
        }

        /// <summary>
        /// Covert assignments are the ones that the target location's security opposes.
        /// </summary>
        public bool IsCovert
        {
            get { return Factory.IsOpposedByTargetLocationSecurity; }
        }

        public IImage Icon
        {
            get { return Factory.Icon; }
        }

        /// <summary>
        /// The effectiveness a finite task needs; the factory's by default.
        /// </summary>
        public virtual float Duration
        {
            get { return Factory.Duration; }
        }

        protected bool IsDurationCostPaid
        {
            // A finite task is done once accumulated effectiveness reaches its Duration.
            get { return SunkDurationCost >= Duration; }
        }

        /// <summary>
        /// Shifts the accumulated progress by a whole amount, and a negative value sets progress
        /// back. Completion is only checked in PreTick, so reaching Duration here takes effect on
        /// the next tick.
        /// </summary>
        public void ModifySunkDurationCost(int amount)
        {
            SunkDurationCost += amount;
        }

        protected Assignment()
        {
            // This is a virtual call from the constructor, so the subclass's own fields are not
            // yet initialized when GetUtility runs.
            Utility = GetUtility();
        }

        protected abstract IAssignmentUtility GetUtility();

        /// <summary>
        /// Prepares a fresh or pooled instance. Factory and house are required; name is not
        /// checked. The assignee is not touched here, so an instance reused after OnRelease (which
        /// clears it) can take a new one through SetAssignee.
        /// </summary>
        protected void InitializeAssignment(Game game, string name, AssignmentFactory factory, House house)
        {
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }
            if (house == null)
            {
                throw new ArgumentNullException("house");
            }

            Name = name; 
            Factory = factory;
            House = house;
            FactoryName = Factory.Name;
            // Resets the per-use state so a pooled instance reused after OnRelease starts again
            // from zero progress and an undefined location.
            AssigneeLocation = AssigneeLocation.Undefined;
            State = AssignmentState.UnderConsideration;
            SunkDurationCost = 0;

            // Runs last so the domain references exist before any subclass override of Initialize
            // uses the factory and house set above.
            Initialize(game);
        }

        /// <summary>
        /// Adds the characters this assignment makes important to its house; none by default.
        /// </summary>
        public virtual void AppendCharactersIndicatedImportant(IList<Character> characterList)
        {
        }

        /// <summary>
        /// Caches the game and its core, roles and map domains, which the effectiveness, movement
        /// and event code all rely on.
        /// </summary>
        public virtual void Initialize(Game game)
        {
            Game = game;
            CoreDom = game.Domains.Get<CoreDom>();
            RolesDom = game.Domains.Get<RolesDom>();
            MapDom = game.Domains.Get<MapDom>();
        }

        /// <summary>
        /// Renders the parsed title. It needs Game and its ParsingManager, so it only works while
        /// the instance is initialized.
        /// </summary>
        public override string ToString()
        {
            using (var text = LazyText.Get())
            {
                ((ITextAppendable)this).AppendTo(text, new TextContext(true));
                return text.ToString();
            }
        }

        /// <summary>
        /// Clears every object reference so a pooled instance keeps no hold on game entities. Name,
        /// AssigneeLocation and SunkDurationCost are left as they are, and InitializeAssignment
        /// resets them on reuse.
        /// </summary>
        protected override void OnRelease()
        {
            base.OnRelease();

            Game = null;
            CoreDom = null;
            RolesDom = null;
            MapDom = null;
            Factory = null;
            House = null;
            Assignee = null;
            State = AssignmentState.Inactive;
            Utility.Reset();
        }

        /// <summary>
        /// Only Active assignments are checked, and the branches are an else-if chain, so at most
        /// one failure is reported per assignment. The house must be enabled and ruling. The
        /// assignee must be enabled and still in the house. A non-moving assignee must be at the
        /// home system, and a moving one must be at the target location.
        /// </summary>
        public virtual void IntegrityCheck(IntegrityReport report)
        {
            if (State == AssignmentState.Active)
            {
                if (!House.IsEnabled)
                {
                    report.AddFailure("Active assignment (" + this + ") on disabled house (" + House + ")");
                }
                else if (!House.IsRuling())
                {
                    report.AddFailure("Active assignment (" + this + ") on non-ruling house (" + House + ")");
                }
                else if (!Assignee.IsEnabled)
                {
                    report.AddFailure("Active assignment (" + this + ") on disabled assignee (" + Assignee + ")");
                }
                else if (Assignee.House != House)
                {
                    report.AddFailure("Active assignment (" + this + ") on assignee (" + Assignee + ") that is not a member of the house (" + House + ") - they belong to " + Assignee.House + " instead");
                }
                else if (AssigneeLocation != AssigneeLocation.Moving && Assignee.Location != House.HomeSystem)
                {
                    report.AddFailure("Active non-moving assignment (" + this + ") on assignee (" + Assignee + ") that is not at home (at " + Assignee.Location + " instead of " + House.HomeSystem + ")");
                }
                else if (AssigneeLocation == AssigneeLocation.Moving && Assignee.Location != GetTargetLocation())
                {
                    report.AddFailure("Active moving assignment (" + this + ") on assignee (" + Assignee + ") that is not at the assignment's location (at " + Assignee.Location + " instead of " + GetTargetLocation() + ")");
                }
            }
        }

        /// <summary>
        /// Fires when the assignee changes house. Stop does nothing unless the assignment is
        /// Active, so no state check is needed here.
        /// </summary>
        public virtual void HandleEvent(Entity entity, CharacterHouseChangedEventArgs eventArgs)
        {
            if (eventArgs.Character == Assignee)
            {
                Stop();
            }
        }

        /// <summary>
        /// Fires when the assignee dies, and stops the assignment through the same Stop path.
        /// </summary>
        public virtual void HandleEvent(Entity entity, CharacterDiedEventArgs eventArgs)
        {
            if (eventArgs.Character == Assignee)
            {
                Stop();
            }
        }

        /// <summary>
        /// Depends only on the factory's setting. A home change stops the task only when
        /// StopsIfHomeSystemChanges is set.
        /// </summary>
        public virtual void HandleEvent(Entity entity, HouseHomeSystemChangedEventArgs eventArgs)
        {
            if (Factory.StopsIfHomeSystemChanges)
            {
                Stop();
            }
        }

        /// <summary>
        /// When the system a travelling assignee has reached loses its population, the assignment
        /// switches to NotMoving. That goes through SetAssigneeLocation, which calls MoveBackHome
        /// if CanMoveBackHome holds and throws otherwise.
        /// </summary>
        public virtual void HandleEvent(Entity entity, StarSystemDepopulatedArgs eventArgs)
        {
            if (State == AssignmentState.Active &&
                Assignee != null &&
                AssigneeLocation == AssigneeLocation.Moving &&
                eventArgs.StarSystem == Assignee.Location &&
                Assignee.Location == GetTargetLocation())
            {
                SetAssigneeLocation(AssigneeLocation.NotMoving);
            }
        }

        /// <summary>
        /// Fills a pooled dictionary through Populate, so subclass keys are included. It then
        /// parses the title key for Name with those values into the given text.
        /// </summary>
        void ITextAppendable.AppendTo(LazyText text, TextContext context)
        {
            using (var textDictionary = PooledDictionary<string, object>.Get())
            {
                Populate(textDictionary);
                Game.ParsingManager.AppendParsedTextByKey(GetTitleScriptKey.Map(Name), textDictionary, context, text);
            }
        }

        void IEntityEventSubscriber<HouseTypeChangedEventArgs>.HandleEvent(
            Entity entity, HouseTypeChangedEventArgs eventArgs)
        {
            // Stops when the house is demoted below the factory's minimum rank. The same rank rule
            // is checked in IsValid before starting.
            if (State == AssignmentState.Active && eventArgs.NewHouseType < Factory.MinimumHouseType)
            {
                Stop();
            }
        }

        void IEntityEventSubscriber<CurrentHeadChangedEventArgs>.HandleEvent(
            Entity entity, CurrentHeadChangedEventArgs eventArgs)
        {
            if (State == AssignmentState.Active)
            {
                // Stops on any head change when the factory asks for it. Otherwise it stops only
                // when the assignee has become the new head.
                if (Factory.StopsIfCurrentHeadChanges || eventArgs.NewCurrentHead == Assignee)
                {
                    Stop();
                }
            }
        }

        void IEntityEventSubscriber<CouncilMemberChangedEventArgs>.HandleEvent(
            Entity entity, CouncilMemberChangedEventArgs eventArgs)
        {
            // A moving assignee who joins the council is brought home rather than stopped. This
            // matches CanMove, which refuses council members.
            if (State == AssignmentState.Active && AssigneeLocation == AssigneeLocation.Moving && eventArgs.NewCouncilMember == Assignee)
            {
                SetAssigneeLocation(AssigneeLocation.NotMoving);
            }
        }

        void IEntityEventSubscriber<ArrestedEventArgs>.HandleEvent(
            Entity entity, ArrestedEventArgs eventArgs)
        {
            // Arrest of the assignee ends an active assignment.
            if (State == AssignmentState.Active && Assignee == eventArgs.Victim)
            {
                Stop();
            }
        }

        /// <summary>
        /// Subscribed only for systems other than the home system. If the system loses its ruling
        /// house, the task stops; otherwise the assignee's hosting house follows the new ruler.
        /// There is no State check here, unlike the other handlers.
        /// </summary>
        void IEntityEventSubscriber<RulingHouseChangedEventArgs>.HandleEvent(
            Entity entity, RulingHouseChangedEventArgs eventArgs)
        {
            if (eventArgs.NewRulingHouse == null)
            {
                Stop();
            }
            else
            {
                CoreDom.EdgeChanges.ChangeHostingHouse(Assignee, eventArgs.NewRulingHouse);
            }
        }

        /// <summary>
        /// Identity is the pair of factory and house; the assignee is ignored. A house therefore
        /// cannot run two tasks from the same factory at once.
        /// </summary>
        public virtual bool IsSameAssignment(Assignment other)
        {
            return other != null && other.Factory == Factory && other.House == House;
        }

        /// <summary>
        /// Returns the first failing rule, in this order: an equal assignment is already active,
        /// the house has no possible assignee (when none is chosen), the chosen assignee cannot
        /// take tasks, or the house rank is too low. A reason is appended only when invalidReason
        /// is not null. An instance that is itself active fails the first rule, because
        /// IsSameAssignment matches itself.
        /// </summary>
        public virtual VisibleValidity IsValid(LazyText invalidReason)
        {
            HouseAssignment houseAssignment = House.Get<HouseAssignment>();
            if (houseAssignment != null)
            {
                for (int i = 0; i < houseAssignment.ActiveAssignmentList.Count; i++)
                {
                    if (houseAssignment.ActiveAssignmentList[i].IsSameAssignment(this))
                    {
                        if (invalidReason != null)
                        {
                            invalidReason.Append("This assignment is already active");
                        }
                        return VisibleValidity.InvalidShow;
                    }
                }
            }

            if (Assignee == null)
            {
                if (!Game.Domains.Get<AssignmentDom>().HasPossibleAssignees(House, (Character)null))
                {
                    if (invalidReason != null)
                    {
                        invalidReason.Append(House, " has no members that could be assigned to this task");
                    }
                    return VisibleValidity.InvalidShow;
                }
            }
            else
            {
                if (!Game.Domains.Get<AssignmentDom>().CanBeAssigned(Assignee))
                {
                    if (invalidReason != null)
                    {
                        invalidReason.Append(Assignee, " cannot be assigned to work on tasks");
                    }
                    return VisibleValidity.InvalidShow;
                }
            }
            if (House.GetHouseType() < Factory.MinimumHouseType)
            {
                if (invalidReason != null)
                {
                    invalidReason.Append(House, " is not high enough in rank");
                }
                return VisibleValidity.InvalidShow;
            }

            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Do pays this cost and Stop bases its refund on it, so an override changes both.
        /// </summary>
        public virtual Cost GetCost()
        {
            return AssignmentDom.BaseInitialCost + Factory.AdditionalStartCost;
        }

        public virtual string[] GetPlayerActionHierarchy()
        {
            return new string[] { };
        }

        public virtual string GetPlayerActionCategory(Entity context)
        {
            return string.Empty;
        }

        /// <summary>
        /// Defaults to the home system. When the target is home, MoveToTarget makes no move for an
        /// assignee who is already there.
        /// </summary>
        public virtual Entity GetTargetEntity()
        {
            return House.HomeSystem;
        }

        public virtual StarSystem GetTargetLocation()
        {
            return House.HomeSystem;
        }

        /// <summary>
        /// Checks without collecting a reason, by passing a null text.
        /// </summary>
        public virtual bool CanBeAssignee(Character character)
        {
            return CanBeAssignee(character, null) == VisibleValidity.Valid;
        }

        public virtual VisibleValidity CanBeAssignee(Character character, LazyText invalidReason)
        {
            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Supplies the values the parsed title and descriptions read. Overrides should keep these
        /// two keys.
        /// </summary>
        public virtual void Populate(Dictionary<string, object> textDictionary)
        {
            textDictionary["House"] = House;
            textDictionary["Assignee"] = Assignee;
        }

        public virtual void ExtendAssignDecisionUpdate(EventUpdate update)
        {
        }

        /// <summary>
        /// By default the effectiveness value is ignored and the plain description is used.
        /// </summary>
        public virtual void AppendEffectDescription(
            LazyText text, TextContext context, float atEffectiveness)
        {
            AppendEffectDescription(text, context);
        }

        public virtual void AppendEffectDescription(LazyText text, TextContext context)
        {
        }

        /// <summary>
        /// Adds a hover state only to the target system, and only for the current time (a null time
        /// counts as now). Finite tasks also show the estimated turns left at the current
        /// effectiveness.
        /// </summary>
        public virtual void AppendStatesOnTarget(
            Entity entity, WorldTime atTime, IList<IEntityState> stateList)
        {
            var system = entity as StarSystem;
            if (system != null && system == GetTargetLocation())
            {
                if (atTime == null || atTime.IsTheSameAs(Game.Galaxy.CurrentTime))
                {
                    var sb = LazyText.Get();
                    sb.Append(this);
                    sb.Append(Environment.NewLine + "Assigned: ", Assignee);
                    sb.Append(Environment.NewLine + Environment.NewLine);
                    if (!IsOngoing)
                    {
                        sb.Append("In ~").AppendNeutral(CalculateTurnsLeft()).Append(" turns: ");
                    }
                    AppendEffectDescription(sb, TextContext.Default, CalculateEffectiveness());
                    stateList.Add(new SimpleEntityState(
                        true, Icon, "Assignment", sb, Game.ViewManager.GetView<CharacterView>(Assignee), 3000));
                }
            }
        }

        /// <summary>
        /// Does nothing unless Active, so Do must set the state before calling it. Location events
        /// are only needed away from home. The council event is only needed for location-sensitive
        /// tasks. Stop removes all of these with UnsubscribeSafe.
        /// </summary>
        protected virtual void SubscribeToEvents()
        {
            if (State == AssignmentState.Active)
            {
                Log.Debug(
                    "Subscribing to Events for {" + this + "}, " +
                    "House=" + House + "(" + House.IsEnabled + "), " +
                    "Assignee=" + Assignee + "(" + Assignee.IsEnabled + "), " +
                    "Assignee.Location=" + Assignee.Location);
                House.Get<HouseTypeChangedEvent>().Subscribe(this);
                House.Get<CurrentHeadChangedEvent>().Subscribe(this);
                House.Get<HouseHomeSystemChangedEvent>().Subscribe(this);
                if (Assignee.Location != House.HomeSystem)
                {
                    Assignee.Location.Get<StarSystemDepopulatedEvent>().Subscribe(this);
                    Assignee.Location.Get<RulingHouseChangedEvent>().Subscribe(this);
                }
                Assignee.Get<CharacterDiedEvent>().Subscribe(this);
                Assignee.Get<CharacterHouseChangedEvent>().Subscribe(this);
                if (IsLocationSensitive)
                {
                    Assignee.Get<CouncilMemberChangedEvent>().Subscribe(this);
                }
                Assignee.Get<ArrestedEvent>().Subscribe(this);
            }
        }

        /// <summary>
        /// Called at the end of Do, after registration, subscription and any move to the target.
        /// </summary>
        protected virtual void DoSpecific()
        {
        }

        /// <summary>
        /// Called from Stop after the state is Inactive, the assignee is unregistered and any
        /// refund has been made.
        /// </summary>
        protected virtual void StopSpecific()
        {
        }

        /// <summary>
        /// Returning false makes PreTick stop the assignment instead of accumulating progress.
        /// </summary>
        protected virtual bool PreTickSpecific()
        {
            return true;
        }

        /// <summary>
        /// Runs before Stop(true), while the assignment is still Active and registered.
        /// </summary>
        protected virtual void CompleteSpecific()
        {
        }

        /// <summary>
        /// The modifier joins the sum that scales skill. The "multiplier" is added as a flat amount
        /// after the location multiplier. For example, a multiplier of 3 turns 10 into 13.
        /// </summary>
        protected virtual void CalculateEffectivenessSpecific(
            Character character, LazyText working, string tabulation, out float multiplier, out float modifier)
        {
            multiplier = 0;
            modifier = 0;
        }

        /// <summary>
        /// Moves the location subscriptions from the old system to the new one. The home system is
        /// never subscribed, matching SubscribeToEvents.
        /// </summary>
        protected virtual void OnChangeLocation(StarSystem prevLocation, StarSystem targetLocation)
        {
            if (prevLocation != null)
            {
                prevLocation.Get<StarSystemDepopulatedEvent>().Unsubscribe(this);
                prevLocation.Get<RulingHouseChangedEvent>().Unsubscribe(this);
            }
            if (targetLocation != House.HomeSystem)
            {
                targetLocation.Get<StarSystemDepopulatedEvent>().Subscribe(this);
                targetLocation.Get<RulingHouseChangedEvent>().Subscribe(this);
            }
        }

        #region Public methods

        /// <summary>
        /// The factory is persisted by name, so after loading it is looked up again. A missing
        /// factory is fatal. Event subscriptions are made again here; Subscribe skips those the
        /// loaded events kept.
        /// </summary>
        public void RelinkFactoryAfterLoad(Game game)
        {
            // A missing factory makes the load fail with an exception rather than leaving Factory
            // null.
            Factory = game.Domains.Get<AssignmentDom>().GetFactory(FactoryName);
            if (Factory == null)
            {
                throw new InvalidOperationException("Cannot find AssignmentFactory that matches this persisted Assignment");
            }
            // Restores the event subscriptions when the loaded state is Active.
            SubscribeToEvents();
        }

        /// <summary>
        /// Scores a candidate assignee and location through the subclass's utility model.
        /// </summary>
        public float GetUtility(Character assignee, AssigneeLocation assigneeLocation)
        {
            return Utility.GetUtility(assignee, assigneeLocation);
        }

        /// <summary>
        /// True only when the target is populated, its faction has a war state that is not at war
        /// with the house's faction, and the assignee is not on the council. An unpopulated or null
        /// target gives false.
        /// </summary>
        public bool CanMove(Character assignee)
        {
            var location = GetTargetLocation();
            if (location != null && location.IsPopulated())
            {
                var warState = location.Faction.Get<FactionWars>();
                if (warState != null && !warState.IsConsideredAtWarWith(House.GetFaction()))
                {
                    return !RolesDom.IsCouncilMember(assignee);
                }
            }
            return false;
        }

        /// <summary>
        /// Requires an assignee and the UnderConsideration state. The remaining steps must keep
        /// their order, as commented below.
        /// </summary>
        public void Do()
        {
            if (Assignee == null)
            {
                throw new InvalidOperationException("There is no assignee assigned to this assignment");
            }
            if (State != AssignmentState.UnderConsideration)
            {
                throw new InvalidOperationException("Can only do an assignment that is currently under consideration");
            }
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Starting assignment " + this + ", assignee = " + Assignee + ", loc = " + AssigneeLocation.ToString());
            }

            // The cost is charged to the current head before anything else is changed.
            GetCost().Pay(House.GetCurrentHead());
            EventUpdate update = null;
            // For the player's house, a hidden update groups everything Do triggers. It is closed
            // at the end of Do.
            if (House.IsPlayerHouse())
            {
                update = Game.Events.OpenUpdate(
                    "Assignment.StartAssignmentUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                update.ImageKey = Factory.UpdateImageKey;
                update.SetLocation(GetTargetLocation(), "StarSystem");
                update.AddRelatedCharacter(Assignee, MinimumImportance.Medium, "Assignee");
                update.AddShownAdditionalToCharacter(Game.PlayerCharacter, false);
                update.SetParameter("Assignment", this);
                update.IsHidden = true;
            }

            HouseAssignment houseAssignment = House.Get<HouseAssignment>();
            CharacterAssignment characterAssignment = Assignee.Get<CharacterAssignment>();

            // Stop any existing assignment
            if (characterAssignment.CurrentAssignment != null)
            {
                // Re-entering Do for the assignment already held by this character is refused
                // before anything is stopped.
                if (characterAssignment.CurrentAssignment == this)
                {
                    // Don't stop this assigment or setup it up if it was already stopped!
                    throw new InvalidOperationException("Assignment is already in progress");
                }
                characterAssignment.CurrentAssignment.Stop();
            }

            // Registration comes before the state change, and the state change before
            // SubscribeToEvents, because SubscribeToEvents only acts on Active assignments.
            characterAssignment.Assign(this);
            houseAssignment.TrackActiveAssignment(this);
            State = AssignmentState.Active;
            SubscribeToEvents();

            // Start the assignment
            if (AssigneeLocation == AssigneeLocation.Moving)
            {
                MoveToTarget();
            }
            DoSpecific();
            if (House.IsPlayerHouse())
            {
                Game.Events.CloseUpdate(update);
            }
        }

        /// <summary>
        /// Does nothing unless Active, so repeated calls and event handlers firing late are
        /// harmless. Complete passes isCompleted, which skips the stop update and the refund.
        /// </summary>
        public void Stop(bool isCompleted = false)
        {
            if (State == AssignmentState.Active)
            {
                EventUpdate update = null;
                if (!isCompleted && House.IsPlayerHouse())
                {
                    update = Game.Events.OpenUpdate(
                        "Assignment.StopAssignmentUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                    update.SetLocation(GetTargetLocation(), "StarSystem");
                    update.AddRelatedCharacter(Assignee, MinimumImportance.Medium, "Assignee");
                    update.AddShownAdditionalToCharacter(Game.PlayerCharacter, false);
                    update.SetParameter("Assignment", this);
                    update.IsHidden = true;
                }

                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Stopping assignment " + this + ", assignee = " + Assignee);
                }

                // UnsubscribeSafe is used because some of these were never subscribed, for example
                // location events at home or the council event for tasks that are not
                // location-sensitive.
                if (Assignee.Location != null)
                {
                    Assignee.Location.Get<StarSystemDepopulatedEvent>().UnsubscribeSafe(this);
                    Assignee.Location.Get<RulingHouseChangedEvent>().UnsubscribeSafe(this);
                }
                Assignee.Get<CharacterHouseChangedEvent>().UnsubscribeSafe(this);
                Assignee.Get<CharacterDiedEvent>().UnsubscribeSafe(this);
                Assignee.Get<ArrestedEvent>().UnsubscribeSafe(this);
                House.Get<HouseTypeChangedEvent>().UnsubscribeSafe(this);
                House.Get<CurrentHeadChangedEvent>().UnsubscribeSafe(this);
                House.Get<HouseHomeSystemChangedEvent>().UnsubscribeSafe(this);
                Assignee.Get<CouncilMemberChangedEvent>().UnsubscribeSafe(this);

                // Moving home happens while the assignee is still registered. MoveBackHome skips
                // assignees who are disabled, have left the house or are under arrest.
                if (AssigneeLocation == AssigneeLocation.Moving)
                {
                    MoveBackHome();
                }
                if (House != null)
                {
                    HouseAssignment houseAssignment = House.Get<HouseAssignment>();
                    if (houseAssignment != null)
                    {
                        houseAssignment.RemoveActiveAssignment(this);
                    }
                }
                if (Assignee != null)
                {
                    CharacterAssignment characterAssignment = Assignee.Get<CharacterAssignment>();
                    if (characterAssignment != null)
                    {
                        // Only release the assignment from the character if they are still assigned to it
                        // Otherwise we have probably already stopped this assignment so
                        // shouldn't release the assignment from the character in case
                        // they have taken on a new one
                        if (characterAssignment.CurrentAssignment == this)
                        {
                            characterAssignment.Assign(null);
                        }
                    }
                }

                // Marked Inactive before the refund and StopSpecific, so anything they trigger
                // cannot stop this assignment again.
                State = AssignmentState.Inactive;
                // Only finite tasks ended early get money back, at half rate. For example, a cost
                // with Money 100 yields a refund Cost built from 50.
                if (!IsOngoing && !isCompleted)
                {
                    Cost cost = GetCost();
                    if (cost.Money != 0)
                    {
                        Cost refund = new Cost(0, cost.Money * 0.5f);
                        refund.Refund(House.GetCurrentHead());
                    }
                }
                StopSpecific();
                // The player's instances are kept, while other houses' instances are disposed
                // here.
                if (House.IsPlayerHouse())
                {
                    if (!isCompleted)
                    {
                        Game.Events.CloseUpdate(update);
                    }
                }
                else
                {
                    Dispose();
                }
            }
        }

        /// <summary>
        /// The subclass applies its result first, then the shared Stop path runs without the
        /// refund.
        /// </summary>
        public void Complete()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Completed assignment " + this + ", assignee = " + Assignee);
            }

            CompleteSpecific();

            Stop(isCompleted: true);
        }

        /// <summary>
        /// Must only be called on Active assignments. Progress accrues for finite tasks, and for
        /// ongoing ones when the factory tracks it. With Duration 30 and an effectiveness of 12
        /// each tick, progress goes 12, 24, 36, and the task completes on the third tick.
        /// </summary>
        public void PreTick()
        {
            if (State != AssignmentState.Active)
            {
                throw new InvalidOperationException("Should not be pre-ticking a non-active assignment");
            }
            if (PreTickSpecific())
            {
                if (Factory.TrackSunkDurationCost || !Factory.IsOngoing)
                {
                    SunkDurationCost += CalculateEffectiveness();
                }
                if (!Factory.IsOngoing && IsDurationCostPaid)
                {
                    Complete();
                }
            }
            else
            {
                Stop();
            }
        }

        /// <summary>
        /// Can be set once per use. OnRelease clears it, which allows a pooled instance to take a
        /// new one.
        /// </summary>
        public void SetAssignee(Character assignee)
        {
            if (Assignee != null)
            {
                throw new InvalidOperationException("Cannot set the assignee multiple times");
            }
            Assignee = assignee;
        }

        /// <summary>
        /// During consideration the location can be chosen once and never as Undefined. While
        /// Active, a change actually moves the assignee and throws if that move is not allowed.
        /// After stopping, any call throws.
        /// </summary>
        public void SetAssigneeLocation(AssigneeLocation assigneeLocation)
        {
            if (State == AssignmentState.UnderConsideration)
            {
                if (assigneeLocation == AssigneeLocation.Undefined)
                {
                    throw new ArgumentException();
                }

                if (AssigneeLocation != AssigneeLocation.Undefined)
                {
                    throw new InvalidOperationException();
                }

                AssigneeLocation = assigneeLocation;
            }
            else if (State == AssignmentState.Active)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(
                        "Switching location of assignment " + this + ", assignee = " +
                        Assignee + ", newloc = " + assigneeLocation.ToString());
                }
                if (assigneeLocation == AssigneeLocation.Undefined)
                {
                    throw new ArgumentException();
                }
                if (AssigneeLocation != assigneeLocation)
                {
                    if (assigneeLocation == AssigneeLocation.Moving)
                    {
                        if (!CanMoveToTarget())
                        {
                            throw new InvalidOperationException();
                        }

                        AssigneeLocation = assigneeLocation;
                        MoveToTarget();
                    }
                    else
                    {
                        if (!CanMoveBackHome())
                        {
                            throw new InvalidOperationException();
                        }

                        AssigneeLocation = assigneeLocation;
                        MoveBackHome();
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("Cannot set assignee location after assignment has been stopped");
            }
        }

        /// <summary>
        /// Returns 0 without an assignee. An undefined location counts as at the location, as does
        /// an assignee already standing at the target.
        /// </summary>
        public float CalculateEffectiveness(LazyText working = null, string tabulation = "")
        {
            return Assignee != null ? CalculateEffectiveness(
                Assignee, 
                AssigneeLocation == AssigneeLocation.Undefined ||
                Assignee.Location == GetTargetLocation(), working, tabulation) : 0;
        }


        /// <summary>
        /// Takes skill as the base, then scales it by 1 plus the happiness, approval,
        /// not-at-location, subclass and flag terms and the difficulty bonus. It multiplies by the
        /// security factor, adds the subclass flat amount, and clamps to 1..100. For example, skill
        /// 20 with happiness +0.4 (+0.1), approval -0.2 (-0.1) and away from location (-0.5) gives
        /// 20 * 0.5 = 10. When working is given, each step's reasoning is appended to it.
        /// </summary>
        public float CalculateEffectiveness(Character character, bool isAtLocation, LazyText working = null, string tabulation = "")
        {
            float value = character.Get<CharacterRoles>().GetSkillLevel(Factory.RelatedSkill);
            if (working != null)
            {
                working.Append(tabulation + "Base: ").AppendNeutral(value).Append(" (", Factory.RelatedSkill.ToString(), " skill)");
            }

            float happinessPercent = character.Get<CharacterEmotion>().LastTickHappiness;
            happinessPercent *= happinessPercent > 0 ? EmotionPositiveMultiplier : EmotionNegativeMultiplier;
            if (working != null)
            {
                working.Append(Environment.NewLine + tabulation).AppendColorCodedSigned(
                    (float)Math.Round(100 * happinessPercent), 0, "%").Append(
                        " Happiness Last Turn (").AppendColorCoded((int)Math.Round(100 * character.Get<CharacterEmotion>().LastTickHappiness)).Append(")");
            }

            float approvalPercent = character.Get<CharacterRoles>().ApprovalToHeadLastTick;
            approvalPercent *= approvalPercent > 0 ? ApprovalPositiveMultiplier : ApprovalNegativeMultiplier;
            if (working != null)
            {
                working.Append(Environment.NewLine + tabulation).AppendColorCodedSigned(
                    (float)Math.Round(100 * approvalPercent), 0, "%").Append(
                        " Opinion Last Turn (").AppendColorCoded((int)Math.Round(100 * character.Get<CharacterRoles>().ApprovalToHeadLastTick)).Append(")");
            }

            // Applies only to covert tasks. The security score of the target's ruling house
            // replaces the neutral 1, and that house's flag effects are then added to it.
            float locationMultiplier = 1;
            if (Factory.IsOpposedByTargetLocationSecurity)
            {
                StarSystem targetLocation = GetTargetLocation();
                if (targetLocation != null && targetLocation.RulingHouse != null)
                {
                    var security = targetLocation.RulingHouse.Get<HouseAreaScores>();
                    if (security != null)
                    {
                        locationMultiplier = SecurityDom.CalculateEffectivenessMultiplierFromOpposedSecurity(security.GetRoleScore(HouseRole.Security));
                        if (working != null)
                        {
                            working.Append(Environment.NewLine + tabulation).AppendColorCodedSigned(
                                100 * (locationMultiplier - 1), 0, "%").Append(
                                    " ", targetLocation.RulingHouse, " Security Score (").AppendColorCoded(
                                        security.GetRoleScore(HouseRole.Security), 0).Append(")");
                        }
                    }

                    using (var opposedEffects = targetLocation.RulingHouse.Get<EntityFlags>().GetAllFlagEffects<EnemySecurityAssignmentEffectivenessModifierOnHouseFlagEffect>())
                    {
                        for (int i = 0; i < opposedEffects.Count; i++)
                        {
                            locationMultiplier += opposedEffects[i].CalculateMultiplier(working, tabulation);
                        }
                    }
                }
            }

            // Applies only to location-sensitive tasks when the character is not at the target.
            float locationModifier = 0;
            if (IsLocationSensitive && !isAtLocation)
            {
                locationModifier = LocationNotMovingModifier;
                if (working != null)
                {
                    working.Append(
                        Environment.NewLine + tabulation).AppendColorCodedSigned(
                        (float)Math.Round(100 * locationModifier), 0, "%").Append(" Not In Location");
                }
            }

            float assignmentMultiplier;
            float assignmentModifier;
            CalculateEffectivenessSpecific(character, working, tabulation, out assignmentMultiplier, out assignmentModifier);

            // Sums every multiplier flag effect on the assignment's own house as extra terms
            // inside the scaling sum.
            float effectivenessMultiplier = 0;
            using (var effects = House.Get<EntityFlags>().GetAllFlagEffects<IEffectivenessMultiplierFlagEffect>())
            {
                for (int i = 0; i < effects.Count; i++)
                {
                    effectivenessMultiplier += effects[i].CalculateMultiplier(this, character, isAtLocation, working, tabulation);
                }
            }

            float difficultyToAIMultiplier = 0;
            // Non-player houses on Hard get +0.2, which with skill 10 and no other terms gives 12
            // instead of 10.
            if (Game.Difficulty == Difficulty.Hard && !House.IsPlayerHouse())
            {
                difficultyToAIMultiplier = 0.2f;
                //apply automatic bonus to all Hard AIs
                if (working != null)
                {
                    working.Append(
                        Environment.NewLine + tabulation).AppendColorCodedSigned(
                        (int)(Math.Round(difficultyToAIMultiplier * 100)), "%").Append(" Hard Difficulty Bonus to Other Houses");
                }
            }

            // The combined effect of all the other multipliers and modifiers
            float effectiveness = value * (1 + happinessPercent + approvalPercent + locationModifier + assignmentModifier + effectivenessMultiplier + difficultyToAIMultiplier);
            // Security scales the whole result, including the skill and all the summed terms.
            effectiveness *= locationMultiplier;
            // Added after scaling, so it is not affected by skill or security.
            effectiveness += assignmentMultiplier;

            // We must be between 1 and 100
            if (effectiveness < 1)
            {
                effectiveness = 1;
                if (working != null)
                {
                    working.Append(Environment.NewLine + tabulation + "Minimum: <v>1</v>");
                }
            }
            else if (effectiveness > 100)
            {
                effectiveness = 100;
                if (working != null)
                {
                    working.Append(Environment.NewLine + tabulation + "Maximum: <pv>100</pv>");
                }
            }

            return effectiveness;
        }

        /// <summary>
        /// Only NotMoving counts as away from the target; Moving and Undefined both count as at the
        /// location.
        /// </summary>
        public float CalculateEffectiveness(Character character, AssigneeLocation assigneeLocation)
        {
            return CalculateEffectiveness(character, assigneeLocation != Simulation.TaskAssignment.AssigneeLocation.NotMoving);
        }

        public int CalculateTurnsLeft()
        {
            return CalculateTurnsLeft(CalculateEffectiveness());
        }

        /// <summary>
        /// Rounds the remaining progress divided by the rate up to whole turns. For example,
        /// Duration 30, sunk 12 and effectiveness 8 give ceil(18 / 8) = 3. The minimum
        /// effectiveness of 1 keeps the divisor non-zero for values from CalculateEffectiveness,
        /// and progress past Duration gives zero or fewer turns.
        /// </summary>
        public int CalculateTurnsLeft(float atEffectiveness)
        {
            return (int)Math.Ceiling((Duration - SunkDurationCost) / atEffectiveness);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// The assignee must be enabled, still in the house and not under arrest. Their faction
        /// must also have a war state that is not at war with the target's faction.
        /// </summary>
        protected bool CanMoveToTarget()
        {
            if (Assignee != null &&
                Assignee.IsEnabled &&
                Assignee.House == House &&
                !Assignee.Get<CharacterArrest>().IsUnderArrest)
            {
                var assigneeFaction = Assignee.GetFaction();
                var targetFaction = GetTargetLocation().GetFaction();
                var warState = assigneeFaction.Get<FactionWars>();
                return warState != null && !warState.IsConsideredAtWarWith(targetFaction);
            }
            return false;
        }

        /// <summary>
        /// Does nothing when the move is not allowed or the assignee is already at the target. A
        /// target equal to the assignee's home system is handled by MoveBackHome instead. Otherwise
        /// the assignee is hosted by the target's ruling house and the location subscriptions
        /// follow.
        /// </summary>
        protected void MoveToTarget()
        {
            if (CanMoveToTarget())
            {
                var prevLocation = Assignee.Location;
                var targetLocation = GetTargetLocation();
                if (prevLocation != targetLocation)
                {
                    if (targetLocation == Assignee.GetHomeSystem())
                    {
                        MoveBackHome();
                        return;
                    }

                    EventUpdate update = null;
                    if (House.IsPlayerHouse())
                    {
                        update = Game.Events.OpenUpdate(
                            "Assignment.MoveToTargetAssignmentUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                        update.SetLocation(GetTargetLocation(), "StarSystem");
                        update.AddRelatedCharacter(Assignee, MinimumImportance.Medium, "Assignee");
                        update.AddShownAdditionalToCharacter(Game.PlayerCharacter, false);
                        update.SetParameter("Assignment", this);
                        update.IsHidden = true;
                    }

                    CoreDom.EdgeChanges.ChangeHostingHouse(Assignee, targetLocation.RulingHouse);
                    OnChangeLocation(prevLocation, targetLocation);

                    if (House.IsPlayerHouse())
                    {
                        Game.Events.CloseUpdate(update);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same checks as CanMoveToTarget, without the war condition, so returning home is
        /// allowed even across a war.
        /// </summary>
        protected bool CanMoveBackHome()
        {
            return Assignee != null &&
                   Assignee.IsEnabled &&
                   Assignee.House == House &&
                   !Assignee.Get<CharacterArrest>().IsUnderArrest;
        }

        /// <summary>
        /// Returns the assignee to the house's home system with their own house as host, and moves
        /// the location subscriptions back. The hidden update for the player's house is tagged with
        /// the target location, not the home system.
        /// </summary>
        protected void MoveBackHome()
        {
            if (CanMoveBackHome())
            {
                var prevLocation = Assignee.Location;
                var targetLocation = House.HomeSystem;
                if (prevLocation != targetLocation)
                {
                    EventUpdate update = null;
                    if (House.IsPlayerHouse())
                    {
                        update = Game.Events.OpenUpdate(
                            "Assignment.MoveBackHomeAssignmentUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                        update.SetLocation(GetTargetLocation(), "StarSystem");
                        update.AddRelatedCharacter(Assignee, MinimumImportance.Medium, "Assignee");
                        update.AddShownAdditionalToCharacter(Game.PlayerCharacter, false);
                        update.SetParameter("Assignment", this);
                        update.IsHidden = true;
                    }

                    CoreDom.EdgeChanges.ChangeHostingHouse(Assignee, Assignee.House);
                    OnChangeLocation(prevLocation, targetLocation);
                    
                    if (House.IsPlayerHouse())
                    {
                        Game.Events.CloseUpdate(update);
                    }
                }
            }
        }

        #endregion
    }
}
