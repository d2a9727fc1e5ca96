/*
 * Turns a character's traits into display states, and by its Before attribute runs ahead of
 * CoreStateChecker. Get copies the trait list into a pooled list, sorts it with TraitComparer, and
 * lazily yields one SimpleEntityState per trait. A Gay trait on a female character gets a purple
 * lesbian image, Sickly goes to group 2000, and every other trait uses its own image in group
 * 1000.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Traits
{
    using System.Collections.Generic;

    using Telmetra.StarDynasties.Engine.DomainComponentModel;
    using Telmetra.StarDynasties.Engine.Memory.Collections;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.HealthSys;
    using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
    using Telmetra.StarDynasties.Engine.Simulation.States;
    using Telmetra.StarDynasties.Engine.Text;
    using Telmetra.StarDynasties.Engine.UI;
    using Telmetra.StarDynasties.Engine.Utility;

    [Before(typeof(CoreStateChecker))]
    internal class TraitStateChecker : EntityStateChecker
    {
        #region Constructors and Destructors

        public TraitStateChecker(Game game)
            : base(game)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// An iterator, so the pooled copy lives until enumeration finishes or the enumerator is
        /// disposed. Sorting the copy leaves the component's own list order untouched.
        /// </summary>
        protected override IEnumerable<IEntityState> Get(Character character, WorldTime atTime)
        {
            using (var traitList = character.Get<EntityTraits>().TraitList.ToPooledList())
            {
                traitList.QuickSort(Comparer);

                foreach (var trait in traitList)
                {
                    // Keeps the trait's own Text and SubText and swaps only the image.
                    if (trait is Gay && character.Sex == BiologicalSex.Female)
                    {
                        yield return
                            new SimpleEntityState(
                                false, 
                                new SimpleImageRef("traitlesbian", ColorLibrary.Purple), 
                                trait.Text, 
                                trait.SubText, 
                                group: 1000);
                    }
                    else if (trait is Sickly)
                    {
                        // Group 2000 separates Sickly from the group 1000 used by every other
                        // trait.
                        yield return
                            new SimpleEntityState(
                                false, trait.Image, trait.Text, trait.SubText, group: 2000);
                    }
                    else
                    {
                        yield return
                            new SimpleEntityState(
                                false, trait.Image, trait.Text, trait.SubText, group: 1000);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// A single stateless comparer shared by every call.
        /// </summary>
        private static TraitComparer Comparer = new TraitComparer();

        private class TraitComparer : IComparer<Trait>
        {
            #region Public Methods and Operators

            /// <summary>
            /// Traits that are neither Gay nor Bisexual always sort before Gay or Bisexual ones.
            /// Within each side, higher ApprovalNone comes first, and ties fall back to
            /// string.Compare on Text. Example: two non-orientation traits with ApprovalNone 5 and
            /// -5 return -1, so the 5 sorts ahead.
            /// </summary>
            public int Compare(Trait x, Trait y)
            {
                if (!(x is Gay) && !(x is Bisexual))
                {
                    if ((y is Gay) || (y is Bisexual))
                    {
                        return -1;
                    }
                }

                if ((x is Gay) || (x is Bisexual))
                {
                    if (!(y is Gay) && !(y is Bisexual))
                    {
                        return 1;
                    }
                }

                if (x.ApprovalNone > y.ApprovalNone)
                {
                    return -1;
                }

                if (x.ApprovalNone < y.ApprovalNone)
                {
                    return 1;
                }

                return string.Compare(x.Text, y.Text);
            }

            #endregion
        }
    }

}
