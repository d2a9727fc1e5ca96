/*
 * Moves a faction out of its current league and into the league of another master faction, along
 * three routes: an offer the faction's leader sends to a destination leader, a request sent to a
 * vassal faction's leader, and pressing or championing a MasterClaim through the claims system.
 * Offers and requests each open an event update that closes as a decision with an accept choice
 * and a refuse choice. Accepting routes into ChangeAllegiance, which does the move and then
 * triggers moral acts, emotions and status events. The two weight lists are built once in the
 * constructor and shared by every decision this object creates. The refused-request path reads
 * back from the first entry of RequestDecisionWeightList.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Politics.Morality;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
  /// <summary>
  /// Registers itself with ClaimsDom in its constructor, so the claims system can call the explicit
  /// interface members below once the object exists.
  /// </summary>
  internal class ChangeFactionAllegiance : IClaimPressingActionFactory
  {
    /// <summary>
    /// Supplies the moral acts charged to the leader whose faction leaves, judged against the
    /// source league's legal archon and the faction being joined.
    /// </summary>
    public readonly ChangedFactionAllegianceCrime ChangedAllegianceCrime;
    /// <summary>
    /// Supplies the moral acts charged to the destination leader who takes the faction in. Its
    /// GetMoralActs takes an extra flag for a leader rebellion, which only ChangeAllegiance passes
    /// through.
    /// </summary>
    public readonly ChangedFactionAllegianceAcceptedCrime ChangedAllegianceAcceptedCrime;
    private readonly Game Game;
    private readonly VisibilityDom Visibility;
    private readonly MoralityDom MoralityDom;
    private readonly PoliticsDom PoliticsDom;
    private readonly EmotionDom Emotion;
    private readonly CoreDom CoreDom;
    private readonly ClaimsDom ClaimsDom;
    private readonly SocialStatusDom SocialStatusDom;
    /// <summary>
    /// Entries appear in the same order as the accept and refuse choices that ChangeAllegianceOffer
    /// adds: a scaled product of factors, then a constant 1. Its nodes read the references
    /// "OldArchon" and "Leader", so those names must match the RefList built in
    /// ChangeAllegianceOffer.
    /// </summary>
    private readonly List<ICalculationNode> ChangeAllegianceOfferWeightList;
    /// <summary>
    /// Entries follow the order of the accept and refuse choices in ChangeAllegianceRequest. Its
    /// nodes read "OldArchon" and "NewArchon", matching that method's RefList. Index 0 must stay a
    /// DecisionFactorSum, because ChangeAllegianceRequestRefused casts it.
    /// </summary>
    private readonly List<ICalculationNode> RequestDecisionWeightList;
    string IClaimPressingActionFactory.DemandActionName => "Politics.ChangeFactionAllegiance.DemandAction";

    string IClaimPressingActionFactory.ChampionActionName => "Politics.ChangeFactionAllegiance.ChampionAction";

    /// <summary>
    /// A fixed weight of 1 for every demanded-acceptance choice, so that choice's weight never
    /// depends on who is asked.
    /// </summary>
    private readonly ICalculationNode AcceptClaimDemandWeight = new ConstantValue(1f);

    public ChangeFactionAllegiance(Game game)
    {
      this.Game = game;
      this.Visibility = this.Game.Domains.Get<VisibilityDom>();
      this.MoralityDom = this.Game.Domains.Get<MoralityDom>();
      this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
      this.Emotion = this.Game.Domains.Get<EmotionDom>();
      this.CoreDom = this.Game.Domains.Get<CoreDom>();
      this.ClaimsDom = this.Game.Domains.Get<ClaimsDom>();
      this.SocialStatusDom = this.Game.Domains.Get<SocialStatusDom>();
      this.ClaimsDom.AddClaimPressingFactory((IClaimPressingActionFactory) this);
      this.ChangedAllegianceCrime = new ChangedFactionAllegianceCrime(this.Game);
      this.ChangedAllegianceAcceptedCrime = new ChangedFactionAllegianceAcceptedCrime(this.Game);
      // The output ranges for the OldArchon terms run from 1 down to 0.1, while those for the
      // Leader terms rise to 1.5. Ties to the old archon and ties to the offering leader therefore
      // push the product in opposite directions. The trait multipliers apply only through the
      // Greedy, Proud and Brave checks on the actor.
      this.ChangeAllegianceOfferWeightList = new List<ICalculationNode>()
      {
        new Multiply(2f, new LinearMapClamp(new AdjSumMutualApprovals(this.Game, "Actor", "OldArchon"), -2f, 2f, 1f, 0.1f), new LinearMapClamp(new AdjSumMutualApprovals(this.Game, "Actor", "Leader"), -2f, 2f, 0.5f, 1.5f), new LinearMapClamp(new AdjKinshipFactor(this.Game, "Actor", "OldArchon", false), 0.0f, 1f, 1f, 0.1f), new LinearMapClamp(new AdjKinshipFactor(this.Game, "Actor", "Leader", false), 0.0f, 1f, 1f, 1.5f), new LinearMapClamp(new AdjMoralStrengthFromChoice("Actor"), -1f, 1f, 0.25f, 1.75f), new TraitToMultiplier<Greedy>(this.Game, "Actor", 1.25f), new TraitToMultiplier<Proud>(this.Game, "Actor", 1.25f), new TraitToMultiplier<Brave>(this.Game, "Actor", 1.125f), new Heuristics.CalcPWCFromFactionStrength(this.Game, "Actor", "OldArchon", true)),
        new ConstantValue(1f)
      };
      // After a leading random term with no label, each text key sits just before the node it
      // names. For example, the MoralReason key comes before the moral-strength node, and the
      // StrengthReason key comes before the faction-strength comparison. The kinship-to-NewArchon
      // term carries the unshown-reason key.
      this.RequestDecisionWeightList = new List<ICalculationNode>()
      {
        new DecisionFactorSum(this.Game, new LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"), 0.0f, 1f, -0.1f, 0.1f), "!Politics.ChangeFactionAllegianceRequest.NewArchonApprovalReason", new LinearMapClamp(new AdjApprovalTo(this.Game, "Actor", "NewArchon"), -1f, 1f, -1f, 1f), "!Politics.ChangeFactionAllegianceRequest.OldArchonApprovalReason", new LinearMapClamp(new AdjApprovalTo(this.Game, "Actor", "OldArchon"), -1f, 1f, 1f, -1f), "!DecisionFactor.UnshownReason", new LinearMapClamp(new AdjKinshipFactor(this.Game, "Actor", "NewArchon", false), 0.0f, 0.85f, 0.0f, 0.25f), "!Politics.ChangeFactionAllegianceRequest.KinshipReason", new LinearMapClamp(new AdjKinshipFactor(this.Game, "Actor", "OldArchon", false), 0.0f, 0.85f, 0.0f, -0.25f), "!Politics.ChangeFactionAllegianceRequest.MoralReason", new LinearMapClamp(new AdjMoralStrengthFromChoice("Actor"), -1f, 1f, -1f, 1f), "!Politics.ChangeFactionAllegianceRequest.StrengthReason", new LinearMapClamp(new Heuristics.CalcPWCFromFactionStrength(this.Game, "NewArchon", "OldArchon", true), 0.0f, 1f, 0.5f, -0.5f)),
        new ConstantValue(0.01f)
      };
    }

    /// <summary>
    /// Only a MasterClaim qualifies. The actor's own faction must be the claimed one, and the actor
    /// must pass the offer checks toward the claiming faction; any other claim type yields false.
    /// </summary>
    bool IClaimPressingActionFactory.CanPressDirectly(Character actor, Claim claim)
    {
      MasterClaim masterClaim = claim as MasterClaim;
      return  masterClaim != null && actor.GetFaction() == masterClaim.ClaimedFaction && this.CanOfferChangeAllegiance(actor, masterClaim.ClaimingFaction);
    }

    /// <summary>
    /// The loser is the actor's current archon, whatever the claim is.
    /// </summary>
    Character IClaimPressingActionFactory.GetLoserIfPressedSuccessfully(Character actor, Claim claim)
    {
      return actor.GetCurrentArchon();
    }

    /// <summary>
    /// The as-cast result is dereferenced without a check, so the claim must be a MasterClaim. The
    /// moral outcomes are computed for the accepting character against that character's own legal
    /// archon.
    /// </summary>
    DecisionChoice IClaimPressingActionFactory.GetAcceptDemandChoice(Character blamedCharacter, Character acceptingCharacter, Claim claim)
    {
      MasterClaim masterClaim = claim as MasterClaim;
      return new DecisionChoice(this.Game, "Politics.ChangeFactionAllegiance.DemandedChoice", () => this.ChangeAllegiance(masterClaim.ClaimedFaction, masterClaim.ClaimingFaction, false), new DecisionChoice.Config()
      {
        ParameterDictionary = new Dictionary<string, object>()
        {
          {
            "Claim",
            claim
          },
          {
            "ClaimExerciser",
            claim.CurrentExerciser
          },
          {
            "ClaimantController",
            claim.ClaimantController
          }
        },
        MoralActOutcomes = this.MoralityDom.GetOutcomes(this.ChangedAllegianceCrime.GetMoralActs(acceptingCharacter, acceptingCharacter.GetLegalArchon(), masterClaim.ClaimingFaction)),
        WeightCalculation = this.AcceptClaimDemandWeight
      });
    }

    /// <summary>
    /// Performs the move at once without a decision, and never as a leader rebellion.
    /// </summary>
    void IClaimPressingActionFactory.Champion(Character actor, Claim claim)
    {
      MasterClaim masterClaim = claim as MasterClaim;
      this.ChangeAllegiance(masterClaim.ClaimedFaction, masterClaim.ClaimingFaction, false);
    }

    /// <summary>
    /// These are the same crime acts the demand path previews, but charged to the actor instead of
    /// the accepting character.
    /// </summary>
    IEnumerable<MoralAct> IClaimPressingActionFactory.GetChampionMoralActs(
      Character actor,
      Claim claim)
    {
      MasterClaim masterClaim = claim as MasterClaim;
      return this.ChangedAllegianceCrime.GetMoralActs(actor, actor.GetLegalArchon(), masterClaim.ClaimingFaction);
    }

    /// <summary>
    /// Collapses the three-way result so that only Valid counts; InvalidShow and InvalidHide both
    /// give false.
    /// </summary>
    internal bool CanOfferChangeAllegiance(Character actor, Faction targetFaction)
    {
      return this.CanOfferChangeAllegiance(actor, targetFaction, (LazyText) null) == VisibleValidity.Valid;
    }

    /// <summary>
    /// Runs the checks in order. Missing inputs, an actor who is not a current non-archon leader,
    /// an actor with no league, and an actor already in the target's league all fail silently as
    /// InvalidHide. A vassal target or a target out of range fails as InvalidShow with a reason,
    /// which is appended only when invalidReason is non-null.
    /// </summary>
    internal VisibleValidity CanOfferChangeAllegiance(
      Character actor,
      Faction targetFaction,
      LazyText invalidReason)
    {
      if (actor == null || targetFaction == null)
        return VisibleValidity.InvalidHide;
      if (!actor.IsCurrent() || !actor.IsLeader() || actor.IsArchon())
        return VisibleValidity.InvalidHide;
      League league = actor.GetLeague();
      if (league == null || league == targetFaction.League)
        return VisibleValidity.InvalidHide;
      if (targetFaction.IsVassalFaction())
      {
        if (invalidReason != null)
          invalidReason.Append((object) targetFaction, (object) " is a vassal faction");
        return VisibleValidity.InvalidShow;
      }
      FactionProximity factionProximity = actor.GetFaction().Get<FactionProximity>();
      // The target is in range if it is in the actor faction's nearby-faction list, or if it
      // belongs to a league found in the nearby-league list. A target with no league can pass only
      // by the first test.
      if (!factionProximity.NearbyFactionList.Contains(targetFaction) && (targetFaction.League == null || !factionProximity.NearbyLeagueList.Contains(targetFaction.League)))
      {
        if (invalidReason != null)
          invalidReason.Append((object) actor.GetFaction(), (object) " does not border ", (object) targetFaction);
        return VisibleValidity.InvalidShow;
      }
      return VisibleValidity.Valid;
    }

    /// <summary>
    /// These checks mirror the offer checks with the roles reversed. The actor must lead a
    /// non-vassal faction and the target must be a vassal in another league. Unlike the offer, the
    /// actor is not barred from being an archon. Range is measured from the target faction's
    /// proximity data, not the actor's.
    /// </summary>
    internal VisibleValidity CanRequestChangeAllegiance(
      Character actor,
      Faction targetFaction,
      LazyText invalidReason)
    {
      if (actor == null || targetFaction == null)
        return VisibleValidity.InvalidHide;
      if (!actor.IsCurrent() || !actor.IsLeader())
        return VisibleValidity.InvalidHide;
      Faction faction = actor.GetFaction();
      if (faction.IsVassalFaction())
        return VisibleValidity.InvalidHide;
      if (!targetFaction.IsVassalFaction())
        return VisibleValidity.InvalidHide;
      if (actor.GetLeague() == targetFaction.League)
        return VisibleValidity.InvalidHide;
      FactionProximity factionProximity = targetFaction.Get<FactionProximity>();
      if (!factionProximity.NearbyFactionList.Contains(faction) && !factionProximity.NearbyLeagueList.Contains(faction.League))
      {
        if (invalidReason != null)
          invalidReason.Append((object) targetFaction, (object) " does not border ", (object) faction);
        return VisibleValidity.InvalidShow;
      }
      return VisibleValidity.Valid;
    }

    /// <summary>
    /// Re-validates the offer through the faction's current leader and silently does nothing if it
    /// fails. The decision then goes to the destination faction's current leader, not to the
    /// offering leader.
    /// </summary>
    internal void ChangeAllegianceOffer(Faction faction, Faction destMasterFaction)
    {
      if (!this.CanOfferChangeAllegiance(faction.GetCurrentLeader(), destMasterFaction))
        return;
      StarSystem capitalSystem = faction.CapitalSystem;
      League sourceLeague = faction.League;
      // The current archon feeds the weight nodes as "OldArchon". The legal archon is used only to
      // judge the moral acts.
      Character currentArchon = sourceLeague.GetCurrentArchon();
      Character legalArchon = sourceLeague.GetLegalArchon();
      Character destLeader = destMasterFaction.GetCurrentLeader();
      Character factionLeader = faction.GetCurrentLeader();
      // Here the destination leaders come first and the faction's leaders second;
      // ChangeAllegianceRequest passes the same two lists in the opposite order.
      this.Visibility.EnsureAwarenessOf((IEnumerable<Character>) destMasterFaction.LeaderList, (IEnumerable<Character>) faction.LeaderList);
      Dictionary<string, object> dictionary = new Dictionary<string, object>();
      dictionary.Add("OfferingCharacter", factionLeader);
      dictionary.Add("SourceLeague", sourceLeague);
      dictionary.Add("DestinationFaction", destMasterFaction);
      dictionary.Add("Faction", faction);
      Decision decision = new Decision(destLeader, this.ChangeAllegianceOfferWeightList, new RefList()
      {
        {
          "OldArchon",
          currentArchon
        },
        {
          "Leader",
          factionLeader
        }
      });
      DecisionChoice.Config acceptConfig = new DecisionChoice.Config();
      acceptConfig.ParameterDictionary = dictionary;
      // Outcomes are computed now, when the offer is made, for destLeader accepting against the
      // legal archon, with the rebellion flag false.
      acceptConfig.MoralActOutcomes = this.MoralityDom.GetOutcomes(this.ChangedAllegianceAcceptedCrime.GetMoralActs(destLeader, legalArchon, faction, false));
      List<SuggestedInfo> acceptSuggestedInfoList = new List<SuggestedInfo>();
      acceptSuggestedInfoList.Add(new SuggestedInfo(faction, new Type[0]));
      acceptSuggestedInfoList.Add(new SuggestedInfo(sourceLeague, new Type[1]
      {
        typeof (VassalFactionsPanel)
      }));
      acceptConfig.SuggestedInfoList = acceptSuggestedInfoList;
      // The character overload calls GetFaction on both leaders only when the choice runs. The
      // move follows whatever factions those leaders belong to at that moment.
      decision.AddChoice(new DecisionChoice(this.Game, "Politics.ChangeFactionAllegianceOffer.AcceptChoice", () => this.ChangeAllegiance(factionLeader, destLeader), acceptConfig));
      DecisionChoice.Config refuseConfig = new DecisionChoice.Config();
      List<SuggestedInfo> refuseSuggestedInfoList = new List<SuggestedInfo>();
      refuseSuggestedInfoList.Add(new SuggestedInfo(faction, new Type[0]));
      refuseSuggestedInfoList.Add(new SuggestedInfo(sourceLeague, new Type[1]
      {
        typeof (VassalFactionsPanel)
      }));
      refuseConfig.SuggestedInfoList = refuseSuggestedInfoList;
      // Only the refuse choice overrides its title key; both choices suggest the same faction and
      // league panels.
      refuseConfig.TitleKey = "General.RefuseOffer";
      decision.AddChoice(new DecisionChoice(this.Game, "Politics.ChangeFactionAllegianceOffer.RefuseChoice", () => this.ChangeAllegianceOfferRefused(faction, destMasterFaction), refuseConfig));
      EventUpdate update = this.Game.Events.OpenUpdate("Politics.ChangeFactionAllegiance.OfferUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      update.SetLocation(capitalSystem);
      update.AddRelatedCharacter(factionLeader, "Leader");
      update.AddRelatedCharacter(destLeader, MinimumImportance.PlayerOnly, null);
      update.SetParameter("Faction", faction);
      update.SetParameter("SourceLeague", sourceLeague);
      update.SetParameter("DestinationFaction", destMasterFaction);
      // The update is closed as a decision, so nothing changes until one of the two choices runs.
      this.Game.Events.CloseAsDecision(update, decision, false);
    }

    /// <summary>
    /// Unlike ChangeAllegianceOffer, this does no validity check. Callers are expected to have used
    /// CanRequestChangeAllegiance. The decision belongs to the faction's own leader.
    /// </summary>
    public void ChangeAllegianceRequest(Faction faction, Faction destMasterFaction)
    {
      StarSystem capitalSystem = faction.CapitalSystem;
      League sourceLeague = faction.League;
      Character currentArchon = sourceLeague.GetCurrentArchon();
      Character legalArchon = sourceLeague.GetLegalArchon();
      Character destLeader = destMasterFaction.GetCurrentLeader();
      Character legalLeader = destMasterFaction.GetLegalLeader();
      Character factionLeader = faction.GetCurrentLeader();
      this.Visibility.EnsureAwarenessOf((IEnumerable<Character>) faction.LeaderList, (IEnumerable<Character>) destMasterFaction.LeaderList);
      EventUpdate update = this.Game.Events.OpenUpdate("Politics.ChangeFactionAllegiance.RequestUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      update.SetLocation(capitalSystem);
      update.AddRelatedCharacter(destLeader, "Leader");
      update.SetParameter("SourceLeague", sourceLeague);
      Decision decision = new Decision(factionLeader, this.RequestDecisionWeightList, new RefList()
      {
        {
          "OldArchon",
          currentArchon
        },
        {
          "NewArchon",
          destLeader
        }
      });
      // On acceptance the faction moves to the faction of the destination's legal leader, while
      // the choice shows the current leader as the offering character.
      decision.AddChoice(new DecisionChoice(this.Game, "Politics.ChangeFactionAllegianceRequest.AcceptChoice", () => this.ChangeAllegiance(factionLeader, legalLeader), new DecisionChoice.Config()
      {
        ParameterDictionary = new Dictionary<string, object>()
        {
          {
            "OfferingCharacter",
            destLeader
          },
          {
            "SourceLeague",
            sourceLeague
          }
        },
        MoralActOutcomes = this.MoralityDom.GetOutcomes(this.ChangedAllegianceCrime.GetMoralActs(factionLeader, legalArchon, destMasterFaction))
      }));
      decision.AddChoice(new DecisionChoice(this.Game, "Politics.ChangeFactionAllegianceRequest.RefuseChoice", () => this.ChangeAllegianceRequestRefused(faction, destMasterFaction), new DecisionChoice.Config()
      {
        TitleKey = "General.RefuseRequest"
      }));
      this.Game.Events.CloseAsDecision(update, decision, false);
    }

    /// <summary>
    /// Resolves both leaders to their factions at call time and delegates to the faction overload,
    /// without a rebellion.
    /// </summary>
    public void ChangeAllegiance(Character currentLeader, Character destinationAnyArchon)
    {
      this.ChangeAllegiance(currentLeader.GetFaction(), destinationAnyArchon.GetFaction(), false);
    }

    /// <summary>
    /// The order of steps matters. Source references, including masterFaction, are captured before
    /// the move. The destination league is created if it is missing before the faction is placed in
    /// it. System counts and emotions are taken only after the move.
    /// </summary>
    public void ChangeAllegiance(
      Faction faction,
      Faction destMasterFaction,
      bool isLeadingLeaderRebellion = false)
    {
      StarSystem capitalSystem = faction.CapitalSystem;
      League sourceLeague = faction.League;
      Faction masterFaction = sourceLeague.MasterFaction;
      Character currentArchon = sourceLeague.GetCurrentArchon();
      Character legalArchon = sourceLeague.GetLegalArchon();
      Character destLeader = destMasterFaction.GetCurrentLeader();
      destMasterFaction.GetLegalLeader();
      Character factionLeader = faction.GetCurrentLeader();
      EventUpdate update = this.Game.Events.OpenUpdate("Politics.ChangeFactionAllegiance.AcceptedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      update.SetLocation(capitalSystem);
      update.AddRelatedCharacter(factionLeader, MinimumImportance.Medium, "Leader");
      update.AddRelatedCharacter(currentArchon, MinimumImportance.Medium, null);
      update.AddRelatedCharacter(destLeader, MinimumImportance.Medium, null);
      update.SetParameter("Faction", faction);
      update.SetParameter("SourceLeague", sourceLeague);
      update.SetParameter("DestinationLeague", destMasterFaction);
      // A destination without a league gets one here, so that ChangeLeagueOfFaction below and the
      // later read of destMasterFaction.League have a league to work with.
      if (destMasterFaction.League == null)
        this.PoliticsDom.League.CreateNewLeague(destMasterFaction, null, true);
      // faction.League is still sourceLeague at this point, because the move happens on the next
      // line.
      this.PoliticsDom.League.DisbandLeagueIfOneOrNoVassal(faction.League);
      this.CoreDom.EdgeChanges.ChangeLeagueOfFaction(faction, destMasterFaction.League, true);
      // Clears the trespasses between the destination leader and the joining leader, from the
      // destination leader's side, once the two share a league.
      this.PoliticsDom.ChangeMasterSubject.ForgiveTrespasses(destLeader, factionLeader);
      // Replaces the faction stored under this key earlier with the league, which exists by now
      // even if it was only created above.
      update.SetParameter("DestinationLeague", destMasterFaction.League);
      // The joining leader's crime and the destination leader's acceptance are both triggered on
      // this update; only the second passes isLeadingLeaderRebellion.
      this.MoralityDom.TriggerMoralActs(update, this.ChangedAllegianceCrime.GetMoralActs(factionLeader, legalArchon, destMasterFaction), false);
      this.MoralityDom.TriggerMoralActs(update, this.ChangedAllegianceAcceptedCrime.GetMoralActs(destLeader, legalArchon, faction, isLeadingLeaderRebellion), false).Any<MoralActOutcome>(o => o.ResultingDebt != null);
      // If the old master still has a league, the count sums the systems of that league's
      // remaining factions; otherwise it uses the master's own systems. For example, with
      // remaining factions holding 6 and 4 systems and a mover holding 3, the lost emotion runs
      // from 13 down to 10.
      int oldLeagueSystemCount = masterFaction.League != null ? sourceLeague.FactionList.Sum<Faction>(f => f.SystemList.Count<StarSystem>()) : masterFaction.SystemList.Count<StarSystem>();
      // The faction is filtered out explicitly because it is already in the destination league at
      // this point. For example, if the destination league holds 8 systems plus the mover's 3,
      // newLeagueSystemCount is 8 and the gained emotion runs from 8 to 11.
      int newLeagueSystemCount = destMasterFaction.League.FactionList.Where<Faction>(f => f != faction).Sum<Faction>(f => f.SystemList.Count<StarSystem>());
      int count = faction.SystemList.Count<StarSystem>();
      // Every leader of the destination master faction gains the emotion, with the joining leader
      // held responsible at weight 0.5.
      foreach (Character leader in destMasterFaction.LeaderList)
        this.Emotion.AddEmotion(new FactionGainedEmotion(this.Game, update, leader, ResponsibleParty.Solely(factionLeader, 0.5f), newLeagueSystemCount, newLeagueSystemCount + count));
      this.SocialStatusDom.AddEvent("Politics.FactionGainedStatusEvent", update, destLeader);
      // Every leader of the old master faction feels the loss, with blame shared equally between
      // the destination leader and the joining leader.
      foreach (Character leader in masterFaction.LeaderList)
        this.Emotion.AddEmotion(new FactionLostEmotion(this.Game, update, leader, ResponsibleParty.Equal(destLeader, factionLeader), oldLeagueSystemCount + count, oldLeagueSystemCount));
      this.SocialStatusDom.AddEvent("Politics.FactionLostStatusEvent", update, currentArchon);
      this.Game.Events.CloseUpdate(update);
    }

    /// <summary>
    /// Runs as a hidden update and changes no leagues. Each leader of the offering faction gets an
    /// emotion aimed at the destination leader who refused.
    /// </summary>
    private void ChangeAllegianceOfferRefused(Faction faction, Faction destMasterFaction)
    {
      Character destLeader = destMasterFaction.GetCurrentLeader();
      Character factionLeader = faction.GetCurrentLeader();
      EventUpdate update = this.Game.Events.OpenUpdate("Politics.ChangeFactionAllegiance.OfferRefusedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      update.SetLocation(faction.CapitalSystem);
      update.AddRelatedCharacter(factionLeader, "Leader");
      update.AddRelatedCharacter(destLeader, "DestLeader");
      update.SetParameter("SourceLeague", factionLeader.GetLeague());
      update.IsHidden = true;
      this.Emotion.AddEventEmotion(update, "ChangeAllegianceOfferRefusedEmotion", (IEnumerable<Character>) faction.LeaderList, new List<ResponsibleParty>()
      {
        new ResponsibleParty(destLeader, 1f)
      }, 1f);
      this.Game.Events.CloseUpdate(update);
    }

    /// <summary>
    /// Hidden, like the refused offer, but the emotion goes the other way: the destination's
    /// leaders hold the refusing faction leader responsible.
    /// </summary>
    private void ChangeAllegianceRequestRefused(Faction faction, Faction destMasterFaction)
    {
      Character destLeader = destMasterFaction.GetCurrentLeader();
      Character factionLeader = faction.GetCurrentLeader();
      Character currentArchon = faction.League.GetCurrentArchon();
      EventUpdate update = this.Game.Events.OpenUpdate("Politics.ChangeFactionAllegiance.RequestRefusedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      update.SetLocation(faction.CapitalSystem);
      update.AddRelatedCharacter(factionLeader, "Leader");
      update.AddRelatedCharacter(destLeader, MinimumImportance.PlayerOnly, null);
      update.SetParameter("OldArchon", currentArchon);
      update.SetParameter("SourceLeague", factionLeader.GetFaction());
      update.SetParameter("DestinationFaction", destLeader.GetFaction());
      // Only a player-controlled destination leader gets a description key read from the
      // DecisionFactorSum at index 0 of the request weights.
      if (destLeader.IsPlayerCharacter())
        update.AddDescription(((DecisionFactorSum) this.RequestDecisionWeightList[0]).GetKeyOfLastLowestFactor());
      update.IsHidden = true;
      this.Emotion.AddEventEmotion(update, "ChangeAllegianceRequestRefusedEmotion", (IEnumerable<Character>) destMasterFaction.LeaderList, new List<ResponsibleParty>()
      {
        new ResponsibleParty(factionLeader, 1f)
      }, 1f);
      this.Game.Events.CloseUpdate(update);
    }
  }
}
