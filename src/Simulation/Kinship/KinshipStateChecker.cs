/*
 * Supplies the kinship state shown for a character. It applies when a player character exists and
 * is kin-related to that character at the given time. It then yields one state marking the pair as
 * close, normal or distant kin, each with its own icon, colour and tooltip text. The checker runs
 * after the core state checker. It yields nothing for the player character or for unrelated
 * characters.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship
{
    [DomainComponentModel.After(typeof (Core.CoreStateChecker))]
    class KinshipStateChecker : EntityStateChecker
    {
        readonly KinshipDom KinshipDom;

        public KinshipStateChecker(Game game)
            : base(game)
        {
            KinshipDom = Game.Domains.Get<KinshipDom>();
        }

        protected override IEnumerable<IEntityState> Get(Character character, WorldTime atTime)
        {
            if (Game.PlayerCharacter != null && character != Game.PlayerCharacter &&
                KinshipDom.WereKinRelated(Game.PlayerCharacter, character, atTime))
            {
                // Bands are tested from the closest outward, so a pair counted as close is never
                // also reported as normal. Whatever remains is shown as distant, because the outer
                // check has already confirmed the pair is related.
                if (KinshipDom.WereCloseKin(Game.PlayerCharacter, character, atTime))
                    yield return new SimpleEntityState(true, "icon_kinclose", CloseKinColor, "Close Kin",
                                                      Game.ParsingManager.AppendParsedTextByKey(
                                                          "Kinship.State.CloseKin.Tooltip"));

                else if (KinshipDom.WereNormalKin(Game.PlayerCharacter, character, atTime))
                    yield return new SimpleEntityState(true, "icon_kinnormal", NormalKinColor, "Normal Kin",
                                                      Game.ParsingManager.AppendParsedTextByKey(
                                                          "Kinship.State.NormalKin.Tooltip"));
                else
                    yield return new SimpleEntityState(true, "icon_kindistant", DistantKinColor, "Distant Kin",
                                                      Game.ParsingManager.AppendParsedTextByKey(
                                                          "Kinship.State.DistantKin.Tooltip"));
            }
        }

        #region Constants

        /// <summary>
        /// Per-band colours passed with each state entry.
        /// </summary>
        internal static readonly RGBColor CloseKinColor = new RGBColor(175, 17, 28);
        internal static readonly RGBColor NormalKinColor = new RGBColor(215, 116, 14);
        internal static readonly RGBColor DistantKinColor = new RGBColor(255, 215, 00);

        #endregion
    }
}
