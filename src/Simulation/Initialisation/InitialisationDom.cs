/*
 * Sets up a new game once the map exists: Awake fetches the other domains and builds the
 * generators, and NewGameGenerated runs the hierarchy generator and then the population generator.
 * The player's house is picked either uniformly from populated capital systems or by the revised
 * method. That method ranks enabled factions by their leader's utility, takes a middle band, and
 * draws from that band at random until every registered picker accepts a candidate. On success it
 * sets the player house, trims history to the player character and applies start customization; on
 * failure it counts the attempt in the config.
 */
using log4net;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation.Customization;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation.InitialHierarchy;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation.InitialPopulation;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Initialisation
{
    [After(typeof(MapDom))]
    internal class InitialisationDom : Domain
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(InitialisationDom));

        private CoreDom CoreDom;
        private EconomyDom Economy;
        private ProximityDom Proximity;
        private WarDom Wars;
        private PoliticsDom Politics;

        private PersonalDom PersonalDom;

        private InitialHierarchyGenerator InitialHierarchy;
        private InitialPopulationGenerator InitialPopulation;
        private CustomizeStart CustomizeStart;
        /// <summary>
        /// Works only after Awake has created CustomizeStart.
        /// </summary>
        public LastNameCustomizer LastNameCustomizer
        {
            get { return CustomizeStart.LastNameCustomizer; }
        }

        /// <summary>
        /// Every registered picker must accept a faction for it to be chosen in the revised
        /// selection.
        /// </summary>
        private List<IPlayerFactionPicker> PlayerFactionPickerList = new List<IPlayerFactionPicker>();

        #region Main Code

        public override void Awake()
        {
            CoreDom = Game.Domains.Get<CoreDom>();
            Proximity = Game.Domains.Get<ProximityDom>();
            Economy = Game.Domains.Get<EconomyDom>();
            Wars = Game.Domains.Get<WarDom>();
            Politics = Game.Domains.Get<PoliticsDom>();
            PersonalDom = Game.Domains.Get<PersonalDom>();

            InitialHierarchy = new InitialHierarchyGenerator(Game);
            InitialPopulation = new InitialPopulationGenerator(Game);
            CustomizeStart = new CustomizeStart(Game);
        }

        public override void NewGameGenerated()
        {
            InitialHierarchy.Generate();
            InitialPopulation.Generate();
        }

        public void AddPlayerFactionPicker(IPlayerFactionPicker picker)
        {
            PlayerFactionPickerList.Add(picker);
        }

        public void SetPlayerHouseAtRandom()
        {
            // Takes the ruling house of a uniformly chosen populated capital system and makes it
            // the player's house.
            List<StarSystem> viableStarSystems = Game.Galaxy.AllStarSystemList.Where(s => s.IsPopulated() && s.IsCapitalSystem()).ToList();
            House ourHouse = viableStarSystems[Game.Random.Next(viableStarSystems.Count)].RulingHouse;

            CoreDom.PlayerManagement.SetPlayerHouse(ourHouse);
        }

        /// <returns> True if succeeded in setting a faction. False if not.</returns>
        public bool TrySetPlayerHouseAndReportSuccessRevised(GameConfig config)
        {
            Log.Debug("Choosing player faction");

            NegotiationDom negotiation = Game.Domains.Get<NegotiationDom>();

            // All three lists are pooled and handed back when the using block ends. Utilities are
            // added in the same index order as viableFactions.
            using (PooledList<Faction> viableFactions = PooledList<Faction>.Get(Game.Galaxy.FactionList.Count))
            using (PooledList<float> viableFactionsUtility = PooledList<float>.Get(viableFactions.Count))
            using (PooledList<Faction> preferredFactions = PooledList<Faction>.Get(viableFactions.Count))
            {
                for (int i = 0; i < Game.Galaxy.FactionList.Count; i++)
                {
                    Faction faction = Game.Galaxy.FactionList[i];
                    if (faction.IsEnabled)
                    {
                        viableFactions.Add(faction);
                    }
                }

                for (int i = 0; i < viableFactions.Count; i++)
                {
                    Character factionLeader = viableFactions[i].GetCurrentLeader();
                    // A faction without a leader gets float.MinValue, which puts it at the extreme
                    // of the utility ordering.
                    float utility = factionLeader == null ? float.MinValue : negotiation.PrototypicalUtility.Evaluate(factionLeader);

                    viableFactionsUtility.Add(utility);
                }

                viableFactionsUtility.QuickSort(viableFactions);

                for (int i = 0; i < viableFactions.Count; i++)
                {
                    Log.Debug("Starting using " + viableFactions[i] + " has utility " + viableFactionsUtility[i]);
                }

                // Only the faction list is reversed before the middle band is taken.
                viableFactions.Reverse();

                // The band runs from two-fifths to three-fifths of the list. Ten factions give
                // lowIndex 4 and highIndex 6, so positions 4 to 6. One faction gives 1 and 0, so
                // nothing qualifies and the method returns false.
                int lowIndex = (int)System.Math.Ceiling(viableFactions.Count * 2f / 5f);
                int highIndex = (int)System.Math.Floor(viableFactions.Count * 3f / 5f);

                for (int i = lowIndex; i <= highIndex && i < viableFactions.Count; i++)
                {
                    preferredFactions.Add(viableFactions[i]);
                }

                Faction pickedFaction = null;

                // Draws are made without replacement: each candidate is removed whether it passes
                // or not, so there is at most one try per preferred faction.
                while (pickedFaction == null && preferredFactions.Count > 0)
                {
                    // Only entered while at least one preferred faction remains.
                    pickedFaction = preferredFactions[Game.Random.Next(preferredFactions.Count)];
                    preferredFactions.Remove(pickedFaction);

                    for (int i = 0; i < PlayerFactionPickerList.Count; i++)
                    {
                        // A single rejection clears the candidate and skips the remaining pickers.
                        if (!PlayerFactionPickerList[i].IsValidCandidate(pickedFaction))
                        {
                            pickedFaction = null;
                            break;
                        }
                    }
                }

                if (pickedFaction == null)
                {
                    // The failure is counted in the config, and the player house is left unset.
                    config.NumSetPlayerAttempts++;
                    return false;
                }
                else
                {
                    Log.Debug("Picking " + pickedFaction + " with utility " + negotiation.PrototypicalUtility.Evaluate(pickedFaction.GetCurrentLeader()));

                    House ourHouse = pickedFaction.GetLeadingHouse();
                    // The house is set first, then history is trimmed to the player character, and
                    // then the start customization runs.
                    CoreDom.PlayerManagement.SetPlayerHouse(ourHouse, false);
                    Game.UpdateHistory.TrimToPlayerCharacter();

                    CustomizeStart.Do(config);
                }

                return true;
            }
        }

        #endregion
    }
}
