/*
 * Declares the story event tied to the player character. It reuses the character-related base,
 * with the mean time to happen read in years and the related character stored under the variable
 * name "PlayerCharacter".
 */
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Utility;


namespace Telmetra.StarDynasties.Engine.Creator.Story.Events
{
	/// <summary>
	/// A story event related to the player character
	/// </summary>
	class StoryEventRelatedToPlayerCharacter : StoryEventRelatedToCharacterBase
	{
		public StoryEventRelatedToPlayerCharacter()
			: base(true, "PlayerCharacter")
		{
		}
	}
}
