/*
 * Number node for the turns after which a flag is removed, ranging 0 to 1000 with 0 as default.
 * Packs saved before SwitchToTurnsVersion have their loaded value doubled, so 5 becomes 10.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags.Creator {

    internal class RemoveAfter : StoryNumberNode {

        public RemoveAfter() : base( "Remove After (turns)", "If not zero, will automatically remove the flag after this many turns have passed", 0.0f, 0.0f, 1000.0f ) {

            Serialization.IdentifierName = "RemoveAfter";
        }

        protected override void OnLoad( CreatorPack creatorPack ) {

            base.OnLoad( creatorPack );

            // The base load must run first so Value holds the stored number before it is doubled.
            if ( creatorPack.FileVersion.CompareTo( SwitchToTurnsVersion ) < 0 )
                Value *= 2.0f;
        }

        private static readonly Version SwitchToTurnsVersion = Version.Get("0.9.11.0d0");
    }
}
