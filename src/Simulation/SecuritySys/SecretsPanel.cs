/*
 * Shows a character panel listing the secrets the player character knows that relate to the viewed
 * character. Each list row is a SecretItem, which shows the secret's text, a discovery-difficulty
 * indicator, a chance text and a row of character cards, perpetrators first, then victims after a
 * wider gap. Initialize builds the fixed layout once, and Update refreshes the data every time the
 * panel is shown for an entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys {
    [CanBeShownFor(typeof(Character)), Before(typeof(RevisedHistoryPanel))]
    class SecretsPanel : EntitySubPanelSubController {
        static readonly LazyText TitleText = LazyText.Get("Secrets");
        const float CellSpacing = 10;
        /// <summary>
        /// Created in Initialize. Update uses it, so Initialize must run first.
        /// </summary>
        ListSubController<Secret> SecretListControl;

        public override void Initialize() {
            base.SetTitle(TitleText, null, null);

            // The list area extends 26 units wider than the draw area and each row 6 units wider.
            // The separator line below stops 20 units short of the list width.
            var listArea = new UIRect(0f, 0f, this.DrawArea.Width + 26, this.DrawArea.Height - 1);
            var listItemSubControllerSize = new UISize(this.DrawArea.Width + 6, SecretItem.CellHeight);

            this.AddImage(new UIRect(0, listArea.Top, listArea.Width - 20, 1)).SetColor(ColorLibrary.Seperator);

            this.SecretListControl = new ListSubController<Secret, SecretItem>(this.Game, listItemSubControllerSize);
            this.AddList(this.SecretListControl, listArea, CellSpacing);
        }

        /// <summary>
        /// When the player character is not alive, the list is emptied rather than left with stale
        /// rows. A non-Character entity makes the subject null, and it is passed through as is.
        /// </summary>
        protected override void Update(object entity) {
            this.SetTitle(TitleText, this.Game.GetText("Panel.Secrets.Title.Tooltip", entity), "secret");
            var subject = entity as Character;
            if(this.Game.PlayerCharacter.IsAlive()) {
            var secrets = this.Game.PlayerCharacter.Get<CharacterSecrets>();
            this.SecretListControl.SetData(
                secrets.AppendKnownSecretsRelatedTo(subject, new List<Secret>()));
            }else {
                this.SecretListControl.SetData(MemoryHelper.EmptyList<Secret>());
            }
        }

        class SecretItem : ListItemSubController<Secret> {
            public const float CardHeight = 40;
            public const float DataTextHeight = 18;
            static readonly UISize SecretTextMargin = new UISize(6, 4);
            static readonly float SecretTextHeight = 36 + SecretTextMargin.Height*2;
            static readonly UISize Spacing = new UISize(4, 2);
            public const float SpacingPerpetratorVictim = 30;
            /// <summary>
            /// Sums the data line, the text box and the spacing: 40 + (36 + 4 * 2) + 18 + 2 = 104.
            /// </summary>
            public static readonly float CellHeight =
                CardHeight + SecretTextHeight + DataTextHeight + Spacing.Height;
            public const float ChanceTextWidth = 50;
            public const float IndicatorTextWidth = 70;
            public const float IndicatorTextLeftMargin = 6;
            public const float IconMargin = 1;
            public const float IconHeight = 16;

            /// <summary>
            /// Keeps the standard character card aspect ratio at a height of 40.
            /// </summary>
            static readonly UISize CardSize = new UISize(CharacterCardSubController.DefaultSize.Ratio * CardHeight, CardHeight);

            /// <summary>
            /// Cards are created on demand and reused across updates, and they are never removed.
            /// Surplus cards are only deactivated.
            /// </summary>
            List<CharacterCardSubController> CardList = new List<CharacterCardSubController>();

            UIRect SecretTextRect;
            LabelSubController SecretText;
            LabelSubController IndicatorText;
            LabelSubController ChanceText;

            /// <summary>
            /// Lays out the top line from right to left of the row: a 16-unit icon, a 70-unit
            /// indicator and a 50-unit chance text. The secret text box sits below it, starting at
            /// height 18.
            /// </summary>
            public override void Initialize() {
                var iconRect = new UIRect(this.Size.Width - ChanceTextWidth - IndicatorTextWidth - IconHeight, IconMargin, IconHeight, IconHeight);
                this.AddImage(iconRect).SetImage(new SimpleImageRef("icon_investigator"));
                var indicatorRect = new UIRect(iconRect.Right, 0f, IndicatorTextWidth, DataTextHeight);
                this.IndicatorText = this.AddLabel(indicatorRect, TextType.RevisedDefault, TextAdjustment.Left);
                this.IndicatorText.SetMargin(IndicatorTextLeftMargin,0,0,0);

                var chanceRect = new UIRect(indicatorRect.Right, 0f, ChanceTextWidth, DataTextHeight);
                this.ChanceText = this.AddLabel(chanceRect, TextType.RevisedDefault, TextAdjustment.Right);

                this.SecretTextRect = new UIRect(0, DataTextHeight, this.Size.Width, SecretTextHeight);
                this.AddImage(this.SecretTextRect).SetColor(ColorLibrary.TextBox);
                this.SecretText = this.AddLabel(this.SecretTextRect, TextType.RevisedDefault, TextAdjustment.TopLeft);
                this.SecretText.SetMargin(SecretTextMargin.Width, SecretTextMargin.Height, SecretTextMargin.Width, SecretTextMargin.Height);
            }

            /// <summary>
            /// The card row has to be filled before hiding surplus cards. The loop hides any card
            /// past the perpetrator-plus-victim count left over from a larger earlier secret, for
            /// example cards 3 and 4 when five were shown before and three are needed now.
            /// </summary>
            public override void Update(object context, Secret secret) {
                this.SetPerpetratorCards(secret);
                this.SetVictimCards(secret);
                for(var i = secret.PerpetratorList.Count + secret.Victims.Count(); i < this.CardList.Count; i++) {
                    this.CardList[i].SetActive(false);
                }
                this.SecretText.SetText(LazyText.Get(secret));
                this.SetIndicatorText(secret);
                this.SetChanceText(secret);
            }

            /// <summary>
            /// Perpetrator i is placed at x = i * (card width + 4). Its y comes from
            /// SecretTextRect, so it depends on Initialize having run.
            /// </summary>
            void SetPerpetratorCards(Secret secret) {
                for(int i = 0; i < secret.PerpetratorList.Count; i++) {
                    var cardRect = new UIRect(i*(CardSize.Width + Spacing.Width), this.SecretTextRect.Top + Spacing.Height, CardSize.Width, CardSize.Height);
                    if(this.CardList.Count <= i) {
                        this.CardList.Add(this.AddCharacterCard(cardRect));
                    }else {
                        this.CardList[i].Rect = cardRect;
                    }
                    this.CardList[i].SetActive(true);
                    this.CardList[i].SetCharacter(secret.PerpetratorList[i]);
                }
            }

            /// <summary>
            /// Victim cards occupy CardList slots after the perpetrators. They begin after the last
            /// perpetrator card plus a 30-unit gap, so with 2 perpetrators the first victim sits at
            /// 2 * (card width + 4) + 30.
            /// </summary>
            void SetVictimCards(Secret secret) {
                var shift = secret.PerpetratorList.Count;
                float start = secret.PerpetratorList.Count * (CardSize.Width + Spacing.Width) + SpacingPerpetratorVictim;
                int i = 0;
                foreach(var victim in secret.Victims) {
                    var cardRect = new UIRect(start + i*(CardSize.Width + Spacing.Width), this.SecretTextRect.Top + Spacing.Height, CardSize.Width, CardSize.Height);
                    if(this.CardList.Count <= i + shift) {
                        this.CardList.Add(this.AddCharacterCard(cardRect));
                    }else {
                        this.CardList[i + shift].Rect = cardRect;
                    }
                    this.CardList[i+shift].SetActive(true);
                    this.CardList[i+shift].SetCharacter(victim);
                    i++;
                }
            }

            /// <summary>
            /// The tooltip always carries the generic explanation. The secret's difficulty rules
            /// are appended after a blank line only when it has some, and the label shows the name
            /// of the effective difficulty.
            /// </summary>
            void SetIndicatorText(Secret secret) {
                var label = LazyText.Get();
                var tooltip = LazyText.Get("Rough indicator of how difficult this secret is to get discovered");
                var difficultyRules = secret.GetDifficultyRules();
                if(difficultyRules != null) {
                    tooltip.Append(Environment.NewLine + Environment.NewLine, difficultyRules);
                }
                label.Append(new SimpleTextElement(SecurityDom.GetName(secret.EffectiveDiscoveryDifficulty), tooltip));
                this.IndicatorText.SetText(label);
            }

            void SetChanceText(Secret secret) {
                this.ChanceText.SetText(secret.GetChanceText());
            }
        }
    }
}
