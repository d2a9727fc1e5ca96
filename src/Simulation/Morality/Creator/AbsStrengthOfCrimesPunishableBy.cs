/*
 * A story-creator numeric property that scores a character by the crimes another character, the
 * linked Punisher, could punish them for. GetValue asks MoralityDom for the punishable social
 * debts, sums their Strength (optionally only those whose grievance the Punisher owns), and
 * returns the absolute value of the sum. MoralityDom is looked up in OnRefsUpdated, so refs must
 * be updated with a Game present before GetValue runs with a Punisher set. An unset Punisher
 * always yields 0.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Creator
{
    internal class AbsStrengthOfCrimesPunishableBy : NumericProperty<Character>
    {
        private readonly Link<Character> Punisher;
        private readonly StoryBoolNode IsGrievanceOwner;

        private MoralityDom MoralityDom;

        public AbsStrengthOfCrimesPunishableBy() : 
            base(0, 20)
        {
            HelpInfo = "The absolute value of crime tokens for which this character can be punished by Punisher";
            AddFixedChild(Punisher = new Link<Character>("Punisher"));
            AddFixedChild(IsGrievanceOwner = new StoryBoolNode("Is Grievance Owner", "If checked, counts only crimes where Punisher owns the grievance, and not\r\n" +
                                                                                   "those that have been escalated in a charge"));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // With no Game the domain becomes null, so a later GetValue with a Punisher set
            // depends on this having run again with a Game.
            MoralityDom = Game == null ? null : Game.Domains.Get<MoralityDom>();
        }

        public override float GetValue(Character character)
        {
            Character p = Punisher.Get();
            if (p != null)
            {
                int sum = 0;
                // The pooled list is disposed when the using block ends, so no debt reference from
                // it should be kept past the loop.
                using (PooledList<SocialDebt> list = MoralityDom.GetCrimesThatCanBePunished(character, p))
                {
                    int length = list.Count;
                    for (int i = 0; i < length; i++)
                    {
                        // Unchecked, every punishable debt counts; checked, only debts whose
                        // TargetCharacter is the Punisher count, which leaves out debts escalated
                        // into a charge.
                        if (IsGrievanceOwner.IsChecked == false ||
                            list[i].TargetCharacter == p)
                        {
                            sum += list[i].Strength;
                        }
                    }
                }
                // Example: debts of strength -3 and -4 sum to -7, and the property reports 7.
                return Math.Abs(sum);
            }
            return 0;
        }

        public override string GetDescriptionScript()
        {
            return "strength of crimes committed that can be punished by " + Punisher.GetDescriptionScript();
        }
    }
}
