using System.Collections.Generic;

using log4net;

using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Diagnostics;


namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    /// <summary>
    /// Extend the game to a specific domain, hence the name.
    /// 
    /// Use [Before ($ClassName)] and [After ($ClassName)] to define class ordering OR THERE WILL BE LOAD ERRORS.
    /// </summary>
    internal class Domain
    {
        /// <summary>
        /// Null until SetGameRef runs; IsEnabled depends on that.
        /// </summary>
        protected Game Game { get; private set; }
        protected List<IPlayerActionFactory> PlayerActionFactoryList { get; private set; }
        public IEnumerable<IPlayerActionFactory> PlayerActionFactories { get { return PlayerActionFactoryList; } }

        public bool IsEnabled { get { return Game != null; } }

        public Domain()
        {
            PlayerActionFactoryList = new List<IPlayerActionFactory>();
        }

        internal void SetGameRef(Game game)
        {
            this.Game = game;
        }

        /// <summary>
        /// Fires only once. Subsequent calls to NewGameGenerated do not fire this.
        /// </summary>
        public virtual void Awake() { }

        /// <summary>
        /// Fires for each instance of a new game during program execution.
        /// </summary>
        public virtual void NewGameGenerated() { }

        public virtual void GameLoaded() { }

        /// <summary>
        /// Fires after NewGameGenerated or GameLoaded.
        /// </summary>
        public virtual void Start() { }

        /// <summary>
        /// Fires before the next Start.
        /// </summary>
        public virtual void Stop() { }

        /// <summary>
        /// Fires after much of the loading procedures have completed.
        /// </summary>
        public virtual void IntegrityCheck(IntegrityReport integrityReport) { }

        public void AddPlayerActionFactory(IPlayerActionFactory factory)
        {
            PlayerActionFactoryList.Add(factory);
        }

        /// <summary>
        /// Removes only factories whose runtime type is exactly T, not subclasses of T.
        /// </summary>
        public void RemovePlayerActionFactory<T>()
        {
            var removeType = typeof(T);
            for(int i = 0; i < PlayerActionFactoryList.Count; i++)
            {
                if(PlayerActionFactoryList[i].GetType() == removeType)
                {
                    PlayerActionFactoryList.RemoveAt(i);
                    // Steps back after RemoveAt so the item shifted into slot i is checked too.
                    --i;
                }
            }
        }
    }
}
