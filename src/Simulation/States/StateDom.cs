/*
 * Collects entity states from the registered checkers and builds a telemetry report of the
 * distinct states in each entity population. Checkers are kept in a type graph and queried in its
 * order, and each checker's states are joined into one sequence. Awake registers the domain as a
 * telemetry source. The report walks characters, houses, star systems, factions and leagues in
 * turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.States
{
    internal class StateDom : Domain, ITelemetryReportSource
    {
        public override void Awake()
        {
            Game.Telemetry.RegisterTelemetrySource(this);
        }

        private readonly DirectedTypeGraph<IEntityStateChecker> 
            Checkers = new DirectedTypeGraph<IEntityStateChecker>();

        public void AddChecker(IEntityStateChecker checker)
        {
            Checkers.AddInstance(checker);
        }

        /// <summary>
        /// A null time means the galaxy's current time at the moment GetStates is called; the
        /// result is lazy, so checkers run only when it is enumerated.
        /// </summary>
        public IEnumerable<IEntityState> GetStates(Entity entity, WorldTime atTime = null)
        {
            if (atTime == null)
            {
                atTime = Game.Galaxy.CurrentTime;
            }

            // States follow the graph's ordering of checkers, and within each checker the order it
            // yields them.
            return Checkers.GetOrdered().
                SelectMany(c => c.Get(entity, atTime));
        }

        public LazyText GetTelemetryReport()
        {
            LazyText report = LazyText.Get();
            report.Append(Environment.NewLine + "Unique States across Character Population");
            AppendUniqueStates(report, Game.Galaxy.CharacterList);

            report.Append(Environment.NewLine + "Unique States across House Population");
            AppendUniqueStates(report, Game.Galaxy.HouseList);
            
            report.Append(Environment.NewLine + "Unique States across Star System Population");
            AppendUniqueStates(report, Game.Galaxy.AllStarSystemList);

            report.Append(Environment.NewLine + "Unique States across Faction Population");
            AppendUniqueStates(report, Game.Galaxy.FactionList);

            report.Append(Environment.NewLine + "Unique States across League Population");
            AppendUniqueStates(report, Game.Galaxy.LeagueList);

            return report;
        }

        /// <summary>
        /// Skips disabled entities and keeps the first state seen for each text, so two states with
        /// the same text but different icons are listed once, with the first icon.
        /// </summary>
        private void AppendUniqueStates<T>(LazyText report, IList<T> entityList) where T : Entity
        {
            var reportDict = new Dictionary<string, IEntityState>();
            for (var i = 0; i < entityList.Count; i++)
            {
                if (entityList[i].IsEnabled)
                {
                    foreach (var entityState in GetStates(entityList[i]))
                    {
                        if (!reportDict.ContainsKey(entityState.Text))
                        {
                            reportDict[entityState.Text] = entityState;
                        }
                    }
                }
            }

            foreach (var reportEntity in reportDict.Values)
            {
                report.Append(Environment.NewLine + " - " + reportEntity.Text
                              + " (" + reportEntity.Image.ID + ")");
            }

            // Together with the newline that starts each heading, this leaves a blank line before
            // the next section.
            report.Append(Environment.NewLine);
        }
    }
}
