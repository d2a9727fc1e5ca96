namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    /// <summary>
    /// !!BE WARNED!!
    /// 
    /// Only put non-persistent things in here. Making something persisted is morbidly easy, so you would wind up
    /// with persisted data you don't want persisted.
    /// 
    /// Component classes extend game functionality in a modular manner.
    /// Make sure that your class is attached on the correct event(s).
    /// For example:
    /// 
    /// [AttachOnCreate(typeof(Character))]
    /// class WorkerComponent : CharacterComponent
    /// {
    ///   public int WorkedCount = 0;
    /// }
    ///
    /// You can target the following events with an Attribute:
    /// OnCreate, OnEnable
    /// </summary>
    class Component : IIdentifiesIfEnabled
    {
        /// <summary>
        /// Set only through SetRefs; null until the component has been attached.
        /// </summary>
        public Game Game { get; private set; }
        internal Entity Entity { get; private set; }

        /// <summary>
        /// This is actually forced into this class by the event injection design pattern.
        /// We are trying to be generous with how much freedom we give library implementors
        /// but we don't use that generosity to let them modify arbitrary entity types.
        /// </summary>
        internal void SetRefs(Game game, Entity entity)
        {
            this.Game = game;
            this.Entity = entity;
        }

        public bool IsEnabled
        {
            // A detached component, with no entity, always reports disabled.
            get { return Entity != null && Entity.IsEnabled; }
        }

        public override string ToString()
        {
            // The null-conditional keeps ToString working after the component has lost its entity.
            return GetType().Name + " attached to (" + Entity?.ToString() + ")";
        }

        public virtual void OnAttach() { }

        public virtual void OnCreate() { }

        public virtual void OnStart() { }

        /// <summary>
        /// OnEnable occurs:
        /// (-) After an entity is constructed.
        /// (-) After an entity load is complete(if it was enabled when the load was complete).
        /// (-) After an entity which was disabled before has been enabled.
        /// 
        /// OnEnable does not occur:
        /// (-) After an entity load is complete (if it was disabled when the load was complete).
        /// (-) After an entity which was enabled before has been enabled.
        /// </summary>
        public virtual void OnEnable() { }

        /// <summary>
        /// OnDisable occurs:
        /// (-) After an entity that was enabled has been disabled.
        /// </summary>
        public virtual void OnDisable() { }

        /// <summary>
        /// Does nothing when the component is not attached to an entity.
        /// </summary>
        protected void Detach()
        {
            if (Entity != null)
            {
                Entity.Remove(this);
            }
        }
    }
}
