/*
 * Sums two conditional weights that rate how much the actor should care about a target character's
 * opinion. The first is a fixed 0.5 when the target is a ruler in a master/subject relation with
 * the actor. Otherwise, for a target who leads a faction, it is the actor's political stance
 * toward them, clamped to 0..1. The second adds 0.2 when the target is an important member of the
 * actor's own house.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations
{
  internal class ImportanceOfBeingLikedBy : Sum
  {
    private readonly string TargetCharacterMKey;

    public ImportanceOfBeingLikedBy(Game game, string targetCharacterMKey)
    {
      TargetCharacterMKey = targetCharacterMKey;
      // Example: a faction-leader target who is not a ruler tied to the actor, with a stance of
      // 0.6, gives 0.6, and 0.8 if also important in the actor's house.
      this.AddChildNode(new IfThenElse("Is Master Or Subject Ruler Of",
                                       c =>
                                       {
                                         Character target = c.GetCharacter(TargetCharacterMKey);
                                         // The ruler test comes first, so a ruler who is also a
                                         // leader and linked to the actor gets the fixed 0.5
                                         // rather than the stance value.
                                         return target.IsRuler() && game.Domains.Get<CoreDom>().Traversal.IsEitherMasterOfOther(c.GetCharacter("Actor"), target);
                                       },
                                       new ConstantValue(0.5f),
                                       new IfThenElse("Leader of a Faction",
                                                      c => c.GetCharacter(TargetCharacterMKey).IsLeader(),
                                                      new LinearMapClamp(new PoliticalStanceCalc(game, "Actor", TargetCharacterMKey), 0, 1, 0, 1))));
      this.AddChildNode(new IfThenElse("Important in my house",
                                       c =>
                                       {
                                         Character target = c.GetCharacter(TargetCharacterMKey);
                                         // Both conditions must hold: the actor's house from the
                                         // context must equal the target's House, and the social
                                         // rank domain must mark the target as important; the
                                         // bonus adds to whatever the first child gave.
                                         return c.GetHouse("Actor") == target.House && game.Domains.Get<SocialRankDom>().IsImportantMemberOfHouse(target);
                                       },
                                       new ConstantValue(0.2f)));
    }

    /// <summary>
    /// The display name is built lazily with the target character inserted between the fixed texts.
    /// </summary>
    public override LazyText GetName(Dictionary<string, object> context)
    {
      return LazyText.Get("Importance of being liked by ",
                          context.GetCharacter(TargetCharacterMKey),
                          " [0..1]");
    }
  }
}
