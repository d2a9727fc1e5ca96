using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Components;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations.MTTH;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Update;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
	/// <summary>
	/// A scripted event built as a fixed tree of sections: name, notes, trigger-once flag, context,
	/// MTTH, update, decision config and effects. Child order follows the order of AddFixedChild
	/// calls in the constructor, and that order is also the save order.
	/// </summary>
	[HideFromEditor]
	internal class Storylet : StoryletBase, ICreateableInternal, IMoralActGenerator, ISocialStatusEventGenerator
	{
		
		//
		// Member data
		//
		
		//Config used to create Storylets
		public class Config
		{
			public string Name {get; private set;}
			public string HelpInfo {get; private set;}
			public bool DoComments {get; private set;}

			public bool DoTriggerOnlyOnce {get; private set;}

			public bool DoMTTHCalculation {get; private set;}
			public string MTTHNodeName {get; private set;}
			public string MTTHNodeHelpInfo {get; private set;}
			public float MTTHNodeMultiplier {get; private set;}

			public StoryNodeUpdateGenerator.Config UpdateGeneratorConfig {get; private set;}
			public static readonly StoryNodeUpdateGenerator.Config DefaultUpdateGeneratorConfig = StoryNodeUpdateGenerator.Config.Default;

			public bool DoDecisionConfig {get; private set;}

			public bool DoEffects {get; private set;}

			public bool DoBlankUpdate {get; private set;}

			/// <summary>
			/// Base of the default name a new storylet gets, e.g. "NewEvent" gives "NewEvent1".
			/// </summary>
			public string DefaultStoryName {get; private set;}

			public static readonly Config Default = new Config();

			//name and helpInfo should always be provided by subclasses, defaults provided to prevent compiling erros during prototyping
			public Config(string name = null, string helpInfo = null,  
				bool doMTTHCalculation = true, string mtthNodeName = "MTTH", string mtthNodeHelpInfo = null, float mtthNodeMultiplier = 1,
				StoryNodeUpdateGenerator.Config updateGeneratorConfig = null,
				bool doComments = true, bool doTriggerOnlyOnce = true, bool doDecisionConfig = true, bool doEffects = true, bool doBlankUpdate = false,
				string defaultStoryName = "NewEvent")
			{
				Name = name;
				HelpInfo = helpInfo;

				DoComments = doComments;
				DoTriggerOnlyOnce = doTriggerOnlyOnce;

				DoMTTHCalculation = doMTTHCalculation;
				MTTHNodeName = mtthNodeName;
				MTTHNodeHelpInfo = mtthNodeHelpInfo;
				MTTHNodeMultiplier = mtthNodeMultiplier;

				// A null update config falls back to the shared default, so UpdateGeneratorConfig
				// is never null.
				UpdateGeneratorConfig = (updateGeneratorConfig == null ? DefaultUpdateGeneratorConfig : updateGeneratorConfig);

				DoDecisionConfig = doDecisionConfig;

				DoEffects = doEffects;

				DoBlankUpdate = doBlankUpdate;

				DefaultStoryName = defaultStoryName;
			}
		}
		
		public const bool IsTraceDebugEnabled = false;
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Storylet));
		
		//Section 1, the name and comments inputs
		private StoryNameInput StoryNameInput;
		private readonly string DefaultStoryName;
		private StoryStringNode CommentsNode;
		protected StoryBoolNode TriggerOnceFlag;
		
		//Section 2, the context of the event
		protected StoryNodeContext StoryNodeContext {get; private set;}
		
		//Section 3, the mean time to this story
		private MTTHCalculation MTTHCalculation;

		//Section 4.1, the update generated when the story fires
		public StoryNodeUpdateGenerator UpdateGenerator {get; private set;}
		
		//Section 4.2, the decision configuration
		private StoryNodeDecisionConfig DecisionConfig;
		
		//Section 5, the collection of story effects
		protected StoryNodeEffectCollection EffectCollection;
		
		
		//
		// Member data access
		//
		
		public override string StoryName { get { return StoryNameInput.GetValue(); } }

		public override IVariableContainer Context { get { return StoryNodeContext; } }

		public string CreateableName { get { return this.StoryName; } }

		public bool IsDecision { get { return (EffectCollection != null && EffectCollection.ContainsChoice); } }
		
		
		//
		// Constructors
		//

		//Default version
		public Storylet() : this (Config.Default)
		{
		}

		//Legacy constructor
		public Storylet(string name, string helpInfo = null, bool isMTTHinYears = false) : 
			this (new Config(name, helpInfo, true, isMTTHinYears ? "MTTH (In Years)" : "MTTH", null, (isMTTHinYears ? 2.0f : 1.0f), null, true, true, true, true, false))
		{
		}

		//New main constructor
		public Storylet(Config config) : base(config.Name, config.HelpInfo)
		{
			// The delegate is cached once so that deferring the story to ResolveEvent does not
			// allocate a new delegate on every trigger.
			DoStoryCachedDelegate = new Action(DoStoryWithinEvent);

			//StoryNameInput : has no help info as it mirrors the name
			AddFixedChild(this.StoryNameInput = new StoryNameInput());
			DefaultStoryName = config.DefaultStoryName;

			//Comments : syntactic sugar, undocumented
			if (config.DoComments)
				AddFixedChild(CommentsNode = new StoryStringNode(StringPropertySize.Large, true, null, "Notes", "This is a space for entering internal development notes about the story."));
			
			//TriggerOnceFlag (if required) added to set location here and before the context
			if (config.DoTriggerOnlyOnce)
				AddFixedChild(TriggerOnceFlag = new StoryBoolNode("Trigger Only Once", "If set, this event can only ever occur once in the game", false));
			
			//StoryNodeContext : has no help info as it represents input, which is explained by its children
			AddFixedChild(StoryNodeContext = new StoryNodeContext());
			
			//MTTHCalculation and UpdateGenerator are optional, base setup here so that subclasses can have specify these items to be optional
			if (config.DoMTTHCalculation)
				AddFixedChild(MTTHCalculation = new MTTHCalculation(config.MTTHNodeName, config.MTTHNodeHelpInfo, config.MTTHNodeMultiplier));
				
			//Optionally remove the update section
			if (!config.DoBlankUpdate)
			{
				// With DoBlankUpdate set, UpdateGenerator stays null and DoStoryWithinEvent opens
				// a blank update instead.
				AddFixedChild(UpdateGenerator = new StoryNodeUpdateGenerator(config.UpdateGeneratorConfig));
			}
			
			//DecisionConfig is now optional
			if (config.DoDecisionConfig)
				AddFixedChild(DecisionConfig = new StoryNodeDecisionConfig());
			
			//Optionally remove the effects section
			if (config.DoEffects)
			{
				AddFixedChild(EffectCollection = new StoryNodeEffectCollection());
			}


			// Passing itself as the story makes this node the root. StoryletBase.SetRefs then
			// leaves ParentStory null, and every child gets this storylet as its Story while Game
			// is still null.
			SetRefs(this, null);
		}
		
		
		//
		// Overrideable callbacks
		//
		
		public override void OnParentUpdated()
		{
			base.OnParentUpdated();
			if (ParentStory != null)
			{
				// A nested storylet is named within its parent story's scope. It also loses its
				// MTTH and trigger-once sections, so GetProb returns 1 and the trigger-once checks
				// are skipped.
				this.StoryNameInput.SetNamingScope(ParentStory, this, DefaultStoryName);
				if (this.MTTHCalculation != null)
					RemoveFixedChild(this.MTTHCalculation);
				if (this.TriggerOnceFlag != null)
					RemoveFixedChild(this.TriggerOnceFlag);
			}
		}

		public void SetRefs(CreatorPack creatorPack)
		{
			// A top-level storylet is named within the creator pack's scope rather than a parent
			// story's.
			this.StoryNameInput.SetNamingScope(creatorPack, this, DefaultStoryName);
		}
		
		public void Save(XmlElement createableElement, CreatorPack creatorPack)
		{
			Save(null, createableElement, creatorPack);
		}

		public void Load(XmlElement createableElement, CreatorPack creatorPack)
		{
			// A node with a null parent cannot use TextAttribute mode, and Load throws if it
			// tries. After loading, refs are reapplied so any rebuilt dynamic children point at
			// this story again.
			Load(null, createableElement, creatorPack);
			SetRefs(this, null);
		}
		
		//Subclasses can choose to override this to check the name is unique in other storylets of the same type
		public override bool IsUnique(string name, object nameOwner)
		{
			// Name uniqueness is checked only against the effect collection. With no effects,
			// every name counts as unique.
			return (EffectCollection == null || EffectCollection.IsUnique(name, nameOwner));
		}

		//Used to allow subclasses to get the generated update and set their own context accordingly
		protected virtual void OnUpdateGenerated(EventUpdate update)
		{
		}
		
		//Get the probability applicable for this storylet : looks at intrinsic MTTH stats, but can be overridden by subclasses
		protected virtual float GetProb()
		{
			// Without an MTTH section the probability is 1, so the story fires every time its
			// mandatory context is met.
			if (MTTHCalculation == null)
			{
				return 1;
			}
			else
			{
				return MTTHCalculation.GetValue();
			}
		}
		
		/// <summary>
		/// Context and effects are cleared after each test, whether or not the story fired, so
		/// variables set during evaluation do not leak into the next test.
		/// </summary>
		public virtual void Reset()
		{
			StoryNodeContext.Reset();
			if (EffectCollection != null)
				EffectCollection.Reset();
		}	
		
		/// <summary>
		/// Depth-first collection: each contained storylet is added before the storylets nested
		/// inside it.
		/// </summary>
		public void AppendContainedStorylets(IList<Storylet> storyletList)
		{
			if (EffectCollection != null)
			{
				for (int i = 0; i < EffectCollection.NumChildren; i++)
				{
					IStoryContainingEffect storyContainingEffect = EffectCollection.GetChild(i) as IStoryContainingEffect;
					if (storyContainingEffect != null)
					{
						for (int j = 0; j < storyContainingEffect.StoryletList.Count; j++)
						{
							storyletList.Add(storyContainingEffect.StoryletList[j]);
							storyContainingEffect.StoryletList[j].AppendContainedStorylets(storyletList);
						}
					}
				}
			}
		}
		
		//Utility function used for debugging - never called by script, just used as a tool for displaying the results of the MTTh calculation
		protected float GetTriggerProb(bool isTraceDebugEnabled = false)
		{
			if (isTraceDebugEnabled && Log.IsDebugEnabled) Log.Debug("Working out trigger probability for {" + this.StoryName + "}");
			
			//First check and see if this story has been marked as only triggering once
			if ((this.TriggerOnceFlag != null) && this.TriggerOnceFlag.IsChecked && this.Game.Galaxy.Get<GalaxyStoryEventsComponent>().HasTriggered(this))
			{
				if (isTraceDebugEnabled && Log.IsDebugEnabled) Log.Debug("Storylet is marked as 'Trigger Once' and has already triggered this game, prob = 0");
				return 0.0f;
			}

			//Test fr the presence of any mandatory context
			bool hasMandatory = StoryNodeContext.HasMandatory(isTraceDebugEnabled);
			
			float prob = 0.0f;
			if (hasMandatory)
			{
				// The probability stays 0 unless the mandatory context is present. GetProb is only
				// evaluated once context has matched.
				prob = GetProb();
			}
			
			// HasMandatory can set variables, so the context is reset even though this call is
			// only for display.
			Reset();

			if (isTraceDebugEnabled && Log.IsDebugEnabled) Log.Debug("Storylet probability = " + prob);

			return prob;
		}

		//This function will test whether conditions are met and then stochastically determines whether the story should trigger
		protected void TestConditionsAndTriggerStochastically()
		{
			//First check and see if this story has been marked as only triggering once
			if ((this.TriggerOnceFlag != null) && this.TriggerOnceFlag.IsChecked && this.Game.Galaxy.Get<GalaxyStoryEventsComponent>().HasTriggered(this))
				return;
			
			//Test context first - only actually test if we're doing the story because conditions can have intended side-effects (like setting variables)
			if (StoryNodeContext.HasMandatory())
			{
				float prob = GetProb();
				
				//Determine whether we are doing the story
				if (this.Game.Random.NextFloat() < prob)
				{
					//Register that this storylet has triggered if we're only triggering once
					if ((this.TriggerOnceFlag != null) && this.TriggerOnceFlag.IsChecked)
						this.Game.Galaxy.Get<GalaxyStoryEventsComponent>().RegisterTriggered(this);
					
					//Do the story within an event window
					DoStory();
				}
			}

			Reset();
		}
		
		/// <summary>
		/// Forced trigger: the random draw and the trigger-once flag are both skipped. It still
		/// requires the mandatory context.
		/// </summary>
		public void TestConditionsAndTrigger(bool isTraceDebugEnabled = false)
		{
			if (isTraceDebugEnabled) Log.Info("Triggering storylet {" + this.StoryName + "}");

			//Test context first - only actually test if we're doing the story because conditions can have intended side-effects (like setting variables)
			if (StoryNodeContext.HasMandatory(isTraceDebugEnabled))
			{ 			
				//Always evaluate the probability MTTH even if its overridden to 1.0 for debug - useful for sale preview
				if (MTTHCalculation != null)
				{
					// The result is discarded. The call is made only so the MTTH calculation is
					// evaluated as it would be in a normal trigger.
					MTTHCalculation.GetValue();
				}
					
				//Determine whether we are doing the story
				if (isTraceDebugEnabled) Log.Info("Executing story");
				DoStory();
			}
			else
			{
				if (isTraceDebugEnabled) Log.Info("Story did not have mandatory context, not executing");
			}
			
			Reset();
		}
		
		private void DoStory()
		{
			// Inside an event that is already running, the story runs directly. Otherwise a new
			// event is opened around it.
			if (this.Game.Events.IsEventInProgress)
			{
				DoStoryWithinEvent();
			}
			else
			{
				this.Game.Events.ResolveEvent(this.DoStoryCachedDelegate);
			}

		}
		
		private Action DoStoryCachedDelegate;

		private void DoStoryWithinEvent()
		{
			EventUpdate update;
			if (UpdateGenerator != null)
			{
				update = UpdateGenerator.CreateUpdate();
			}
			else
			{
				// Used when the update section is disabled, so effects and closing still have an
				// update to work on.
				update = this.Game.Events.OpenUpdate("General.BlankUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			}
			// Subclasses get to see the update before the decision and effects use it.
			OnUpdateGenerated(update);
				
			Decision decision = (DecisionConfig == null ? null : DecisionConfig.CreateDecision());
			// A story whose effects contain a choice but cannot build a decision is abandoned. In
			// that case the update is closed and no effects run.
			if (IsDecision && decision == null)
			{
				Log.Error("Error in creating decision for storylet '" + Story.StoryName + "', aborting story execution.  This can happen if the actor is not a mandatory character");
				this.Game.Events.CloseUpdate(update);
				return;
			}

			if (EffectCollection != null)
			{
				// Non-chained effects must run before the update closes. Chained effects run only
				// after it has closed.
				EffectCollection.DoExceptChained(update, decision);
			}
			
			if (decision == null)
			{
				//Close update as normal if its not a decision
				this.Game.Events.CloseUpdate(update);
			}
			else
			{
				//Close update as decision if it is one
				this.Game.Events.CloseAsDecision(update, decision, DecisionConfig.ShowBeyondActor);
			}

			if (EffectCollection != null)
			{
				// Chaining happens after the close, so any chained story opens in its own update.
				EffectCollection.ChainIfAppropriate();
			}
		}

		public string GetDescriptionScript()
		{
			//There may be mandatory context, in which case we want to get the correct debug history back
			//If we're doing this from the sale preview window, its okay to reset the context because the 'Reset' button can 'debug reset'
			//the size of the Game.Actors array will check if we're confused about whether this is the case
			StoryNodeContext.MatchMandatoryContext();
			if (EffectCollection != null)
			{
				return EffectCollection.GetDescriptionScript();
			}
			return "";
		}
		
		//Returns possible outcomes that can be chosen when this storylet fires. 
		public void GetOutcomes(Character actor, List<MoralActOutcome> outcomeList)
		{
			if (this.EffectCollection != null)
			{
				// Only dynamic children are scanned. This relies on effect entries being dynamic
				// children of the collection, whose GetChild indexing skips past the fixed
				// children first.
				for (int i = 0; i < this.EffectCollection.NumDynamicChildren; i++)
				{
					IMoralActGenerator moralActGenerator = this.EffectCollection.GetChild(i) as IMoralActGenerator;
					if (moralActGenerator != null)
					{
						moralActGenerator.GetOutcomes(actor, outcomeList);
					}
				}
			}
		}
		
		//Returns possible social status events that can result when this storylet fires. 
		public void GetSocialStatusEvents(Character actor, List<SocialStatusEvent> eventList)
		{
			if (this.EffectCollection != null)
			{
				for (int i = 0; i < this.EffectCollection.NumDynamicChildren; i++)
				{
					ISocialStatusEventGenerator socialStatusEventGenerator = this.EffectCollection.GetChild(i) as ISocialStatusEventGenerator;
					if (socialStatusEventGenerator != null)
					{
						socialStatusEventGenerator.GetSocialStatusEvents(actor, eventList);
					}
				}
			}
		}
	}
}
