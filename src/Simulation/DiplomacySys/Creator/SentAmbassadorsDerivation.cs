/*
 * Story derivation that maps a house to the characters it has sent as ambassadors, read from the
 * house's diplomacy component.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.DiplomacySys.Creator
{
    internal class SentAmbassadorsDerivation : Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements.Derivation<Character, House>
    {
        protected override void Derive(House house)
        {
            Telmetra.StarDynasties.Engine.DiplomacySys.HouseDiplomacy houseDiplomacy = house.Get<Telmetra.StarDynasties.Engine.DiplomacySys.HouseDiplomacy>();
            // A house without a diplomacy component contributes no characters instead of failing,
            // so deriving over several houses simply skips such houses.
            if (houseDiplomacy != null)
            {
                AddDerived(houseDiplomacy.SentAmbassadors);
            }
        }
        /// <summary>
        /// Wording placed ahead of the source house when the derived ambassadors are described
        /// together.
        /// </summary>
        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the ambassadors sent by ";
        }
        public SentAmbassadorsDerivation() {}
    }
}
