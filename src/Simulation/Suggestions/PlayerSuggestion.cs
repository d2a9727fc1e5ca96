/*
 * Builds a suggestion storylet from fixed editor children: name, context, description text, icon
 * and a list of suggested infos. The context's first child is a PlayerCharacter element.
 * OnRefsUpdated re-reads that child after loading, so the field points at the loaded element
 * rather than the one made in the constructor. GetSuggestion binds the current player character
 * and tests the context's mandatory elements. Only on a match does it build a
 * SimplePlayerSuggestion, and it resets the context on both paths before returning.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Suggestions
{
	using System.Collections.Generic;
  using System.Xml;
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Editor;
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Creator.Story.Context;
	using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
	using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
	using Telmetra.StarDynasties.Engine.Suggestions;
	using Text;

	internal class PlayerSuggestion : StoryletBase, ICreateableInternal
	{
		private readonly StoryNameInput StoryNameInput;
		private readonly StoryNodeContext StoryNodeContext;
		private readonly StoryStringNode Description;
		private readonly StoryIconNode SuggestionIcon;
		private readonly SuggestedInfoCollection SuggestionInfos;
		private RelatedCharacter PlayerCharacter;

		public override string StoryName => this.StoryNameInput.GetValue();
		public override IVariableContainer Context => this.StoryNodeContext;
		public string CreateableName => this.StoryName;

		public PlayerSuggestion() 
			: base()
		{
			this.Serialization.TextKeyName = "Suggestion";

			this.AddFixedChild(this.StoryNameInput = new StoryNameInput());
			this.AddFixedChild(this.StoryNodeContext = new StoryNodeContext("Context"));
			this.AddFixedChild(this.Description = new StoryStringNode(
				size: StringPropertySize.Large, 
				name: nameof(Description))
			{
				Serialization = { Mode = SerializationMode.TextAttribute }
			});
			this.AddFixedChild(this.SuggestionIcon = new StoryIconNode("Icon", null, "icon_kinclose"));
			this.AddFixedChild(this.SuggestionInfos = new SuggestedInfoCollection());

			this.PlayerCharacter = new RelatedCharacter(variableName: "PlayerCharacter");
			// Added as the first child of a fresh context, so it sits at index 0, the slot
			// OnRefsUpdated reads back.
			this.StoryNodeContext.AddNonRemovableChild(this.PlayerCharacter);

			// Runs the base reference setup once every fixed child exists; Load repeats the same
			// call after reading XML.
			this.SetRefs(this, null);
		}

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();

			if (this.StoryNodeContext.NumChildren > 0)
			{
				// A load can replace the context's children, so the field is re-pointed at index
				// 0; if another element type sat there, the as-cast would leave it null.
				this.PlayerCharacter = this.StoryNodeContext.GetChild(0) as RelatedCharacter;
			}
		}

		public void SetRefs(CreatorPack creatorPack)
		{
			this.StoryNameInput.SetNamingScope(creatorPack, this, "NewSuggestion");
		}

		public void Save(XmlElement createableElement, CreatorPack creatorPack)
		{
			this.Save(null, createableElement, creatorPack);
		}

		public void Load(XmlElement createableElement, CreatorPack creatorPack)
		{
			this.Load(null, createableElement, creatorPack);
			this.SetRefs(this, null);
		}

		public SimplePlayerSuggestion GetSuggestion()
		{
			// The player character is bound before the mandatory check so context elements can
			// match against it.
			this.PlayerCharacter.Entity = this.Game.PlayerCharacter;

			if (this.StoryNodeContext.HasMandatory(false))
			{
				Dictionary<string, object> context = new Dictionary<string, object>();

				this.StoryNodeContext.Populate(context);

				LazyText descriptionText = this.Game.ParsingManager.AppendParsedTextByKey(
					this.TextKey + ".Description",
					context,
					null);

				// Copied into an array before the context is reset on the next step.
				SuggestedInfo[] suggestedInfos = this.SuggestionInfos.GetSuggestedInfoList().ToArray();

				this.StoryNodeContext.Reset();

				return new SimplePlayerSuggestion(Game, this.SuggestionIcon.GetIconName(), this.SuggestionIcon.GetColor(), descriptionText, suggestedInfos);
			}

			this.StoryNodeContext.Reset();

			// A null result means the mandatory elements were not satisfied.
			return null;
		}
	}
}
