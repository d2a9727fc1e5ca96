/*
 * Adds a selectable choice to a decision during an event update. The choice bundles a text key,
 * cost, prerequisites, AI weight, suggested info panels and either a storylet to run or nothing.
 * The base effect builds its editor tree in the constructor and caches the title key and combined
 * cost on load. On Do it hands the decision a DecisionChoice whose callback triggers the storylet.
 * Predicted moral and social status outcomes are gathered into reusable lists only for the player,
 * copied into the choice, then cleared. DescribeOutcomeSelector decides when prediction text
 * shows, and PotentialOutcome pairs a weighted storylet with its own prerequisites.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Update;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions {
  /// <summary>
  /// The two subclasses below differ only in the storylet configuration they pass to this
  /// constructor.
  /// </summary>
  [HideFromEditor()]
  internal class DecisionChoiceEffectBase : StoryNodeEffect, IDecisionChoiceEffect, Editor.IEditorPeekableNode {
    private StoryStringNode CommentsNode;
    private StoryStringNode Title;
    private StoryStringNode Description;
    private DescribeOutcomeSelector DescribeOutcome;
    private MoneyCostSelector MoneyCostSelector;
    private APCostSelector APCostSelector;
    private ChoicePrerequisiteCollection PrerequisiteCollection;
    private AICalculation AIWeight;
    private Link<Character> RelatedCharacter;
    private SuggestedInfoCollection SuggestedInfoCollection;
    private Storylet Storylet;
    /// <summary>
    /// TitleKey and Cost are set in OnLoad, so Do depends on OnLoad having run first; before that,
    /// both carry their default values.
    /// </summary>
    private string TitleKey;
    private Cost Cost;

    /// <summary>
    /// The backing list only ever holds the one storylet added in the constructor.
    /// </summary>
    public IList<Storylet> StoryletList { get { return _StoryLetList.AsReadOnlyReuse(); } }
    public string ShowIfCollapsed
    {
      get { return CommentsNode.GetValue(); }
    }


    /// <summary>
    /// These are scratch lists reused across Do calls. They are filled only for a player actor and
    /// cleared at the end of each Do, so the choice must receive copies rather than these
    /// instances.
    /// </summary>
    private List<MoralActOutcome> OutcomeList = new List<MoralActOutcome>();
    private List<SocialStatusEvent> StatusEventList = new List<SocialStatusEvent>();

    private XList<Storylet> _StoryLetList = new XList<Storylet>();


    public DecisionChoiceEffectBase(Storylet.Config storyletConfig)
      : base(null, null) {
      Serialization.TextKeyName = "Choice";
      Ordering = StoryNodeEffectOrdering.Later;

      // The note is inserted at index 0 rather than appended, so it sits ahead of any child
      // already present.
      InsertFixedChild(0, CommentsNode = new StoryStringNode(StringPropertySize.Small, true, null, "Note", "This will be shown when the branch is collapsed in the editor"));

      AddFixedChild(Title = new StoryStringNode(StringPropertySize.Medium, false, "Text"));
      Title.Serialization.Mode = SerializationMode.TextAttribute;
      Title.Serialization.IdentifierName = "Title";

      AddFixedChild(Description = new StoryStringNode(StringPropertySize.Medium, true, null, "Description", "This is shown in the tooltip as further explanation of what will happen if the choice is selected"));
      Description.Serialization.Mode = SerializationMode.TextAttribute;
      Description.Serialization.IdentifierName = "Description";

      AddFixedChild(DescribeOutcome = new DescribeOutcomeSelector());
      AddFixedChild(MoneyCostSelector = new MoneyCostSelector());
      AddFixedChild(APCostSelector = new APCostSelector());
      AddFixedChild(RelatedCharacter = new Link<Character>("Related Character", true));
      AddFixedChild(SuggestedInfoCollection = new SuggestedInfoCollection());
      AddFixedChild(PrerequisiteCollection = new ChoicePrerequisiteCollection());
      AddFixedChild(AIWeight = new AICalculation());

      AddFixedChild(Storylet = new Storylet(storyletConfig));
      _StoryLetList.Add(Storylet);
    }

    protected override void OnLoad(CreatorPack creatorPack) {
      TitleKey = TextKey + ".Title";
      // Money and AP costs are combined once here, and Do passes this cached value to every choice
      // it builds.
      Cost = MoneyCostSelector.GetSelectedItem() + APCostSelector.GetSelectedItem();
    }

    public override void Do(EventUpdate update, Decision decision) {
      // Player status gates all descriptive work. For AI actors the description, suggested info
      // and related character are all null, and no outcomes are gathered.
      bool isPlayer = decision.Actor.IsPlayerCharacter();

      // Outcomes are collected only when the prediction will be shown to the player.
      // MeetsPrerequisites is evaluated here and again for IsDisabled and the description.
      if (isPlayer && DescribeOutcome.IsDescribingOutcome(PrerequisiteCollection.MeetsPrerequisites())) {
        Storylet.GetOutcomes(decision.Actor, OutcomeList);
        Storylet.GetSocialStatusEvents(decision.Actor, StatusEventList);
      }

      // The choice's callback does nothing but ask the storylet to test its conditions and
      // trigger.
      decision.AddChoice(new DecisionChoice(Game,
        TextKey,
        () => {
          Storylet.TestConditionsAndTrigger();
        },
          new DecisionChoice.Config() {
            IsDisabled = !PrerequisiteCollection.MeetsPrerequisites(),
            ParameterDictionary = update.GetParameterDictionary(),
            TitleKey = TitleKey,
            DescriptionScript = isPlayer ? GetDescriptionScriptLocal() : null,
            MoralActOutcomeList = OutcomeList.Count == 0 ? null : new List<MoralActOutcome>(OutcomeList),
            SocialStatusEventList = StatusEventList.Count == 0 ? null : new List<SocialStatusEvent>(StatusEventList),
            WeightCalculation = AIWeight,
            SuggestedInfoList = isPlayer ? SuggestedInfoCollection.GetSuggestedInfoList() : null,
            RelatedCharacter = isPlayer ? RelatedCharacter.Get() : null,
            Cost = Cost,
          }));

      // The lists are cleared only after the config has copied them, so the next Do starts empty.
      // Empty lists reach the config as null rather than as empty copies.
      OutcomeList.Clear();
      StatusEventList.Clear();
    }

    public override string GetDescriptionScript() {
      // Nothing is returned through the shared entry point. This choice's text is built per actor
      // by GetDescriptionScriptLocal instead.
      return null;
    }

    public override void Reset() {
      OutcomeList.Clear();
      StatusEventList.Clear();
      // The owned storylet is reset together with the scratch lists.
      Storylet.Reset();
    }


    /// <summary>
    /// Builds the tooltip in order: description, predicted outcome text (when DescribeOutcome
    /// allows it), then prerequisite text, separated by blank lines. For example, description "A"
    /// and outcome "B" give A, a blank line, then B, while an empty description gives just B.
    /// </summary>
    private string GetDescriptionScriptLocal() {
      string ret = Description.GetValue();
      if (DescribeOutcome.IsDescribingOutcome(PrerequisiteCollection.MeetsPrerequisites())) {
        string outcomeDesc = Storylet.GetDescriptionScript();
        if (!string.IsNullOrEmpty(outcomeDesc)) {
          if (!string.IsNullOrEmpty(ret))
            ret += Environment.NewLine + Environment.NewLine;
          ret += outcomeDesc;
        }
      }
      if (PrerequisiteCollection.HasPrerequisites) {
        string prereqDesc = PrerequisiteCollection.GetDescriptionScript();
        // The separator is added only when both sides are non-empty. Appending a null prereqDesc
        // adds nothing to the string.
        if (!string.IsNullOrEmpty(prereqDesc) && !string.IsNullOrEmpty(ret))
          ret += Environment.NewLine + Environment.NewLine;
        ret += prereqDesc;
      }
      return ret;
    }

  }




  /// <summary>
  /// Uses the default storylet configuration, so the choice's storylet behaves as an ordinary one.
  /// </summary>
  internal class DecisionChoiceEffect : DecisionChoiceEffectBase {
    public DecisionChoiceEffect()
      : base(Storylet.Config.Default) {
    }
  }


  internal class DecisionChoiceSilentUpdateEffect : DecisionChoiceEffectBase {
    /// <summary>
    /// This config is shared by every instance, and its update generator setting is SilentUpdate.
    /// The remaining positional values are passed to Storylet.Config as they stand.
    /// </summary>
    private static Storylet.Config StoryletConfig = new Storylet.Config(null, null, false, "MTTH", null, 1f, StoryNodeUpdateGenerator.Config.SilentUpdate, false, false, false, true, false);


    public DecisionChoiceSilentUpdateEffect() : base(StoryletConfig) {
      HelpInfo = "This decision choice will generate an update that will not popup to the \r\nplayer and will not be visible in the history log, but any effects you\r\nadd to it will be visible normally";
    }
  }




  /// <summary>
  /// Mirrors the base choice without a storylet. The callback is empty, no outcomes or status
  /// events are attached, and StoryletList is always empty.
  /// </summary>
  internal class DecisionChoiceNothingHappensEffect : StoryNodeEffect, IDecisionChoiceEffect {
    private StoryStringNode Title;
    private StoryStringNode Description;
    private StoryBoolNode DescribeOutcome;
    private MoneyCostSelector MoneyCostSelector;
    private APCostSelector APCostSelector;
    private SuggestedInfoCollection SuggestedInfoCollection;
    private Link<Character> RelatedCharacter;
    private ChoicePrerequisiteCollection PrerequisiteCollection;
    private AICalculation AIWeight;
    private string TitleKey;
    private Cost Cost;
    public IList<Storylet> StoryletList { get { return XList<Storylet>.EmptyCollection; } }


    public DecisionChoiceNothingHappensEffect()
      : base(null, null) {
      Serialization.TextKeyName = "Choice";
      Ordering = StoryNodeEffectOrdering.Later;


      AddFixedChild(Title = new StoryStringNode(StringPropertySize.Medium, false, "Text"));
      Title.Serialization.Mode = SerializationMode.TextAttribute;
      Title.Serialization.IdentifierName = "Title";

      AddFixedChild(Description = new StoryStringNode(StringPropertySize.Medium, true, null, "Description", "This is shown in the tooltip as further explanation of what will happen if the choice is selected"));
      Description.Serialization.Mode = SerializationMode.TextAttribute;
      Description.Serialization.IdentifierName = "Description";

      // Here a plain checkbox replaces the three-way selector the base uses for outcome
      // prediction.
      AddFixedChild(DescribeOutcome = new StoryBoolNode("Describe Outcome", "If set, will describe what the choice will lead to when moused over", true));
      AddFixedChild(MoneyCostSelector = new MoneyCostSelector());
      AddFixedChild(APCostSelector = new APCostSelector());
      AddFixedChild(RelatedCharacter = new Link<Character>("Related Character", true));
      AddFixedChild(SuggestedInfoCollection = new SuggestedInfoCollection());
      AddFixedChild(PrerequisiteCollection = new ChoicePrerequisiteCollection());
      AddFixedChild(AIWeight = new AICalculation());

    }

    protected override void OnLoad(CreatorPack creatorPack) {
      TitleKey = TextKey + ".Title";
      Cost = MoneyCostSelector.GetSelectedItem() + APCostSelector.GetSelectedItem();
    }

    public override void Do(EventUpdate update, Decision decision) {
      bool isPlayer = decision.Actor.IsPlayerCharacter();
      decision.AddChoice(new DecisionChoice(Game,
        TextKey,
        () => { },
          new DecisionChoice.Config() {
            IsDisabled = !PrerequisiteCollection.MeetsPrerequisites(),
            ParameterDictionary = update.GetParameterDictionary(),
            TitleKey = TitleKey,
            DescriptionScript = isPlayer ? GetDescriptionScriptLocal() : null,
            WeightCalculation = AIWeight,
            SuggestedInfoList = isPlayer ? SuggestedInfoCollection.GetSuggestedInfoList() : null,
            RelatedCharacter = isPlayer ? RelatedCharacter.Get() : null,
            Cost = Cost,
          }));
    }

    public override string GetDescriptionScript() {
      return null;
    }

    private string GetDescriptionScriptLocal() {
      string ret = Description.GetValue();
      // Unlike the base, the two line breaks are added before "Nothing happens" whether or not the
      // description is empty.
      if (DescribeOutcome.IsChecked) {
        ret += Environment.NewLine + Environment.NewLine + "Nothing happens";
      }
      if (PrerequisiteCollection.HasPrerequisites) {
        string prereqDesc = PrerequisiteCollection.GetDescriptionScript();
        if (!string.IsNullOrEmpty(prereqDesc) && !string.IsNullOrEmpty(ret))
          ret += Environment.NewLine + Environment.NewLine;
        ret += prereqDesc;
      }
      return ret;
    }
  }

  internal class DescribeOutcomeSelector : StoryEnumSelectionNode<DescribeOutcome> {
    public DescribeOutcomeSelector() : base(null, "Determines whether the choice will show predictive text when moused over") {
      // Stored values "True" and "False" are read as Yes and No, so settings saved as a boolean
      // still load into this enum.
      AddBackwardsCompatibilityMap("True", DescribeOutcome.Yes.ToString());
      AddBackwardsCompatibilityMap("False", DescribeOutcome.No.ToString());
    }

    public bool IsDescribingOutcome(bool prerequisitesMet) {
      DescribeOutcome enumVal = GetSelectedItem();
      // Yes always describes the outcome, and IfPrerequisitesMet describes it only when the
      // argument is true. Any other selection returns false; for example, IfPrerequisitesMet with
      // unmet prerequisites gives false.
      return enumVal == DescribeOutcome.Yes || (enumVal == DescribeOutcome.IfPrerequisitesMet && prerequisitesMet);
    }
  }


  /// <summary>
  /// One weighted possible result of a choice, with its own prerequisites and storylet. Weight
  /// re-evaluates the sum calculation on every read.
  /// </summary>
  internal class PotentialOutcome : StoryParentNode, Editor.IEditorPeekableNode {
    private StoryStringNode CommentsNode;
    private ChoicePrerequisiteCollection PrerequisiteCollection;
    private SumCalculation WeightCalc;

    public string ShowIfCollapsed {
      get { return CommentsNode.GetValue(); }
    }

    public float Weight { get { return WeightCalc.GetValue(); } }

    /// <summary>
    /// The storylet is assigned once in the constructor and never replaced.
    /// </summary>
    public Storylet Storylet { get; private set; }

    public PotentialOutcome()
      : base("Outcome", null) {
      InsertFixedChild(0, CommentsNode = new StoryStringNode(StringPropertySize.Small, true, null, "Note", "This will be shown when the branch is collapsed in the editor"));
      AddFixedChild(PrerequisiteCollection = new ChoicePrerequisiteCollection());

      AddFixedChild(WeightCalc = new SumCalculation("Weight", "This is a sum calculation", 1f));
      WeightCalc.Serialization.IdentifierName = "Weight";

      AddFixedChild(Storylet = new Storylet());
    }

    public string GetDescriptionScript() {
      string ret = null;
      string prereqDesc = PrerequisiteCollection.GetDescriptionScript();
      // ret starts null, so concatenation begins from the prerequisite text. Prerequisites "P" and
      // storylet text "S" give P, a line break, "Effects:", a line break, then S. With no
      // prerequisite text, the result is just S.
      if (!string.IsNullOrEmpty(prereqDesc))
        ret += prereqDesc + Environment.NewLine + "Effects:" + Environment.NewLine;
      return ret + Storylet.GetDescriptionScript();
    }

    public bool MeetsPrerequisites() {
      return PrerequisiteCollection.MeetsPrerequisites();
    }
  }
}
