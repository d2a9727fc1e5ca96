/*
 * Holds the rules for ambassadors between houses and carries out sending, return and recall. Awake
 * caches sibling domains and registers this system's approval opinion, events, integrity checker,
 * suggestion generator, visibility rule, importance rule and assignment factory. Each eligibility
 * check returns a VisibleValidity that separates hidden failures from shown ones, which can carry
 * optional reason text. Sending and returning keep both houses' HouseDiplomacy records paired, add
 * or remove the AmbassadorVisibility component, change the hosting house and recalculate the
 * sending house's contact and approval.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Evaluator.Importance.Rules;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy.Scripts;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Traits;

namespace Telmetra.StarDynasties.Engine.DiplomacySys
{
    [After(typeof (CoreDom))]
    [After(typeof (TraitDom))]
    internal class DiplomacyDom : Domain
    {
        /// <summary>
        /// Set only in Awake, so these are null before it runs.
        /// </summary>
        public DiplomacySuggestionGenerator SuggestionGenerator { get; private set; }
        public SendAmbassadorEvent SendAmbassadorEvent { get; private set; }
        public ExpelAmbassadorEvent ExpelAmbassadorEvent { get; private set; }
        public SwapAmbassadorEvent SwapAmbassador { get; private set; }
        public ImproveRelationsAssignmentFactory ImproveRelationsFactory { get; private set; }


        /// <summary>
        /// Sibling domains cached in Awake; Roles, Wars, Relationships, Emotion and CoreDom are
        /// used by the methods below.
        /// </summary>
        private RelationshipsDom Relationships;
        private RolesDom Roles;
        private EmotionDom Emotion;
        private PersonalDom Personal;
        private WarDom Wars;
        private PoliticsDom Politics;
        private CoreDom CoreDom;

        public override void Awake()
        {
            Relationships = Game.Domains.Get<RelationshipsDom>();
            Roles = Game.Domains.Get<RolesDom>();
            Emotion = Game.Domains.Get<EmotionDom>();
            Personal = Game.Domains.Get<PersonalDom>();
            Wars = Game.Domains.Get<WarDom>();

            Politics = Game.Domains.Get<PoliticsDom>();
            CoreDom = Game.Domains.Get<CoreDom>();

            // The approval manager is handed to Relationships as a static opinion and is not kept
            // by this domain.
            DiplomacyApprovalManager appMan = new DiplomacyApprovalManager(Game);
            Relationships.AddStaticOpinion(appMan,true);

            SendAmbassadorEvent = new SendAmbassadorEvent(Game);
            ExpelAmbassadorEvent = new ExpelAmbassadorEvent(Game);
            SwapAmbassador = new SwapAmbassadorEvent(Game);
            
            Game.IntegrityChecker.AddIntegrityChecker(new DiplomacyIntegrityChecker(Game));
            SuggestionGenerator = new DiplomacySuggestionGenerator(Game);
            Game.Domains.Get<VisibilityDom>().AddRule(new HeadsOnHeadsThatSentOrReceivedAmbassadorsVisibilityRule(Game));
            Game.Events.ImportanceCalculator.AddSubRule<DifferentHouseBaseRule>(new DiplomatImportanceRule(Game));

            // The assignment both stores the factory in the property and passes it to the
            // assignment domain.
            Game.Domains.Get<AssignmentDom>().RegisterFactory(ImproveRelationsFactory = new ImproveRelationsAssignmentFactory(Game));
        }

        /// <summary>
        /// A character is eligible only if alive, adult, not ill, not a head, not already an
        /// ambassador and not the house's Diplomacy council member. The object casts force a
        /// reference comparison, so no overloaded equality operator applies.
        /// </summary>
        internal bool CanBeAmbassador(Character character)
        {
            return character.IsAlive()
                && character.IsAdult()
                && !character.IsHead()
                && !character.IsIll()
                && !character.IsAmbassador()
                && (object)Roles.GetCouncilMember(character.House, HouseRole.Diplomacy) != (object)character;
        }

        /// <summary>
        /// Returns null when the ambassador has no house; otherwise the sending house's
        /// HouseDiplomacy record names the house it was sent to.
        /// </summary>
        internal House GetSentToHouse(Character ambassador)
        {
            House sendingHouse = ambassador.House;
            if(sendingHouse == null)
                return null;
            return sendingHouse.Get<HouseDiplomacy>().GetSentHouse(ambassador);
        }

        internal House GetInstalledHouse(Character ambassador)
        {
            House sendingHouse = ambassador.House;
            if (sendingHouse == null)
                return null;
            return sendingHouse.Get<HouseDiplomacy>().GetHouseAmbassadorSentTo(ambassador);
        }

        /// <summary>
        /// A null list is created for the caller. An existing list is appended to without being
        /// cleared, so two calls with the same list repeat entries. Only Diplomacy role members are
        /// considered, and each is filtered through CanBeAmbassador.
        /// </summary>
        public void GetPotentialAmbassadors(House house, ref List<Character> potentialAmbassadorList)
        {
            if (potentialAmbassadorList == null)
                potentialAmbassadorList = new List<Character>();
            // The pooled list is disposed when the block ends, so no reference to it may outlive
            // the block.
            using (PooledList<Character> roleMemberList = Roles.GetHouseMembersInRole(house, HouseRole.Diplomacy))
            {
                for (int i = 0; i < roleMemberList.Count; i++)
                {
                    if (CanBeAmbassador(roleMemberList[i]))
                        potentialAmbassadorList.Add(roleMemberList[i]);
                }
            }
        }

        /// <summary>
        /// Makes no eligibility checks, since CanSendAmbassador holds those rules. The ambassador
        /// keeps its own house, and only its hosting house becomes the target.
        /// </summary>
        internal void SendAmbassador(Character ambassador, House targetHouse)
        {
            House oldHouse = ambassador.House;
            Character sendingHead = oldHouse.GetCurrentHead();

            // Both houses record the pairing before the component is added, so GetSentToHouse
            // already finds the target when AmbassadorVisibility uses it.
            oldHouse.Get<HouseDiplomacy>().TrackSentAmbassador(targetHouse, ambassador);
            targetHouse.Get<HouseDiplomacy>().TrackInstalledAmbassador(oldHouse, ambassador);

            ambassador.Add<AmbassadorVisibility>();
            CoreDom.EdgeChanges.ChangeHostingHouse(ambassador, targetHouse);

            // Contact and approval are recalculated for the sending house in both directions after
            // the move.
            Relationships.RecalculateContactAndApproval(oldHouse);
            Relationships.RecalculateReverseContactAndApproval(oldHouse);
        }

        /// <summary>
        /// Reverses SendAmbassador inside one event update. The ambassador's house is the sending
        /// house, and its record names the house being left. A blamed character, when given, joins
        /// the update and is made solely responsible for an emotion given to the hosting head.
        /// </summary>
        internal void AmbassadorReturned(Character ambassador, Character hostingHeadBlamedCharacter = null)
        {
            House newHouse = ambassador.House;
            Character sendingHead = newHouse.GetCurrentHead();
            House oldHouse = newHouse.Get<HouseDiplomacy>().GetHouseAmbassadorSentTo(ambassador);
            Character hostingHead = oldHouse.GetCurrentHead();
            // The update stays open while the records, the component and the hosting house change,
            // and is closed only after the recalculation.
            EventUpdate eventUpdate = Game.Events.OpenUpdate("DiplomacySys.ReturnedAmbassadorUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            eventUpdate.SetLocation(newHouse.HomeSystem);
            eventUpdate.AddRelatedCharacter(ambassador, MinimumImportance.High, "Ambassador");
            eventUpdate.AddRelatedCharacter(hostingHead, MinimumImportance.PlayerOnly, "TargetRuler");
            eventUpdate.AddRelatedCharacter(sendingHead, MinimumImportance.PlayerOnly, "SendingHead");
            eventUpdate.SetParameter("TargetSystem", ambassador.Location);
            if(hostingHeadBlamedCharacter != null)
                eventUpdate.AddRelatedCharacter(hostingHeadBlamedCharacter, MinimumImportance.PlayerOnly);

            // Null replaces the ambassador in both houses' records, mirroring the two tracking
            // calls in SendAmbassador.
            newHouse.Get<HouseDiplomacy>().TrackSentAmbassador(oldHouse, null);
            oldHouse.Get<HouseDiplomacy>().TrackInstalledAmbassador(newHouse, null);

            ambassador.Remove<AmbassadorVisibility>();

            if (hostingHeadBlamedCharacter != null)
                Emotion.AddEventEmotion(eventUpdate, "DiplomacySys.AmbassadorRecalledEmotion", hostingHead, ResponsibleParty.Solely(hostingHeadBlamedCharacter, 1f), 1f);
            // The hosting house goes back to the ambassador's own house, and then that house's
            // contact and approval are recalculated both ways.
            CoreDom.EdgeChanges.ChangeHostingHouse(ambassador, newHouse);

            Relationships.RecalculateContactAndApproval(newHouse);
            Relationships.RecalculateReverseContactAndApproval(newHouse);

            Game.Events.CloseUpdate(eventUpdate);
        }

        /// <summary>
        /// Returns without effect when the house records no destination. Otherwise it opens its own
        /// update and calls AmbassadorReturned with the sending head as the blamed character, so
        /// the hosting head's emotion names the sending head.
        /// </summary>
        internal void RecallAmbassador(Character ambassador)
        {
            House newHouse = ambassador.House;
            Character sendingHead = newHouse.GetCurrentHead();
            House oldHouse = newHouse.Get<HouseDiplomacy>().GetHouseAmbassadorSentTo(ambassador);
            if (oldHouse == null)
                return;
            Character hostingHead = oldHouse.GetCurrentHead();
            EventUpdate eventUpdate = Game.Events.OpenUpdate("DiplomacySys.RecalledAmbassadorUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            eventUpdate.SetLocation(newHouse.HomeSystem);
            eventUpdate.AddRelatedCharacter(ambassador, MinimumImportance.Lowest, "Ambassador");
            eventUpdate.AddRelatedCharacter(hostingHead, MinimumImportance.High, "TargetRuler");
            eventUpdate.AddRelatedCharacter(sendingHead, MinimumImportance.High, "SendingHead");
            eventUpdate.ImportanceAlgorithm = UpdateImportanceAlgo.Minimum;

            // Set just before AmbassadorReturned opens its nested update, so that the Replace edge
            // applies to that child update.
            Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
            AmbassadorReturned(ambassador, sendingHead);

            Game.Events.CloseUpdate(eventUpdate);
        }

        /// <summary>
        /// The bool overloads pass a null reason and accept only Valid.
        /// </summary>
        internal bool CanRecallAmbassador(Character actor, House installedHouse)
        {
            return CanRecallAmbassador(actor, installedHouse, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// Recall needs a current ruler of another house whose house has an ambassador at
        /// installedHouse; every failure is hidden and no reason is written.
        /// </summary>
        internal VisibleValidity CanRecallAmbassador(Character actor, House installedHouse, LazyText invalidReason)
        {
            if (actor == null || installedHouse == null || actor.House == installedHouse)
                return VisibleValidity.InvalidHide;
            if (!actor.IsCurrent() || !actor.IsRuler())
                return VisibleValidity.InvalidHide;
            if (!actor.House.Get<HouseDiplomacy>().HasSentAmbassadorTo(installedHouse))
                return VisibleValidity.InvalidHide;
            return VisibleValidity.Valid;
        }

        internal bool CanExpelAmbassador(Character actor, House sendingHouse)
        {
            return CanExpelAmbassador(actor, sendingHouse, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// Mirror of the recall check: the actor rules the host, and sendingHouse must have an
        /// ambassador at the actor's house.
        /// </summary>
        internal VisibleValidity CanExpelAmbassador(Character actor, House sendingHouse, LazyText invalidReason)
        {
            if (actor == null || sendingHouse == null || actor.House == sendingHouse)
                return VisibleValidity.InvalidHide;
            if (!actor.IsCurrent() || !actor.IsRuler())
                return VisibleValidity.InvalidHide;
            if (!sendingHouse.Get<HouseDiplomacy>().HasSentAmbassadorTo(actor.House))
                return VisibleValidity.InvalidHide;
            return VisibleValidity.Valid;
        }

        internal bool CanSendAmbassador(House sendingHouse, House targetHouse)
        {
            return CanSendAmbassador(sendingHouse, targetHouse, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// Checks run in order and the first failure decides the result. Nulls, a single house or a
        /// non-ruling sender are hidden, while a non-ruling target, an existing ambassador or war
        /// between the factions are shown with a reason. For example, a ruling sender that already
        /// has an ambassador at a target it is also at war with returns the "already installed"
        /// reason.
        /// </summary>
        internal VisibleValidity CanSendAmbassador(House sendingHouse, House targetHouse, LazyText invalidReason)
        {
            if (sendingHouse == null || targetHouse == null || sendingHouse == targetHouse)
                return VisibleValidity.InvalidHide;
            if (!sendingHouse.IsRuling())
                return VisibleValidity.InvalidHide;
            if (!targetHouse.IsRuling())
            {
                if(invalidReason != null) invalidReason.Append("Ambassadors can only be sent to ruling houses");
                return VisibleValidity.InvalidShow;
            }
            if (sendingHouse.Get<HouseDiplomacy>().HasSentAmbassadorTo(targetHouse))
            {
                if (invalidReason != null) invalidReason.Append(sendingHouse," already has an ambassador installed at ",targetHouse);
                return VisibleValidity.InvalidShow;
            }
            if (Wars.AreAtWar(sendingHouse.GetFaction(), targetHouse.GetFaction()))
            {
                if (invalidReason != null) invalidReason.Append(sendingHouse.GetFaction()," and ",targetHouse.GetFaction()," are at war");
                return VisibleValidity.InvalidShow;
            }
            return VisibleValidity.Valid;
        }

        internal bool CanSendAmbassador(Character actor, House targetHouse)
        {
            return CanSendAmbassador(actor, targetHouse, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// Adds actor-level rules before the house-level ones: the actor must be a current ruler
        /// outside targetHouse, be aware of its current head, and belong to a house with a living
        /// member who passes CanBeAmbassador.
        /// </summary>
        internal VisibleValidity CanSendAmbassador(Character actor, House targetHouse, LazyText invalidReason)
        {
            if (actor == null || targetHouse == null || actor.House == targetHouse)
                return VisibleValidity.InvalidHide;
            if (!actor.IsCurrent() || !actor.IsRuler())
                return VisibleValidity.InvalidHide;
            if (!actor.IsAwareOf(targetHouse.GetCurrentHead()))
            {
                if (invalidReason != null) invalidReason.Append(actor," does not know who currently heads ",targetHouse);
                return VisibleValidity.InvalidShow;
            }
            
            // Looks at all living members, not only the Diplomacy role members that
            // GetPotentialAmbassadors considers.
            if (!actor.House.LivingMemberList.Any(m => CanBeAmbassador(m) && !m.IsAmbassador()))
            {
                if (invalidReason != null) invalidReason.Append(actor.House," has no one available who could be sent as an ambassador to ",targetHouse);
                return VisibleValidity.InvalidShow;
            }
            // The house check first runs without a reason and runs again with invalidReason only
            // when it fails, so reason text is written only for a result that is not Valid.
            if (!CanSendAmbassador(actor.House, targetHouse))
                return CanSendAmbassador(actor.House, targetHouse, invalidReason);
            return VisibleValidity.Valid;
        }
    }
}
