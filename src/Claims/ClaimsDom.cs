namespace Telmetra.StarDynasties.Engine.Claims
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using log4net;

    using Telmetra.StarDynasties.Engine.DomainComponentModel;
    using Telmetra.StarDynasties.Engine.MurderSys;
    using Telmetra.StarDynasties.Engine.ProximitySys;
    using Telmetra.StarDynasties.Engine.SecuritySys;
    using Telmetra.StarDynasties.Engine.Simulation.Claims;
    using Telmetra.StarDynasties.Engine.Simulation.Claims.AI;
    using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
    using Telmetra.StarDynasties.Engine.Simulation.Claims.Investigation;
    using Telmetra.StarDynasties.Engine.Simulation.Claims.Negotiation;
    using Telmetra.StarDynasties.Engine.Simulation.Claims.Scripts;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
    using Telmetra.StarDynasties.Engine.Simulation.Morality;
    using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
    using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
    using Telmetra.StarDynasties.Engine.Simulation.States;
    using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
    using Telmetra.StarDynasties.Engine.Suggestions;
    using Telmetra.StarDynasties.Engine.Text;
    using Telmetra.StarDynasties.Engine.Text.Parsing;
    using Telmetra.StarDynasties.Engine.Utility;

    /// <summary>
    ///     Domain that implements and supports Claims.
    /// </summary>
    [After(typeof(InitialisationDom))]
    [After(typeof(ProximityDom))]
    internal class ClaimsDom : Domain, ISuggestionGenerator
    {
        #region Constants

        /// <summary>
        ///     The size of the claims buffer for expected pressed claims in a command.
        /// </summary>
        private const int CharacterClaimBufferSize = 32;

        /// <summary>
        ///     The key to parse an expected pressed claims in a command.
        /// </summary>
        public const string ParserPressedClaimsExpectedKey = "PressedClaims";

        #endregion

        #region Static Fields

        /// <summary>
        ///     Used for logging.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ClaimsDom));

        #endregion

        #region Fields

        /// <summary>
        ///     Holds the claim pressers.
        /// </summary>
        private readonly List<IClaimPressingActionFactory> _ClaimPressingFactoryList = new List<IClaimPressingActionFactory>();

        /// <summary>
        ///     List of claims that can be pressed as an explicit claim.
        /// </summary>
        private readonly List<Claim> ClaimList = new List<Claim>();

        /// <summary>
        ///     List of worthwile wars.
        /// </summary>
        private readonly List<War> WarList = new List<War>();

        /// <summary>
        ///     The Core Domain
        /// </summary>
        private CoreDom CoreDom;

        /// <summary>
        ///     The Morality Domain.
        /// </summary>
        private MoralityDom MoralityDom;

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the CharacterClaimChangedEvent.
        /// </summary>
        public CharacterClaimChangedEvent CharacterClaimChangedEvent { get; private set; }

        /// <summary>
        ///     Gets the claim pressing helper.
        /// </summary>
        public ClaimPressing Pressing { get; private set; }

        /// <summary>
        ///     Gets the implicit command for pressing claims for things like being at wa..
        /// </summary>
        public PressClaimDemand PressClaimDemand { get; private set; }

        /// <summary>
        ///     Gets the offer to champion scripts.
        /// </summary>
        public OfferToChampion OfferToChampion { get; private set; }

        /// <summary>
        ///     Gets the utility factory for change owning claims.
        /// </summary>
        public ChangeOwningClaimUtilityFactor ChangeOwningClaimUtilityFactor { get; private set; }

        /// <summary>
        ///     Gets the utility factor for leading claims.
        /// </summary>
        public LeadingClaimsUtilityFactor LeadingClaimsUtilityFactor { get; private set; }

        /// <summary>
        ///     Gets the utility factor for master claims.
        /// </summary>
        public MasterClaimsUtilityFactor MasterClaimsUtilityFactor { get; private set; }

        /// <summary>
        ///     Gets the collection of claim pressing factories.
        /// </summary>
        public IList<IClaimPressingActionFactory> ClaimPressingFactoryList { get; private set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Is called when the program has initialised.
        /// </summary>
        public override void Awake()
        {
            // Exposed as a read-only view over the private list, so callers see factories added
            // later through AddClaimPressingFactory but cannot add or remove any themselves.
            this.ClaimPressingFactoryList = this._ClaimPressingFactoryList.AsReadOnly();
            // Fetched once here and kept for the suggestion pass, which uses its Traversal to skip
            // claims held by the player's own direct or indirect vassals.
            this.CoreDom = this.Game.Domains.Get<CoreDom>();
            // Kept so that ParseClaimMoralOutcome can join the claim text with the moral outcome
            // text.
            this.MoralityDom = this.Game.Domains.Get<MoralityDom>();

            // These helpers take the game at construction; PressClaimDemand must exist before
            // GetSuggestions runs, because the war check calls CanAcceptWarDemand on it.
            this.Pressing = new ClaimPressing(this.Game);
            this.PressClaimDemand = new PressClaimDemand(this.Game);
            this.OfferToChampion = new OfferToChampion(this.Game);
            this.CharacterClaimChangedEvent = new CharacterClaimChangedEvent();

            // Lets the murder system treat a rival claimant as a reason to eliminate someone;
            // AreClaimCompetitors is the public test for that rivalry.
            this.Game.Domains.Get<MurderDom>().AddEliminationMotive(new EliminateClaimCompetitorMotive(this.Game));
            // The "claim" token yields the pressed claims stored under
            // ParserPressedClaimsExpectedKey, or an empty string when none were stored.
            this.Game.ParsingManager.AddDelegate("claim", this.ParseClaim);

            this.Game.ParsingManager.AddDelegate("claimMoralOutcome", this.ParseClaimMoralOutcome);

            this.Game.Domains.Get<StateDom>().AddChecker(new ClaimStateChecker(this.Game));

            this.Game.Domains.Get<AssignmentDom>()
                .RegisterFactory(new CreateOwningClaimAssignmentFactory(this.Game));

            // Each element answers one investigation question about claims, covering characters
            // and factions as claimants and systems and factions as targets.
            this.Game.Domains.Get<SecurityDom>()
                .AddInvestigationElement(new ClaimedSystemsOfCharacterInvestigationElement(this.Game));

            this.Game.Domains.Get<SecurityDom>()
                .AddInvestigationElement(new ClaimedFactionsOfCharacterInvestigationElement(this.Game));

            this.Game.Domains.Get<SecurityDom>()
                .AddInvestigationElement(new ClaimantsToOwnSystemInvestigationElement(this.Game));

            this.Game.Domains.Get<SecurityDom>()
                .AddInvestigationElement(new ClaimantsToRuleSystemInvestigationElement(this.Game));

            this.Game.Domains.Get<SecurityDom>()
                .AddInvestigationElement(new ClaimedSystemsOfFactionInvestigationElement(this.Game));

            this.Game.Domains.Get<SecurityDom>()
                .AddInvestigationElement(new ClaimedFactionsOfFactionInvestigationElement(this.Game));

            this.Game.Domains.Get<SecurityDom>()
                .AddInvestigationElement(new ClaimantsToBeMasterOfFactionInvestigationElement(this.Game));

            this.Game.Domains.Get<SecurityDom>()
                .AddInvestigationElement(new ClaimantsToLeadFactionInvestigationElement(this.Game));

            // The delegate is bound to this instance, so it must stay alive for as long as the
            // parsing manager holds it.
            var extensions = new ClaimsParserExtensions(this.Game);
            this.Game.ParsingManager.AddDelegate("claimSentenceEnding", extensions.claimSentenceEnding);

            this.ChangeOwningClaimUtilityFactor = new ChangeOwningClaimUtilityFactor(this.Game);
            this.LeadingClaimsUtilityFactor = new LeadingClaimsUtilityFactor(this.Game);
            this.MasterClaimsUtilityFactor = new MasterClaimsUtilityFactor(this.Game);
        }

        /// <summary>
        ///     Is called when the game is newly generated,
        /// </summary>
        public override void NewGameGenerated()
        {
            // Sets the starting claims only for a newly generated game.
            InitialClaimsSetter.Set(this.Game);
        }

        /// <inheritdoc />
        IEnumerable<IPlayerSuggestion> ISuggestionGenerator.GetSuggestions()
        {
            // With the player house disabled, no suggestions are produced at all.
            if (this.Game.PlayerHouse.IsEnabled)
            {
                // WarList is a shared field reused on every call; the finally block empties it
                // even when the caller stops enumerating early, so the next call starts fresh.
                try
                {
                    var wars = CharacterExtensions.GetFaction(this.Game.PlayerCharacter)
                        .Get<FactionWars>()
                        .ExplicitWars;
                    foreach (var war in wars)
                    {
                        // A war counts only when the player defends, the attacker champions a
                        // claim, and the demand can be accepted, meaning that pressing the claim
                        // would end the war.
                        if (war.DefendingFaction.IsPlayerFaction()
                                && war.ChampionedClaim != null
                                && this.PressClaimDemand.CanAcceptWarDemand(this.Game.PlayerCharacter, war.AttackingFaction))
                        {
                            this.WarList.Add(war);
                        }
                    }

                    // With exactly one war, the text names the attacker and the claim and points
                    // at that faction; with several, only the attackers are listed as bullets.
                    if (this.WarList.Count == 1)
                    {
                        var text = LazyText.Get(
                            "You can end the war with ",
                            this.WarList[0].AttackingFaction,
                            " by pressing ");
                        this.WarList[0].ChampionedClaim.AppendToSentenceEnding(text, TextContext.Default);

                        // Star: Press Claims for peace
                        yield return new SimplePlayerSuggestion(
                            this.Game,
                            "treasure-map",
                            SuggestionGenerator.IconWarning,
                            text,
                            new SuggestedInfo(this.WarList[0].AttackingFaction));
                    }
                    else if (this.WarList.Count > 1)
                    {
                        yield return new SimplePlayerSuggestion(
                            this.Game,
                            "treasure-map",
                            SuggestionGenerator.IconWarning,
                            LazyText.Get(
                                "You can end the wars with the following factions by pressing the claims they are championing;"
                                + this.WarList.Select(w => w.AttackingFaction)
                                    .ToBulletedList()));
                    }
                }
                finally
                {
                    this.WarList.Clear();
                }

                // ClaimList is likewise shared and cleared in finally; if an exception or early
                // disposal stopped the first block, this block never runs.
                try
                {
                    var playerClaims = this.Game.PlayerCharacter.Get<CharacterClaims>();
                    if (playerClaims != null)
                    {
                        foreach (var claim in playerClaims.GetClaimsWhereController())
                        {
                            // Claims the player controls but that someone else exercises, outside
                            // the player's own vassal tree; pressing those would take something
                            // the player does not already hold.
                            if (claim.CurrentExerciser != null
                                    && claim.CurrentExerciser != this.Game.PlayerCharacter
                                    && !this.CoreDom.Traversal.IsDirectOrIndirectMaster(this.Game.PlayerCharacter, claim.CurrentExerciser))
                            {
                                this.ClaimList.Add(claim);
                            }
                        }
                    }

                    // This loop may add a claim the first loop already added, because no duplicate
                    // check is made.
                    foreach (var claim in this.Pressing.GetChampionableClaims(this.Game.PlayerCharacter))
                    {
                        // Unlike the first loop, there is no null check on CurrentExerciser here;
                        // the decision rests on IsDirectOrIndirectMaster for whatever value it
                        // holds.
                        if (claim is OwningClaim
                                && claim.CurrentExerciser != this.Game.PlayerCharacter
                                && !this.CoreDom.Traversal.IsDirectOrIndirectMaster(this.Game.PlayerCharacter, claim.CurrentExerciser))
                        {
                            this.ClaimList.Add(claim);
                        }
                        else if (claim is LeadingClaim leadingClaim
                                && CharacterExtensions.GetFaction(this.Game.PlayerCharacter).IsSovereign()
                                && !leadingClaim.ClaimedFaction.Get<FactionClaims>().OwningClaims.Any(
                                    owningClaim => owningClaim.ClaimedSystem.Faction == CharacterExtensions.GetFaction(this.Game.PlayerCharacter)
                                        || (StarSystemExtensions.GetCurrentLeader(owningClaim.ClaimedSystem) != null
                                            && this.CoreDom.Traversal.IsMaster(
                                                this.Game.PlayerCharacter,
                                                StarSystemExtensions.GetCurrentLeader(owningClaim.ClaimedSystem)))))
                        {
                            this.ClaimList.Add(claim);
                        }
                    }

                    var suggestionText = LazyText.Get("You can expand your empire by pressing or championing the following claim(s); ");

                    // Each claim goes on its own " - " line after the heading; the text is built
                    // before the count is checked, and is dropped when the list is empty.
                    for (var i = 0; i < this.ClaimList.Count; i++)
                    {
                        suggestionText.Append(Environment.NewLine + " - ");
                        this.ClaimList[i].AppendToSentenceEnding(suggestionText, TextContext.Default);
                    }

                    // A single claim with a known exerciser gets a target link; otherwise the list
                    // is shown with no link, and an empty list gives no suggestion.
                    if (this.ClaimList.Count == 1 && this.ClaimList[0].CurrentExerciser != null)
                    {
                        yield return new SimplePlayerSuggestion(
                            this.Game,
                            "treasure-map",
                            SuggestionGenerator.IconInfo,
                            suggestionText,
                            new SuggestedInfo(this.ClaimList[0].CurrentExerciser));
                    }
                    else if (this.ClaimList.Count >= 1)
                    {
                        yield return new SimplePlayerSuggestion(
                            this.Game,
                            "treasure-map",
                            SuggestionGenerator.IconInfo,
                            suggestionText);
                    }
                }
                finally
                {
                    this.ClaimList.Clear();
                }
            }
        }

        /// <summary>
        ///     Adds a factory to the domain.
        /// </summary>
        /// <param name="factory">The factory to be added.</param>
        public void AddClaimPressingFactory(IClaimPressingActionFactory factory)
        {
            // Factories are never removed, and a factory added twice appears twice.
            this._ClaimPressingFactoryList.Add(factory);
        }

        /// <summary>
        ///     Check to see if the characters are claim competitors.
        /// </summary>
        /// <param name="character">The character to check the competitor of.</param>
        /// <param name="targetCharacter">The character to check to see if it is a competitor.</param>
        /// <returns>Returns true if the character is a competitor of the target person, otherwise false.</returns>
        public bool AreClaimCompetitors(Character character, Character targetCharacter)
        {
            // A character with no claims component can never be a competitor.
            var claims = character.Get<CharacterClaims>();
            if (claims == null)
            {
                return false;
            }

            var targetClaims = targetCharacter.Get<CharacterClaims>();
            if (targetClaims == null)
            {
                return false;
            }

            // Each claim is compared pairwise. For example, 3 claims against 4 gives up to 12
            // IsCompetingClaim calls, stopping at the first match.
            foreach (var claim in claims.AllClaimList)
            {
                foreach (var targetClaim in targetClaims.AllClaimList)
                {
                    if (claim.IsCompetingClaim(targetClaim))
                    {
                        return true;
                    }
                }
            }

            // A claimant who does not rule competes with the ruler if it has any ruling claim,
            // above None, on the ruler's home system. For leaders it needs any leading claim on
            // the ruler's faction.
            if (character.IsRuler())
            {
                if (!targetCharacter.IsRuler() && targetClaims.GetRulingClaimStrength(character.GetHomeSystem())
                            > ClaimStrength.None)
                {
                    return true;
                }

                if (character.IsLeader() && !targetCharacter.IsLeader() && targetClaims.GetLeadingClaimStrength(
                                character.GetFaction()) > ClaimStrength.None)
                {
                    return true;
                }
            }

            // This is the same check as above with the roles swapped, so the result does not
            // depend on the order of the arguments.
            if (targetCharacter.IsRuler())
            {
                if (!character.IsRuler() && claims.GetRulingClaimStrength(targetCharacter.GetHomeSystem())
                            > ClaimStrength.None)
                {
                    return true;
                }

                if (targetCharacter.IsLeader() && !character.IsLeader() && claims.GetLeadingClaimStrength(
                                targetCharacter.GetFaction()) > ClaimStrength.None)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Parses just the claim from the parsing expected value.
        /// </summary>
        /// <param name="parsingContext">The parsing context containing the claim expected to have been pressed.</param>
        /// <returns>The claim of the participating party pressing expecting to press.</returns>
        private object ParseClaim(ParsingContext parsingContext)
        {
            // Finds just the pressed claims event update parameter;
            // This could still be empty string if there is no claims.
            object pressedClaims = null;
            // A context with no dictionary, or one without the key, yields an empty string rather
            // than null.
            if (parsingContext.ParameterDictionary != null)
            {
                parsingContext.ParameterDictionary.TryGetValue(ParserPressedClaimsExpectedKey, out pressedClaims);
            }

            if (pressedClaims == null)
            {
                return string.Empty;
            }

            return pressedClaims;
        }

        /// <summary>
        ///     Parses the claim followed by the moral outcome for this party.
        /// </summary>
        /// <param name="context">The parsing context containing the claim expected to have been pressed.</param>
        /// <returns>The claim of the participating party pressing expecting to press, followed by the their moral outcome.</returns>
        private object ParseClaimMoralOutcome(ParsingContext context)
        {
            var optionalClaimText = this.ParseClaim(context);
            var optionalMoralText = this.MoralityDom.ParseMoralOutcome(context);

            // The "as string" casts give null for non-string results such as a ClaimSuffix or lazy
            // text; such results are never equal to the empty string, so they are treated as
            // present.
            var optionalClaimTextString = optionalClaimText as string;
            var optionalMoralTextString = optionalMoralText as string;

            // An empty part is dropped, so no stray separator appears; when both parts are empty,
            // the moral text is returned as is.
            if (optionalClaimTextString == string.Empty)
            {
                return optionalMoralText;
            }

            if (optionalMoralTextString == string.Empty)
            {
                return optionalClaimText;
            }

            return context.GetLazyText().Append(optionalClaimText, optionalMoralText);
        }

        /// <summary>
        ///     Tracks the pressing of claims that have gone through.
        /// </summary>
        /// <param name="update">The event update associated with this pressing.</param>
        /// <param name="claim">The claim that will be tracked.</param>
        public void TrackPressedClaim(EventUpdate update, Claim claim)
        {
            // Each call stores a single claim under the key and overwrites any claim set earlier
            // on the same update.
            update.SetParameter(
                ParserPressedClaimsExpectedKey,
                new ClaimSuffix(claim.Yield()));
        }

        /// <summary>
        ///     Gets the claims of the character and, if the character is a leader, the claims of their faction.
        /// </summary>
        /// <param name="character">The character whose claims are gathered.</param>
        /// <returns>The claims controlled by the character.</returns>
        private IEnumerable<Claim> GetControlledClaims(Character character)
        {
            var characterClaims = character.Get<CharacterClaims>();
            if (characterClaims != null)
            {
                foreach (var claim in characterClaims.AllClaimList)
                {
                    yield return claim;
                }
            }

            // A leader also yields the whole faction's claims, so a claim listed both personally
            // and by the faction appears twice.
            if (character.IsLeader())
            {
                foreach (var claim in CharacterExtensions.GetFaction(character)
                    .Get<FactionClaims>().AllClaims)
                {
                    yield return claim;
                }
            }
        }
        #endregion
    }
}
