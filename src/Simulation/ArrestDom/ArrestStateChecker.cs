/*
 * Reports an Arrested status for a character whose arrest component says it is under arrest. The
 * status carries the arresting house and a red security icon, and any other entity gets no status.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom
{
    internal class ArrestStateChecker : IEntityStateChecker
    {
        private readonly Game Game;

        public ArrestStateChecker(Game game)
        {
            Game = game;
        }

        /// <summary>
        /// This is a lazy iterator, so nothing runs until the result is enumerated, and each call
        /// yields at most one state.
        /// </summary>
        public IEnumerable<IEntityState> Get(Entity entity, WorldTime atTime)
        {
            if (entity is Character character)
            {
                CharacterArrest characterArrest = character.Get<CharacterArrest>();

                if (characterArrest != null
                    && characterArrest.IsUnderArrest)
                {
                    // The pooled context lives inside the iterator, so it goes back to the pool
                    // only when enumeration moves past the yield or the enumerator is disposed.
                    // The description is filled before that happens.
                    using (PooledDictionary<string, object> context = PooledDictionary<string, object>.Get())
                    {
                        context["Character"] = character;
                        context["House"] = characterArrest.ArrestingHouse;
                        LazyText description = LazyText.Get();
                        Game.ParsingManager.AppendParsedTextByKey("Arrest.ArrestedState", context, description);
                        yield return new SimpleEntityState(true, "security",
                                                           ColorLibrary.Red, "Arrested", description,
                                                           characterArrest.ArrestingHouse);
                    }
                }
            }
        }
    }
}
