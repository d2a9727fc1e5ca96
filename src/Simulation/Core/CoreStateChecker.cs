/*
 * Builds status badges for the game's character, house, star system and faction entities, each a
 * SimpleEntityState with an icon, a label, a tooltip parsed from a text key, an optional linked
 * view and the value 3000. Each of the four Get overrides handles one entity kind and lazily
 * yields zero or more states as an iterator, so checks run only as the caller enumerates.
 * Character badges stack: a death badge, at most one rank badge picked by a nested ladder of head,
 * ruler, leader and archon checks, and an away-from-home badge. The politics domain is resolved
 * once when the checker is built.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
    ///<summary>
    ///   Checks the state and relevant state information about Core properties
    ///   of IEntity instances.
    ///</summary>
    internal class CoreStateChecker : EntityStateChecker
    {
        /// <summary>
        /// Shared icons used only for the rank badges of a character who is both legal and current;
        /// the Legal and Acting variants build their icons inline from an icon id and the same rank
        /// colour.
        /// </summary>
        public static readonly SimpleImageRef ArchonIcon = new SimpleImageRef("icon_archon", ColorLibrary.RankArchon);
        public static readonly SimpleImageRef LeaderIcon = new SimpleImageRef("icon_leader", ColorLibrary.RankLeader);
        public static readonly SimpleImageRef RulerIcon = new SimpleImageRef("icon_ruler", ColorLibrary.RankRuler);
        public static readonly SimpleImageRef NobleIcon = new SimpleImageRef("icon_noble", ColorLibrary.RankNoble);
        private readonly PoliticsDom PoliticsDom;
        public CoreStateChecker(Game game) : base(game)
        {
            // The base constructor runs before this body, so this.Game is already assigned when
            // the domain is looked up.
            this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
        }
        protected override IEnumerable<IEntityState> Get(Character character, WorldTime atTime)
        {
            // Tested against atTime rather than the present, and it does not end the method, so a
            // dead character can still receive a rank badge and an away badge after this one.
            if (!character.WasAliveAtTime(atTime))
            {
                yield return new SimpleEntityState(false, "statedead", "Dead", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.Dead.Tooltip", "Character", character), null, 3000);
            }

            // The rank ladder yields at most one badge, taken from the deepest rank check that
            // passes. For example, a head who is a ruler and a leader but not an archon gets a
            // Leader badge. A character who is not a head gets no rank badge, even if IsRuler
            // would return true.
            if (character.IsHead())
            {
                if (character.IsRuler())
                {
                    if (character.IsLeader())
                    {
                        // The archon, leader, ruler and noble branches share one pattern: not
                        // legal gives Acting without checking IsCurrent, legal but not current
                        // gives (Legal), and legal and current gives the plain rank with its
                        // shared static icon.
                        if (character.IsArchon())
                        {
                            if (character.IsLegal())
                            {
                                if (character.IsCurrent())
                                {
                                    yield return new SimpleEntityState(false, CoreStateChecker.ArchonIcon,  "Archon", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.Archon.Tooltip", "Character", character), null, 3000);
                                }
                                else
                                {
                                    yield return new SimpleEntityState(false, "icon_archonlegal", ColorLibrary.RankArchon,  "Archon (Legal)", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.LegalArchon.Tooltip", "Character", character), null, 3000);
                                }
                            }
                            else
                            {
                                yield return new SimpleEntityState(false, "icon_archonacting", ColorLibrary.RankArchon,  "Archon (Acting)", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.ActingArchon.Tooltip", "Character", character), null, 3000);
                            }
                        }
                        else
                        {
                            if (character.IsLegal())
                            {
                                if (character.IsCurrent())
                                {
                                    yield return new SimpleEntityState(false, CoreStateChecker.LeaderIcon,  "Leader", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.Leader.Tooltip", "Character", character), null, 3000);
                                }
                                else
                                {
                                    yield return new SimpleEntityState(false, "icon_leaderlegal", ColorLibrary.RankLeader,  "Leader (Legal)", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.LegalLeader.Tooltip", "Character", character), null, 3000);
                                }
                            }
                            else
                            {
                                yield return new SimpleEntityState(false, "icon_leaderacting", ColorLibrary.RankLeader,  "Leader (Acting)", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.ActingLeader.Tooltip", "Character", character), null, 3000);
                            }
                        }
                    }
                    else
                    {
                        // Ruler but not leader: only the ruler badges are possible in this branch.
                        if (character.IsLegal())
                        {
                            if (character.IsCurrent())
                            {
                                yield return new SimpleEntityState(false, CoreStateChecker.RulerIcon,  "Ruler", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.Ruler.Tooltip", "Character", character), null, 3000);
                            }
                            else
                            {
                                yield return new SimpleEntityState(false, "icon_rulerlegal", ColorLibrary.RankRuler,  "Ruler (Legal)", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.LegalRuler.Tooltip", "Character", character), null, 3000);
                            }
                        }
                        else
                        {
                            yield return new SimpleEntityState(false, "icon_ruleracting", ColorLibrary.RankRuler,  "Ruler (Acting)", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.ActingRuler.Tooltip", "Character", character), null, 3000);
                        }
                    }
                }
                else
                {
                    // Head but not ruler: the noble badges use the Head tooltip keys rather than
                    // the Noble ones.
                    if (character.IsLegal())
                    {
                        if (character.IsCurrent())
                        {
                            yield return new SimpleEntityState(false, CoreStateChecker.NobleIcon,  "Noble", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.Head.Tooltip", "Character", character), null, 3000);
                        }
                        else
                        {
                            yield return new SimpleEntityState(false, "icon_noblelegal", ColorLibrary.RankNoble,  "Noble (Legal)", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.LegalHead.Tooltip", "Character", character), null, 3000);
                        }
                    }
                    else
                    {
                        yield return new SimpleEntityState(false, "icon_nobleacting", ColorLibrary.RankNoble,  "Noble (Acting)", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.ActingHead.Tooltip", "Character", character), null, 3000);
                    }
                }
            }

            // Compares the current location with the character's star system by reference or by an
            // overridden equality operator. A mismatch yields the only character state whose first
            // argument is true and the only one that passes a linked view, here a StarSystemView
            // of the current location. Its tooltip is also filled from the location rather than
            // from the character.
            if (character.Location != character.GetStarSystem())
            {
                yield return new SimpleEntityState(true, "stateabroad", "Away From Home", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.AwayFromHome.Tooltip", "Location", character.Location), this.Game.ViewManager.GetView<StarSystemView>(character.Location), 3000);
            }
        }

        protected override IEnumerable<IEntityState> Get(House house, WorldTime atTime)
        {
            // A house with no legal head yields nothing, which avoids flagging houses that have no
            // head at all. A legal head that differs from the current head marks the house as run
            // by an acting head.
            if (house.LegalHead != null && house.LegalHead != house.GetCurrentHead())
            {
                yield return new SimpleEntityState(false, "icon_nobleacting", RGBColors.White, "Acting Head", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.HouseWithActingHead.Tooltip", "House", house),  null , 3000);
            }
        }

        protected override IEnumerable<IEntityState> Get(StarSystem starSystem, WorldTime atTime)
        {
            // The else-if makes these two badges exclusive: Uninhabited is only checked for
            // colonized systems, so an uncolonized system shows only Not Colonized.
            if (!starSystem.IsColonized)
            {
                yield return new SimpleEntityState(false, "notcolonized", RGBColors.White, "Not Colonized", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.NotColonized.Tooltip", "StarSystem", starSystem), null, 3000);
            }
            else if (!starSystem.IsPopulated())
            {
                yield return new SimpleEntityState(false, "traitsickly", RGBColors.White, "Uninhabited", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.Uninhabited.Tooltip", "StarSystem", starSystem), null, 3000);
            }

            // Independent of the colonization check, so a capital can show both Capital and
            // Uninhabited.
            if (starSystem.IsCapitalSystem())
            {
                // Reuses the leader icon id and colour rather than a dedicated capital icon.
                yield return new SimpleEntityState(false, "icon_leader", ColorLibrary.RankLeader, "Capital", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.Capital.Tooltip", "StarSystem", starSystem), null, 3000);
            }
        }

        protected override IEnumerable<IEntityState> Get(Faction faction, WorldTime atTime)
        {
            // Same rule as the house check: no legal leader means no badge, and a legal leader
            // other than the current one yields Acting Leader. GetLegalLeader is called twice,
            // once for the null test and once for the comparison.
            if (faction.GetLegalLeader() != null && faction.GetLegalLeader() != faction.GetCurrentLeader())
            {
                yield return new SimpleEntityState(false, "icon_leaderacting", RGBColors.White, "Acting Leader", this.Game.ParsingManager.AppendParsedTextByKey("Core.State.FactionWithActingHead.Tooltip", "Faction", faction),  null , 3000);
            }
        }
    }
}
