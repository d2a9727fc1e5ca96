/*
 * Story filter that keeps characters whose kin distance to the other linked character falls in a
 * selected band. The band is close, normal or distant on its own, or a cumulative "or closer"
 * range. The distance comes from the kinship domain, over all kin links or over genetic links
 * only. It is compared against the domain's three inclusive upper thresholds. The same selection
 * drives the text written for the story description.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship.Creator
{
    class IsKinOfFilter : FilterOnRelationship<Character,Character>
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        enum KinshipComparison
        {
            /// <summary>
            /// Each "Only" band is half-open: it starts just above the next closer threshold and
            /// runs up to and including its own threshold.
            /// </summary>
            DistantOnly,
            NormalOnly,
            CloseOnly,
            DistantOrCloser,
            NormalOrCloser
        }

        KinshipDom KinshipDom;
        readonly StoryEnumSelectionNode<KinshipComparison> KinshipTypeSelector;
        StoryBoolNode UseGeneticLinksOnly;

        public IsKinOfFilter ()
            : base(null)
        {
            AddFixedChild(KinshipTypeSelector=new StoryEnumSelectionNode<KinshipComparison>());
            AddFixedChild(UseGeneticLinksOnly = new StoryBoolNode("Use Genetic Links Only",false));
        }

        protected override void OnRefsUpdated()
        {
            KinshipDom = Game == null ? null : Game.Domains.Get<KinshipDom>();
        }

        public override bool PassesFilter (Character character)
        {
            if (character != null) {
                var other = OtherLink.Get();

                if (other != null) {
                    int kinDistance = UseGeneticLinksOnly.IsChecked ? KinshipDom.GetGeneticDistanceBetween(character, other) :
                        KinshipDom.GetKinDistanceBetween(character, other);

                    // A distance beyond the distant threshold fails every option, so the switch
                    // only sees related pairs. With thresholds of 2, 4 and 6 for close, normal and
                    // distant, a distance of 5 passes DistantOnly and DistantOrCloser. It fails
                    // NormalOnly, CloseOnly and NormalOrCloser.
                    if (kinDistance <= KinshipDom.DistantKinAtDistanceLE) {
                        switch (KinshipTypeSelector.GetSelectedItem()) {
                            case KinshipComparison.DistantOnly:
                                return kinDistance <= KinshipDom.DistantKinAtDistanceLE &&
                                       kinDistance > KinshipDom.NormalKinAtDistanceLE;

                            case KinshipComparison.NormalOnly:
                                return kinDistance <= KinshipDom.NormalKinAtDistanceLE &&
                                       kinDistance > KinshipDom.CloseKinAtDistanceLE;

                            case KinshipComparison.CloseOnly:
                                return kinDistance <= KinshipDom.CloseKinAtDistanceLE;

                            case KinshipComparison.DistantOrCloser:
                                return kinDistance <= KinshipDom.DistantKinAtDistanceLE;

                            case KinshipComparison.NormalOrCloser:
                                return kinDistance <= KinshipDom.NormalKinAtDistanceLE;
                        }
                    }
                }
            }

            // Also reached for a null character, an unset other link, or a selection that no case
            // matches.
            return false;
        }

        public override string GetDescriptionScript ()
        {
            switch (KinshipTypeSelector.GetSelectedItem()) {
                case KinshipComparison.DistantOnly:
                    return "distant kin to " + OtherLink.GetDescriptionScript();

                case KinshipComparison.NormalOnly:
                    return "normal kin to " + OtherLink.GetDescriptionScript();

                case KinshipComparison.CloseOnly:
                    return "close kin to " + OtherLink.GetDescriptionScript();

                case KinshipComparison.DistantOrCloser:
                    return "distant or closer kin to " + OtherLink.GetDescriptionScript();

                case KinshipComparison.NormalOrCloser:
                    return "normal or closer kin to " + OtherLink.GetDescriptionScript();
            }

            // A selection with no matching case gives no description text.
            return null;
        }
    }
}
