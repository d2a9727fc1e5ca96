/*
 * Registers three selectable starting traits, each of which adds one effectiveness flag to the
 * player's house when applied. They are registered with scores of 1, 1 and -2.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    internal class EffectivenessStartingTrait : StartingTrait, IAutomaticallyInitializedType
    {
        readonly Func<Game, IEntityFlag> GetFlag;

        static EffectivenessStartingTrait()
        {
            GameConfig.AddStartingTrait(new EffectivenessStartingTrait("Effectiveness.StartingTrait.Cyberdyne", 1, (g) => CyberdyneFlag.Get(g, g.PlayerHouse)));
            GameConfig.AddStartingTrait(new EffectivenessStartingTrait("Effectiveness.StartingTrait.Diplomats", 1, (g) => DiplomatsFlag.Get(g, g.PlayerHouse)));
            GameConfig.AddStartingTrait(new EffectivenessStartingTrait("Effectiveness.StartingTrait.BadOpsec", -2, (g) => BadOpsecFlag.Get(g, g.PlayerHouse)));
        }

        public EffectivenessStartingTrait(string name, int score, Func<Game, IEntityFlag> getFlag) : base(name, score)
        {
            this.GetFlag = getFlag;
        }

        public override void Apply(Game game)
        {
            var flags = game.PlayerHouse.Get<EntityFlags>();
            // GetFlag runs on every Apply, so each application builds its own pooled flag for the
            // current player house. The flag is then stored in the house's EntityFlags under the
            // flag's own Name.
            var flag = GetFlag(game);
            flags.AddFlag(flag.Name, flag);
        }
    }
}
