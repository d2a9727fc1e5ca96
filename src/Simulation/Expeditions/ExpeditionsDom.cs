/*
 * Domain for expeditions. It holds the shared icon and text element, the marker parameter set on
 * expedition event updates, and the list of expedition story events, which it registers with the
 * story events domain during Awake.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Expeditions
{
    internal class ExpeditionsDom : Domain
    {
        public static readonly SimpleImageRef EPIcon = new SimpleImageRef("expeditions", ColorLibrary.GetColor(HouseRole.Technology));
        public static readonly SimpleTextElement EPIconElement = new SimpleTextElement(Parameters.GetString("General.ExpeditionPoints"), EPIcon);

        public const string ExpeditionsUpdateMarker = "__EXPEDITIONSEVENT__";

        public StoryEventsList<ExpeditionsStoryEvent, Character> ExpeditionsEvents { get; private set; }

        public override void Awake()
        {
            Game.Domains.Get<StoryEventsDom>().Add(ExpeditionsEvents = new StoryEventsList<ExpeditionsStoryEvent, Character>(Game, false));
            // Adds a line to the Technology role description. When s is 25 the line shows 75 + 25
            // = 100 points per turn and 1300 / 100 = "13.0" turns per event. Every other role gets
            // null.
            Game.Domains.Get<RolesDom>().AddHouseRoleLine((h,r,s)=> {
                if (r == HouseRole.Technology)
                {
                    return Parameters.Format("Roles.HouseRoleLine.Technology.Expeditions",
                    "Amount", GalaxyExpeditions.GetPointsPerTurn(s),
                    "Turns", GalaxyExpeditions.GetTurnsPerEvent(s).ToString("n1"));
                }
                return null;
            });
        }
    }
}
