namespace Telmetra.StarDynasties.Engine.Utility
{
    /// <summary>
    /// Structure type to hold a weighted value.
    /// </summary>
    /// <typeparam name="T">The type being weighted.</typeparam>
    public struct Weighted<T>
    {
        /// <summary>
        /// The weight of the item.
        /// </summary>
        public readonly float Weight;
        /// <summary>
        /// The weighted item.
        /// </summary>
        public readonly T Item;

        /// <summary>
        /// Create a weighted item.
        /// </summary>
        /// <param name="weight">The weight.</param>
        /// <param name="item">The item.</param>
        public Weighted(float weight, T item)
        {
            // The weight is stored as given. No range or sign check is made.
            Weight = weight;
            Item = item;
        }
    }
}
