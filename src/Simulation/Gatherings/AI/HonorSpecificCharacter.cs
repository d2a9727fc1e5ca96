using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.AI {
    /// <summary>
    /// Action that hosts a feast honouring TargetCharacter; CachedSum is its score and is shared
    /// with ConsiderHonoringSpecificCharacter.
    /// </summary>
    internal class HonorSpecificCharacter : ActionNode {
        public readonly ICalculationNode CachedSum;

        public HonorSpecificCharacter(Game game) : base(game, (context) => new HostGatheringAction(
                                                                                    game,
                                                                                    context.GetCharacter("Actor"),
                                                                                    context.GetCharacter("TargetCharacter")
                                                                        )) {
            // The bias of -.865 must be outweighed by the other terms for Heaviside to pass.
            // Example: honouring a housemate with opinions and prudency at 0 gives -.865 + .25
            // (host opinion at 0) - .25 (target opinion at 0) = -.865, so more is needed, such as
            // approval and kinship.
            CachedSum = new CachedCalc(
                Game,
                new Sum(
                  new ConstantValue("Bias", -.865f),

                  // How broke will we be (note: we can own client houses so using Actor instead of Actor.ClientAgent
                  new ThreePointMapClamp(
                      new HostingMoneyPrudency(Game, "TargetCharacter"),
                      -1.0f, 0.0f, 1.0f,   .75f, 0.0f, -5.0f
                  ),



                  // The cost depends on guest list. Honoring someone in someone else's family is expensive.
                  new IfThenElse(
                      c => (c.GetHouse("Actor") == c.GetHouse("TargetCharacter")),
                      new ConstantValue(0),
                      new LinearMapClamp(
                        new ApprovalTo(Game, "TargetCharacter", "Actor"),
                        -1.0f, 0.0f, -1.0f, 0.0f
                      )
                  ),

                  // How does the prospective host feel about this property
                  new FourPointMapClamp(
                        new GeneralOpinionCalc(Game, "Actor"),
                        -1.0f, -0.25f, 0.0f, 0.25f,
                        -2.0f, 0.0f, 0.25f, 0.0f 
                  ),

                  // How does the target feel about the host
                  new ThreePointMapClamp(
                        new GeneralOpinionCalc(Game, "TargetCharacter"),
                        -1.0f, -0.25f, 0.0f, -2.0f, -0.25f, 0.0f
                  ),

                  // Friendly oblige
                  new LinearMap(
                        new HasTrait<Friendly>(Game, "Actor"),
                        -1.0f, 1.0f, -.125f, .125f
                  ),

                  // Having them as a guest of honor adds multiplicative on their general opinion of me,
                  // my opinion of them, and on the desirability flowing from their political importance
                  // it is also amplified by our existing relationship
                  new Multiply(
                      new LinearMapClamp(
                          new GeneralOpinionCalc(Game, "TargetCharacter"),
                          -.25f, .25f, .35f, 0.0f
                      ),
                      new Sum(
                          new ThreePointMapClamp(
                                new AdjApprovalTo(Game, "Actor", "TargetCharacter"),
                                -1.0f, 0.0f, 1.0f, -2.0f, 0.0f, 1.0f
                          ),
                          new LinearMap(
                                new AdjKinshipFactor(Game, "Actor", "TargetCharacter", false),
                                0.0f, .85f, 0.0f, 0.5f) 
                      )
                  ),

                  new Multiply(
                      new LinearMapClamp(
                          new ApprovalTo(Game, "TargetCharacter", "Actor"),
                          -1.0f, 0.25f, 1.25f, 0.0f
                      ),
                      new ImportanceOfBeingLikedBy(Game, "TargetCharacter")
                  )
                ),
                "Actor","TargetCharacter"
            );
            // Heaviside makes this utility 1 only when the cached sum is positive.
            Utility = new Heaviside(CachedSum);
        }
    }
}
