/*
 * Story filter that passes a character only when its health component reports IsIll. A null
 * character or a missing health component counts as not ill.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.Creator
{
  internal class IsIllFilter : Filter<Character>
  {
    #region Ctor
    public IsIllFilter()
     : base(null, null)
    {
    }
    #endregion Ctor


    #region Final Overrides
    public override bool PassesFilter(Character character)
    {
     if (character != null)
     {
      CharacterHealth health = character.Get<CharacterHealth>();

      if (health != null)
       return health.IsIll;
     }

     return false;
    }

    public override string GetDescriptionScript()
    {
     return "ill";
    }
    #endregion Final Overrides
  }
}
