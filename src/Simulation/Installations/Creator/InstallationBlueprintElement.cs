/*
 * Defines one installation blueprint as a tree of editor nodes and exposes its settings to the
 * game: ID, display name, images, cost, rarity and a list of flag effect nodes. The display name
 * and description come from localized text under the element's text key, and the name falls back
 * to the node's own value. Images, icon and description are built on first access and cached in
 * private fields. The effect-related members walk the Effects collection in order, skip children
 * that are not InstallationFlagEffectNode, and then merge their text, collect their icons, create
 * live flag effects for a system, or gather the systems they reach.
 */
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Config;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Installations;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Reflection;
using ActionCost = Telmetra.StarDynasties.Engine.Actions.Cost;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator
{
    internal class InstallationBlueprintElement : StoryParentNode, IConfigBundleElement
    {
        /// <summary>
        /// Choices for the tint overlay. Every value except None maps to a fixed color in
        /// TintImage.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private enum TintIfAvailable
        {
            None,
            Yellow,
            Red,
            Green,
            Purple,
            Cyan
        }

        public string ID
        {
            get
            {
                return IDNode.GetValue();
            }
        }

        public string InstallationName
        {
            get
            {
                // A localized entry under TextKey + ".InstallationName" that has a value takes
                // priority over the name typed into the node.
                if (Parameters.IsKeyPresentWithValue(TextKey + ".InstallationName", null))
                {
                    return Parameters.GetString(TextKey + ".InstallationName");
                }

                return InstallationNameNode.GetValue();
            }
        }

        public IImage Image
        {
            get
            {
                // The image reference is created once from the node's value, and later accesses
                // reuse it.
                if (_Image == null)
                {
                    _Image = new SimpleImageRef(ImageNode.GetValue());
                }

                return _Image;
            }
        }

        public IImage TintImage
        {
            get
            {
                RGBColor color = RGBColors.Transparent;
                // None returns null without building an image, so callers must handle a missing
                // tint. Yellow uses the shared admin color, and the other choices use the hex
                // literals below.
                switch (Tint.GetSelectedItem())
                {
                    case TintIfAvailable.None:
                        return null;
                    case TintIfAvailable.Yellow:
                        color = ColorLibrary.AdminColor;
                        break;
                    case TintIfAvailable.Red:
                        color = RGBColor.FromHex("D84B52FF");
                        break;
                    case TintIfAvailable.Green:
                        color = RGBColor.FromHex("4CAD4DFF");
                        break;
                    case TintIfAvailable.Purple:
                        color = RGBColor.FromHex("C387FFFF");
                        break;
                    case TintIfAvailable.Cyan:
                        color = RGBColor.FromHex("39CADDFF");
                        break;
                }

                if (_TintImage == null)
                {
                    // The tint image name is the base image name with "_tint" appended, so
                    // "Installation_MainSettlement" becomes "Installation_MainSettlement_tint".
                    _TintImage = new SimpleImageRef(ImageNode.GetValue() + "_tint", color);
                }

                return _TintImage;
            }
        }

        public IImage Icon
        {
            get
            {
                if (_Icon == null)
                {
                    // With Show Icon unchecked, the same icon name is kept but drawn transparent,
                    // so callers still receive a non-null image. Either way the result is cached
                    // on first access.
                    if (ShowIconNode.IsChecked)
                    {
                        _Icon = new SimpleImageRef(IconNode.GetIconName(), IconNode.GetColor());
                    }
                    else
                    {
                        _Icon = new SimpleImageRef(IconNode.GetIconName(), RGBColors.Transparent);
                    }
                }

                return _Icon;
            }
        }

        public LazyText Description
        {
            get
            {
                if (_Description == null)
                {
                    // The text comes from Parameters under TextKey + ".Description", not from
                    // DescriptionNode directly. It is created once and then reused.
                    _Description = LazyText.Get(Parameters.GetString(TextKey + ".Description"));
                }

                return _Description;
            }
        }

        public InstallationCost Cost
        {
            get
            {
                return CostNode.GetSelectedItem();
            }
        }

        public ActionCost MoneyCost
        {
            get
            {
                // Maps each of the four cost tiers to its money cost. Any other InstallationCost
                // value throws NotImplementedException.
                switch (Cost)
                {
                    case InstallationCost.Small: return ActionCost.Money_Small;
                    case InstallationCost.Medium: return ActionCost.Money_Medium;
                    case InstallationCost.Large: return ActionCost.Money_Large;
                    case InstallationCost.Exorbitant: return ActionCost.Money_Exorbitant;
                    default: throw new NotImplementedException();
                }
            }
        }

        public InstallationRarity Rarity
        {
            get
            {
                return RarityNode.GetSelectedItem();
            }
        }

        /// <summary>
        /// Returns true as soon as one effect node is not ranged. A blueprint that mixes ranged and
        /// local effects reports true for both IsLocal and IsRanged. One with no effect nodes
        /// reports false for both.
        /// </summary>
        public bool IsLocal
        {
            get
            {
                for (int i = 0; i < Effects.NumChildren; i++)
                {
                    InstallationFlagEffectNode effectNode = Effects.GetChild(i) as InstallationFlagEffectNode;
                    if (effectNode != null)
                    {
                        if (!effectNode.IsRanged)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Mirrors IsLocal: returns true when any effect node is ranged.
        /// </summary>
        public bool IsRanged
        {
            get
            {
                for (int i = 0; i < Effects.NumChildren; i++)
                {
                    InstallationFlagEffectNode effectNode = Effects.GetChild(i) as InstallationFlagEffectNode;
                    if (effectNode != null)
                    {
                        if (effectNode.IsRanged)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true if any child of Effects implements the base-wealth interface. The test runs
        /// on the child itself, with no cast to InstallationFlagEffectNode first.
        /// </summary>
        public bool IsBaseWealthGenerating
        {
            get
            {
                for (int i = 0; i < Effects.NumChildren; i++)
                {
                    if (Effects.GetChild(i) is IBaseWealthGeneratedInstallationFlagEffectNode)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        private readonly StoryStringNode IDNode;

        private readonly StoryStringNode InstallationNameNode;
        private readonly StoryEnumSelectionNode<TintIfAvailable> Tint;
        private readonly StoryImageNode ImageNode;
        private readonly StoryBoolNode ShowIconNode;
        private readonly StoryIconNode IconNode;
        private readonly StoryStringNode DescriptionNode;
        private readonly StoryEnumSelectionNode<InstallationCost> CostNode;
        private readonly StoryEnumSelectionNode<InstallationRarity> RarityNode;
        private readonly StoryCollectionNode<InstallationFlagEffectNode> Effects;

        /// <summary>
        /// Image, TintImage, Icon and Description fill these caches on first use, and nothing in
        /// this class resets them.
        /// </summary>
        private SimpleImageRef _Image;
        private SimpleImageRef _TintImage;
        private SimpleImageRef _Icon;
        private LazyText _Description;

        public InstallationBlueprintElement() : base(null, null)
        {
            Serialization.TextKeyName = "InstallationBlueprint";

            AddFixedChild(IDNode = new StoryStringNode(StringPropertySize.Small, false, "[^a-z,A-Z,0-9,+,\\-,;,_]", "ID", null));
            AddFixedChild(InstallationNameNode = new StoryStringNode(StringPropertySize.Small, false, "Installation Name"));
            InstallationNameNode.Serialization.Mode = SerializationMode.TextAttribute;
            // The image starts as Installation_MainSettlement unless the blueprint sets another
            // one, and TintImage derives its own name from this value.
            AddFixedChild(ImageNode = new StoryImageNode("Image", "", "Installation_MainSettlement"));
            AddFixedChild(Tint = new StoryEnumSelectionNode<TintIfAvailable>());
            AddFixedChild(ShowIconNode = new StoryBoolNode("Show Icon", false));
            AddFixedChild(IconNode = new StoryIconNode("Icon", null, "icon_kinclose"));
            AddFixedChild(DescriptionNode = new StoryStringNode(StringPropertySize.Large, true, "Description"));
            DescriptionNode.Serialization.Mode = SerializationMode.TextAttribute;
            AddFixedChild(CostNode = new StoryEnumSelectionNode<InstallationCost>("Cost"));
            AddFixedChild(RarityNode = new StoryEnumSelectionNode<InstallationRarity>("Rarity"));
            AddFixedChild(Effects = new StoryCollectionNode<InstallationFlagEffectNode>("Effects"));
        }

        /// <summary>
        /// Joins the short description of every effect node for the given system, with a newline or
        /// ", " between entries. A separator is added only once the block already holds text, so
        /// effects A and B give "A, B" with no leading separator.
        /// </summary>
        public LazyText GetEffectsDescriptionShort(StarSystem starSystem, bool eachEffectSeperateLine = true)
        {
            LazyText textBlock = LazyText.Get();
            for (int i = 0; i < Effects.NumChildren; i++)
            {
                InstallationFlagEffectNode effectNode = Effects.GetChild(i) as InstallationFlagEffectNode;
                if (effectNode != null)
                {
                    if (!textBlock.IsEmpty)
                    {
                        textBlock.Append(eachEffectSeperateLine ? Environment.NewLine : ", ");
                    }

                    textBlock.Append(effectNode.GetShortDescription(starSystem));
                }
            }

            return textBlock;
        }

        /// <summary>
        /// Walks the effects the same way as the short form, but uses each node's long description
        /// and always separates entries with a newline.
        /// </summary>
        public LazyText GetEffectsDescriptionLong(StarSystem starSystem)
        {
            LazyText textBlock = LazyText.Get();
            for (int i = 0; i < Effects.NumChildren; i++)
            {
                InstallationFlagEffectNode effectNode = Effects.GetChild(i) as InstallationFlagEffectNode;
                if (effectNode != null)
                {
                    if (!textBlock.IsEmpty)
                    {
                        textBlock.Append(Environment.NewLine);
                    }

                    textBlock.Append(effectNode.GetLongDescription(starSystem));
                }
            }

            return textBlock;
        }

        /// <summary>
        /// Adds the icon of each effect node that has one, in collection order. Effects without an
        /// icon add nothing, and the list is not cleared first.
        /// </summary>
        public void AppendEffectIcons(IList<IImage> list)
        {
            for (int i = 0; i < Effects.NumChildren; i++)
            {
                InstallationFlagEffectNode effectNode = Effects.GetChild(i) as InstallationFlagEffectNode;
                if (effectNode != null)
                {
                    if (effectNode.Icon != null)
                    {
                        list.Add(effectNode.Icon);
                    }
                }
            }
        }

        /// <summary>
        /// Asks each effect node for a flag effect against the given system and appends the results
        /// in collection order. Nodes that return null are skipped.
        /// </summary>
        public void CreateAndAppendFlagEffects(StarSystem starSystem, IList<IFlagEffect> effectList)
        {
            for (int i = 0; i < Effects.NumChildren; i++)
            {
                InstallationFlagEffectNode effectNode = Effects.GetChild(i) as InstallationFlagEffectNode;
                if (effectNode != null)
                {
                    IFlagEffect flagEffect = effectNode.Get(starSystem);
                    if (flagEffect != null)
                    {
                        effectList.Add(flagEffect);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the union of systems reached by all ranged effects, in first-seen order. A
        /// system reached by several effects is added once, but the duplicate check only covers
        /// systems added during this call, not ones already in inRangeList. Local effects add
        /// nothing, so a blueprint without ranged effects leaves the list unchanged.
        /// </summary>
        public void AppendSystemsInRangeIfRanged(StarSystem starSystem, IList<StarSystem> inRangeList)
        {
            using (PooledHashSet<StarSystem> uniqueCheck = PooledHashSet<StarSystem>.Get())
            {
                using (PooledList<StarSystem> pooledList = PooledList<StarSystem>.Get(115))
                {
                    for (int i = 0; i < Effects.NumChildren; i++)
                    {
                        InstallationFlagEffectNode effectNode = Effects.GetChild(i) as InstallationFlagEffectNode;
                        if (effectNode != null)
                        {
                            // Each effect appends to the shared scratch list, so the list is
                            // emptied before every effect; otherwise the previous effect's systems
                            // would be read again.
                            pooledList.Clear();
                            effectNode.AppendSystemsInRangeIfRanged(starSystem, pooledList);
                            for (int j = 0; j < pooledList.Count; j++)
                            {
                                if (!uniqueCheck.Contains(pooledList[j]))
                                {
                                    uniqueCheck.Add(pooledList[j]);
                                    inRangeList.Add(pooledList[j]);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
