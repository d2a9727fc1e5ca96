/*
 * Provides a story's name field. Once a naming scope and owner are set, it fills in a free default
 * name if none is set. Validation then adds a uniqueness check against that scope after the base
 * checks.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
	internal class StoryNameInput : StoryStringNode
	{
		private IUniqueNameScope UniqueNameScope;
		private object NameOwner;

		public StoryNameInput() : 
			base(StringPropertySize.Small, false, @"[^a-z,A-Z,0-9,\.]", "Name", null)
		{
		}
		
		public void SetNamingScope(IUniqueNameScope uniqueNameScope, object nameOwner, string baseName)
		{
			this.UniqueNameScope = uniqueNameScope;
			this.NameOwner = nameOwner;
			
			//If there is no name set, provide a default
			if (GetValue() == null)
			{
				// Numbering starts at 1, so a base of "NewEvent" tries "NewEvent1", then
				// "NewEvent2", and so on until the scope accepts a name for this owner.
				int index = 0;
				string newStoryName;
				do
				{
					index++;
					newStoryName = baseName + index;
				} while (!this.UniqueNameScope.IsUnique(newStoryName, nameOwner));

				SetValue(newStoryName);
			}
		}

		protected override string IsValidSpecific(string value)
		{
			string baseValidity = base.IsValidSpecific(value);
			if (baseValidity != null)
				return baseValidity;

			// Until SetNamingScope runs, the scope is null and only the base checks apply.
			if (this.UniqueNameScope != null && !UniqueNameScope.IsUnique(value, NameOwner))
				return "There is another item with that name";

			return null;
		}
	}
}
