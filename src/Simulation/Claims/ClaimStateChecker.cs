/*
 * Builds the claim-related status entries (icon, short label, localized tooltip) shown for
 * characters, star systems and factions. Each Get overload is a lazy iterator that reads the
 * entity's claim component, maps the claim to one of three tiers (upstart, credible, rightful) and
 * yields a SimpleEntityState for each tier it finds. The upstart and credible tooltips also get
 * the years left to strengthen the claim. Every state is created as not important and with group
 * 3000. The icons are static images shared by all three overloads.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
    /// <summary>
    /// The After attribute declares an ordering dependency on CoreStateChecker. Each entity type
    /// gets its own Get override, and every override yields only claim states.
    /// </summary>
    [After(typeof(CoreStateChecker))]
    internal class ClaimStateChecker : EntityStateChecker
    {
        /// <summary>
        /// Each tier has one ruler icon and one leader icon, built once and shared. Upstart icons
        /// are red, credible ones are white, and rightful ones use ColorLibrary.RankLeader.
        /// </summary>
        private static IImage UpstartRulerIcon = new SimpleImageRef("stateupstartruler", ColorLibrary.Red);
        private static IImage CredibleRulerIcon = new SimpleImageRef("statecredibleruler", RGBColors.White);
        private static IImage RightfulRulerIcon = new SimpleImageRef("staterightfulruler", ColorLibrary.RankLeader);

        private static IImage UpstartLeaderIcon = new SimpleImageRef("stateupstartleader", ColorLibrary.Red);
        private static IImage CredibleLeaderIcon = new SimpleImageRef("statecredibleleader", RGBColors.White);
        private static IImage RightfulLeaderIcon = new SimpleImageRef("staterightfulleader", ColorLibrary.RankLeader);

        private Engine.Claims.ClaimsDom ClaimsDom;

        public ClaimStateChecker(Game game) : base(game)
        {
            ClaimsDom = Game.Domains.Get<Engine.Claims.ClaimsDom>();
        }

        /// <summary>
        /// Nothing runs until the result is enumerated. A character with no CharacterClaims
        /// component yields nothing at all, not even the claimant entry. Otherwise it can yield up
        /// to three states: a ruler tier, a leader tier and a claimant entry.
        /// </summary>
        protected override IEnumerable<IEntityState> Get(Character character, WorldTime atTime)
        {
            var characterClaims = character.Get<CharacterClaims>();
            if (characterClaims != null)
            {
                // The ruler tier is read from the character's ruling claim on their home system. A
                // null claim counts as upstart, Weak counts as credible, and any other strength
                // falls to rightful. For example, a Strong ruling claim takes the last branch, so
                // its tooltip gets no YearsLeft. The years value is still computed but goes unused
                // in that case.
                if (character.IsRuler())
                {
                    var hs = CharacterExtensions.GetHomeSystem(character);
                    var systemClaims = hs.Get<StarSystemClaims>();
                    var rulingClaim = characterClaims.GetRulingClaim(hs);
                    var yearsLeft = systemClaims.GetYearsToStrengthenRulingClaim();

                    if (rulingClaim == null)
                        yield return new SimpleEntityState(isImportant: false, image: UpstartRulerIcon, altText: "Upstart Ruler", tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.UpstartRuler.Tooltip", "Character", character, "YearsLeft", yearsLeft), group: 3000);
                    else if (rulingClaim.Strength == ClaimStrength.Weak)
                        yield return new SimpleEntityState(isImportant: false, image: CredibleRulerIcon, altText: "Credible Ruler", tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.CredibleRuler.Tooltip", "Character", character, "YearsLeft", yearsLeft), group: 3000);
                    else
                        yield return new SimpleEntityState(isImportant: false, image: RightfulRulerIcon, altText: "Rightful Ruler", tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.RightfulRuler.Tooltip", "Character", character), group: 3000);
                }
                // This check is separate from the ruler check, so a character who is both ruler
                // and leader yields two states. It runs the same three-way choice on the leading
                // claim for the character's faction, and takes the years from that faction's
                // FactionClaims.
                if (character.IsLeader())
                {
                    var faction = CharacterExtensions.GetFaction(character);
                    var leadingClaim = characterClaims.GetLeadingClaim(CharacterExtensions.GetFaction(character));
                    var yearsLeft = faction.Get<FactionClaims>().GetYearsToStrengthenLeadingClaim();

                    if (leadingClaim == null)
                        yield return new SimpleEntityState(isImportant: false, image: UpstartLeaderIcon, altText: "Upstart Leader", tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.UpstartLeader.Tooltip", "Character", character, "YearsLeft", yearsLeft), group: 3000);
                    else if (leadingClaim.Strength == ClaimStrength.Weak)
                        yield return new SimpleEntityState(isImportant: false, image: CredibleRulerIcon, altText: "Credible Leader", tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.CredibleLeader.Tooltip", "Character", character, "YearsLeft", yearsLeft), group: 3000);
                    else
                        yield return new SimpleEntityState(isImportant: false, image: RightfulLeaderIcon, altText: "Rightful Leader", tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.RightfulLeader.Tooltip", "Character", character), group: 3000);
                }
                // The claims collection itself is passed to the tooltip text. This state names its
                // image by the ID string "stateclaimant" instead of using a shared IImage.
                var claims = characterClaims.GetUnusedClaims();
                if (claims.Any())
                    yield return new SimpleEntityState(isImportant: false, imageID: "stateclaimant", altText: "Claimant", tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.Claimant.Tooltip", "Claims", claims), group: 3000);
            }
        }

        /// <summary>
        /// Uninhabited or uncolonized systems yield nothing. Here each tier is matched against
        /// None, Weak and Strong explicitly, so any other strength value yields no state for that
        /// check.
        /// </summary>
        protected override IEnumerable<IEntityState> Get(StarSystem starSystem, WorldTime atTime)
        {
            if (starSystem.IsColonized && starSystem.IsPopulated())
            {
                if (starSystem.GetLegalRuler() != null)
                {
                    // The claim strength comes from the legal ruler's CharacterClaims for this
                    // system. The years come from the system's own StarSystemClaims.
                    var claimStrength = starSystem.GetLegalRuler().Get<CharacterClaims>().GetRulingClaimStrength(starSystem);
                    var yearsToStrengthenOwningClaim = starSystem.Get<StarSystemClaims>().GetYearsToStrengthenRulingClaim();
                    if (claimStrength == ClaimStrength.None)
                        yield return new SimpleEntityState(false, UpstartRulerIcon, "Upstart Ruler", Game.ParsingManager.AppendParsedTextByKey("Claims.State.SystemWithUpstartRuler.Tooltip", "StarSystem", starSystem, "YearsLeft", yearsToStrengthenOwningClaim), null, 3000);
                    else if (claimStrength == ClaimStrength.Weak)
                        yield return new SimpleEntityState(false, CredibleRulerIcon, "Credible Ruler", Game.ParsingManager.AppendParsedTextByKey("Claims.State.SystemWithCredibleRuler.Tooltip", "StarSystem", starSystem, "YearsLeft", yearsToStrengthenOwningClaim), null, 3000);
                    else if (claimStrength == ClaimStrength.Strong)
                        yield return new SimpleEntityState(false, RightfulRulerIcon, "Rightful Ruler", Game.ParsingManager.AppendParsedTextByKey("Claims.State.SystemWithRightfulRuler.Tooltip", "StarSystem", starSystem), null, 3000);
                }
                // The faction's ownership check runs whether or not a legal ruler exists. It takes
                // the owning faction's claim strength on this system, with the years taken from
                // the system's owning-claim timer.
                var faction = starSystem.Faction;
                var falcionClaims = faction.Get<FactionClaims>();
                var strength = falcionClaims.GetOwningClaimStrength(starSystem);
                var yearsToStrengthenRulingClaim = starSystem.Get<StarSystemClaims>().GetYearsToStrengthenOwningClaim();
                if (strength == ClaimStrength.None)
                    yield return new SimpleEntityState(false, UpstartLeaderIcon, "Illegitimately Owned", Game.ParsingManager.AppendParsedTextByKey("Claims.State.SystemWithUpstartFaction.Tooltip", "StarSystem", starSystem, "YearsLeft", yearsToStrengthenRulingClaim), null, 3000);
                else if (strength == ClaimStrength.Weak)
                    yield return new SimpleEntityState(false, CredibleLeaderIcon, "Credibly Owned", Game.ParsingManager.AppendParsedTextByKey("Claims.State.SystemWithCredibleFaction.Tooltip", "StarSystem", starSystem, "YearsLeft", yearsToStrengthenRulingClaim), null, 3000);
                else if (strength == ClaimStrength.Strong)
                    yield return new SimpleEntityState(false, RightfulLeaderIcon, "Rightfully Owned", Game.ParsingManager.AppendParsedTextByKey("Claims.State.SystemWithRightfulFaction.Tooltip", "StarSystem", starSystem), null, 3000);
            }
        }

        /// <summary>
        /// Up to three independent states can be yielded: the leader's legitimacy, the
        /// vassal-master tier, and a "Has Claims" entry. A faction with no legal leader skips only
        /// the first.
        /// </summary>
        protected override IEnumerable<IEntityState> Get(Faction faction, WorldTime atTime)
        {
            var leader = faction.GetLegalLeader();
            if (leader != null)
            {
                var claimStrength = leader.Get<CharacterClaims>().GetLeadingClaimStrength(faction);
                var yearsToStrengthen = faction.Get<FactionClaims>().GetYearsToStrengthenLeadingClaim();
                if (claimStrength == ClaimStrength.None)
                    yield return new SimpleEntityState(false, UpstartRulerIcon, "Upstart Leader", Game.ParsingManager.AppendParsedTextByKey("Claims.State.FactionWithUpstartLeader.Tooltip", "Faction", faction, "YearsLeft", yearsToStrengthen), null, 3000);
                else if (claimStrength == ClaimStrength.Weak)
                    yield return new SimpleEntityState(false, CredibleRulerIcon, "Credible Leader", Game.ParsingManager.AppendParsedTextByKey("Claims.State.FactionWithCredibleLeader.Tooltip", "Faction", faction, "YearsLeft", yearsToStrengthen), null, 3000);
                else if (claimStrength == ClaimStrength.Strong)
                    yield return new SimpleEntityState(false, RightfulRulerIcon, "Rightful Leader", Game.ParsingManager.AppendParsedTextByKey("Claims.State.FactionWithRightfulLeader.Tooltip", "Faction", faction), null, 3000);
            }
            // The vassal faction's own FactionClaims is asked for the strength of its master's
            // claim over it. The years value comes from that same component.
            if (faction.IsVassalFaction())
            {
                var claimStrength = faction.Get<FactionClaims>().GetMasterAsVassalClaimStrength(faction.GetMasterFaction());
                var yearsLeft = faction.Get<FactionClaims>().GetYearsToStrengthenMasterClaim();
                if (claimStrength == ClaimStrength.None)
                    yield return new SimpleEntityState(false, UpstartLeaderIcon, "Upstart Master", Game.ParsingManager.AppendParsedTextByKey("Claims.State.FactionWithUpstartMaster.Tooltip", "Faction", faction, "YearsLeft", yearsLeft), null, 3000);
                else if (claimStrength == ClaimStrength.Weak)
                    yield return new SimpleEntityState(false, CredibleLeaderIcon, "Credible Master", Game.ParsingManager.AppendParsedTextByKey("Claims.State.FactionWithCredibleMaster.Tooltip", "Faction", faction, "YearsLeft", yearsLeft), null, 3000);
                else if (claimStrength == ClaimStrength.Strong)
                    yield return new SimpleEntityState(false, RightfulLeaderIcon, "Rightful Master", Game.ParsingManager.AppendParsedTextByKey("Claims.State.FactionWithRightfulMaster.Tooltip", "Faction", faction), null, 3000);
            }
            // This mirrors the character claimant entry, but uses the faction's unused claims and
            // a faction-specific tooltip key.
            var claims = faction.Get<FactionClaims>().GetUnusedClaims();
            if (claims.Any())
                yield return new SimpleEntityState(isImportant: false, imageID: "stateclaimant", altText: "Has Claims", tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.ClaimantFaction.Tooltip", "Claims", claims), group: 3000);
        }
    }
}
