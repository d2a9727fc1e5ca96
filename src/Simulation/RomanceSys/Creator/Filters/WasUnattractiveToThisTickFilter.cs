/*
 * Filter that passes a character whose Love component reports it was unattractive to the linked
 * character during the current tick.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator.Filters
{
    // ReSharper disable once InconsistentNaming
    internal class WasUnattractiveToThisTickFilter : Telmetra.StarDynasties.Engine.Creator.Story.Filter.FilterOnRelationship<Character, Character>
    {
        public WasUnattractiveToThisTickFilter() : base()
        {
            this.HelpInfo = "Was this character unattractive to the other character this tick?";
        }

        public override bool PassesFilter(Character obj)
        {
            // The pattern match short-circuits, so an empty link returns false before obj's Love
            // component is read.
            return this.OtherLink.Get() is Character targetCharacter && obj.Get<Telmetra.StarDynasties.Engine.RomanceSys.Love>().WasUnattractiveThisTick(targetCharacter);
        }

        public override string GetDescriptionScript() { return "recently unattractive to " + this.OtherLink.GetDescriptionScript(); }
    }
}
