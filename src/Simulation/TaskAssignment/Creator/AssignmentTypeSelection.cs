/*
 * Offers story designers a dropdown of every concrete Assignment type, built once by reflection in
 * the static constructor. It fills two parallel arrays, types and display names, in the order
 * AppendAllTypesThatImplement produced them. A selected index into the name list therefore picks
 * the type at the same index in TypeArr.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Reflection;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using System;


namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator
{
    internal class AssignmentTypeSelection : StorySelectionNode
    {
        private static readonly Type[] TypeArr;
        private static readonly string[] TypeNameArr;
        static AssignmentTypeSelection()
        {
            using (var sortedList = PooledList<Type>.Get(100))
            {
                ReflectionHelper.AppendAllTypesThatImplement<Assignment>(sortedList);
                // Walks backwards so that RemoveAt does not shift entries that have not yet been
                // checked.
                for (int i = sortedList.Count - 1; i >= 0; i--)
                {
                    if (sortedList[i].IsAbstract) sortedList.RemoveAt(i);
                }
                TypeArr = new Type[sortedList.Count];
                TypeNameArr = new string[sortedList.Count];
                for (int i = 0; i < sortedList.Count; i++)
                {
                    TypeArr[i] = sortedList[i];
                    // The display name is the type name with the 'Assignment' suffix trimmed, then
                    // passed through AddSpacesToSentence.
                    TypeNameArr[i] = ExtraText.AddSpacesToSentence(ExtraText.TrimSuffixes(sortedList[i].Name, new[] { "Assignment" }), true);
                }
            }
        }

        public AssignmentTypeSelection()
            : base("Assignment Type", null)
        {
        }

        protected override string[] GetSelectionOptions()
        {
            return TypeNameArr;
        }

        public Type GetAssignmentType()
        {
            // Valid only while SelectedIndex lies within the arrays built above.
            return TypeArr[SelectedIndex];
        }
    }
}
