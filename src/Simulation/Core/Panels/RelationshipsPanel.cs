/*
 * Shows a character's admirers and enemies as two banks of up to eight character cards each.
 * Initialize lays out both banks and their labels and creates the card slots in a fixed order.
 * Update collects the relationships other characters hold toward the shown character and sorts
 * them by a score weighted by the player's contact. It then fills enemy cards from the low end of
 * that order and admirer cards from the high end, hiding unused slots.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using SuggestedPanels = Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Panels
{
    [SuggestedPanels.CanBeShownFor(typeof(Character))]
    [Before(typeof(RevisedHistoryPanel))]
    class RelationshipsPanel : EntitySubPanelSubController
    {
        private static readonly UISize CardSpacing = new UISize(6, 6);

        private static LazyText TitleText = LazyText.Get("Relationships");

        private static LazyText FriendLabelText = LazyText.Get("Admirers");
        private static LazyText EnemyLabelText = LazyText.Get("Enemies");

        /// <summary>
        /// Each bank is a 2-by-4 grid, so at most eight characters show per category, and the loops
        /// in Update cap their counts at this product so they never outrun the card lists.
        /// </summary>
        private const int NumRowsPerCat = 2;
        private const int NumColsPerCat = 4;

        private const float BankSpacing = 8;
        private const float LabelHeight = 24;
        private const float VerticalMargin = 10;

        /// <summary>
        /// Approval must be strictly below -0.1 to count as an enemy and strictly above 0.1 to
        /// count as an admirer, so near-neutral relationships appear in neither bank.
        /// </summary>
        private const float MinAbsApproval = 0.1f;

        List<CharacterCardSubController> FriendCardList = new List<CharacterCardSubController>();
        List<CharacterCardSubController> EnemyCardList = new List<CharacterCardSubController>();

        Character Character;

        RelationshipComparer Comparer = new RelationshipComparer();

        public override void Initialize()
        {
            base.Initialize();

            SetTitle(TitleText);

            // Four cards share the width after three gaps, e.g. a 300-wide area gives (300 - 18)/4
            // = 70.5 per card, and the card height follows from the default card aspect ratio.
            var cardWidth = (DrawArea.Width - CardSpacing.Width*(NumColsPerCat - 1))/NumColsPerCat;
            var cardSize = new UISize(cardWidth, cardWidth/CharacterCardSubController.DefaultSize.Ratio);

            // One bank is two card heights plus the single gap between its rows.
            var bankHeight = cardSize.Height*NumRowsPerCat + CardSpacing.Height*(NumRowsPerCat - 1);

            var enemyBank = new UIRect(0, VerticalMargin, DrawArea.Width, bankHeight);

            var enemyLabel = new UIRect(0, enemyBank.Top + CardSpacing.Height, DrawArea.Width, LabelHeight);
            var labelSC = AddLabel(enemyLabel, TextType.SmallTitle, TextAdjustment.Left);
            labelSC.SetText(EnemyLabelText);
            labelSC.SetColor(ColorLibrary.Header);

            var friendBank = new UIRect(0, enemyLabel.Top + BankSpacing, DrawArea.Width, bankHeight);
            var friendLabel = new UIRect(0, friendBank.Top + CardSpacing.Height, DrawArea.Width, LabelHeight);
            var labelFC = AddLabel(friendLabel, TextType.SmallTitle, TextAdjustment.Left);
            labelFC.SetText(FriendLabelText);
            labelFC.SetColor(ColorLibrary.Header);

            for (int row = 0; row < NumRowsPerCat; row++)
            {
                for (int col = 0; col < NumColsPerCat; col++)
                {
                    // Cards are placed by subtracting from the bank's Top: row 0 sits one card
                    // height below Top, row 1 a further card height plus one spacing; columns step
                    // right by card width plus spacing.
                    var enemyCardRect = new UIRect(
                        enemyBank.Left + col*(cardSize.Width + CardSpacing.Width),
                        enemyBank.Top - (row + 1)*cardSize.Height - row*CardSpacing.Height,
                        cardSize.Width, cardSize.Height);

                    var friendCardRect = new UIRect(
                        friendBank.Left + col*(cardSize.Width + CardSpacing.Width),
                        friendBank.Top - (row + 1)*cardSize.Height - row*CardSpacing.Height,
                        cardSize.Width, cardSize.Height);

                    // Both lists are filled in the same row-major order, so index i in either list
                    // refers to the same grid slot.
                    FriendCardList.Add(AddCharacterCard(friendCardRect));
                    EnemyCardList.Add(AddCharacterCard(enemyCardRect));
                }
            }

            // Replaces the starting height with one that ends a margin past the admirer label's
            // Top.
            DrawArea = new UISize(DrawArea.Width, friendLabel.Top + VerticalMargin);
        }

        protected override void Update(object entity)
        {
            SetTitle(TitleText, Game.GetText("Panel.Relationships.Title.Tooltip", entity), "opinion");

            // The entity is dereferenced as a Character below, so this panel expects only
            // Character entities, matching its CanBeShownFor attribute.
            Character = entity as Character;

            // Pooled lists sized to the relationship count go back to their pool when the using
            // blocks end.
            using (var relationships = PooledList<CharacterRelationship>.Get(Character.ReverseRelationshipList.Count))
            using (var friends = PooledList<Character>.Get(Character.ReverseRelationshipList.Count))
            using (var enemies = PooledList<Character>.Get(Character.ReverseRelationshipList.Count))
            {
                for (int i = 0; i < Character.ReverseRelationshipList.Count; i++)
                {
                    var rel = Character.ReverseRelationshipList[i];

                    // Only living, adult, visible source characters are candidates for either
                    // bank.
                    if (rel.SourceCharacter.IsAlive() && rel.SourceCharacter.IsAdult() && rel.SourceCharacter.IsVisible())
                        relationships.Add(rel);
                }

                // Ascending score order puts the most negative relationships first and the most
                // positive last.
                Sorting.QuickSort(relationships, Comparer);

                // Walks from the most negative end, stopping at eight entries or at the first
                // relationship whose approval is not below -0.1; entries after that point are not
                // examined.
                for (int i = 0; i < Math.Min(relationships.Count, NumRowsPerCat*NumColsPerCat); i++) // left
                {
                    if (relationships[i].GetApproval() >= -MinAbsApproval)
                        break;

                    enemies.Add(relationships[i].SourceCharacter);
                }

                // Mirror of the enemy loop from the most positive end, so admirers are added
                // highest score first.
                for (int i = relationships.Count - 1; i >= Math.Max(0, relationships.Count - NumRowsPerCat*NumColsPerCat); i--) // right
                {
                    if (relationships[i].GetApproval() <= MinAbsApproval)
                        break;

                    friends.Add(relationships[i].SourceCharacter);
                }

                SetCharList(friends, FriendCardList, Character);
                SetCharList(enemies, EnemyCardList, Character);
            }
        }

        /// <summary>
        /// Shows one card per character in list order, each contrasted with the panel's character,
        /// then deactivates the remaining cards; charList must not be longer than cardList, which
        /// the eight-entry caps in Update ensure.
        /// </summary>
        void SetCharList(IList<Character> charList, List<CharacterCardSubController> cardList, Character contrastCharacter)
        {
            for (int i = 0; i < charList.Count; i++)
            {
                cardList[i].SetActive(true);
                cardList[i].SetCharacter(charList[i], contrastCharacter);
            }

            for (int i = charList.Count; i < cardList.Count; i++)
                cardList[i].SetActive(false);
        }

        class RelationshipComparer : IComparer<CharacterRelationship>
        {
            public int Compare(CharacterRelationship x, CharacterRelationship y)
            {
                if (GetScore(x) < GetScore(y))
                    return -1;
                if (GetScore(x) > GetScore(y))
                    return 1;
                return 0;
            }

            /// <summary>
            /// Score is the source's empathy-adjusted approval, scaled by the linear form of the
            /// player's contact level with the source unless the source is the player.
            /// </summary>
            float GetScore(CharacterRelationship rel)
            {
                var pc = rel.SourceCharacter.Game.PlayerCharacter;
                if (pc == rel.SourceCharacter)
                    return rel.GetApprovalEmpathy();
                var playerRel = pc.GetRelationship(rel.SourceCharacter);
                return rel.GetApprovalEmpathy()*playerRel.GetContactLevel().ToLinear();
            }
        }
    }
}
