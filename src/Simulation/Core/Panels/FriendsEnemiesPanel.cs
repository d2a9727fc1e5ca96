/*
 * Character sub-panel that shows up to six other characters with the strongest positive combined
 * approval, and six with the strongest negative, toward the shown character. A toggle restricts
 * both lists to rulers. Initialize builds a fixed grid of cards once. Update stores the character
 * and calls RefreshGrid, which ranks reverse relationships and passes the picks to SetCharList to
 * fill or hide cards. Changing the toggle reruns RefreshGrid on the stored character, so Update
 * must have run first.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.UI.Interfaces;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Panels
{
    [CanBeShownFor(typeof(Character))]
    internal class FriendsEnemiesPanel : EntitySubPanelSubController
    {
		#region Fields

		/// <summary>
		/// Each category is a 2 by 3 grid, so NumRelationshipsToPick is 6 cards per list.
		/// </summary>
		private const int NumRowsPerCat = 2;

		private const int NumColsPerCat = 3;

		private static readonly UISize ToggleSize = new UISize(DrawAreaByNumSlots[1].Width, 20);

		private static readonly UISize LabelSize = new UISize(DrawAreaByNumSlots[1].Width, 16);

		/// <summary>
		/// Card height is fixed at 64 and the width scales by the default card aspect ratio.
		/// </summary>
		private static readonly UISize CardSize = new UISize(64 * CharacterCardSubController.DefaultSize.Ratio, 64);

		private static readonly UIRect ToggleRect = new UIRect(x: 0,
															   y: 0,
															   width: ToggleSize.Width,
															   height: ToggleSize.Height);

		/// <summary>
		/// Static readonly rects are initialized in textual order, and each takes its Top from the
		/// rect declared before it. Reordering these declarations would change the layout.
		/// </summary>
		private static readonly UIRect EnemyCardBankRect = new UIRect(x: 0,
																	  y: ToggleRect.Top + VerticalSpacing,
																	  width: DrawAreaByNumSlots[1].Width,
																	  height: CardSize.Height * NumRowsPerCat + VerticalSpacing);

		private static readonly UIRect EnemyLabelRect = new UIRect(x: 0,
																   y: EnemyCardBankRect.Top + VerticalSpacing,
																   width: LabelSize.Width,
																   height: LabelSize.Height);
        private static readonly UIRect FriendCardBankRect = new UIRect(x: 0,
																	   y: EnemyLabelRect.Top + VerticalSpacing,
																	   width: DrawAreaByNumSlots[1].Width,
																	   height: CardSize.Height * NumRowsPerCat + VerticalSpacing);

		private static readonly UIRect FriendLabelRect = new UIRect(x: 0,
																	y: FriendCardBankRect.Top + VerticalSpacing,
																	width: LabelSize.Width,
																	height: LabelSize.Height);
        private const float VerticalSpacing = 1;
        private const float HorizontalSpacing = 4;

        private RelationshipsDom RelationshipsDom;

		private ToggleSubController OnlyRulersToggle;

		private Character Character;

        /// <summary>
        /// One card per grid slot, added row by row in the same order for both lists. SetCharList
        /// indexes them in parallel with the chosen characters.
        /// </summary>
        private List<CharacterCardSubController> FriendCardList = new List<CharacterCardSubController>();
        private List<CharacterCardSubController> EnemyCardList = new List<CharacterCardSubController>();

		#endregion Fields

		private const int NumRelationshipsToPick = NumRowsPerCat * NumColsPerCat;

		#region Methods

		public override void Initialize()
		{
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
			
			SetTitle(LazyText.Get("Relationships"));

			// Setup the Only Rulers Toggle
			OnlyRulersToggle = AddToggle(ToggleRect);
			OnlyRulersToggle.SetText(LazyText.Get("Only Show Rulers"));
			OnlyRulersToggle.IsChecked = false;
			OnlyRulersToggle.ValueChanged += OnlyRulersToggle_ValueChanged;
			
			// Set up labels
			AddLabel(FriendLabelRect, TextType.Small, textAdjustment: TextAdjustment.BottomLeft)
			    .SetText(LazyText.Get("Strongest Allies (Known)"));
			AddLabel(EnemyLabelRect, TextType.Small, textAdjustment: TextAdjustment.BottomLeft)
			    .SetText(LazyText.Get("Worst Enemies (Known)"));

            // Set up cards
            for (int r = 0; r < NumRowsPerCat; r++)
            {
                for (int c = 0; c < NumColsPerCat; c++)
                {
                    // Column c is offset c times (card width + 4) from the left. Row r sits at the
                    // bank Top minus (r+1) card heights minus r spacings, e.g. row 1 is at Top
                    // minus 129 with 64-high cards.
                    var friendCardRect = new UIRect(x: FriendCardBankRect.Left + c * (CardSize.Width + HorizontalSpacing),
                                              y: FriendCardBankRect.Top - (r + 1) * CardSize.Height - r * VerticalSpacing,
                                              width: CardSize.Width,
                                              height: CardSize.Height);

                    var enemyCardRect = new UIRect(x: EnemyCardBankRect.Left + c * (CardSize.Width + HorizontalSpacing),
                                              y: EnemyCardBankRect.Top - (r + 1) * CardSize.Height - r * VerticalSpacing,
                                              width: CardSize.Width,
                                              height: CardSize.Height);

                    FriendCardList.Add(AddCharacterCard(friendCardRect));
                    EnemyCardList.Add(AddCharacterCard(enemyCardRect));
                }
            }

		}

		protected override void Update(object entity)
		{
			// The as cast yields null for anything that is not a Character; the attribute declares
			// the panel only for characters.
			Character = entity as Character;

			SetSubTitle(LazyText.Get(Character));
			SetHelpText(LazyText.Get("This panel shows the individuals that with whom ", Character,
												  " has the strongest friendly or hostile relationships"));
			
			RefreshGrid(Character);
		}

		private void RefreshGrid(Character character)
		{
			// Friends
			var bestFriends = character.ReverseRelationshipList
									   // Adults only
									   .Where(r => r.SourceCharacter.IsAdult())
									   // Calculate how much the target likes the source--this is a two way street
									   .OrderByDescending(r => r.GetApproval()
															  + RelationshipsDom.GetApprovalTowards(character, r.SourceCharacter))
									   .Where(r =>
											  {
												  if (r.SourceCharacter.IsAlive() && r.SourceCharacter.IsVisible())
												  {
													  if (!OnlyRulersToggle.IsChecked || r.SourceCharacter.IsRuler())
													  {
														  return r.GetApproval()
																 + RelationshipsDom.GetApprovalTowards(character, r.SourceCharacter)
																 > .1f;
													  }
												  }

												  return false;
											  })
									   .Select(r => r.SourceCharacter)
									   .Take(NumRelationshipsToPick)
									   .ToList();

			// Enemies
			var worstEnemies = character.ReverseRelationshipList
										// Adults only
										.Where(r => r.SourceCharacter.IsAdult())
										// Calculate how much the target likes the source--this is a two way street
										.OrderBy(r => r.GetApproval()
													 + RelationshipsDom.GetApprovalTowards(character, r.SourceCharacter))
										.Where(r =>
											   {
												   if (r.SourceCharacter.IsAlive() && r.SourceCharacter.IsVisible())
												   {
													   if (!OnlyRulersToggle.IsChecked || r.SourceCharacter.IsRuler())
													   {
														   return r.GetApproval()
																	+ RelationshipsDom.GetApprovalTowards(character, r.SourceCharacter)
																	< -.1f;
													   }
												   }

												   return false;
											   })
										.Select(r => r.SourceCharacter)
										.Take(NumRelationshipsToPick)
										.ToList();

			SetCharList(bestFriends, FriendCardList, character);
			SetCharList(worstEnemies, EnemyCardList, character);
		}

        /// <summary>
        /// Activates and fills the first charList.Count cards and hides the rest, so cards from a
        /// previously shown character do not stay visible. Take keeps charList no longer than
        /// cardList.
        /// </summary>
        private void SetCharList(List<Character> charList, List<CharacterCardSubController> cardList, Character contrastCharacter)
        {
            
            for (var i = 0; i < charList.Count; i++)
            {
                cardList[i].SetActive(true);
                cardList[i].SetCharacter(charList[i], contrastCharacter);
            }

            for (var i = charList.Count; i < cardList.Count; i++)
            {
                cardList[i].SetActive(false);
            }
        }

        /// <summary>
        /// Re-ranks the character from the last Update using the new toggle state.
        /// </summary>
        private void OnlyRulersToggle_ValueChanged(object sender, ToggleValueChangedEventArgs e)
		{
			RefreshGrid(Character);
		}

		#endregion Methods
	}
}
