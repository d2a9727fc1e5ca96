/*
 * Reuses one dummy League and one dummy Faction, stored on the galaxy's GalaxyCore, whenever a
 * masked league or faction is requested, instead of creating new entities. CreateLeague and
 * CreateFaction enable the dummy, link it through CoreDom.MaskedEdgeChanges and register this
 * object with NegotiationDom.MaskResetter. ClearMasking disables both dummies and frees them for
 * the next request. Only one masked league and one masked faction can be in use until it runs.
 * NewGameGenerated or GameLoaded must run first so that both dummy fields are set.
 */
using System;
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
    internal class CoreNodeChangesMasked : IResettableMask
    {
        private readonly Game Game;

        private readonly CoreDom CoreDom;
        private readonly NegotiationDom NegotiationDom;

        /// <summary>
        /// Each flag marks its dummy as handed out; the Create methods set it and ClearMasking
        /// resets it.
        /// </summary>
        private bool IsMaskingUsingDummyLeague = false;
        private League DummyLeague;
        private bool IsMaskingUsingDummyFaction = false;
        private Faction DummyFaction;

        public CoreNodeChangesMasked(Game game)
        {
            this.Game = game;

            this.CoreDom = this.Game.Domains.Get<CoreDom>();
            this.NegotiationDom = this.Game.Domains.Get<NegotiationDom>();
        }

        /// <summary>
        /// Releases both dummies whichever one was used, so Disable is also called on an unused
        /// dummy, and both fields must already be set.
        /// </summary>
        public void ClearMasking()
        {
            this.IsMaskingUsingDummyLeague = false;
            this.DummyLeague.Disable();

            this.IsMaskingUsingDummyFaction = false;
            this.DummyFaction.Disable();
        }

        public void NewGameGenerated()
        {
            SetupDummy();
        }

        /// <summary>
        /// Takes the dummies saved on GalaxyCore; SetupDummy then creates only the one that is
        /// missing.
        /// </summary>
        public void GameLoaded()
        {
            DummyLeague = Game.Galaxy.Get<GalaxyCore>().MaskingDummyLeague;
            DummyFaction = Game.Galaxy.Get<GalaxyCore>().MaskingDummyFaction;
            if (DummyLeague == null || DummyFaction == null)
            {
                SetupDummy();
            }
        }
        #region public League CreateLeague(Faction masterFaction)
        /// <summary>
        /// Throws if the dummy league is already in use, then marks it used and registers for reset
        /// before enabling it. It then places the given faction in the dummy league and sets that
        /// faction as its master in the masked edges.
        /// </summary>
        public League CreateLeague(Faction masterFaction)
        {
            if (this.IsMaskingUsingDummyLeague)
            {
                throw new Exception("Cannot handle creation of multiple masked leagues");
            }
            this.IsMaskingUsingDummyLeague = true;
            this.NegotiationDom.MaskResetter.RegisterForReset(this);

            DummyLeague.Enable();

            this.CoreDom.MaskedEdgeChanges.ChangeLeagueOfFaction(masterFaction, DummyLeague);

            // Register masked master faction
            this.CoreDom.MaskedEdgeChanges.SetMasterFaction(masterFaction);

            return DummyLeague;
        }
        #endregion
        #region public Faction CreateFaction(StarSystem capitalSystem)
        /// <summary>
        /// Mirrors CreateLeague: the given system is moved into the dummy faction and set as its
        /// capital in the masked edges.
        /// </summary>
        public Faction CreateFaction(StarSystem capitalSystem)
        {
            if (this.IsMaskingUsingDummyFaction)
            {
                throw new Exception("Cannot handle creation of multiple masked factions");
            }
            this.IsMaskingUsingDummyFaction = true;
            this.NegotiationDom.MaskResetter.RegisterForReset(this);

            DummyFaction.Enable();

            this.CoreDom.MaskedEdgeChanges.ChangeFactionOfStarSystem(capitalSystem, DummyFaction);

            // Register masked capital system
            this.CoreDom.MaskedEdgeChanges.SetCapitalSystem(capitalSystem);

            return DummyFaction;
        }
        #endregion

        /// <summary>
        /// Creates any missing dummy through CoreDom.NodeChanges, which registers it with the Game
        /// without enabling it, and saves it on GalaxyCore so a later GameLoaded finds it.
        /// </summary>
        private void SetupDummy()
        {
            if (DummyLeague == null)
            {
                DummyLeague = CoreDom.NodeChanges.CreateLeague();
                Game.Galaxy.Get<GalaxyCore>().MaskingDummyLeague = DummyLeague;
            }
            if (DummyFaction == null)
            {
                DummyFaction = CoreDom.NodeChanges.CreateFaction();
                Game.Galaxy.Get<GalaxyCore>().MaskingDummyFaction = DummyFaction;
            }
        }
        #region Logging
        private static ILog Log = LogManager.GetLogger(typeof(CoreNodeChangesMasked));
        #endregion
    }
}
