using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
  /// <summary>
  /// Creates a moral rule for how an action was accompanied by something less moral.
  /// </summary>
  internal class AlternativeIsDishonorableMoralRuleFactory : IMoralRuleFactory
  {
    /// <summary>
    /// The indicator of the moral alternatives.
    /// </summary>
    public const string AlternativeActsKey = "AlternativeActs";

    /// <summary>
    /// The game.
    /// </summary>
    private readonly Game Game;

    /// <summary>
    /// The morality dom.
    /// </summary>
    private readonly MoralityDom MoralityDom;

    /// <summary>
    /// Initializes a new instance of the <see cref="AlternativeIsDishonorableMoralRuleFactory"/> class.
    /// </summary>
    /// <param name="game">The game.</param>
    public AlternativeIsDishonorableMoralRuleFactory(Game game)
    {
      this.Game = game;
      this.MoralityDom = game.Domains.Get<MoralityDom>();
    }

    /// <summary>
    /// Applies the moral rule if it is relevant to the action.
    /// </summary>
    /// <param name="act">The moral act.</param>
    /// <param name="parameterDictionary">The parameters of the rule.</param>
    public void ApplyIfRelevant(MoralAct act, Dictionary<string, object> parameterDictionary)
    {
      object alternativesParameter;
      // A parameter that is missing, or that is not an IList<MoralAct>, leaves the act unchanged.
      if (parameterDictionary != null && parameterDictionary.TryGetValue(AlternativeActsKey, out alternativesParameter))
      {
        IList<MoralAct> alternatives = alternativesParameter as IList<MoralAct>;
        if (alternatives != null)
        {
          int strength = 0;
          // The strengths of all the alternatives' outcomes are added together. For example,
          // outcomes of +2 and -1 give a total of 1.
          IList<MoralActOutcome> outcomes = this.MoralityDom.GetOutcomes(alternatives);
          for (int i = 0; i < outcomes.Count; i++)
          {
            // We want a negative strength, which flips the positives to negatives and vice versa
            strength += outcomes[i].Strength;
          }

          // A total of zero adds no rule, including when there are no alternatives.
          if (strength != 0)
          {
            // The rule's strength is the negated total, so a total of 1 gives a rule of strength
            // -1.
            act.AddMoralRule(new MoralRule(this.Game, "Morality.AlternativeIsDishonorableMoralRule", -1 * strength));
          }
        }
      }
    }
  }
}
