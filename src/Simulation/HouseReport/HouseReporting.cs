/*
 * Gathers report lines for the player's house and emits them as one house report update. During
 * the turn, callers queue lines through AddReportLine or through the extension that accepts a null
 * component. GenerateReport is called from the player's pre-turn listener. It wraps the queued
 * change records in a single update, located at the home system and shown to the head, and then
 * empties the queue.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.HouseReport
{
    [AttachOnEnable(typeof(House))]
    [DetachOnDisable]
    internal class HouseReporting : HouseComponent
    {
        private List<EventUpdateChangeRecord> RecordList;

        public void AddReportLine(string scriptKey, object param0 = null, object param1 = null, object param2 = null, object param3 = null, object param4 = null)
        {
            // Lines for non-player houses are dropped. The list is only created when the first
            // line is kept.
            if (House.IsPlayerHouse())
            {
                (RecordList ?? (RecordList = new List<EventUpdateChangeRecord>())).Add(EventUpdateChangeRecord.Get(Game, scriptKey, param0, param1, param2, param3, param4));
            }
        }

        public void GenerateReport()
        {
            // Skipped when no lines are queued, so no empty report update is opened.
            if (House.IsPlayerHouse() && RecordList != null && RecordList.Count > 0)
            {
                var update = Game.Events.OpenUpdate("General.HouseReportUpdate", ContextWhileOpen.Normal);
                update.SetLocation(House.HomeSystem);
                update.AddShownAdditionalToCharacter(House.GetCurrentHead());
                update.SetParameter("House", House);

                for (int i = 0; i < RecordList.Count; i++)
                {
                    Game.Events.AddChangeRecord(RecordList[i]);
                }
                
                // Clearing the list stops these lines from being reported again next turn.
                RecordList.Clear();
                Game.Events.CloseUpdate(update);
            }
        }
    }

    internal static class HouseReportingExtensions
    {
        public static void AddReportLineSafe(this HouseReporting houseReporting, string scriptKey, object param0 = null, object param1 = null, object param2 = null, object param3 = null, object param4 = null)
        {
            if (houseReporting != null)
            {
                houseReporting.AddReportLine(scriptKey, param0, param1, param2, param3, param4);
            }
        }
    }
}
