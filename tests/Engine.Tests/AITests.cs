/*
 * Checks the AI calculation nodes by building small trees of constants and reading their values.
 * It then checks, on the shared game of the Game collection, that the AI performance report of a
 * ruler, a leader and the player is made of timing lines. Map wraps one constant input in the node
 * under test, so each assertion reads a single mapped point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Xunit;

namespace Engine.Tests
{
    public class AITests
    {
        /// <summary>
        /// An empty context is enough here, because the nodes fed only constants read nothing from
        /// it.
        /// </summary>
        static readonly Dictionary<string, object> Context = new Dictionary<string, object>();

        static float Map(System.Func<ICalculationNode, ICalculationNode> map, float input)
        {
            return map(new ConstantValue(input)).GetValue(Context);
        }

        [Fact]
        public void MapsHitTheirPointsAndClampOnlyWhenTheySayClamp()
        {
            // LinearMap(x, 0, 10, 0, 1) maps inputs 0..10 onto 0..1. So 5 gives 0.5 and 15
            // extrapolates to 1.5, while the clamped form stops at 1 and gives 0 for -3.
            System.Func<ICalculationNode, ICalculationNode> linear = x => new LinearMap(x, 0, 10, 0, 1);
            System.Func<ICalculationNode, ICalculationNode> linearClamp = x => new LinearMapClamp(x, 0, 10, 0, 1);
            Assert.Equal(0.5f, Map(linear, 5), 4);
            Assert.Equal(1.5f, Map(linear, 15), 4);
            Assert.Equal(1f, Map(linearClamp, 15), 4);
            Assert.Equal(0f, Map(linearClamp, -3), 4);
            // The input range falls: 1 maps to 2 and -1 to 0. So 0 lands halfway at 1, and 5 and
            // -5 clamp to 2 and 0.
            System.Func<ICalculationNode, ICalculationNode> fallingClamp = x => new LinearMapClamp(x, 1, -1, 2, 0);
            Assert.Equal(1f, Map(fallingClamp, 0), 4);
            Assert.Equal(2f, Map(fallingClamp, 5), 4);
            Assert.Equal(0f, Map(fallingClamp, -5), 4);

            // The three inputs -1, 0, 1 map to 0.25, 1, 2. So 0 gives 1, and inputs outside -1..1
            // hold the end values.
            System.Func<ICalculationNode, ICalculationNode> three = x => new ThreePointMapClamp(x, -1, 0, 1, 0.25f, 1, 2);
            Assert.Equal(1f, Map(three, 0), 4);
            Assert.Equal(0.25f, Map(three, -5), 4);
            Assert.Equal(2f, Map(three, 5), 4);

            // The points are (-1,-2), (-0.25,0), (0,0.25) and (0.25,0). The unclamped map
            // continues the last segment, of slope -1, so 0.5 gives -0.25.
            System.Func<ICalculationNode, ICalculationNode> four = x => new FourPointMap(x, -1, -0.25f, 0, 0.25f, -2, 0, 0.25f, 0);
            System.Func<ICalculationNode, ICalculationNode> fourClamp = x => new FourPointMapClamp(x, -1, -0.25f, 0, 0.25f, -2, 0, 0.25f, 0);
            Assert.Equal(0f, Map(fourClamp, -0.25f), 4);
            Assert.Equal(0.25f, Map(fourClamp, 0), 4);
            Assert.Equal(-2f, Map(fourClamp, -3), 4);
            Assert.Equal(0f, Map(fourClamp, 3), 4);
            Assert.Equal(-0.25f, Map(four, 0.5f), 4);

            // Inputs -1, -0.75, -0.25, 0.75 and 1 map to -3, -1, 0, 2 and 4. So 0.25, halfway
            // between -0.25 and 0.75, gives 1.
            System.Func<ICalculationNode, ICalculationNode> five = x => new FivePointMapClamp(x, -1, -0.75f, -0.25f, 0.75f, 1, -3, -1, 0, 2, 4);
            Assert.Equal(-1f, Map(five, -0.75f), 4);
            Assert.Equal(1f, Map(five, 0.25f), 4);
            Assert.Equal(-3f, Map(five, -2), 4);
            Assert.Equal(4f, Map(five, 2), 4);

            Assert.Equal(6f, Map(x => new Clamp(-6, 6, x), 9), 4);
            Assert.Equal(-6f, Map(x => new Clamp(-6, 6, x), -9), 4);
            Assert.Equal(2f, Map(x => new Clamp(-6, 6, x), 2), 4);
        }

        [Fact]
        public void ConditionsPickTheirBranch()
        {
            // The condition reads Flag from the context; with no else node, the false branch
            // yields 0.
            var ifThenElse = new IfThenElse(c => (bool)c["Flag"], new ConstantValue(2), new ConstantValue(3));
            var ifThenOnly = new IfThenElse(c => (bool)c["Flag"], new ConstantValue(2));
            var yes = new Dictionary<string, object> { { "Flag", true }, { "N", 2 } };
            var no = new Dictionary<string, object> { { "Flag", false }, { "N", 9 } };
            Assert.Equal(2f, ifThenElse.GetValue(yes));
            Assert.Equal(3f, ifThenElse.GetValue(no));
            Assert.Equal(0f, ifThenOnly.GetValue(no));

            // Conditions are tried in order and the first that holds wins. N 9 gives 10, N 2
            // passes only the second test and gives 20, and N 0 falls through to 30.
            var list = new IfElseList(
                c => (int)c["N"] > 5, new ConstantValue(10),
                c => (int)c["N"] > 1, new ConstantValue(20),
                new ConstantValue(30));
            Assert.Equal(10f, list.GetValue(no));
            Assert.Equal(20f, list.GetValue(yes));
            Assert.Equal(30f, list.GetValue(new Dictionary<string, object> { { "N", 0 } }));
        }

        [Fact]
        public void DecisionFactorSumAddsFactorsAndTellsTheLowestKeyedOne()
        {
            // A base of 5 plus the keyed factors 1, -0.5 and 0.2 sums to 5.7. The lowest factor,
            // -0.5, is keyed !B.
            var sum = new DecisionFactorSum(null, new ConstantValue(5), "!A", new ConstantValue(1), "!B", new ConstantValue(-0.5f), "!C", new ConstantValue(0.2f));
            Assert.Equal(5.7f, sum.GetValue(Context), 4);
            Assert.Equal("!B", sum.GetKeyOfLastLowestFactor());

            // Adding -8 to the copy drops its sum to 0 and makes !D its lowest key, while the
            // source keeps 5.7 and !B.
            var copy = new DecisionFactorSum(sum);
            copy.AddFactor("!D", new ConstantValue(-8));
            // The sum is a choice's weight, so it never falls below 0.
            Assert.Equal(0f, copy.GetValue(Context), 4);
            Assert.Equal("!D", copy.GetKeyOfLastLowestFactor());
            Assert.Equal(5.7f, sum.GetValue(Context), 4);
            Assert.Equal("!B", sum.GetKeyOfLastLowestFactor());
        }

        [Fact]
        public void PowerRaisesTheBaseToTheExponent()
        {
            // 0.5 to the power 6 is 1/64 = 0.015625; the second form takes a plain number as the
            // base.
            Assert.Equal(0.015625f, new Power(new ConstantValue(0.5f), new ConstantValue(6)).GetValue(Context), 5);
            Assert.Equal(9f, new Power(2, new ConstantValue(3)).GetValue(Context), 4);
        }

        [Fact]
        public void InputsAddedToASigmoidFromOutsideCountUntilRemoved()
        {
            // With no inputs the sigmoid gives 0.5. An added constant of 3 lifts it above 0.9, and
            // removing that same node brings it back to 0.5.
            var sigmoid = new SigmoidOfSum();
            var input = new ConstantValue(3);
            Assert.Equal(0.5f, sigmoid.GetValue(Context), 4);
            sigmoid.AddChildNode(input);
            Assert.True(sigmoid.GetValue(Context) > 0.9f);
            sigmoid.Remove(input);
            Assert.Equal(0.5f, sigmoid.GetValue(Context), 4);
        }
    }

    /// <summary>The AI inspection a front end shows, on the shared game.</summary>
    [Collection("Game")]
    public class AIInspectionTests
    {
        readonly GameFixture Fixture;

        public AIInspectionTests(GameFixture fixture)
        {
            Fixture = fixture;
        }

        [Fact]
        public void ThePerformanceReportTimesTheNodesOfARulerALeaderAndThePlayer()
        {
            var galaxy = Fixture.Game.GalaxyView;
            var characters = galaxy.VisibleCharacters.ToList();
            // An unmarried ruler and a leader with no archon: branches for a spouse or an archon
            // that they never reach are not measured.
            var ruler = characters.First(c => c.IsRuler && !c.IsLeader && !c.IsMarried);
            var leader = characters.First(c => c.IsLeader && !c.IsPlayerCharacter && c.League == null);
            foreach (var character in new[] { ruler, leader, galaxy.PlayerCharacter })
            {
                // Each non-empty report line must read as text, then '--' and more text, then '
                // avg', a time in ms and an iteration count.
                var lines = character.GetAIPerformanceReport().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                Assert.NotEmpty(lines);
                Assert.All(lines, l => Assert.Matches(@"^\w.*--\w.*:  avg .+ms over \d+ iters", l));
            }
        }
    }
}
