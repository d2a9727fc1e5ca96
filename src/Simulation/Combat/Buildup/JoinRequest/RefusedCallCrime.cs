/*
 * Defines the crime of ignoring a call to arms, with strength -2. It has a reply rule and a
 * kinship rule, each scored -2 for a leader and -1 otherwise.
 */
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.JoinRequest;

/// <summary>
/// All values are fixed in the constructor call, so the class adds no behaviour of its own.
/// </summary>
internal class RefusedCallCrime : SimpleMoralActFactory {
    public RefusedCallCrime(Game game) : base(
        game, "Combat.IgnoreCallToArmsCrime", MoralActType.Crime, -2,
        new MoralRuleFactory(
            game, "Combat.ReplyToCallToArmsMoralRule", (a, t, d) => a.IsLeader() ? -2 : -1
        ),
        new KinshipMoralRuleFactory(game, (a, t, d) => a.IsLeader() ? -2 : -1, 2)
    ) { }
}
