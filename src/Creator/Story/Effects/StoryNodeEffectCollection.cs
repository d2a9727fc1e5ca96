/*
 * Holds a story node's effects, capped at a maximum count and re-sorted by ordering whenever one
 * is added. Effects run in two separate passes: DoExceptChained runs every non-sequenced effect,
 * and ChainIfAppropriate fires each sequenced one. The collection also checks storylet names for
 * uniqueness across the contained effects and merges the effects' descriptions into one bulleted
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
	class StoryNodeEffectCollection : StoryLimitedCollectionNode<IStoryNodeEffect>, IUniqueNameScope
	{
		/// <summary>
		/// Matches a line that starts with "- " followed by a value tag and a sign, so the bullet
		/// can be dropped before signed numbers.
		/// </summary>
		static Regex TrimDashBeforeNumberRegex = new Regex(@"^- (\<v\>|\<cv\>|\<pv\>|\<nv\>)(\+|-)", RegexOptions.Multiline | RegexOptions.Compiled);

		/// <summary>
		/// Capitalizes each entry in place, which changes the caller's list. A single entry is
		/// returned bare, and several become "- " bullets. Inner line breaks of an entry are
		/// indented with "--", except lines beginning with "@", which lose both the marker and the
		/// "@". A bullet directly before a signed value tag is then removed, so "- &lt;v&gt;+5"
		/// becomes "&lt;v&gt;+5". An empty list gives null.
		/// </summary>
		public static string GetIndentedScript(IList<string> childScriptList)
		{
			string descriptionScript = null;
			for (int i = 0; i < childScriptList.Count; i++)
			{
				childScriptList[i] = childScriptList[i].UpperFirst();
			}
			if (childScriptList.Count == 1)
			{
				descriptionScript = childScriptList[0];
			}
			else if (childScriptList.Count > 1)
			{
				for (int i = 0; i < childScriptList.Count; i++)
				{
					if (childScriptList[i].Contains(Environment.NewLine))
					{
						childScriptList[i] = childScriptList[i].Replace(Environment.NewLine, Environment.NewLine + "--");
						childScriptList[i] = childScriptList[i].Replace(Environment.NewLine + "--@", Environment.NewLine);
					}
				}
				descriptionScript += "- " + childScriptList[0];
				for (int i = 1; i < childScriptList.Count; i++)
				{
					descriptionScript += Environment.NewLine + "- " + childScriptList[i];
				}
			}
			if (!string.IsNullOrEmpty(descriptionScript))
			{
				descriptionScript = TrimDashBeforeNumberRegex.Replace(descriptionScript, "$1$2");
			}
			return descriptionScript;
		}

		/// <summary>
		/// True as soon as any effect is a decision choice.
		/// </summary>
		public bool ContainsChoice
		{
			get
			{
				for (int i = 0; i < NumDynamicChildren; i++)
				{
					if (GetDynamicChild(i) is IDecisionChoiceEffect)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Default cap of 1000 effects.
		/// </summary>
		public StoryNodeEffectCollection()
			: this("Story Effects", null, 1000)
		{
		}
		public StoryNodeEffectCollection(string name, string helpInfo, int maxChildren)
			: base(name, helpInfo, maxChildren, false)
		{
			Serialization.IdentifierName = "EffectCollection";
			Serialization.DynamicChildName = "Effect";
		}

		public override IList<string> GetNodeTypes()
		{
			return base.GetNodeTypes();
		}

		/// <summary>
		/// Re-sorts after every add by the integer Ordering value, lower first. The cast in the
		/// comparison expects each child to be an IStoryNodeEffect.
		/// </summary>
		public override void AddChild(string nodeType)
		{
			base.AddChild(nodeType);
			SortDynamicChildren((n1, n2) =>
			{
				IStoryNodeEffect first = n1 as IStoryNodeEffect;
				IStoryNodeEffect second = n2 as IStoryNodeEffect;
				return (int)first.Ordering - (int)second.Ordering;
			});
		}

		/// <summary>
		/// A name is taken if any storylet inside a story-containing effect already uses it. The
		/// owner itself is excluded by reference, so a storylet keeping its own name still counts
		/// as unique.
		/// </summary>
		public bool IsUnique(string name, object nameOwner)
		{
			for (int i = 0; i < NumDynamicChildren; i++)
			{
				IStoryContainingEffect storyContainer = GetDynamicChild(i) as IStoryContainingEffect;
				if (storyContainer != null)
				{
					if (storyContainer.StoryletList.Any(n => (n.StoryName == name && !ReferenceEquals(n, nameOwner))))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Skips sequenced effects, which ChainIfAppropriate runs separately.
		/// </summary>
		public void DoExceptChained(EventUpdate update, Decision decision)
		{
			for (int i = 0; i < NumDynamicChildren; i++)
			{
				if (!(GetDynamicChild(i) is ISequencedStorylet))
				{
					(GetDynamicChild(i) as IStoryNodeEffect).Do(update, decision);
				}
			}
		}

		public void ChainIfAppropriate()
		{
			for (int i = 0; i < NumDynamicChildren; i++)
			{
				ISequencedStorylet sequencedStorylet = GetDynamicChild(i) as ISequencedStorylet;
				if (sequencedStorylet != null)
				{
					sequencedStorylet.Do();
				}
			}
		}

		/// <summary>
		/// Effects with null or empty descriptions are left out. The pooled list is released when
		/// the using block ends, after GetIndentedScript has built the string.
		/// </summary>
		public virtual string GetDescriptionScript()
		{
			using (PooledList<string> childScriptList = PooledList<string>.Get(8))
			{
				for (int i = 0; i < NumDynamicChildren; i++)
				{
					string childScript = (GetDynamicChild(i) as IStoryNodeEffect).GetDescriptionScript();
					if (!string.IsNullOrEmpty(childScript))
					{
						childScriptList.Add(childScript.UpperFirst());
					}
				}

				return GetIndentedScript(childScriptList);
			}
		}

		public void Reset()
		{
			for (int i = 0; i < NumDynamicChildren; i++)
			{
				(GetDynamicChild(i) as IStoryNodeEffect).Reset();
			}
		}
	}
}
