/*
 * Shows a star system's installations as a list. Initialize builds a separator, a title and the
 * list once. Each Update fetches the installations in the order GetOrderedInstallations returns
 * and hands them to the list, which drives one InstallationItem per installation. Each item stacks
 * image layers, effect icons, a summary label, a hover area and a repair control, and rebuilds all
 * of them on every Update. For an installation in disrepair in a system inside the player's
 * domain, the item builds a repair assignment, prices it and shows a button whose click queues
 * that assignment as the player's next action.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Installations;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.UI.Interfaces;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations
{
    [Before(typeof(RevisedHistoryPanel))]
    internal class InstallationsPanel : EntitySubPanelSubController
    {
        /// <summary>
        /// Gap passed to AddList between consecutive item cells.
        /// </summary>
        private const float CellSpacing = 8f;

        private readonly LazyText TitleText;
        /// <summary>
        /// Created in Initialize, so Update must not run before Initialize; it maps each
        /// Installation to an InstallationItem cell.
        /// </summary>
        private ListSubController<Installation, InstallationItem> InstallationItemList;

        public InstallationsPanel()
        {
            // Resolved once and reused by every Update, which adds a tooltip for the current
            // system.
            this.TitleText = LazyText.Get(Parameters.GetString("Installations.InstallationsPanel.Title", true));
        }

        public override void Initialize()
        {
            base.Initialize();
            // The list area is 26 wider than DrawArea and 1 shorter. Each cell is DrawArea.Width +
            // 6 wide and CellHeight (77) tall.
            UIRect uiRect = new UIRect(0f, 0f, this.DrawArea.Width + 26f, this.DrawArea.Height - 1);
            UISize size = new UISize(this.DrawArea.Width + 6f, InstallationItem.CellHeight);
            // One-unit-high separator line across the top of the list area, 20 narrower than that
            // area.
            ImageSubController control = this.AddImage(new UIRect(0f, uiRect.Top, uiRect.Width - 20f, 1f));
            control.SetColor(ColorLibrary.Seperator);
            // The title starts without a tooltip; Update replaces it once a system is known.
            this.SetTitle(this.TitleText, null, null);
            this.InstallationItemList = new ListSubController<Installation, InstallationItem>(base.Game, size);
            this.AddList(this.InstallationItemList, uiRect, CellSpacing);
        }

        protected override void Update(object entity)
        {
            // Update relies on entity being a StarSystem, since the cast result is used below
            // without a check.
            StarSystem starSystem = entity as StarSystem;
            this.SetTitle(this.TitleText, this.Game.GetTextSimple("Installations.InstallationsPanel.Title.Tooltip", entity), "installations");
            List<Installation> orderedInstallations = starSystem.Get<StarInstallations>().GetOrderedInstallations();
            // The star system is passed as the list context, but the item's Update reads the
            // system from each installation instead.
            this.InstallationItemList.SetData(orderedInstallations, starSystem);
        }

        /// <summary>
        /// One list cell, laid out left to right: a 16:9 picture area, the summary label, then a
        /// ButtonWidth-wide strip holding either the repair button or the under-repair label.
        /// Controls are created once in Initialize and only restyled in Update, so the same cell
        /// can be refilled for another installation.
        /// </summary>
        private class InstallationItem : ListItemSubController<Installation>
        {
            public const float CellHeight = 77f;

            public const float IconSize = 32f;

            public const float IconInset = 2f;

            public const float ButtonWidth = 64f;

            public const float LabelMargin = 4f;

            public const float EffectIconSize = 20f;

            /// <summary>
            /// Number of effect icon slots; icons beyond this count are not shown.
            /// </summary>
            public const int MaxEffectIcons = 4;

            private ImageSubController Background;

            private ImageSubController Image;
            private ImageSubController ImageTint;

            private ImageSubController ImageBorder;

            private ImageSubController ImageDarken;

            private ImageSubController Icon;

            private ImageSubController UnderConstruction;

            private ImageSubController RangedIconUnderlay;
            private ImageSubController RangedIcon;

            /// <summary>
            /// Slots are stored left to right, so index 0 is the leftmost.
            /// </summary>
            private List<ImageSubController> EffectIconList = new List<ImageSubController>();
            private ImageSubController EffectsIconUnderlay;

            private LabelSubController Label;

            private ImageSubController TooltipDetector;

            private ButtonSubController RepairButton;

            private static readonly SimpleImageRef BorderImage = new SimpleImageRef("border2px_wshadow");

            private LabelSubController AlreadyUnderRepairLabel;

            private InstallationsDom InstallationsDom;

            private CoreDom CoreDom;

            /// <summary>
            /// Installation from the latest Update, read by the hover handler and the repair setup.
            /// </summary>
            private Installation LastInstallation;

            /// <summary>
            /// Assignment built for the shown installation while it is in disrepair. The cell owns
            /// it until the next Update disposes it or a click hands it off.
            /// </summary>
            private RepairInstallationAssignment RepairAssignment;

            /// <summary>
            /// Whether the repair assignment was valid and affordable at the last Update; reapplied
            /// when the game is marked non-static.
            /// </summary>
            private bool LastRepairButtonEnabledState;

            public override void Initialize()
            {
                this.InstallationsDom = this.Game.Domains.Get<InstallationsDom>();
                this.CoreDom = this.Game.Domains.Get<CoreDom>();
                UIRect rect = new UIRect(0f, 0f, base.Size.Width, base.Size.Height);
                this.Background = this.AddImage(rect);
                this.Background.SetColor(ExtendedColorLibrary.TextboxLight);
                // The picture area keeps a 16:9 ratio to the cell height: 77 * 16 / 9 ≈ 136.9
                // wide. The layers added below reuse this rect in sequence.
                UIRect size = new UIRect(0f, 0f, base.Size.Height * 16f / 9f, base.Size.Height);
                this.Image = this.AddImage(size);
                this.ImageTint = this.AddImage(size);
                this.ImageDarken = this.AddImage(size);
                this.RangedIconUnderlay = this.AddImage(size);
                this.RangedIconUnderlay.SetImage(InstallationView.RangedIconUnderlay);
                // The ranged marker sits in the top-left corner, inset by 2.
                UIRect rangedIconRect = new UIRect(IconInset, IconInset, IconSize, IconSize);
                this.RangedIcon = this.AddImage(rangedIconRect);
                this.RangedIcon.SetImage(InstallationView.RangedIcon);
                this.UnderConstruction = this.AddImage(size);
                this.UnderConstruction.SetImage(InstallationView.UnderConstructionIcon);
                // Sliced so it can stretch to fit the number of icons; Update resizes it.
                this.EffectsIconUnderlay = this.AddImage(size);
                this.EffectsIconUnderlay.SetImage(InstallationView.EffectsIconUnderlay);
                this.EffectsIconUnderlay.SetImageType(ImageType.Sliced);
                for (int i = 0; i < MaxEffectIcons; i++)
                {
                    // Slots are right-aligned in the picture area with a stride of 22 (a 20-unit
                    // icon plus a gap of 2). Slot 0 starts 88 left of the right edge and slot 3
                    // starts 22 left of it, about 48.9 and 114.9 for a 136.9-wide area. All slots
                    // start hidden.
                    UIRect effectIconRect = new UIRect(size.Width - (float)(MaxEffectIcons - i) * 22f, IconInset, EffectIconSize, EffectIconSize);
                    ImageSubController control = this.AddImage(effectIconRect);
                    control.SetActive(false);
                    this.EffectIconList.Add(control);
                }

                // The type icon sits in the bottom-right corner of the picture area, inset by 2.
                UIRect iconRect = new UIRect(size.Width - IconInset - IconSize, size.Height - IconInset - IconSize, IconSize, IconSize);
                this.Icon = this.AddImage(iconRect);
                this.ImageBorder = this.AddImage(size);
                this.ImageBorder.SetImage(BorderImage);
                this.ImageBorder.SetImageType(ImageType.Sliced);
                // The label fills the space between the picture area and the button strip.
                UIRect labelRect = new UIRect(size.Width, 0f, base.Size.Width - size.Width - ButtonWidth, base.Size.Height);
                this.Label = this.AddLabel(labelRect, TextType.RevisedDefault, TextAdjustment.TopLeft);
                this.Label.SetMargin(LabelMargin);
                // Invisible hover area over the whole cell, added after the picture layers and the
                // label. It carries the tooltip and the non-functional tint.
                this.TooltipDetector = this.AddImage(rect);
                this.TooltipDetector.PointerEntered += this.TooltipDetector_PointerEntered;
                this.TooltipDetector.PointerExited += this.TooltipDetector_PointerExited;
                // The under-repair label shares this rect with the button; Update shows at most
                // one of them.
                UIRect buttonRect = new UIRect(base.Size.Width - ButtonWidth, 0f, ButtonWidth, base.Size.Height);
                this.RepairButton = this.AddButton(buttonRect);
                this.RepairButton.Set("REPAIR");
                this.RepairButton.Clicked += this.RepairButton_Clicked;
                this.AlreadyUnderRepairLabel = this.AddLabel(buttonRect, TextType.SmallTitle, TextAdjustment.Center);
                // Lets the cell restore the repair button's enabled look when the game is marked
                // non-static.
                this.Game.MarkedNonStatic += this.Game_MarkedNonStatic;
            }

            public override void Update(object context, Installation cellData)
            {
                // An assignment built for the previous installation is disposed before the cell is
                // refilled, so every Update starts without one.
                if (this.RepairAssignment != null)
                {
                    this.RepairAssignment.Dispose();
                    this.RepairAssignment = null;
                }

                this.LastInstallation = cellData;
                this.Image.SetImage(cellData.Image);
                if (cellData.ImageTint != null)
                {
                    this.ImageTint.SetActive(true);
                    this.ImageTint.SetImage(cellData.ImageTint);
                }
                else
                {
                    this.ImageTint.SetActive(false);
                }

                this.ImageBorder.SetColor(cellData.BorderColor);
                RGBColor color;
                // A functional installation gets no darkening. Otherwise the picture is darkened
                // with 25% black in the player's home system or for a ranged installation, and
                // with 50% black for the rest.
                if (cellData.State == InstallationState.Functional)
                {
                    color = RGBColors.Transparent;
                }
                else
                {
                    color = ((cellData.StarSystem.IsPlayerHomeSystem() || cellData.IsRanged) ? new RGBColor(0f, 0f, 0f, 0.25f) : new RGBColor(0f, 0f, 0f, 0.5f));
                }

                this.ImageDarken.SetColor(color);
                this.Icon.SetImage(cellData.Icon);
                this.Label.SetText(cellData.Summary);
                // A non-functional installation also gets a 25% black tint across the whole cell.
                this.TooltipDetector.SetColor((cellData.State == InstallationState.Functional) ? RGBColors.Transparent : new RGBColor(0f, 0f, 0f, 0.25f));
                this.SetTooltip(this.TooltipDetector, cellData.Tooltip);
                // The overlay shows for both InDisrepair and UnderRepair, because it checks only
                // for a non-Functional state.
                this.UnderConstruction.SetActive(cellData.State != InstallationState.Functional);
                this.RangedIcon.SetActive(cellData.IsRanged);
                this.RangedIconUnderlay.SetActive(cellData.IsRanged);
                // The list is scoped to this using block, so icons are read only inside it.
                using (PooledList<IImage> effectIcons = PooledList<IImage>.Get(8))
                {
                    cellData.AppendEffectIcons(effectIcons);
                    // Icons fill from the right: with 2 icons, hiddenSlotCount is 2, so slots 0 and
                    // 1 are hidden and slots 2 and 3 show icons 0 and 1. More than 4 icons gives
                    // hiddenSlotCount 0 and only the first 4 are shown.
                    int hiddenSlotCount = Math.Max(0, MaxEffectIcons - effectIcons.Count);
                    for (int i = 0; i < hiddenSlotCount; i++)
                    {
                        ImageSubController control = this.EffectIconList[i];
                        control.SetActive(false);
                    }

                    if (effectIcons.Count > 0)
                    {
                        for (int i = hiddenSlotCount; i < MaxEffectIcons; i++)
                        {
                            ImageSubController imageSubController = this.EffectIconList[i];
                            imageSubController.SetActive(true);
                            imageSubController.SetImage(effectIcons[i - hiddenSlotCount]);
                        }
                        this.EffectsIconUnderlay.SetActive(true);
                        // The underlay spans the icon count times 22 plus 4, right-aligned in the
                        // picture area and 26 tall. With 2 icons it is 48 wide and starts 48 left
                        // of the right edge.
                        UIRect rect = new UIRect(base.Size.Height * 16f / 9f - (float)effectIcons.Count * 22f - 4f, 0f, 22f * (float)effectIcons.Count + 4f, 26f);
                        this.EffectsIconUnderlay.Rect = rect;
                    }
                    else
                    {
                        this.EffectsIconUnderlay.SetActive(false);
                    }
                }

                // The repair controls are hidden first, so the early return below leaves them
                // hidden for systems outside the player's domain.
                this.ClearTooltip(this.RepairButton);
                this.RepairButton.SetActive(false);
                this.AlreadyUnderRepairLabel.SetActive(false);
                if (!this.CoreDom.Traversal.IsMemberOfDomainOf(this.Game.PlayerHouse, cellData.StarSystem))
                {
                    return;
                }

                if (cellData.State == InstallationState.InDisrepair)
                {
                    this.AlreadyUnderRepairLabel.SetActive(false);
                    // A fresh assignment for the player house to repair this installation. It is
                    // kept in the field so a click can queue it.
                    this.RepairAssignment = RepairInstallationAssignment.Get(this.Game, this.InstallationsDom.RepairInstallationFactory, this.Game.PlayerHouse, this.LastInstallation.StarSystem, this.LastInstallation);
                    Cost startCost = this.RepairAssignment.GetCost();
                    LazyText output = LazyText.Get();
                    // output collects the reason text. The returned validity decides whether the
                    // button is hidden, shown disabled with a reason, or shown enabled.
                    VisibleValidity visibleValidity = this.RepairAssignment.IsValid(output);
                    if (visibleValidity != VisibleValidity.InvalidHide)
                    {
                        this.RepairButton.SetActive(true);
                        LazyText buttonText = LazyText.Get(Parameters.GetString("Installations.Repair.PanelButton.Title", true), Environment.NewLine + " <size=80%>");
                        // An unaffordable cost is wrapped in <nv> tags, the same tags used for the
                        // invalid-reason tooltip.
                        if (startCost.CanPay(this.Game.PlayerCharacter))
                        {
                            buttonText.Append(startCost);
                        }
                        else
                        {
                            buttonText.Append("<nv>", startCost, "</nv>");
                        }

                        buttonText.Append("</size>");
                        this.RepairButton.Set(buttonText);
                        // Only a valid, affordable assignment counts as enabled. Even then the
                        // button looks enabled only while the game is static, no event is in
                        // progress, it is the player's turn and the tutorial lock is open.
                        // LastRepairButtonEnabledState records true without those extra
                        // conditions.
                        if (visibleValidity == VisibleValidity.Valid && startCost.CanPay(this.Game.PlayerCharacter))
                        {
                            this.RepairButton.ShowEnabled(this.Game.IsStatic && !this.Game.Events.IsEventInProgress && this.Game.IsInPlayerTurn && this.Game.TutorialStateManager.IsUnlocked(TutorialLock.MaintainColonyAssignment));
                            this.LastRepairButtonEnabledState = true;
                        }
                        else
                        {
                            this.RepairButton.ShowEnabled(false);
                            this.LastRepairButtonEnabledState = false;
                            if (visibleValidity == VisibleValidity.InvalidShow)
                            {
                                this.SetTooltip(this.RepairButton, LazyText.Get("<nv>", output, "</nv>"));
                            }
                        }
                    }

                    // output stays alive only when it was embedded in the InvalidShow tooltip;
                    // every other path disposes it here.
                    if (visibleValidity != VisibleValidity.InvalidShow)
                    {
                        output.Dispose();
                    }
                }
                else if (cellData.State == InstallationState.UnderRepair)
                {
                    this.AlreadyUnderRepairLabel.SetActive(true);
                    // Names the house that holds the installation's current repair assignment.
                    this.AlreadyUnderRepairLabel.SetText(this.Game.GetText("Installations.Repair.Panel.UnderRepairMessage", "House", cellData.CurrentRepairInstallation.House));
                }
            }

            /// <summary>
            /// Applies the last validity-and-cost result alone, without the turn, event and
            /// tutorial checks made in Update.
            /// </summary>
            private void Game_MarkedNonStatic()
            {
                this.RepairButton.ShowEnabled(this.LastRepairButtonEnabledState);
            }

            private void RepairButton_Clicked(object sender, PointerData e)
            {
                // Same gates as the enabled look in Update, except the tutorial lock.
                if (this.Game.IsStatic && !this.Game.Events.IsEventInProgress && this.Game.IsInPlayerTurn)
                {
                    // The assignment is taken out of the field first, so the next Update does not
                    // dispose the one handed to the action.
                    RepairInstallationAssignment repairAssignment = this.RepairAssignment;
                    this.RepairAssignment = null;
                    this.Game.SetNextPlayerAction(new AssignmentPlayerAction(this.Game, repairAssignment));
                }
            }

            /// <summary>
            /// While the cell is hovered, a ranged installation highlights every system it reaches.
            /// The exit handler clears highlights for every installation.
            /// </summary>
            private void TooltipDetector_PointerEntered(object sender, PointerData e)
            {
                if (this.LastInstallation.IsRanged)
                {
                    using (PooledList<StarSystem> systemsInRange = PooledList<StarSystem>.Get())
                    {
                        this.LastInstallation.AppendSystemsInRangeIfRanged(systemsInRange);
                        this.Game.UIManager.RequestHighlightSystems(systemsInRange);
                    }
                }
            }

            private void TooltipDetector_PointerExited(object sender, PointerData e)
            {
                this.Game.UIManager.RequestClearHighlightedSystems();
            }
        }
    }
}
