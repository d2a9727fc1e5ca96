/*
 * Holds the rules for a house's administrative roles and council seats. Static tables map each
 * role to an icon and a labelled text element. Title and summary text comes from per-role entries
 * in EntityLibrary.RoleConfigSet. A character's own role lives on the Character, and each house's
 * seat holders are read and written through IHouseDataAccess. Setters publish change events after
 * each write, and the CanX checks gate which rulers may seat, remove or reassign members. Awake
 * must run before any other instance method, because it caches the other domains and builds the
 * factories those methods and callers rely on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Simulation.SocialRank.Components;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine
{
    using ExRoles = Simulation.Roles;

    /// <summary>Domain that is a repository for the functionality around the various administrative roles within 
    /// a house; their requirements and what they should do.</summary>
    [After(typeof(Simulation.Core.CoreDom))]
    [After(typeof(Simulation.Traits.TraitDom))]
    internal class RolesDom : Domain, ISuggestionGenerator
    {
        /// <summary>
        /// Public upper bound for role skill levels, exposed as a constant for other code.
        /// </summary>
        public const float MaxSkillLevel = 99f;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Filled once by the static constructor. Looking up a role that has no entry throws
        /// KeyNotFoundException, so any new HouseRole value needs an entry here.
        /// </summary>
        private static readonly Dictionary<ExRoles.HouseRole, SimpleImageRef> IconMap = new Dictionary<ExRoles.HouseRole, SimpleImageRef>();
        /// <summary>
        /// Each element reuses the SimpleImageRef already stored in IconMap for the same role,
        /// paired with the role's display label.
        /// </summary>
        private static readonly Dictionary<ExRoles.HouseRole, SimpleTextElement> TextElementMap = new Dictionary<ExRoles.HouseRole, SimpleTextElement>();
        private Simulation.Politics.PoliticsDom Politics;
        private DiplomacyDom Diplomacy;
        /// <summary>
        /// Registered explanation-line producers, kept in the order they were added. Awake adds the
        /// first two, and later AddHouseRoleLine calls append after them.
        /// </summary>
        private List<ExRoles.IHouseRoleExplanationLine> HouseRoleLineFactoryList = new List<ExRoles.IHouseRoleExplanationLine>();
        private HealthDom Health;
        private PersonalDom Personal;
        private Simulation.Core.CoreDom CoreDom;

        /// <summary>
        /// Seeds both tables for the five roles. Within each pair the icon is stored first because
        /// the text element reads it back from IconMap.
        /// </summary>
        static RolesDom()
        {
            IconMap[ExRoles.HouseRole.Administration] = new SimpleImageRef("stateclerk");
            TextElementMap[ExRoles.HouseRole.Administration] = new SimpleTextElement("Administration", IconMap[ExRoles.HouseRole.Administration], null, null);
            IconMap[ExRoles.HouseRole.Military] = new SimpleImageRef("statecaptain");
            TextElementMap[ExRoles.HouseRole.Military] = new SimpleTextElement("Military", IconMap[ExRoles.HouseRole.Military], null, null);
            IconMap[ExRoles.HouseRole.Diplomacy] = new SimpleImageRef("statediplomat");
            TextElementMap[ExRoles.HouseRole.Diplomacy] = new SimpleTextElement("Diplomacy", IconMap[ExRoles.HouseRole.Diplomacy], null, null);
            IconMap[ExRoles.HouseRole.Security] = new SimpleImageRef("stateconstable");
            TextElementMap[ExRoles.HouseRole.Security] = new SimpleTextElement("Security", IconMap[ExRoles.HouseRole.Security], null, null);
            IconMap[ExRoles.HouseRole.Technology] = new SimpleImageRef("statedoctor");
            TextElementMap[ExRoles.HouseRole.Technology] = new SimpleTextElement("Technology", IconMap[ExRoles.HouseRole.Technology], null, null);
        }

        /// <summary>
        /// Plain dictionary lookup with no fallback; it throws for an unmapped role.
        /// </summary>
        public static SimpleImageRef GetIcon(ExRoles.HouseRole role)
        {
            return IconMap[role];
        }

        public static SimpleTextElement GetIconAsTextElement(ExRoles.HouseRole role)
        {
            return TextElementMap[role];
        }

        /// <summary>
        /// Converts the name with MemoryHelper.StringToEnum and then uses the same table as the
        /// enum overload.
        /// </summary>
        public static SimpleTextElement GetIconAsTextElement(string role)
        {
            return TextElementMap[MemoryHelper.StringToEnum<ExRoles.HouseRole>(role)];
        }

        public OccupationEvents OccupationEvents { get; private set; }
        public ExRoles.Scripts.ConsortCouncilMemberRequest ConsortCouncilMemberRequest { get; private set; }
        public ExRoles.Morality.PromoteToCouncilMoralActFactory PromoteToCouncilMoralActFactory { get; private set; }
        public Simulation.Morality.MoralActFactory PromotedToCouncilFavour { get; private set; }
        public Simulation.Morality.MoralActFactory RefusedPromotionToCouncilCrime { get; private set; }
        public Simulation.Morality.MoralActFactory FiredFromCouncilCrime { get; private set; }
        public Simulation.Roles.CouncilMemberChangedEvent CouncilMemberChangedEvent { get; private set; }
        public ExRoles.Scripts.CouncilMemberManagement CouncilMemberManagement { get; private set; }
        /// <summary>
        /// Enumerates the producers in registration order.
        /// </summary>
        public IEnumerable<ExRoles.IHouseRoleExplanationLine> HouseRoleLineFactories
        {
            get { return this.HouseRoleLineFactoryList; }
        }
        public ExRoles.Negotiation.HouseScoresUtilityFactor HouseScoresUtilityFactor { get; private set; }
        public ExRoles.TrainAssignmentFactory TrainAssignmentFactory { get; private set; }

        /// <summary>
        /// Caches the domains this class calls later, so those domains must already be registered
        /// in Game.Domains. It then builds the moral-act factories, the events and the scripts. It
        /// registers the state checker, the "roleIcon" parser delegate and the train assignment
        /// factory, and finally adds the two Technology explanation lines.
        /// </summary>
        public override void Awake()
        {
            this.Diplomacy = this.Game.Domains.Get<DiplomacyDom>();
            this.Health = this.Game.Domains.Get<HealthDom>();
            this.Personal = this.Game.Domains.Get<PersonalDom>();
            this.Politics = this.Game.Domains.Get<Simulation.Politics.PoliticsDom>();
            this.CoreDom = this.Game.Domains.Get<Simulation.Core.CoreDom>();
            this.CouncilMemberManagement = new ExRoles.Scripts.CouncilMemberManagement(this.Game);
            this.PromoteToCouncilMoralActFactory = new ExRoles.Morality.PromoteToCouncilMoralActFactory(this.Game);
            // A favour built from two rules: one with a fixed value of 1, and a spouse rule with
            // -1 whose predicate tests whether the target is the actor's spouse. The lambda reads
            // this.Personal each time it is evaluated, not when it is built.
            this.PromotedToCouncilFavour = new Simulation.Morality.SimpleMoralActFactory(this.Game, "Roles.PromotedToCouncilFavour", Simulation.Morality.MoralActType.Favour,
                new Simulation.Morality.MoralRuleFactory(this.Game, "Roles.PromotedToCouncilFavourMoralRule", 1),
                new Simulation.Morality.MoralRuleFactory(this.Game, "Roles.PromoteSpouseMoralRule", (a, t, d) => this.Personal.GetSpouse(a) == t, -1));
            // A crime with a -1 argument that reuses the same spouse rule key and predicate as the
            // favour above.
            this.RefusedPromotionToCouncilCrime = new Simulation.Morality.SimpleMoralActFactory(this.Game, "Roles.RefusedPromotionToCouncilCrime", Simulation.Morality.MoralActType.Crime, -1,
                new Simulation.Morality.MoralRuleFactory(this.Game, "Roles.PromoteSpouseMoralRule", (a, t, d) => this.Personal.GetSpouse(a) == t, -1));
            // Value shared by both rules of FiredFromCouncilCrime. It gives -2 when the target's
            // social rank is Medium, High or Highest and -1 for any other rank; for example, a
            // High-rank target gives -2.
            Func<Character, Character, Dictionary<string, object>, int> socialRankRelGetter = (a, t, d) =>
                {
                    Rank r = t.Get<CharacterSocialRank>().Rank;
                    return (r == Rank.High || r == Rank.Highest || r == Rank.Medium) ? -2 : -1;
                };
            // Combines a loyalty-to-staff rule with a kinship rule, and both take their value from
            // socialRankRelGetter.
            this.FiredFromCouncilCrime = new Simulation.Morality.SimpleMoralActFactory(this.Game, "Roles.FiredFromCouncilCrime", Simulation.Morality.MoralActType.Crime,
                new Simulation.Morality.MoralRuleFactory(this.Game, "Roles.LoyaltyToStaffMoralRule", socialRankRelGetter),
                new Simulation.Kinship.KinshipMoralRuleFactory(this.Game, socialRankRelGetter, 1));
            this.OccupationEvents = new OccupationEvents(this.Game);
            this.ConsortCouncilMemberRequest = new ExRoles.Scripts.ConsortCouncilMemberRequest(this.Game);
            this.CouncilMemberChangedEvent = new Simulation.Roles.CouncilMemberChangedEvent();
            // Hands a RoleStateChecker to StateDom so role state takes part in that domain's
            // checks.
            this.Game.Domains.Get<StateDom>().AddChecker(new Simulation.Roles.RoleStateChecker(this.Game));
            // The cast gives the lambda a concrete delegate type and picks the HouseRole overload
            // of GetIconAsTextElement, not the string one.
            this.Game.ParsingManager.AddDelegate("roleIcon", (Func<ExRoles.HouseRole, SimpleTextElement>)(s => RolesDom.GetIconAsTextElement(s)));
            this.HouseScoresUtilityFactor = new ExRoles.Negotiation.HouseScoresUtilityFactor(this.Game);
            // Assigns the property and registers the same instance with AssignmentDom in one
            // expression, so both refer to one factory.
            this.Game.Domains.Get<AssignmentDom>().RegisterFactory(this.TrainAssignmentFactory = new ExRoles.TrainAssignmentFactory(this.Game));

            // Shown only for Technology; other roles get null. The multiplier becomes a signed
            // percentage with 0 decimals, so a multiplier of 1.25 reads "+25%", followed by a
            // label that names the house's current head.
            this.AddHouseRoleLine((house, role, skill) => role == ExRoles.HouseRole.Technology ? LazyText.Get().AppendColorCodedSigned((Roles.CharacterRoles.CalculateSkillIncreaseMultiplier(skill) - 1.0f) * 100f, 0, "%").Append(" Passive Skill Increase of ", house.GetCurrentHead()) : null);
            // Same percentage as the line above with a different label, so both lines always show
            // the same figure.
            this.AddHouseRoleLine((house, role, skill) => role == ExRoles.HouseRole.Technology ? LazyText.Get().AppendColorCodedSigned((Roles.CharacterRoles.CalculateSkillIncreaseMultiplier(skill) - 1.0f) * 100f, 0, "%").Append(" Skill Increase from Performing an Assignment or being Trained") : null);
        }

        /// <summary>
        /// For every enabled house and every role, compares the seat holder's own Role with the
        /// seat they occupy and records a failure on mismatch rather than throwing. Empty seats are
        /// skipped. A character that reports a role without holding its seat is not checked here.
        /// </summary>
        public override void IntegrityCheck(IntegrityReport integrityReport)
        {
            // The per-seat cross-check only runs at Good level or higher.
            if (integrityReport.IntegrityLevel >= IntegrityLevel.Good)
            {
                foreach (House h in this.Game.Galaxy.HouseList)
                    if (h.IsEnabled)
                    {
                        foreach (ExRoles.HouseRole role in Enum.GetValues(typeof(ExRoles.HouseRole)))
                        {
                            Character councilMember = this.GetCouncilMember(h, role);
                            if (councilMember != null)
                            {
                                if (councilMember.Role != role)
                                    integrityReport.AddFailure(h + " is tracking " + councilMember + " as it's council member for " + role + " which mismatches that character's self reported role");
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Iterator over suggestions for the player house. missingRoles is a deferred query, so
        /// Count, First and Any each re-run it against the current seats. With no empty seats
        /// nothing is yielded, one empty seat gives a sentence naming its area, and two or more
        /// give a list.
        /// </summary>
        public IEnumerable<IPlayerSuggestion> GetSuggestions()
        {
            var missingRoles = GetRoles().Where(r => this.GetCouncilMember(this.Game.PlayerHouse, r) == null);
            if (missingRoles.Count() == 1)
                yield return new SimplePlayerSuggestion(this.Game, "minions", SuggestionGenerator.IconWarning, 
                    LazyText.Get("You do not have a council member for " + GetRoleAreaName(missingRoles.First())),
                    new SuggestedInfo<RevisedMembersPanel>(Game.PlayerHouse));
            else if (missingRoles.Any())
                yield return new SimplePlayerSuggestion(this.Game, "minions", SuggestionGenerator.IconWarning, 
                    LazyText.Get(new ParamedScript(this.Game, "The following areas of your house do not have a council member;" + Environment.NewLine + "{listAsList(0)}", missingRoles)),
                    new SuggestedInfo<RevisedMembersPanel>(Game.PlayerHouse));
        }

        /// <summary>
        /// Appends an already built producer to the end of the list.
        /// </summary>
        public void AddHouseRoleLine(ExRoles.IHouseRoleExplanationLine lineFactory)
        {
            this.HouseRoleLineFactoryList.Add(lineFactory);
        }

        /// <summary>
        /// Wraps the delegate in SimpleHouseRoleExplanationLine. The delegate receives the house,
        /// role and skill and may return null, as the Awake lines do for non-Technology roles.
        /// </summary>
        public void AddHouseRoleLine(Func<House, ExRoles.HouseRole, float, object> lineFactory)
        {
            this.HouseRoleLineFactoryList.Add(new ExRoles.SimpleHouseRoleExplanationLine(lineFactory));
        }

        /// <summary>
        /// All HouseRole values as provided by ExtraCollections.GetEnumValues.
        /// </summary>
        public static IList<ExRoles.HouseRole> GetRoles()
        {
            return ExtraCollections.GetEnumValues<ExRoles.HouseRole>();
        }

        /// <summary>
        /// Indexes RoleConfigSet by the enum's integer value, so config entries must sit at the
        /// positions matching the enum values.
        /// </summary>
        public static string GetRoleAreaName(ExRoles.HouseRole role)
        {
            return EntityLibrary.RoleConfigSet[(int)role].AreaName;
        }

        /// <summary>
        /// Returns an empty string when the character has no role. A seated council member gets the
        /// leading title when their house is leading and the ruling title otherwise. A character
        /// with a role but no seat gets the plain role title.
        /// </summary>
        public string GetRoleTitle(Character character)
        {
            string result = string.Empty;
            ExRoles.HouseRole? role = this.GetRole(character);
            if (role != null)
            {
                if (this.IsCouncilMember(character))
                {
                    if (character.House.IsLeading())
                        result = EntityLibrary.RoleConfigSet[(int)role.Value].LeadingCouncilMemberTitle;
                    else
                        result = EntityLibrary.RoleConfigSet[(int)role.Value].RulingCouncilMemberTitle;
                }
                else
                    result = EntityLibrary.RoleConfigSet[(int)role.Value].Title;
            }
            return result;
        }

        /// <summary>
        /// Makes the same title choice as GetRoleTitle but appends it to the builder. It returns
        /// true only when a role existed and text was appended.
        /// </summary>
        public bool AppendRoleTitle(TextBuilder text, Character character)
        {
            ExRoles.HouseRole? role = this.GetRole(character);
            if (role != null)
            {
                if (this.IsCouncilMember(character))
                {
                    if (character.House.IsLeading())
                        text.Append(EntityLibrary.RoleConfigSet[(int)role.Value].LeadingCouncilMemberTitle);
                    else
                        text.Append(EntityLibrary.RoleConfigSet[(int)role.Value].RulingCouncilMemberTitle);
                }
                else
                    text.Append(EntityLibrary.RoleConfigSet[(int)role.Value].Title);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Historical form of GetRoleTitle. The role, the house, the seat and whether that house
        /// was leading are all taken as of atTime, with CoreDom.Traversal answering the leading
        /// question.
        /// </summary>
        public string GetRoleTitleAtTime(Character character, WorldTime atTime)
        {
            string result = string.Empty;
            ExRoles.HouseRole? role = character.GetRoleAtTime(atTime);
            if (role != null)
            {
                if (this.WasCouncilMember(character, atTime))
                {
                    if (this.CoreDom.Traversal.WasLeadingHouse(character.GetHouseAtTime(atTime), atTime))
                        result = EntityLibrary.RoleConfigSet[(int)role.Value].LeadingCouncilMemberTitle;
                    else
                        result = EntityLibrary.RoleConfigSet[(int)role.Value].RulingCouncilMemberTitle;
                }
                else
                    result = EntityLibrary.RoleConfigSet[(int)role.Value].Title;
            }
            return result;
        }

        /// <summary>
        /// Same choice as GetRoleTitleAtTime, using context.AtTime and appending instead of
        /// returning. It returns false when the character had no role then.
        /// </summary>
        public bool AppendRoleTitleAtTime(TextBuilder text, TextContext context, Character character)
        {
            ExRoles.HouseRole? role = character.GetRoleAtTime(context.AtTime);
            if (role != null)
            {
                if (this.WasCouncilMember(character, context.AtTime))
                {
                    if (this.CoreDom.Traversal.WasLeadingHouse(character.GetHouseAtTime(context.AtTime), context.AtTime))
                        text.Append(EntityLibrary.RoleConfigSet[(int)role.Value].LeadingCouncilMemberTitle);
                    else
                        text.Append(EntityLibrary.RoleConfigSet[(int)role.Value].RulingCouncilMemberTitle);
                }
                else
                    text.Append(EntityLibrary.RoleConfigSet[(int)role.Value].Title);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Empty string when there is no role; otherwise the council description for a seated
        /// member and the role description for everyone else.
        /// </summary>
        public string GetRoleSummary(Character character)
        {
            string result = string.Empty;
            ExRoles.HouseRole? role = this.GetRole(character);
            if (role != null)
            {
                if (this.IsCouncilMember(character))
                    result = EntityLibrary.RoleConfigSet[(int)role.Value].CouncilMemberDescription;
                else
                    result = EntityLibrary.RoleConfigSet[(int)role.Value].RoleDescription;
            }
            return result;
        }

        /// <summary>
        /// Null means the character holds no role.
        /// </summary>
        public ExRoles.HouseRole? GetRole(Character character)
        {
            return character.Role;
        }

        /// <summary>
        /// Reads the previous role before writing so the event args carry both values. Events are
        /// published on every call, including when the new role equals the old one, and
        /// blamedCharacter is passed through unchanged.
        /// </summary>
        internal void SetRole(Character character, Character blamedCharacter, ExRoles.HouseRole? role)
        {
            ExRoles.HouseRole? prevRole = this.GetRole(character);
            character.SetRole(role);
            if (Log.IsDebugEnabled)
                Log.Debug(character.ToString() + "'s role is now " + (role == null ? "NULL" : role.ToString()) + " (previously " + (prevRole == null ? "NULL" : prevRole.ToString()) + ")");
            { ExRoles.CharacterRoleChangedEventArgs a = new ExRoles.CharacterRoleChangedEventArgs(character, blamedCharacter, prevRole, role);
            // The same args object goes to the character's event first and then to its house's
            // event.
            character.Get<Simulation.Roles.CharacterRoleChangedEvent>().Publish(a);
            character.House.Get<Simulation.Roles.CharacterRoleChangedEvent>().Publish(a); }
        }

        /// <summary>
        /// True only for VisibleValidity.Valid.
        /// </summary>
        internal bool CanBeInARole(Character character)
        {
            return this.CanBeInARole(character, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// The checks run in order so the null test comes before any member call. Null, dead,
        /// house-head and non-adult characters each return InvalidHide.
        /// </summary>
        internal VisibleValidity CanBeInARole(Character character, LazyText invalidReason)
        {
            if (character == null)
                return VisibleValidity.InvalidHide;
            if (!character.IsAlive())
                return VisibleValidity.InvalidHide;
            if (character.IsHead())
                return VisibleValidity.InvalidHide;
            if (!this.Personal.IsAdult(character))
                return VisibleValidity.InvalidHide;
            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Reads the outgoing holder before the write so the event reports both. One args object is
        /// then published to the house, the previous holder, the new holder and finally the
        /// domain-wide event. A null character is tolerated, and then no per-character event fires
        /// for the new holder.
        /// </summary>
        internal void SetCouncilMember(House house, Character character, ExRoles.HouseRole role)
        {
            Character prevCharacter = this.GetCouncilMember(house, role);
            ((IHouseDataAccess)house).SetCouncilMember(character, role);
            { ExRoles.CouncilMemberChangedEventArgs a = new ExRoles.CouncilMemberChangedEventArgs(house, prevCharacter, character, role);
            house.Get<Simulation.Roles.CouncilMemberChangedEvent>().Publish(a);
            // A previous holder that is no longer enabled gets no event.
            if (prevCharacter != null && prevCharacter.IsEnabled)
                prevCharacter.Get<Simulation.Roles.CouncilMemberChangedEvent>().Publish(a);
            if (character != null)
                character.Get<Simulation.Roles.CouncilMemberChangedEvent>().Publish(a);
            // Domain-wide subscribers hear last, after the house and both characters.
            this.CouncilMemberChangedEvent.Publish(a); }
        }

        /// <summary>
        /// Reads the seat through the explicit IHouseDataAccess interface; callers in this class
        /// treat null as an empty seat.
        /// </summary>
        public Character GetCouncilMember(House house, ExRoles.HouseRole role)
        {
            return ((IHouseDataAccess)house).GetCouncilMember(role);
        }

        /// <summary>
        /// Seat holders collected in enum order into a new list, with empty seats left out.
        /// </summary>
        public IEnumerable<Character> GetCouncilMembers(House house)
        {
            List<Character> result = new List<Character>();
            foreach (ExRoles.HouseRole role in Enum.GetValues(typeof(ExRoles.HouseRole)))
            {
                Character character = this.GetCouncilMember(house, role);
                if (character != null)
                    result.Add(character);
            }
            return result;
        }

        /// <summary>
        /// Holding a role is not enough. The character's house must have this same character in the
        /// seat for that role, so a character with a role but no seat returns false.
        /// </summary>
        public bool IsCouncilMember(Character character)
        {
            if (character == null)
                return false;
            ExRoles.HouseRole? role = this.GetRole(character);
            if (role != null)
            {
                House house = character.House;
                if (house != null)
                    return (this.GetCouncilMember(house, role.Value) == character);
            }
            return false;
        }

        /// <summary>
        /// Same test as IsCouncilMember, with the role, the house and the seat all evaluated as of
        /// atTime.
        /// </summary>
        public bool WasCouncilMember(Character character, WorldTime atTime)
        {
            ExRoles.HouseRole? role = character.GetRoleAtTime(atTime);
            if (role != null)
            {
                House house = character.GetHouseAtTime(atTime);
                if (house != null)
                    return (house.GetCouncilMemberAtTime(role.Value, atTime) == character);
            }
            return false;
        }

        /// <summary>
        /// Null to a role is true, a role to any different value (including null) is true, and null
        /// to null or an unchanged role is false.
        /// </summary>
        bool IsValidRoleChange(ExRoles.HouseRole? prevRole, ExRoles.HouseRole? nextRole)
        {
            if (prevRole == null && nextRole != null)
                return true;
            else if (prevRole != null)
                return (nextRole != prevRole);
            return false;
        }

        /// <summary>
        /// Linear scan of MemberList that skips null members, members without CharacterRoles and,
        /// when onlyReturnAvailable is set, arrested members. It returns null when no member
        /// qualifies.
        /// </summary>
        internal Character GetBestMemberInSkill(House house, ExRoles.HouseRole role, bool onlyReturnAvailable)
        {
            Character character = null;
            float skillLevel = float.MinValue;
            for (int i = 0; i < house.MemberList.Count; i++)
            {
                var member = house.MemberList[i];
                if (member != null && (!onlyReturnAvailable || !member.IsUnderArrest()))
                {
                    Roles.CharacterRoles roles = member.Get<Roles.CharacterRoles>();
                    if (roles != null)
                    {
                        float rating = roles.GetSkillLevel(role);
                        // The comparison is strict, so on equal ratings the member earlier in
                        // MemberList is kept.
                        if (rating > skillLevel)
                        {
                            character = member;
                            skillLevel = rating;
                        }
                    }
                }
            }
            return character;
        }

        /// <summary>
        /// Starts from Administration at float.MinValue. The first role rated above that wins, and
        /// later equal ratings do not replace it. If no rating beats float.MinValue, Administration
        /// is returned.
        /// </summary>
        internal ExRoles.HouseRole GetBestRoleForSkillset(Character character)
        {
            ExRoles.HouseRole role = ExRoles.HouseRole.Administration;
            float skillLevel = float.MinValue;
            foreach (ExRoles.HouseRole r in RolesDom.GetRoles())
            {
                float rating = character.Get<Roles.CharacterRoles>().GetSkillLevel(r);
                if (rating > skillLevel)
                {
                    skillLevel = rating;
                    role = r;
                }
            }
            return role;
        }

        /// <summary>
        /// Same search as GetBestRoleForSkillset with the same tie rule, but it fetches
        /// CharacterRoles once and also returns the winning rating.
        /// </summary>
        internal void GetBestSkillset(Character character, out ExRoles.HouseRole bestRole, out float bestSkillLevel)
        {
            bestRole = ExRoles.HouseRole.Administration;
            bestSkillLevel = float.MinValue;
            Roles.CharacterRoles roles = character.Get<Roles.CharacterRoles>();
            foreach (ExRoles.HouseRole r in RolesDom.GetRoles())
            {
                float rating = roles.GetSkillLevel(r);
                if (rating > bestSkillLevel)
                {
                    bestSkillLevel = rating;
                    bestRole = r;
                }
            }
        }

        /// <summary>
        /// When memberList is null, takes a PooledList from the pool with 512 as the argument. A
        /// list supplied by the caller is appended to without clearing. Only living members are
        /// scanned, and members without a role never match because the nullable comparison is
        /// false.
        /// </summary>
        public IList<Character> AppendHouseMembersInRole(House house, ExRoles.HouseRole role, IList<Character> memberList = null)
        {
            if (memberList == null)
                memberList = PooledList<Character>.Get(512);
            foreach (Character member in house.LivingMemberList)
            {
                ExRoles.HouseRole? roleOfCharacter = this.GetRole(member);
                if (roleOfCharacter == role)
                    memberList.Add(member);
            }
            return memberList;
        }

        /// <summary>
        /// Always passes null, so the result is a list taken fresh from the pool and owned by the
        /// caller.
        /// </summary>
        public PooledList<Character> GetHouseMembersInRole(House house, ExRoles.HouseRole role)
        {
            return this.AppendHouseMembersInRole(house, role, null) as PooledList<Character>;
        }

        /// <summary>
        /// True only for VisibleValidity.Valid.
        /// </summary>
        internal bool CanRemoveFromCouncil(Character actor, Character character)
        {
            return this.CanRemoveFromCouncil(actor, character, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// The actor must be a current ruler of the same house as the target, and the target must
        /// be alive and seated on the council. Every failing case returns InvalidHide.
        /// </summary>
        internal VisibleValidity CanRemoveFromCouncil(Character actor, Character character, LazyText invalidReason)
        {
            if (actor == null || character == null)
                return VisibleValidity.InvalidHide;
            if (!actor.IsCurrent() || !actor.IsRuler())
                return VisibleValidity.InvalidHide;
            if (!character.IsAlive())
                return VisibleValidity.InvalidHide;
            if (actor.House != character.House)
                return VisibleValidity.InvalidHide;
            if (!this.IsCouncilMember(character))
                return VisibleValidity.InvalidHide;
            return VisibleValidity.Valid;
        }

        /// <summary>
        /// True only for VisibleValidity.Valid.
        /// </summary>
        internal bool CanChangeRole(Character actor, Character houseMember)
        {
            return this.CanChangeRole(actor, houseMember, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// Rejects changing one's own role, actors that are not a current ruler, and targets
        /// already seated on the council, whose changes go through CanChangeCouncilMemberRole
        /// instead. The rest is left to CanBeInARole.
        /// </summary>
        internal VisibleValidity CanChangeRole(Character actor, Character houseMember, LazyText invalidReason)
        {
            if (actor == null || houseMember == null || actor == houseMember)
                return VisibleValidity.InvalidHide;
            if (!actor.IsCurrent() || !actor.IsRuler())
                return VisibleValidity.InvalidHide;
            if (this.IsCouncilMember(houseMember))
                return VisibleValidity.InvalidHide;
            // The bool form tests first, and the validity overload is then called again so its
            // exact result is returned.
            if (!this.CanBeInARole(houseMember))
                return this.CanBeInARole(houseMember, invalidReason);
            return VisibleValidity.Valid;
        }

        /// <summary>
        /// True only for VisibleValidity.Valid.
        /// </summary>
        internal bool CanChangeCouncilMemberRole(Character actor, Character councilMember)
        {
            return this.CanChangeCouncilMemberRole(actor, councilMember, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// The actor must be a current ruler of the same house as the target, not the target
        /// themselves, and the target must hold a council seat.
        /// </summary>
        internal VisibleValidity CanChangeCouncilMemberRole(Character actor, Character councilMember, LazyText invalidReason)
        {
            if (actor == null || councilMember == null || actor == councilMember)
                return VisibleValidity.InvalidHide;
            if (!actor.IsCurrent() || !actor.IsRuler())
                return VisibleValidity.InvalidHide;
            if (actor.House != councilMember.House)
                return VisibleValidity.InvalidHide;
            if (!this.IsCouncilMember(councilMember))
                return VisibleValidity.InvalidHide;
            return VisibleValidity.Valid;
        }
    }
}
