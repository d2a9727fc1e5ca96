/*
 * Story derivation that expands each character into the set of their kin. The kinship domain
 * collects the kin up to a distance limit taken from its close, normal or distant threshold. An
 * option restricts the search to genetic links. Each Derive call gathers the kin into a pooled
 * list and passes them to the derivation's results.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship.Creator
{
    class KinOfDerivation : Derivation<Character, Character>
    {
        [Obfuscation(Exclude = true)]
        enum KinshipComparison
        {
            CloseOnly,
            NormalOrCloser,
            DistantOrCloser
        }

        readonly StoryEnumSelectionNode<KinshipComparison> KinshipTypeSelector;
        StoryBoolNode UseGeneticLinksOnly;
        KinshipDom KinshipDom;

        public KinOfDerivation ()
        {
            HelpInfo = "This has a high performance cost";

            AddFixedChild(KinshipTypeSelector=new StoryEnumSelectionNode<KinshipComparison>());
            AddFixedChild(UseGeneticLinksOnly=new StoryBoolNode("Use Genetic Links Only", false));
        }

        protected override void OnRefsUpdated ()
        {
            base.OnRefsUpdated();

            KinshipDom = Game == null ? null : Game.Domains.Get<KinshipDom>();
        }

        /// <summary>
        /// The pooled list is returned to the pool when the using block ends, so AddDerived has to
        /// run inside the block.
        /// </summary>
        protected override void Derive (Character character)
        {
            using (var kinList = PooledList<Character>.Get()) {
                KinshipDom.AppendAllKin(character, GetKinDistance(), UseGeneticLinksOnly.IsChecked, false, kinList);

                AddDerived(kinList);
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix ()
        {
            return "the kin of ";
        }

        /// <summary>
        /// Maps the selection to the inclusive distance bound passed to AppendAllKin. Any value
        /// that no case matches falls through to the widest bound, the distant one.
        /// </summary>
        int GetKinDistance ()
        {
            int kinLimit;

            switch (KinshipTypeSelector.GetSelectedItem()) {
                case KinshipComparison.CloseOnly:
                    kinLimit = KinshipDom.CloseKinAtDistanceLE;
                    break;

                case KinshipComparison.NormalOrCloser:
                    kinLimit = KinshipDom.NormalKinAtDistanceLE;
                    break;

                case KinshipComparison.DistantOrCloser:
                default:
                    kinLimit = KinshipDom.DistantKinAtDistanceLE;
                    break;
            }
            return kinLimit;
        }
    }
}
