/*
 * Defines two story editor nodes that produce opinion flag effects on a character.
 * FromOpinionFlagEffectNode builds a FromOpinionFlagEffect that changes how one linked source
 * character regards the flagged character. UniversalApprovalFlagEffectNode builds a
 * GeneralOpinionFlagEffect and needs no link. Both hold fixed children for an approval amount from
 * -50 to 50 and a description script. On load each registers an OpinionFlagEffectConfig under its
 * TextKey, and Get passes that TextKey as the config name of the effect it creates.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.Creator
{
    [UseReadableName("Opinion - From Another Character")]
    internal class FromOpinionFlagEffectNode : Flags.Creator.FlagEffectNode<Character>
    {
        private Link<Character> SourceCharacterLink;
        private StoryNumberNode ApprovalAmount;
        private StoryStringNode DescriptionScript;

        public FromOpinionFlagEffectNode() : base(null, null)
        {
            Serialization.TextKeyName = "FromOpinionFlagEffect";

            // The linked character is the source of the opinion; the character passed to Get is
            // its target.
            AddFixedChild(SourceCharacterLink = new Link<Character>("Source Character", false));
            AddFixedChild(ApprovalAmount = new StoryNumberNode("Approval", 0, -50, 50));
            AddFixedChild(DescriptionScript = new StoryStringNode(
                StringPropertySize.Small, false, null,
                "Approval Description",
                "This will be shown as the approval reason in the opinion list.  You have access\r\n" +
                    "to {SourceCharacter} and {TargetCharacter} as context."));
            DescriptionScript.Serialization.Mode = SerializationMode.TextAttribute;
        }

        protected override void OnLoad(CreatorPack creatorPack)
        {
            base.OnLoad(creatorPack);
            // The approval is divided by 100, the same scaling the other opinion flag effect nodes
            // apply before storing their config.
            creatorPack.SetConfig(
                TextKey,
                new OpinionFlagEffectConfig(ApprovalAmount.GetValue() / 100, DescriptionScript.GetValue()));
        }

        public override Flags.IFlagEffect Get(Character targetCharacter)
        {
            if (targetCharacter != null)
            {
                Character sourceCharacter = SourceCharacterLink.Get();

                if (sourceCharacter != null)
                {
                    return FromOpinionFlagEffect.Get(
                        Game,
                        TextKey,
                        targetCharacter,
                        sourceCharacter);
                }
            }

            // A missing target or an unset source link yields no effect.
            return null;
        }
    }

    /// <summary>
    /// Unlike the node above, this one has no link. The effect depends only on the flagged
    /// character, which the description script can use as {Character}.
    /// </summary>
    [UseReadableName("Opinion - General Opinion")]
    internal class UniversalApprovalFlagEffectNode : Flags.Creator.FlagEffectNode<Character>
    {
        private StoryNumberNode ApprovalAmount;
        private StoryStringNode DescriptionScript;

        public UniversalApprovalFlagEffectNode() : base(null, null)
        {
            Serialization.TextKeyName = "UniversalApprovalFlagEffect";

            AddFixedChild(ApprovalAmount = new StoryNumberNode("Approval", 0, -50, 50));
            AddFixedChild(DescriptionScript = new StoryStringNode(
                StringPropertySize.Small, false, null,
                "Approval Description",
                "This will be shown as the approval reason in the opinion list.  You have access\r\n" +
                    "to {Character} as context."));
            DescriptionScript.Serialization.Mode = SerializationMode.TextAttribute;
        }

        protected override void OnLoad(CreatorPack creatorPack)
        {
            base.OnLoad(creatorPack);
            creatorPack.SetConfig(
                TextKey,
                new OpinionFlagEffectConfig(ApprovalAmount.GetValue() / 100, DescriptionScript.GetValue()));
        }

        public override Flags.IFlagEffect Get(Character character)
        {
            if (character != null)
            {
                return GeneralOpinionFlagEffect.Get(
                    Game,
                    TextKey,
                    character);
            }

            // A null character yields no effect.
            return null;
        }
    }
}
