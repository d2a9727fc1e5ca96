/*
 * Base for editor nodes that each build an IFlagEffect for a given entity through Get. When no
 * name is passed, the display name is derived from the subclass's type name using the listed
 * suffixes.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags.Creator {
	internal abstract class FlagEffectNode<T> : StoryParentNode
		where T : Entity {

		public abstract IFlagEffect Get( T entity );

		public FlagEffectNode( string name = null, string helpInfo = null ) : base( name, helpInfo ) {

            if (name == null)
				Name = CreatorHelper.GetReadableName( GetType( ), "FlagEffectNode", "FlagEffect", "Effect" );
        }
    }
}
