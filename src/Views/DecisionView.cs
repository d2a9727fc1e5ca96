/*
 * Exposes a Decision and its choices to callers as views. DecisionView wraps the decision, and
 * GetChoices wraps each DecisionChoice in a ChoiceView that holds a reference back to its parent.
 * SetChoice passes the chosen ChoiceView's inner choice back to the decision. Related characters,
 * social status events and moral outcomes are looked up through Game.ViewManager, while suggested
 * info views are built fresh.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Views {
  public class DecisionView {
    public class ChoiceView {
      private readonly Game Game;
      private readonly DecisionView DecisionView;
      internal DecisionChoice Choice { get; private set; }

      internal ChoiceView(Game game, DecisionView decisionView, DecisionChoice choice) {
        Game = game;
        DecisionView = decisionView;
        Choice = choice;
      }

      public LazyText Cost { get { return LazyText.Get(Choice.Cost); } }
      public bool IsFree { get { return Choice.Cost.IsFree; } }
      /// <summary>
      /// Checks payment against the parent decision's actor, reached through the DecisionView
      /// back-reference, so a ChoiceView cannot be checked against any other payer.
      /// </summary>
      public bool CanPayCost { get { return Choice.Cost.CanPay(DecisionView.Decision.Actor); } }
      public bool IsDisabled { get { return Choice.IsDisabled; } }

      public IEnumerable<SocialStatusEventView> SocialStatusEvents {
        get { return Choice.SocialStatusEvents.Select(s => Game.ViewManager.GetView<SocialStatusEventView>(s)); }
      }

      public IEnumerable<MoralActOutcomeView> MoralActOutcomes {
        get { return Choice.MoralActOutcomes.Select(m => Game.ViewManager.GetView<MoralActOutcomeView>(m)); }
      }

      public LazyText Title { get { return Choice.GetTitle(false); } }
      public LazyText Description { get { return Choice.GetDescription(false); } }
      public IEnumerable<CharacterView> RelatedCharacters { get { return Choice.GetRelatedCharacters().Select(c => Game.ViewManager.GetView<CharacterView>(c)); } }
      public IEnumerable<SuggestedInfoView> SuggestedInfo {
        get {
          // A null suggestion sequence becomes an empty sequence, so callers can enumerate without
          // a null check; each enumeration builds new SuggestedInfoView objects.
          if (Choice.SuggestedInfoSequence != null)
            return Choice.SuggestedInfoSequence.Select(i => new SuggestedInfoView(Game, i));
          return Enumerable.Empty<SuggestedInfoView>();
        }
      }

      public override string ToString() {
        return Choice.ToString();
      }
    }

    private Game Game;
    internal Decision Decision { get; private set; }

    internal DecisionView(Game game, Decision decision) {
      Game = game;
      Decision = decision;
    }

    public CharacterView Actor {
      get {
        return Game.ViewManager.GetView<CharacterView>(Decision.Actor);
      }
    }

    public IEnumerable<ChoiceView> GetChoices() {
      // The Select is lazy and builds a new ChoiceView for every choice on each enumeration, so
      // views from different calls are distinct objects; SetChoice relies only on the wrapped
      // Choice, so any of them can be passed back.
      return Decision.GetChoices().Select(c => new ChoiceView(Game, this, c));
    }

    public void SetChoice(ChoiceView choice) {
      Decision.SetChoice(choice.Choice);
    }

    /// <summary>
    /// Each call builds a fresh root node around the decision's mimicked AI, with an empty
    /// dictionary and a null third argument.
    /// </summary>
    public ActionTreeNodeView GetDecisionAI() {
      return new ActionTreeNodeView(
                            new NextActionTreeNode(Decision.MimicDecisionAI(Game), new Dictionary<string, object>(), null));
    }
  }
}
