#region

using System;

#endregion

namespace Telmetra.StarDynasties.Engine.Utility
{
    /// <summary>
    /// A tuple of two objects.
    /// </summary>
    /// <typeparam name="T1">The first type.</typeparam>
    /// <typeparam name="T2">The second type.</typeparam>
    public class Tuple<T1, T2>
    {
        /// <summary>
        /// The first value in the tuple.
        /// </summary>
        public T1 Item1;

        /// <summary>
        /// The second value in the tuple.
        /// </summary>
        public T2 Item2;

        /// <summary>
        /// Create an empty tuple.
        /// </summary>
        public Tuple()
        {
        }

        /// <summary>
        /// Create a tuple with values in it.
        /// </summary>
        /// <param name="item1">The first value.</param>
        /// <param name="item2">The second value.</param>
        public Tuple(T1 item1, T2 item2)
        {
            // This is the engine's own Tuple class, which has mutable fields and no Equals
            // override, so two tuples compare by reference.
            Item1 = item1;
            Item2 = item2;
        }

        /// <summary>
        /// Create a tuple from another tuple (copy constructor).
        /// </summary>
        /// <param name="master">The tuple to simulate.</param>
        public Tuple(Tuple<T1, T2> master)
        {
            // A shallow copy: reference-type items are shared with the source tuple.
            Item1 = master.Item1;
            Item2 = master.Item2;
        }

        /// <summary>
        /// Provide a string representation.
        /// </summary>
        /// <returns>Returns a string representation, denoted using angle brackets of
        /// the form &lt;Item1,Item2&gt;.  Tuples composed of tuples will be displayed
        /// with a nested angle bracket notation.</returns>
        public override string ToString()
        {
            // Null items print as "null" instead of throwing.
            return "<" + ((Item1 == null) ? "null" : Item1.ToString()) +
                   "," + ((Item2 == null) ? "null" : Item2.ToString()) + ">";
        }
    }

    /// <summary>
    /// A tuple of three items.  Extends the basic idea of Tuple (a pair) to provide a triple.
    /// </summary>
    /// <typeparam name="T1">The type of the first item.</typeparam>
    /// <typeparam name="T2">The type of the second item.</typeparam>
    /// <typeparam name="T3">The type of the third item.</typeparam>
    public class Triple<T1, T2, T3>
    {
        /// <summary>
        /// The first item in the triple.
        /// </summary>
        public T1 Item1;

        /// <summary>
        /// The second item in the triple.
        /// </summary>
        public T2 Item2;

        /// <summary>
        /// The third item in the triple.
        /// </summary>
        public T3 Item3;

        /// <summary>
        /// Create an empty triple.
        /// </summary>
        public Triple()
        {
        }

        /// <summary>
        /// Create a triple with specific values in it.
        /// </summary>
        /// <param name="item1">The first value.</param>
        /// <param name="item2">The second value.</param>
        /// <param name="item3">The third value.</param>
        public Triple(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }

        /// <summary>
        /// A copy constructor (copy the values from the master to the new triple).
        /// </summary>
        /// <param name="master">The triple to copy.</param>
        public Triple(Triple<T1, T2, T3> master)
        {
            Item1 = master.Item1;
            Item2 = master.Item2;
            Item3 = master.Item3;
        }

        /// <summary>
        /// Return a human readable representation of this triple.
        /// </summary>
        /// <returns>A human readable representation of the form &lt;item,item,item&gt;.</returns>
        public override string ToString()
        {
            return "<" + ((Item1 == null) ? "null" : Item1.ToString()) +
                "," + ((Item2 == null) ? "null" : Item2.ToString()) +
                "," + ((Item3 == null) ? "null" : Item3.ToString()) + ">";
        }

        /// <summary>
        /// Determine if this triple is equal to another triple if their types and values are the same.
        /// </summary>
        /// <param name="obj">The other triple.</param>
        /// <returns>True if the two triples contain equal values, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // Other types and a null obj compare as not equal.
            // Null items compare equal only to null items.
            var o = obj as Triple<T1, T2, T3>;
            if (o == null) return false;
            return object.Equals(Item1, o.Item1) &&
                   object.Equals(Item2, o.Item2) &&
                   object.Equals(Item3, o.Item3);
        }

        /// <summary>
        /// Produce a hash code for the triple.
        /// </summary>
        /// <returns>The hashcode of the triple.</returns>
        public override int GetHashCode()
        {
            // Null items are skipped rather than mixed in, so a null in one slot can hash like a
            // shorter triple. Equal triples still hash equally.
            var hash = 17;
            if (Item1 != null)
                hash = hash*23 + Item1.GetHashCode();
            if (Item2 != null)
                hash = hash*23 + Item2.GetHashCode();
            if (Item3 != null)
                hash = hash*23 + Item3.GetHashCode();
            return hash;
        }
    }

    /// <summary>
    /// A tuple of four values.
    /// </summary>
    /// <typeparam name="T1">The first value type.</typeparam>
    /// <typeparam name="T2">The second value typed.</typeparam>
    /// <typeparam name="T3">The third value type.</typeparam>
    /// <typeparam name="T4">The fourth value type.</typeparam>
    public class Quad<T1, T2, T3, T4>
    {
        /// <summary>
        /// The first value.
        /// </summary>
        public T1 Item1;

        /// <summary>
        /// The second value.
        /// </summary>
        public T2 Item2;

        /// <summary>
        /// The third value.
        /// </summary>
        public T3 Item3;

        /// <summary>
        /// The fourth value.
        /// </summary>
        public T4 Item4;

        /// <summary>
        /// Create an empty quad.
        /// </summary>
        public Quad()
        {
        }

        /// <summary>
        /// Create a quad with specific values.
        /// </summary>
        /// <param name="item1">The first value.</param>
        /// <param name="item2">The second value.</param>
        /// <param name="item3">The third value.</param>
        /// <param name="item4">The fourth value.</param>
        public Quad(T1 item1, T2 item2, T3 item3, T4 item4)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
        }

        /// <summary>
        /// A copy constructor.
        /// </summary>
        /// <param name="master">The quad to copy.</param>
        public Quad(Quad<T1, T2, T3, T4> master)
        {
            Item1 = master.Item1;
            Item2 = master.Item2;
            Item3 = master.Item3;
            Item4 = master.Item4;
        }

        /// <summary>
        /// Get a human readable representation of the quad.
        /// </summary>
        /// <returns>Returns a human readable representation of the quad.</returns>
        public override string ToString()
        {
            return "<" + ((Item1 == null) ? "null" : Item1.ToString()) +
                   "," + ((Item2 == null) ? "null" : Item2.ToString()) +
                   "," + ((Item3 == null) ? "null" : Item3.ToString()) +
                   "," + ((Item4 == null) ? "null" : Item4.ToString()) + ">";
        }

        /// <summary>
        /// Determine if this quad is equal to another quad.
        /// </summary>
        /// <param name="obj">The other quad.</param>
        /// <returns>True if this object is equal to the provided one, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // Same rules as Triple.Equals: a wrong type or a null argument is not equal, and null
            // items compare equal only to null items.
            var o = obj as Quad<T1, T2, T3, T4>;
            if (o == null) return false;
            return object.Equals(Item1, o.Item1) &&
                   object.Equals(Item2, o.Item2) &&
                   object.Equals(Item3, o.Item3) &&
                   object.Equals(Item4, o.Item4);
        }

        /// <summary>
        /// Get a hashed based on the values of the quad.
        /// </summary>
        /// <returns>Returns a hashcode based on the value of the quad.  Sorry if you needed something fancier.</returns>
        public override int GetHashCode()
        {
            // The same 17/23 mixing as Triple, so the hash depends on item order.
            var hash = 17;
            if (Item1 != null)
                hash = hash*23 + Item1.GetHashCode();
            if (Item2 != null)
                hash = hash*23 + Item2.GetHashCode();
            if (Item3 != null)
                hash = hash*23 + Item3.GetHashCode();
            if (Item4 != null)
                hash = hash*23 + Item4.GetHashCode();
            return hash;
        }
    }

    /// <summary>
    /// A container to hold five values.
    /// </summary>
    /// <typeparam name="T1">The first value type.</typeparam>
    /// <typeparam name="T2">The second value type.</typeparam>
    /// <typeparam name="T3">The third value type.</typeparam>
    /// <typeparam name="T4">The fourth value type.</typeparam>
    /// <typeparam name="T5">The fifth value type.</typeparam>
    public class Quintuple<T1, T2, T3, T4, T5>
    {
        /// <summary>
        /// The first value.
        /// </summary>
        public T1 Item1;

        /// <summary>
        /// The second value.
        /// </summary>
        public T2 Item2;

        /// <summary>
        /// The third value.
        /// </summary>
        public T3 Item3;

        /// <summary>
        /// The fourth value.
        /// </summary>
        public T4 Item4;

        /// <summary>
        /// The fifth value.
        /// </summary>
        public T5 Item5;

        /// <summary>
        /// Create an empty container.
        /// </summary>
        public Quintuple()
        {
        }

        /// <summary>
        /// Create a container with known values.
        /// </summary>
        /// <param name="item1">The first value.</param>
        /// <param name="item2">The second value.</param>
        /// <param name="item3">The third value.</param>
        /// <param name="item4">The fourth value.</param>
        /// <param name="item5">The fifth value.</param>
        public Quintuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
            Item5 = item5;
        }

        /// <summary>
        /// A copy constructor.
        /// </summary>
        /// <param name="master">The container to copy.</param>
        public Quintuple(Quintuple<T1, T2, T3, T4, T5> master)
        {
            Item1 = master.Item1;
            Item2 = master.Item2;
            Item3 = master.Item3;
            Item4 = master.Item4;
            Item5 = master.Item5;
        }

        /// <summary>
        /// Get a human readable representation of the contents.
        /// </summary>
        /// <returns>Returns a string representation.</returns>
        public override string ToString()
        {
            return "<" + ((Item1 == null) ? "null" : Item1.ToString()) +
                   "," + ((Item2 == null) ? "null" : Item2.ToString()) +
                   "," + ((Item3 == null) ? "null" : Item3.ToString()) +
                   "," + ((Item4 == null) ? "null" : Item4.ToString()) +
                   "," + ((Item5 == null) ? "null" : Item5.ToString()) + ">";
        }

        /// <summary>
        /// Determine if this object is equal to another one.
        /// </summary>
        /// <param name="obj">The other container.</param>
        /// <returns>True if the two containers are equal, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // Same casting and null behavior as the other Equals overrides.
            var o = obj as Quintuple<T1, T2, T3, T4, T5>;
            if (o == null) return false;
            return object.Equals(Item1, o.Item1) &&
                   object.Equals(Item2, o.Item2) &&
                   object.Equals(Item3, o.Item3) &&
                   object.Equals(Item4, o.Item4) &&
                   object.Equals(Item5, o.Item5);
        }

        /// <summary>
        /// Get a hash code for the container.
        /// </summary>
        /// <returns>Returns a hashcode for the container.</returns>
        public override int GetHashCode()
        {
            // Null items add nothing, which keeps the hash consistent with Equals for non-null
            // values.
            var hash = 17;
            if (Item1 != null)
                hash = hash*23 + Item1.GetHashCode();
            if (Item2 != null)
                hash = hash*23 + Item2.GetHashCode();
            if (Item3 != null)
                hash = hash*23 + Item3.GetHashCode();
            if (Item4 != null)
                hash = hash*23 + Item4.GetHashCode();
            if (Item5 != null)
                hash = hash*23 + Item5.GetHashCode();
            return hash;
        }
    }
}
