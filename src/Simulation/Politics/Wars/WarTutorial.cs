/*
 * Unlocks the war features as a tutorial step that is ordered after the vassalage tutorial.
 * Enabling it adds the ActInAllWars node to the leader stability AI, the military sub-panel, the
 * attack-system and declare-war player actions, the declare-war and accept-peace negotiables, and
 * combat suggestions. Disabling it removes each of these again.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.AI.Common;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables;
using Telmetra.StarDynasties.Engine.Simulation.Combat;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars
{
  [After(typeof(VassalageTutorial))]
  [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]

  class WarTutorial : Tutorial
  {
    private WarDom WarDom;
    private CombatDom CombatDom;
    private SuggestionGenerator SuggestionGenerator;
    private NegotiationDom NegotiationDom;

    /// <summary>
    /// Caches the domains used later by EnableFeatures and DisableFeatures, and registers the
    /// update under the "Politics.WarTutorial" key for a standard advisor in the administration
    /// role.
    /// </summary>
    protected override void InitializeExt()
    {
      base.InitializeExt();
      WarDom = Game.Domains.Get<WarDom>();
      CombatDom = Game.Domains.Get<CombatDom>();
      SuggestionGenerator = Game.Domains.Get<SuggestionGenerator>();
      NegotiationDom = Game.Domains.Get<NegotiationDom>();
      AddUpdate("Politics.WarTutorial", AdvisorType.Standard, HouseRole.Administration);
    }

    protected override void EnableFeatures()
    {
      base.EnableFeatures();
      Game.AI.LeaderAI.Get<LeaderStability>().AddChildNode(new ActInAllWars(Game, false));
      // The military sub-panel is offered only for House entities that are enabled.
      Game.UIManager.AddEntitySubPanelFactory(typeof(MilitaryPanel), "Military", e => e is House && e.IsEnabled, "icon_military", "Panel.Military.Button.Tooltip");
      WarDom.AddPlayerActionFactory(new AttackSystemPlayerActionFactory(Game));
      WarDom.AddPlayerActionFactory(new DeclareWarPlayerActionFactory(Game));
      NegotiationDom.AddFactory(new DeclareWarNegotiableFactory(Game));
      NegotiationDom.AddFactory(new AcceptPeaceNegotiableFactory(Game));
      // CombatDom itself is registered as a suggestion source.
      SuggestionGenerator.Add(CombatDom);
    }

    /// <summary>
    /// Each removal here mirrors one addition in EnableFeatures. A feature added there without a
    /// matching removal here would stay active after the tutorial disables it.
    /// </summary>
    protected override void DisableFeatures()
    {
      base.DisableFeatures();
      Game.AI.LeaderAI.Get<LeaderStability>().Remove<ActInAllWars>();
      Game.UIManager.RemoveSubPanelFactory<MilitaryPanel>();
      WarDom.RemovePlayerActionFactory<AttackSystemPlayerActionFactory>();
      WarDom.RemovePlayerActionFactory<DeclareWarPlayerActionFactory>();
      NegotiationDom.RemoveFactory<DeclareWarNegotiableFactory>();
      NegotiationDom.RemoveFactory<AcceptPeaceNegotiableFactory>();
      SuggestionGenerator.Remove(CombatDom);
    }
  }
}
