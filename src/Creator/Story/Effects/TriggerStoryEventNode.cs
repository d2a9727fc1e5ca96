/*
 * An editor node that triggers another story event by name after handing it values from the
 * current story's context. The target storylet is looked up once in the story events domain and
 * cached until references are refreshed. When triggering, same-named context variables can be
 * passed automatically first. Each authored PassedVariable child then maps a local context element
 * to a named matcher in the target, which finally tests its conditions and triggers.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
	class TriggerStoryEventNode : StoryCollectionNode<PassedVariable>
	{
		private static ILog Log = LogManager.GetLogger(typeof(TriggerStoryEventNode));

		readonly StoryStringNode SubStoryEventName;
		readonly StoryBoolNode AutomaticallyPopulate;
		StoryEventsDom StoryEventsDom;

		/// <summary>
		/// False until the first lookup. OnRefsUpdated clears it, so the next call searches again,
		/// even if the earlier search found nothing.
		/// </summary>
		bool IsStoryletCached;
		Storylet CachedStorylet;

		public TriggerStoryEventNode() : base(null, null)
		{
			Serialization.FixedChildBlueprintName = "PassedVariable";
			AddFixedChild(SubStoryEventName = new StoryStringNode("Story Event", null));
			AddFixedChild(AutomaticallyPopulate = new StoryBoolNode("Pass Where Matches", "If set, automatically passes the contents of every context element that has the same " +
				"name as a Passed Matcher in the target story event", true));
		}

		/// <summary>
		/// A reference refresh invalidates the cache and fetches the domain again; the domain is
		/// null when there is no game.
		/// </summary>
		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			IsStoryletCached = false;
			StoryEventsDom = Game == null ? null : Game.Domains.Get<StoryEventsDom>();
		}

		/// <summary>
		/// An unknown event name leaves CachedStorylet null, and the call then does nothing.
		/// Explicit mappings are applied after automatic passing, so they are set last on any
		/// matcher both target.
		/// </summary>
		public void Do(EventUpdate update, Decision decision)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug("Calling sub event (" + SubStoryEventName.GetValue() + ")");
			}
			EnsureStoryEventCached();
			if (CachedStorylet != null)
			{
				if (AutomaticallyPopulate.IsChecked)
				{
					// Only non-list variables are considered. Each one is passed where the
					// target's context has a same-named variable that is a passed matcher; the
					// rest are skipped.
					List<IVariable> variableList = Story.Context.GetNonListVariablesUntyped();
					for (int i = 0; i < variableList.Count; i++)
					{
						IPassedMatcher passedMatcher = CachedStorylet.Context.GetVariableUntyped(variableList[i].VariableName) as IPassedMatcher;
						if (passedMatcher != null)
						{
							passedMatcher.SetPassedElement(variableList[i].GetUntyped());
							if (Log.IsDebugEnabled)
							{
								Log.Debug("Automatically passed variable " + variableList[i].VariableName);
							}
						}
					}
				}
				for (int i = 0; i < NumDynamicChildren; i++)
				{
					PassedVariable passedVariable = GetDynamicChild(i) as PassedVariable;
					if (Log.IsDebugEnabled)
					{
						Log.Debug("Passing variable " + passedVariable.LocalScopeVariable.GetDescriptionScript() + " to " + passedVariable.PassedScopeVariable.GetValue());
					}
					// A target name that is not found, or is not a passed matcher, is skipped with
					// only a debug message.
					IPassedMatcher passedMatcher = CachedStorylet.Context.GetVariableUntyped(passedVariable.PassedScopeVariable.GetValue()) as IPassedMatcher;
					if (passedMatcher != null)
					{
						passedMatcher.SetPassedElement(passedVariable.LocalScopeVariable.Get());
						if (Log.IsDebugEnabled)
						{
							Log.Debug("Variable passed");
						}
					}
					else
					{
						if (Log.IsDebugEnabled)
						{
							Log.Debug("Could not find matcher in the target story event called '" + passedVariable.PassedScopeVariable.GetValue() + "'");
						}
					}
				}
				CachedStorylet.TestConditionsAndTrigger(Log.IsDebugEnabled);
			}
		}

		/// <summary>
		/// A linear search by StoryName in which the first match wins when names repeat. The result
		/// is cached even when nothing is found, so an event added later is only found after a
		/// reference refresh. StoryEventsDom must already be set by OnRefsUpdated.
		/// </summary>
		public void EnsureStoryEventCached()
		{
			if (!IsStoryletCached)
			{
				if (Log.IsDebugEnabled)
				{
					Log.Debug("Caching reference to story event with name " + SubStoryEventName.GetValue());
				}
				CachedStorylet = null;
				IList<Storylet> storyEvents = StoryEventsDom.AllStoryEvents.EventList;
				for (int i = 0; i < storyEvents.Count; i++)
				{
					if (storyEvents[i].StoryName == SubStoryEventName.GetValue())
					{
						CachedStorylet = storyEvents[i];
						break;
					}
				}
				IsStoryletCached = true;
				if (Log.IsDebugEnabled)
				{
					if (CachedStorylet == null)
					{
						Log.Debug("Could not find reference");
					}
					else
					{
						Log.Debug("Reference found");
					}
				}
			}
		}
	}

	/// <summary>
	/// One explicit mapping: LocalScopeVariable is read from the current story, and
	/// PassedScopeVariable names the matcher in the target event that receives it.
	/// </summary>
	class PassedVariable : StoryParentNode
	{
		public UntypedLink LocalScopeVariable;
		public StoryStringNode PassedScopeVariable;

		public PassedVariable() : base(null, null)
		{
			AddFixedChild(LocalScopeVariable = new UntypedLink("Local Context Element", false));
			AddFixedChild(PassedScopeVariable = new StoryStringNode(StringPropertySize.Tiny, false, "Target Context Element"));
		}
	}
}
