/*
 * Base class for story events the player triggers as actions; it adds a PlayerCharacter context
 * slot, an action configuration and prerequisites to a storylet. Validity has three tiers: missing
 * mandatory context hides the action, unmet prerequisites show it as invalid with an optional
 * reason, and otherwise it is valid. Subclasses add a target slot and fill it, then call
 * GetValidityExtUnsafe or DoAction. Both of those first bind PlayerCharacter to the game's current
 * player.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomActions
{
    abstract class StoryEventAsPlayerActionBase : Storylet
    {
        private static readonly log4net.ILog Log = LogManager.GetLogger(typeof(StoryEventAsPlayerActionBase));
        public readonly ActionConfiguration ActionConfig;
        public readonly ChoicePrerequisiteCollection Prerequisites;
        protected RelatedCharacter PlayerCharacter { get; private set; }

        public StoryEventAsPlayerActionBase() : base(new Config(mtthNodeName: "MTTH"))
        {
            HelpInfo = @"The StoryEventAsPlayerAction series of event types let you add actions to the 
game that the player can trigger at will. The action will be available to the
player if the context matches. Otherwise, the action will not be visible to the
player at all.

Note that these actions will only be visible in the context action lists (i.e. 
on right-click or in entity Action tabs). They will not be visible in the All
Actions list.";
            PlayerCharacter
                = new RelatedCharacter((string) null, null, "PlayerCharacter", true, true);
            // Added as the first context child, which is why OnRefsUpdated reads child 0;
            // subclasses add their target afterwards as child 1.
            StoryNodeContext.AddNonRemovableChild(PlayerCharacter);
            // Placed at fixed child positions 3 and 4 rather than appended after existing
            // children.
            InsertFixedChild(3, ActionConfig = new ActionConfiguration());
            InsertFixedChild(4, Prerequisites = new ChoicePrerequisiteCollection());
        }

        protected override void OnRefsUpdated()
        {
            // Rebinds the slot from context child 0 after references change; the as cast yields
            // null if that child is not a RelatedCharacter.
            if (StoryNodeContext.NumChildren > 0)
            {
                PlayerCharacter = StoryNodeContext.GetChild(0) as RelatedCharacter;
            }
        }

        /// <summary>
        /// Does no Reset itself; the typed wrappers reset and set any target before calling it.
        /// </summary>
        public VisibleValidity GetValidityExtUnsafe(
            LazyText invalidReason,
            bool isTraceDebugEnabled = false)
        {
            if (isTraceDebugEnabled)
            {
                Log.Info("Testing if custom player action valid {" + StoryName + '\x007D');
            }
            // Bound on every check, so the context always uses the current player character before
            // mandatory elements are tested.
            PlayerCharacter.Entity = Game.PlayerCharacter;
            if (!StoryNodeContext.HasMandatory(isTraceDebugEnabled))
            {
                return VisibleValidity.InvalidHide;
            }
            if (!Prerequisites.MeetsPrerequisites())
            {
                // Reason text is built only when a LazyText is supplied; either way the result is
                // InvalidShow.
                if (invalidReason != null)
                {
                    // The dictionary collects the context's values so the prerequisite description
                    // parses with them into invalidReason; the using block disposes it.
                    using (PooledDictionary<string, object> pooledDict = PooledDictionary<string, object>.Get())
                    {
                        StoryNodeContext.Populate(pooledDict);
                        Game.ParsingManager.AppendParsedText(
                            Prerequisites.GetDescriptionScript(),
                            pooledDict,
                            invalidReason);
                    }
                }
                return VisibleValidity.InvalidShow;
            }
            return VisibleValidity.Valid;
        }

        protected void DoAction()
        {
            // Rebound just before triggering, since the slot may still hold a value from an
            // earlier check.
            PlayerCharacter.Entity = Game.PlayerCharacter;
            TestConditionsAndTrigger(false);
        }
    }
}
