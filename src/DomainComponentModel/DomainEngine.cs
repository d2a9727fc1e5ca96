/*
 * Finds every Domain subclass in the loaded assemblies, creates one instance of each, orders them
 * by Before/After and forwards the game lifecycle calls in that order. The constructor does all of
 * the loading, so the ordered list exists before any lifecycle method runs. Each domain gets the
 * game reference only after ordering. Most lifecycle calls log a domain's exception and go on to
 * the next domain, but GenerateNewGame lets it propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using log4net;

using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    class DomainEngine
    {
        private static ILog Log = LogManager.GetLogger(typeof(DomainEngine));

        private Game Game;

        private Dictionary<Type, Domain> TypeDomainMap = new Dictionary<Type, Domain>();
        private List<Domain> OrderedDomainList;

        public DomainEngine(Game game)
        {
            this.Game = game;
            LoadDomains();
        }

        /// <summary>
        /// Looks up exactly T and returns null when no domain of that exact type was created,
        /// including when T is only a base class of one.
        /// </summary>
        public T Get<T>() where T : Domain
        {
            Domain domain;
            TypeDomainMap.TryGetValue(typeof(T), out domain);
            return domain as T;
        }

        /// <summary>
        /// Returns the dictionary's values rather than the ordered list, so the enumeration order
        /// is not the Before/After order.
        /// </summary>
        public IEnumerable<Domain> GetAll()
        {
            return TypeDomainMap.Values;
        }

        internal void Awake()
        {
            DoSafelyForAllDomains(d => d.Awake());
        }

        internal void GenerateNewGame()
        {
            // This call is not wrapped, so an exception from one domain skips the remaining
            // domains and reaches the caller.
            DoForAllDomains(d => d.NewGameGenerated());
        }

        internal void FinishGameLoading()
        {
            DoSafelyForAllDomains(d => d.GameLoaded());
        }

        internal void Start()
        {
            DoSafelyForAllDomains(d => d.Start());
        }

        internal void Stop()
        {
            DoSafelyForAllDomains(d => d.Stop());
        }

        private void LoadDomains()
        {
            // Only assemblies loaded at this moment are searched. Abstract subclasses also match;
            // they fail in LoadDomain and are logged and skipped.
            var domainTypes = AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => assembly.GetTypes()).Where(type => type.IsSubclassOf(typeof(Domain)));
            foreach (Type domainType in domainTypes)
            {
                LoadDomain(domainType);
            }
            DirectedGraph<Domain> graph = PrepareDomainGraph();
            OrderedDomainList = graph.GetTopologicalSort().ToList();
            // Only domains that were created receive the game, and that is what Domain.IsEnabled
            // checks.
            DoSafelyForAllDomains(d => d.SetGameRef(Game));
        }

        private void LoadDomain(Type domainType)
        {
            // Type.EmptyTypes finds only a public parameterless constructor.
            if (domainType.GetConstructor(Type.EmptyTypes) == null)
            {
                Log.Error(domainType.FullName + " cannot be created because it does not expose a public parameterless constructor");
                return;
            }
            try
            {
                // A constructor that throws is logged, and that domain is left out of the map and
                // of every later step.
                TypeDomainMap.Add(domainType, (Domain)Activator.CreateInstance(domainType));
            }
            catch(Exception e)
            {
                Log.Error("Error while instantiating domain", e);
            }
        }

        private void DoForAllDomains(Action<Domain> action)
        {
            for (int i = 0; i < OrderedDomainList.Count; i++)
            {
                action(OrderedDomainList[i]);
            }
        }

        private void DoSafelyForAllDomains(Action<Domain> action)
        {
            foreach (var domain in OrderedDomainList)
            {
                try
                {
                    action(domain);
                }
                catch (Exception e)
                {
                    Log.Error("Exception while executing domain method", e);
                }
            }
        }

        private DirectedGraph<Domain> PrepareDomainGraph()
        {
            var graph = new DirectedGraph<Domain>();
            foreach (var currentPair in TypeDomainMap)
            {
                graph.AddNode(currentPair.Value);
                foreach (var attribute in currentPair.Key.GetCustomAttributes(typeof(Before), true))
                {
                    var beforeAttribute = attribute as Before;
                    Domain other;
                    // If the named type is null or has no created domain, the error is logged and
                    // no edge is added, so that constraint is ignored.
                    if (beforeAttribute.OtherType != null && TypeDomainMap.TryGetValue(beforeAttribute.OtherType, out other))
                    {
                        // The edge runs from this domain to the one named in Before; the After
                        // loop below adds edges in the reverse direction.
                        graph.AddEdge(currentPair.Value, other);
                    }
                    else
                    {
                        Log.Error(currentPair.Key.FullName + " has relative ordering instructions that are invalid");
                    }
                }
                foreach (var attribute in currentPair.Key.GetCustomAttributes(typeof(After), true))
                {
                    var afterAttribute = attribute as After;
                    Domain other;
                    if (afterAttribute.OtherType != null && TypeDomainMap.TryGetValue(afterAttribute.OtherType, out other))
                    {
                        graph.AddEdge(other, currentPair.Value);
                    }
                    else
                    {
                        Log.Error(currentPair.Key.FullName + " has relative ordering instructions that are invalid");
                    }
                }
            }
            return graph;
        }
    }
}
