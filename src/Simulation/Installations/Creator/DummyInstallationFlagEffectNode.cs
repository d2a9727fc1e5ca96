/*
 * Defines an editor node whose installation flag effect lives entirely in editable child nodes: a
 * ranged checkbox, a number for the range, a range-application choice and two text fields. Range
 * and RangeAppliesTo read those nodes each time they are asked. IsRanged is copied from the
 * checkbox when the node loads. Both descriptions are parsed with the star system bound in.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator
{
	internal class DummyInstallationFlagEffectNode : InstallationFlagEffectNode
	{
		private static readonly SimpleImageRef StaticIcon = new SimpleImageRef("helpicon", ColorLibrary.NeutralValue);

		private readonly StoryBoolNode IsRangedNode;

		private readonly StoryNumberNode RangeNode;

		private readonly StoryEnumSelectionNode<InstallationFlagEffectNode.RangeApplication> RangeAppliesToNode;

		private readonly StoryStringNode ShortDescription;

		private readonly StoryStringNode LongDescription;

		/// <summary>
		/// Rounds the number node's current value to an int each time it is read. Math.Round sends
		/// halves to the even neighbour, so 2.5 gives 2 and 3.5 gives 4. Assigning through the
		/// setter changes nothing.
		/// </summary>
		public override int Range
		{
			get
			{
				return (int)Math.Round(RangeNode.GetValue());
			}
			protected set
			{
			}
		}

		/// <summary>
		/// Comes from the current enum selection each time rather than from a stored field.
		/// </summary>
		public override InstallationFlagEffectNode.RangeApplication RangeAppliesTo
		{
			get
			{
				return RangeAppliesToNode.GetSelectedItem();
			}
			protected set
			{
			}
		}

		public DummyInstallationFlagEffectNode()
			: base(null, null, isRanged: false, InstallationFlagEffectNode.RangeApplication.AlliesOnly)
		{
			Serialization.TextKeyName = "DummingInstallationFlagEffect";
			AddFixedChild(IsRangedNode = new StoryBoolNode("Is Ranged"));
			AddFixedChild(RangeNode = new StoryNumberNode("Range", 4f, 0f, 20f));
			AddFixedChild(RangeAppliesToNode = new StoryEnumSelectionNode<InstallationFlagEffectNode.RangeApplication>(null));
			AddFixedChild(ShortDescription = new StoryStringNode(StringPropertySize.Small, false, "Short Description"));
			// The short text is serialized as a text attribute, and the long text below gets the
			// same mode.
			ShortDescription.Serialization.Mode = SerializationMode.TextAttribute;
			AddFixedChild(LongDescription = new StoryStringNode(StringPropertySize.Medium, false, "Long Description"));
			LongDescription.Serialization.Mode = SerializationMode.TextAttribute;
			Icon = StaticIcon;
		}

		protected override void OnLoad(CreatorPack creatorPack)
		{
			base.OnLoad(creatorPack);
			// The base constructor fixed IsRanged to false, so the checkbox value takes effect
			// only once the node has loaded.
			IsRanged = IsRangedNode.IsChecked;
		}

		public override IFlagEffect Get(StarSystem starSystem)
		{
			return null;
		}

		public override LazyText GetShortDescription(StarSystem starSystem)
		{
			// Parses the authored text with the star system available under the name "StarSystem",
			// so the text can refer to it; the long description below does the same.
			return base.Game.ParsingManager.AppendParsedText(ShortDescription.GetValue(), "StarSystem", starSystem);
		}

		public override LazyText GetLongDescription(StarSystem starSystem)
		{
			return base.Game.ParsingManager.AppendParsedText(LongDescription.GetValue(), "StarSystem", starSystem);
		}
	}
}
