/*
 * Creates the four punishment scripts (fine, execution, exile and torture) in Awake and exposes
 * them as properties. The punishment AI reads their crime objects, such as
 * TortureCharacter.TortureCrime. The After attribute names TraitDom, and Start is empty.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Traits;

namespace Telmetra.StarDynasties.Engine.Punishment
{
    [After(typeof(TraitDom))]
    class PunishmentDom : Domain
    {
        public Simulation.Punishment.Scripts.ExecuteCharacter ExecuteCharacter { get; private set; }
        public Simulation.Punishment.Scripts.ExileCharacter ExileCharacter { get; private set; }
        public Simulation.Punishment.Scripts.TortureCharacter TortureCharacter { get; private set; }
        public Simulation.Punishment.Scripts.LevyFine LevyFine { get; private set; }
        
        public override void Awake()
        {
            LevyFine = new Simulation.Punishment.Scripts.LevyFine(Game);
            ExecuteCharacter = new Simulation.Punishment.Scripts.ExecuteCharacter(Game);
            ExileCharacter = new Simulation.Punishment.Scripts.ExileCharacter(Game);
            TortureCharacter = new Simulation.Punishment.Scripts.TortureCharacter(Game);
        }
        
        public override void Start()
        {
        }
    }
}
