/*
 * Defines a story editor node that, given a star system, produces a flag effect that raises or
 * lowers the opinion the system's ruler holds of a chosen faction's leader. The node holds three
 * fixed children: the faction link, an approval amount from -50 to 50, and a description script.
 * On load it registers an OpinionFlagEffectConfig under the node's TextKey. Get then passes that
 * same TextKey as the config name of each RulerLeaderOpinionFlagEffect it creates.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.Creator
{
    [UseReadableName("Opinion - Ruler of System towards Leader of Faction")]
    internal class RulerLeaderOpinionFlagEffectNode : Flags.Creator.FlagEffectNode<StarSystem>
    {
        private Link<Faction> FactionLink;
        private StoryNumberNode ApprovalAmount;
        private StoryStringNode DescriptionScript;

        public RulerLeaderOpinionFlagEffectNode() : base(null, null)
        {
            Serialization.TextKeyName = "RulerLeaderOpinionFlagEffect";

            AddFixedChild(FactionLink = new Link<Faction>(null, false));
            AddFixedChild(ApprovalAmount = new StoryNumberNode("Approval", 0, -50, 50));
            AddFixedChild(DescriptionScript = new StoryStringNode(StringPropertySize.Small, false, null,
                "Approval Description",
                "This will be shown as the approval reason in the opinion list.  You have access\r\n" +
                    "to {StarSystem} and {Faction} as context."));
            DescriptionScript.Serialization.Mode = SerializationMode.TextAttribute;
        }

        protected override void OnLoad(CreatorPack creatorPack)
        {
            base.OnLoad(creatorPack);
            // The approval is divided by 100 before it is stored, and
            // RulerLeaderOpinionFlagEffect.GetDescription multiplies it back by 100 for display.
            creatorPack.SetConfig(
                TextKey,
                new OpinionFlagEffectConfig(ApprovalAmount.GetValue() / 100, DescriptionScript.GetValue()));
        }

        public override Flags.IFlagEffect Get(StarSystem starSystem)
        {
            if (starSystem != null)
            {
                Faction faction = FactionLink.Get();

                if (faction != null)
                {
                    return RulerLeaderOpinionFlagEffect.Get(
                        Game,
                        TextKey,
                        starSystem,
                        faction);
                }
            }

            // Without a star system or a linked faction, no effect is produced.
            return null;
        }
    }
}
