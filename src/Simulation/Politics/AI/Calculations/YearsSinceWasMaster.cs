/*
 * Calculation-tree leaf that reports the years since one character was master of another. It reads
 * both characters from the context by key and queries the subject's master-history component. It
 * returns 0 whenever either character or that component is absent.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations
{
  internal class YearsSinceWasMaster : CalculationNode
  {
    private string SubjectMKey;
    private string MasterMKey;

    /// <summary>
    /// Relies on the base's parameterless constructor; the label comes from GetName.
    /// </summary>
    public YearsSinceWasMaster(string subjectMKey, string masterMKey)
    {
      SubjectMKey = subjectMKey;
      MasterMKey = masterMKey;
    }

    public override LazyText GetName(Dictionary<string, object> context)
    {
      return LazyText.Get("Years since ",
                          context.GetCharacter(MasterMKey),
                          " was master of ",
                          context.GetCharacter(SubjectMKey));
    }

    public override float GetValue(Dictionary<string, object> context)
    {
      Character target = context.GetCharacter(SubjectMKey);
      if (target == null) return 0;
      Character master = context.GetCharacter(MasterMKey);
      if (master == null) return 0;
      // Checks run in order: subject, master, then history, each missing piece giving 0 before any
      // call that would need it.
      Simulation.Politics.Components.CharacterMasterHistory history =
        target.Get<Components.CharacterMasterHistory>();
      if (history == null) return 0;
      return history.GetYearsSinceMasterWas(master);
    }
  }
}
