/*
 * Calculation-tree leaf that reports how many years have passed since one character became master
 * of another. It reads both characters from the evaluation context by key and asks the subject's
 * master-history component. It returns 0 instead of failing when either character or that
 * component is missing.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations
{
  internal class YearsSinceBecameMaster : CalculationNode
  {
    private string SubjectMKey;
    private string MasterMKey;

    /// <summary>
    /// Uses the base's parameterless constructor, so the node's label comes only from the GetName
    /// override.
    /// </summary>
    public YearsSinceBecameMaster(string subjectMKey, string masterMKey)
    {
      SubjectMKey = subjectMKey;
      MasterMKey = masterMKey;
    }

    public override LazyText GetName(Dictionary<string, object> context)
    {
      return LazyText.Get("Years since ",
                          context.GetCharacter(MasterMKey),
                          " became master of ",
                          context.GetCharacter(SubjectMKey));
    }

    public override float GetValue(Dictionary<string, object> context)
    {
      Character target = context.GetCharacter(SubjectMKey);
      if (target == null) return 0;
      Character master = context.GetCharacter(MasterMKey);
      if (master == null) return 0;
      // The history is read from the subject and queried by master, so swapping the two keys asks
      // a different question.
      Simulation.Politics.Components.CharacterMasterHistory history =
        target.Get<Components.CharacterMasterHistory>();
      if (history == null) return 0;
      return history.GetYearsSinceMasterBecame(master);
    }
  }
}
