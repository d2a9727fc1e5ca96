/*
 * Reworks appearance data around a start character in three passes. The first walks up every
 * ancestor line, deheriting each parent from its child. The second, for each couple of known
 * parents, picks one at random to deherit from the offspring and the other parent. The last
 * regenerates appearance for every descendant who is not on the start character's direct line. The
 * ancestor list gathered in the first pass serves as the last pass's starting points and its
 * exclusion set.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Appearance.Components;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Initialisation.Customization
{
    internal class GeneticCustomizer
    {
        private readonly Game Game;

        public GeneticCustomizer(Game game)
        {
            Game = game;
        }

        public void FixKinTree(Character startCharacter)
        {
            using (var ancestorList = PooledList<Character>.Get(100))
            {
                ancestorList.Add(startCharacter);
                DeheritLinearly(startCharacter, ancestorList);

                // The parent pass needs both parents; with only one known, it is skipped entirely,
                // including for all higher generations.
                if (startCharacter.Father != null && startCharacter.Mother != null)
                {
                    DeheritParents(startCharacter, startCharacter.Father, startCharacter.Mother);
                }

                for (int i = 0; i < ancestorList.Count; i++)
                {
                    Reherit(ancestorList[i], ancestorList);
                }
            }
        }

        private void DeheritLinearly(Character character, IList<Character> ancestorList)
        {
            if (character.Father != null)
            {
                ancestorList.Add(character.Father);
                character.Father.Get<AppearanceComponent>().DeheritLinearlyFrom(character);
                DeheritLinearly(character.Father, ancestorList);
            }

            if (character.Mother != null)
            {
                ancestorList.Add(character.Mother);
                character.Mother.Get<AppearanceComponent>().DeheritLinearlyFrom(character);
                DeheritLinearly(character.Mother, ancestorList);
            }
        }

        private void DeheritParents(Character offspring, Character father, Character mother)
        {
            // Next(2) yields 0 or 1, so each parent has an even chance of being the one deherited,
            // with the other passed as the partner.
            Character primaryParentDeheritance = (Game.Random.Next(2) == 0 ? father : mother);
            primaryParentDeheritance.Get<AppearanceComponent>().DeheritParents(offspring, primaryParentDeheritance == father ? mother : father);

            if (father.Father != null && father.Mother != null)
            {
                DeheritParents(father, father.Father, father.Mother);
            }

            if (mother.Father != null && mother.Mother != null)
            {
                DeheritParents(mother, mother.Father, mother.Mother);
            }
        }

        private void Reherit(Character character, IList<Character> ancestorList)
        {
            // Children already on the direct line are skipped and not descended into, so only side
            // branches are reherited, each child after its parent.
            for (int i = 0; i < character.ChildList.Count; i++)
            {
                if (!ancestorList.Contains(character.ChildList[i]))
                {
                    character.ChildList[i].Get<AppearanceComponent>().Reherit();
                    Reherit(character.ChildList[i], ancestorList);
                }
            }
        }
    }
}
