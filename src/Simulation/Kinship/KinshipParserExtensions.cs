/*
 * Gives the text parser a kinRel function: both arguments are turned into characters with
 * GetCharacter, and the kinship term from KinshipDom.Verbalizer is returned, or null when either
 * argument yields no character.
 */
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text.Parsing;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship
{
	internal class KinshipParserExtensions
	{
		private readonly Game Game;
		private readonly KinshipDom KinshipDom;

		public KinshipParserExtensions(Game game)
		{
			this.Game = game;
			this.KinshipDom = this.Game.Domains.Get<KinshipDom>();
		}

		public object kinRel(ParsingContext parsingContext, object sourceCharacter, object targetCharacter)
		{
			Character sourceCharacterObj = sourceCharacter.GetCharacter();
			Character targetCharacterObj = targetCharacter.GetCharacter();
			if (sourceCharacterObj != null && targetCharacterObj != null)
				return this.KinshipDom.Verbalizer.VerbaliseRelationship(sourceCharacterObj, targetCharacterObj);
			return null;
		}
	}
}
