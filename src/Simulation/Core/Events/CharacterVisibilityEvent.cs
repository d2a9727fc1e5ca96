/*
 * Declares an event attached to each Character when enabled. Its arguments wrap a
 * CharacterRelationship and read both characters from it.
 */
#region

using Telmetra.StarDynasties.Engine.DomainComponentModel;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
	[AttachOnEnable(typeof (Character), false)]
	internal class CharacterVisibilityEvent :
		EntityEvent<CharacterVisibilityEventArgs>
	{
	}

	internal class CharacterVisibilityEventArgs
	{
		/// <summary>
		/// Character and TargetCharacter are read live from this relationship, not copied.
		/// </summary>
		public readonly CharacterRelationship Relationship;

		public Character Character
		{
			get { return Relationship.SourceCharacter; }
		}

		public Character TargetCharacter
		{
			get { return Relationship.TargetCharacter; }
		}

		public CharacterVisibilityEventArgs(CharacterRelationship relationship)
		{
			Relationship = relationship;
		}
	}
}
