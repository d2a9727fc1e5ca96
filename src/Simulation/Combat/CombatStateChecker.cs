/*
 * Contributes a "Tactics" state entry to a character whose tooltip lists every military tactic the
 * character knows. Each tactic appends its own tooltip text under a heading. When the character
 * knows no tactics, nothing is yielded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat {
internal class CombatStateChecker : EntityStateChecker
{
    public CombatStateChecker(Game game) : base(game) { }
    protected override IEnumerable<IEntityState> Get(Character character, WorldTime atTime)
    {
        var combat = character.Get<Components.CharacterCombat>();
        // Because this is an iterator, the tactics collection is disposed only when enumeration
        // finishes or the caller disposes the enumerator.
        using (var tactics = combat.GetKnownTactics())
        {
            if (tactics.Count > 0)
            {
                var text = LazyText.Get();
                text.Append("Known Military Tactics");
                text.Append(Environment.NewLine);

                // Two line breaks before each tactic, after the heading's single break, separate
                // the entries in the tooltip.
                for (int i = 0; i < tactics.Count; i++)
                {
                    text.Append(Environment.NewLine + Environment.NewLine);
                    tactics[i].AppendTooltip(text, TextContext.Default);
                }

                yield return new Engine.Simulation.States.SimpleEntityState(false, "icon_tactics", RGBColors.White, "Tactics", text, null, 3000);
            }
        }
    }
}
}
