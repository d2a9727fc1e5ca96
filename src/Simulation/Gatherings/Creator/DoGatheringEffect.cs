/*
 * A story effect that, when run, asks the gatherings domain to hold a major gathering hosted by a
 * linked house. The constructor registers its editable child nodes in a fixed order for the editor
 * and for serialization. OnRefsUpdated caches the GatheringsDom of the current game, and Do reads
 * each child's current value and passes them to DoMajor. The occasion text is resolved at run time
 * from a keyed script built from the effect's TextKey and the event update's parameters.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Creator
{
    internal class DoGatheringEffect : StoryNodeEffect
    {
        public DoGatheringEffect()
            : base(null, null)
        {
            // The text key name identifies this effect as "DoGathering" when packs are saved and
            // read.
            Serialization.TextKeyName = "DoGathering";
            AddFixedChild(HostingHouseLink = new Link<House>("Hosting House", false));
            AddFixedChild(Occasion = new StoryStringNode(StringPropertySize.Small
                , false
                , null
                , "Occasion"
                , "This phrase will be used within sentences such as;\r\n- We are expected to hold a feast for {Occasion}\r\n- A feast is being held to celebrate {Occasion}\r\n- A tournament is being held in honor of {Occasion}"));
            // Occasion is switched to the TextAttribute serialization mode instead of the node's
            // default mode.
            Occasion.Serialization.Mode = SerializationMode.TextAttribute;
            AddFixedChild(ExpectedHousePattern = new StoryEnumSelectionNode<GatheringsDom.ExpectedHousePattern>(null
                , "Which houses will expect to be invited to the gathering"));
            AddFixedChild(HonoredALink = new ListLink<Character>("Honored (A)"));
            // Unlike Honored (A), this list link passes true as an extra argument; Do merges both
            // lists into one honored list.
            AddFixedChild(HonoredBLink = new ListLink<Character>("Honored (B)", true));
            AddFixedChild(Context = new StoryStringNode(StringPropertySize.Tiny
                , true
                , null
                , "Context"
                , "A string that can subsequently be used by the 'Gathering Has Context' filter\r\nif required"));
            AddFixedChild(CanBackOut = new StoryBoolNode("Can Back Out"
                , "If set, the head of the hosting house can refuse to host the gathering"
                , false));
            // Kept for packs that set it, but not used: a gathering is always held on the hosting
            // house's home system.
            AddFixedChild(LocationLink = new Link<StarSystem>("Location", "Leave blank to have the gathering on the hosting house's home system", true));
        }

        private readonly Link<House> HostingHouseLink;
        private readonly StoryStringNode Occasion;
        private readonly StoryEnumSelectionNode<GatheringsDom.ExpectedHousePattern> ExpectedHousePattern;
        private readonly ListLink<Character> HonoredALink;
        private readonly ListLink<Character> HonoredBLink;
        private readonly StoryStringNode Context;
        private readonly StoryBoolNode CanBackOut;
        private readonly Link<StarSystem> LocationLink;

        private GatheringsDom GatheringsDom;

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // With no game attached the domain is left null, and Do calls it without a check, so
            // OnRefsUpdated must have run with a game before the effect executes.
            GatheringsDom = (Game == null ? null : Game.Domains.Get<GatheringsDom>());
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            // The pooled list, with an initial capacity of 4, goes back to the pool when the using
            // block ends, right after DoMajor returns, so it is only valid during that call.
            using (PooledList<Character> honored = PooledList<Character>.Get(4))
            {
                // Honored (A) characters are appended first and Honored (B) after them, so A
                // entries precede B; duplicates are not removed here.
                HonoredALink.Get(honored);
                HonoredBLink.Get(honored);
                // The occasion is not read from the Occasion node's value; it is looked up by the
                // key TextKey + ".Occasion" and formatted with the update's parameter dictionary.
                GatheringsDom.DoMajor(
                    HostingHouseLink.Get()
                    , ParamedKeyedScriptNamed.Get(Game, TextKey + ".Occasion", update.GetParameterDictionary())
                    , ExpectedHousePattern.GetSelectedItem()
                    , honored
                    , Context.GetValue()
                    , CanBackOut.IsChecked
                );
            }
        }

        public override string GetDescriptionScript()
        {
            // Without a hosting house there is nothing to describe, so null is returned; otherwise
            // the "Prediction.Effect.DoGathering" template receives the house's description as
            // HostingHouse.
            if (HostingHouseLink.HasValue)
            {
                return Parameters.Format("Prediction.Effect.DoGathering", "HostingHouse", HostingHouseLink.GetDescriptionScript());
            }
            return null;
        }
    }
}
