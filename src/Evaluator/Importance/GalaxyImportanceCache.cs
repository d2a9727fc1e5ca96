/*
 * Keeps two galaxy-wide cut-offs, HighestThreshold and HighThreshold, which the historic-heuristic
 * importance rule compares each character's PlayerHistoryHeuristic against. After each tick that
 * has a player character, PrepDataset copies the player's known characters and their heuristics
 * into two parallel lists. It sorts both lists together and then reverses them. The thresholds are
 * then re-derived from the value at index 2. The same lists feed an internal debug view.
 * HighestThreshold is never below HighThreshold, since both take the maximum of the same value,
 * with floors of 0.6 and 0.3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance
{
    [AttachOnCreate(typeof(Galaxy), false)]
    internal class GalaxyImportanceCache : GalaxyComponent, IPostTickEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled, IDebugGetDataFactory
    {
        private const int NumberOfCharactersAtHighest = 3;
        private const int NumberOfCharactersAtHigh = 3;
        private const float MinValidHighestThreshold = 0.6f;
        private const float MinValidHighThreshold = 0.30f;

        /// <summary>
        /// Parallel lists: index i of KnownCharacterList and index i of PlayerHistoryHeuristicList
        /// refer to the same character. Every PrepDataset call clears and rebuilds both, whether it
        /// comes from the tick or from the debug view.
        /// </summary>
        private readonly List<Character> KnownCharacterList = new List<Character>();
        private readonly List<float> PlayerHistoryHeuristicList = new List<float>();

        public float HighestThreshold { get; private set; }
        public float HighThreshold { get; private set; }

        /// <summary>
        /// Both thresholds start at their floors, so rules that read them before the first tick
        /// with a player character still get usable values.
        /// </summary>
        public override void OnAttach()
        {
            HighestThreshold = MinValidHighestThreshold;
            HighThreshold = MinValidHighThreshold;
        }

        public void PostTickEvent()
        {
            // Without a player character, the thresholds keep the values they last held.
            if (Game.PlayerCharacter == null)
            {
                return;
            }

            PrepDataset();

            // The third-ranked heuristic sets both thresholds, each kept at or above its floor.
            // For example, a third value of 0.45 gives Highest 0.6 and High 0.45.
            // With fewer than three known characters both thresholds sit at their floors.
            var thirdHeuristic = PlayerHistoryHeuristicList.Count > 2 ? PlayerHistoryHeuristicList[2] : float.MinValue;
            HighestThreshold = Math.Max(MinValidHighestThreshold, thirdHeuristic);
            HighThreshold = Math.Max(MinValidHighThreshold, thirdHeuristic);
        }

        IEnumerable<DebugGetData> IDebugGetDataFactory.GetDebugGetDatas()
        {
            yield return 
                new DebugGetData(
                    "Show Characters Ranked by Player History Heuristic",
                    DebugVisibility.Internal,
                    GetDebugData);
        }

        private void PrepDataset()
        {
            var playerCharacter = Game.PlayerCharacter;

            KnownCharacterList.Clear();
            PlayerHistoryHeuristicList.Clear();

            for (var i = 0; i < playerCharacter.KnownCharacterList.Count; i++)
            {
                KnownCharacterList.Add(playerCharacter.KnownCharacterList[i]);
                // Each known character must carry a CharacterImportanceCache, since the
                // component's heuristic is read directly.
                PlayerHistoryHeuristicList.Add(playerCharacter.KnownCharacterList[i].Get<CharacterImportanceCache>().PlayerHistoryHeuristic);
            }

            // The character list is passed along with the heuristics so the pairing survives the
            // sort, and reversing both the same way keeps it afterwards.
            Sorting.QuickSort(PlayerHistoryHeuristicList, KnownCharacterList);

            PlayerHistoryHeuristicList.Reverse();
            KnownCharacterList.Reverse();
        }
        
        private LazyText GetDebugData()
        {
            // Rebuilds the lists on demand, so the debug text shows current heuristics rather than
            // those from the last tick. Values are formatted to two decimals.
            PrepDataset();

            var output = LazyText.Get();
            for (var i = 0; i < KnownCharacterList.Count; i++)
            {
                output.Append(KnownCharacterList[i].GetName(true) + ", Heuristic: " + PlayerHistoryHeuristicList[i].ToString("n2") + Environment.NewLine);
            }
            return output;
        }
    }
}
