/*
 * Lets the story hold at most one ordering for type T and acts as that ordering itself: Compare
 * forwards to the chosen child. Children are created from serialized data by a factory that
 * registers an ascending and a descending ordering for each numeric property of T.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Ordering
{
    internal class OrderingPicker<T> : StoryLimitedCollectionNode<IOrdering<T>>, IOrdering<T>
        where T : class
    {
        /// <summary>
        /// One factory is shared by all pickers of the same T.
        /// </summary>
        private static StoryOrderingFactory<T> OrderingFactory = new StoryOrderingFactory<T>();

        public OrderingPicker()
            : base("Ordering", null, 1, false)
        {
            this.MaxChildren = 1;
            // The chosen ordering is written into the parent's element under the name "Ordering".
            this.Serialization.Mode = SerializationMode.AppendToParent;
            this.Serialization.DynamicChildName = "Ordering";
            this.Serialization.DynamicChildFactory = OrderingFactory;
        }

        /// <summary>
        /// Null when no ordering has been picked yet.
        /// </summary>
        private System.Collections.Generic.IComparer<T> Comparer { get { return this.NumChildren == 0 ? null : this.GetDynamicChild(0) as IOrdering<T>; } }

        /// <summary>
        /// Validity depends only on an ordering having been picked.
        /// </summary>
        public override bool IsValid { get { return this.Comparer != null; } }

        public int Compare(T x, T y)
        {
            // Requires a picked ordering. With none, Comparer is null and this throws.
            return this.Comparer.Compare(x, y);
        }
    }

    internal class StoryOrderingFactory<T> : StoryChildNodeFactory<IOrdering<T>>
        where T : class
    {
        public StoryOrderingFactory()
            : base(true)
        {
            // Both directions are registered for each numeric property, and the blueprint-name
            // functions keep them apart when loaded.
            this.AddWrapperBlueprints<INumericProperty<T>>(OrderingOnNumericProperty<T>.GetBlueprintName, OrderingOnNumericProperty<T>.GetReadableName, p => new OrderingOnNumericProperty<T>(p, true));
            this.AddWrapperBlueprints<INumericProperty<T>>(OrderingOnNumericProperty<T>.GetBlueprintNameDesc, OrderingOnNumericProperty<T>.GetReadableNameDesc, p => new OrderingOnNumericProperty<T>(p, false));
        }
    }
}
