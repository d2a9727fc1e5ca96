/*
 * Declares the inheritance event attached to characters and its pooled arguments, which name the
 * heir and the character the inheritance came from.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance
{
	[AttachOnEnable(typeof(Character))]
	internal class CharacterInheritedEvent : EntityEvent<CharacterInheritedEventArgs>
	{
	}

	internal class CharacterInheritedEventArgs : DisposablePooledObject
	{
		public static CharacterInheritedEventArgs Get(Character heir, Character previousHolder)
		{
			var result = Get<CharacterInheritedEventArgs>(() => new CharacterInheritedEventArgs(), 128);
			result.Heir = heir;
			result.PreviousHolder = previousHolder;
			return result;
		}

		public Character Heir { get; private set; }
		public Character PreviousHolder { get; private set; }

		protected CharacterInheritedEventArgs()
		{
		}

		/// <summary>
		/// Clears both character references so that a pooled instance, idle or reused, no longer
		/// holds them.
		/// </summary>
		protected override void OnRelease()
		{
			Heir = null;
			PreviousHolder = null;
		}
	}
}
