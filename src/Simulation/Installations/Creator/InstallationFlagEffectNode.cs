/*
 * Base for one effect inside an installation blueprint: a node that can create a flag effect for a
 * star system and describe it. Descriptions get an effect through the abstract Get, read its text,
 * and then dispose it if it is disposable. Ranged nodes also list the colonized systems within
 * Range that they reach, filtered by domain membership relative to the origin system. Subclasses
 * use the helpers at the bottom to name their config and reason text from the owning blueprint,
 * which is expected to be this node's grandparent through the Effects collection.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator
{
    internal abstract class InstallationFlagEffectNode : StoryParentNode
    {
        [Obfuscation(Exclude = true)]
        public enum RangeApplication
        {
            AlliesOnly,
            NonAlliesOnly,
            All
        }

        public bool IsRanged { get; protected set; }
        public virtual int Range { get; protected set; }
        public virtual RangeApplication RangeAppliesTo { get; protected set; }
        public virtual IImage Icon { get; protected set; }

        public InstallationFlagEffectNode(string name = null, string helpInfo = null, bool isRanged = false, RangeApplication rangeAppliesTo = RangeApplication.AlliesOnly) : base(name, helpInfo)
        {
            // Without an explicit name, the node's label is derived from its type name, and the
            // common suffixes listed here are passed along.
            if(name == null)
            {
                Name = CreatorHelper.GetReadableName(GetType(), "InstallationFlagEffectNode", "FlagEffectNode", "InstallationFlagEffect", "FlagEffect", "Effect");
            }

            IsRanged = isRanged;
            RangeAppliesTo = rangeAppliesTo;
        }

        public abstract IFlagEffect Get(StarSystem starSystem);

        /// <summary>
        /// The effect is created only to read its text. It is disposed, when it is disposable,
        /// before the text is returned.
        /// </summary>
        public virtual LazyText GetShortDescription(StarSystem starSystem)
        {
            IFlagEffect flagEffect = Get(starSystem);

            LazyText description;
            // Simple effects offer a short form, and all other effects fall back to their full
            // description.
            if(flagEffect is ISimpleFlagEffect)
            {
                description = (flagEffect as ISimpleFlagEffect).GetShortDescription();
            }
            else
            {
                description = flagEffect.GetDescription();
            }

            (flagEffect as IDisposable)?.Dispose();
            return description;
        }

        public virtual LazyText GetLongDescription(StarSystem starSystem)
        {
            IFlagEffect flagEffect = Get(starSystem);
            LazyText description = flagEffect.GetDescription();
            (flagEffect as IDisposable)?.Dispose();
            return description;
        }

        public virtual void AppendSystemsInRangeIfRanged(StarSystem starSystem, IList<StarSystem> inRangeList)
        {
            // Nodes that are not ranged add nothing.
            if (IsRanged)
            {
                MapDom mapDom = Game.Domains.Get<MapDom>();
                CoreDom coreDom = Game.Domains.Get<CoreDom>();

                using (PooledList<StarSystem> starSystemList = PooledList<StarSystem>.Get(115))
                {
                    mapDom.GetWithinRange.AppendWithinRange(starSystem, Range, false, false, true, false, starSystemList);

                    // The origin system is added if the range query did not return it, so the
                    // installation's own system is also considered.
                    if (!starSystemList.Contains(starSystem))
                    {
                        starSystemList.Add(starSystem);
                    }

                    for (int i = 0; i < starSystemList.Count; i++)
                    {
                        // Only colonized systems count. AlliesOnly keeps a system when it and the
                        // origin belong to the same domain, NonAlliesOnly keeps the reverse, and
                        // All keeps every colonized system.
                        if (starSystemList[i].IsColonized)
                        {
                            bool valid = false;
                            switch (RangeAppliesTo)
                            {
                                case RangeApplication.All: valid = true; break;
                                case RangeApplication.AlliesOnly: valid = coreDom.Traversal.AreMembersOfSameDomain(starSystem, starSystemList[i]); break;
                                case RangeApplication.NonAlliesOnly: valid = !coreDom.Traversal.AreMembersOfSameDomain(starSystem, starSystemList[i]); break;
                            }

                            if (valid)
                            {
                                inRangeList.Add(starSystemList[i]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the config key from the blueprint ID and this node's index in the effects
        /// collection, so a blueprint "Mine" with this node third gives "Mine.2". The node must sit
        /// directly in a blueprint's Effects collection for both casts to work. If the node is not
        /// found among the children, the key ends at the dot.
        /// </summary>
        protected string GetConfigName()
        {
            string prefix = (Parent.Parent as InstallationBlueprintElement).ID + ".";
            StoryCollectionNode<InstallationFlagEffectNode> parent = Parent as StoryCollectionNode<InstallationFlagEffectNode>;
            for (int i = 0; i < parent.NumChildren; i++)
            {
                if (parent.GetChild(i) == this)
                {
                    prefix += i.ToString();
                    break;
                }
            }

            return prefix;
        }

        /// <summary>
        /// Unlike GetConfigName, this accepts a missing or different parent chain and returns
        /// "Unknown" in that case.
        /// </summary>
        protected string GetInstallationName()
        {
            if(Parent != null && Parent.Parent != null)
            {
                InstallationBlueprintElement blueprint = Parent.Parent as InstallationBlueprintElement;
                if (blueprint != null)
                {
                    return blueprint.InstallationName;
                }
            }

            return "Unknown";
        }
    }
}
