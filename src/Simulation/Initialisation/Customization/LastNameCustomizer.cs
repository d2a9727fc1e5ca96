/*
 * Spreads the start character's last name through its family. It goes upward to parents and
 * spouses along one chosen ancestor line, then downward from every visited person to spouses and
 * same-house children. The ancestor list filled by the upward walk stops repeat visits upward and
 * supplies the starting points for the downward pass.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Initialisation.Customization
{
    internal class LastNameCustomizer
    {
        private readonly Game Game;
        private readonly PersonalDom PersonalDom;

        public LastNameCustomizer(Game game)
        {
            Game = game;
            PersonalDom = Game.Domains.Get<PersonalDom>();
        }

        public void FixKinTree(Character startCharacter)
        {
            using (var ancestorList = PooledList<Character>.Get(100))
            {
                ancestorList.Add(startCharacter);
                FixKinTreeUpwards(startCharacter, ancestorList);

                for (int i = 0; i < ancestorList.Count; i++)
                {
                    FixKinTreeDownwards(ancestorList[i]);
                }
            }
        }

        private void FixKinTreeUpwards(Character character, IList<Character> ancestorList)
        {
            if (character.Father != null)
            {
                CopyLastName(character, character.Father);

                // Both parents take the name, but the walk continues only through the older one,
                // and through the father when they share a birth date. With both parents known,
                // exactly one line is followed. Example: a father born before the mother means the
                // father's line continues.
                if (character.Mother == null || character.Mother.BirthDate.IsLaterThanOrTheSame(character.Father.BirthDate))
                {
                    if (!ancestorList.Contains(character.Father))
                    {
                        ancestorList.Add(character.Father);
                        FixKinTreeUpwards(character.Father, ancestorList);
                    }
                }
            }

            if (character.Mother != null)
            {
                CopyLastName(character, character.Mother);

                if (character.Father == null || character.Father.BirthDate.IsLaterThan(character.Mother.BirthDate))
                {
                    if (!ancestorList.Contains(character.Mother))
                    {
                        ancestorList.Add(character.Mother);
                        FixKinTreeUpwards(character.Mother, ancestorList);
                    }
                }
            }

            Character spouse = PersonalDom.GetSpouse(character);

            if (spouse != null)
            {
                CopyLastName(character, spouse);
            }
        }

        /// <summary>
        /// There is no visited check here; the recursion follows ChildList only while a child is in
        /// the same House as its parent.
        /// </summary>
        private void FixKinTreeDownwards(Character character)
        {
            Character spouse = PersonalDom.GetSpouse(character);

            if (spouse != null)
            {
                CopyLastName(character, spouse);
            }

            for (int i = 0; i < character.ChildList.Count; i++)
            {
                // Children of another house keep their own name, and their descendants are not
                // visited from this person.
                if (character.House == character.ChildList[i].House)
                {
                    CopyLastName(character, character.ChildList[i]);
                    FixKinTreeDownwards(character.ChildList[i]);
                }
            }
        }

        /// <summary>
        /// Copies from source to target, so swapping the arguments would overwrite the start
        /// character's name instead.
        /// </summary>
        private void CopyLastName(Character sourceCharacter, Character targetCharacter)
        {
            Log.Debug("Copying lastname from " + sourceCharacter + " to " + targetCharacter + " (" + sourceCharacter.LastName + ")");
            targetCharacter.ResetLastName(sourceCharacter.LastName);
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(LastNameCustomizer));
    }
}
