/*
 * Keeps the game's list of update chains and a matching list of visible graphs, one per chain,
 * built on demand. Chains arrive through AddChain or on load, are pruned by TrimToPlayerCharacter
 * and emptied by Clear. These mark the graphs stale, and the next GetGraphList or AddChain
 * disposes the old graphs and rebuilds them from the chains.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Evaluator
{
    internal class UpdateHistory : IPersistable, IInitializable
    {
        private static ILog Log = LogManager.GetLogger(typeof(UpdateHistory));
        
        private Game Game;
        private XList<UpdateChain> _UpdateChainList;
        private XList<VisibleUpdateGraph> GraphList;
        private bool GraphListNeedsPopulation;

        public IList<UpdateChain> UpdateChainList
        {
            get { return _UpdateChainList.AsReadOnlyReuse(); }
        }

        [PersistableProperty]
        private IEnumerable<UpdateChain> UpdateChainPersistence
        {
            get { return _UpdateChainList; }
            set { _UpdateChainList = new XList<UpdateChain>(value); }
        }

        internal UpdateHistory(Game game)
        {
            _UpdateChainList = new XList<UpdateChain>();

            Initialize(game);
        }

        public void Initialize(Game game)
        {
            Game = game;
            // Setting the flag here means the graphs are rebuilt on first use after construction,
            // or whenever Initialize runs again.
            GraphListNeedsPopulation = true;
        }

        public IList<VisibleUpdateGraph> GetGraphList()
        {
            CheckGraphList();
            return GraphList.AsReadOnlyReuse();
        }

        internal void AddChain(UpdateChain chain)
        {
            // The pending rebuild must run before the chain is added. Otherwise the rebuild would
            // already include the new chain, and the Add below would give it a second graph.
            CheckGraphList();

            _UpdateChainList.Add(chain);

            GraphList.Add(VisibleUpdateGraph.Get(Game, 0, chain));
        }

        internal void TrimToPlayerCharacter()
        {
            for (int i = 0; i < _UpdateChainList.Count; i++)
            {
                UpdateChain chain = _UpdateChainList[i];

			    chain.TrimToPlayerCharacter();

                if (chain.UpdateList.Count == 0)
                {
                    // Stepping i back revisits the index that the next chain shifted into, so
                    // adjacent empty chains are all removed. Example: with chains [X empty, Y
                    // empty, Z], X goes at i = 0, i returns to 0, Y goes, and Z stays.
                    _UpdateChainList.RemoveAt(i);
                    --i;
                }
            }

            GraphListNeedsPopulation = true;
        }

        public void Clear()
        {
            _UpdateChainList.Clear();
            GraphListNeedsPopulation = true;
        }

        private void CheckGraphList()
        {
            if (GraphList == null)
            {
                GraphList = new XList<VisibleUpdateGraph>();
            }

            if (GraphListNeedsPopulation)
            {
                // The old graphs are disposed, not just dropped, before one graph is rebuilt per
                // chain in order.
                MemoryHelper.DisposeContentsAndClear(GraphList);

                for (int i = 0; i < _UpdateChainList.Count; i++)
                {
                    GraphList.Add(VisibleUpdateGraph.Get(Game, 0, _UpdateChainList[i]));
                }

                GraphListNeedsPopulation = false;
            }
        }
    }

}
