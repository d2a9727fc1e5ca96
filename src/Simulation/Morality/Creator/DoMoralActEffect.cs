/*
 * A story effect that builds a single moral act from editor-set fields (act type, actor, target
 * and a strength rule). The same act can be triggered through MoralityDom when the effect runs,
 * fed to MoralityDom.GetOutcomes to predict results for a given actor, or rendered as a readable
 * summary of those outcomes. All three paths go through GetMoralAct, which yields null when the
 * actor is unset or when a type that needs a target has none, and each caller then does nothing.
 * MoralityDom is resolved in OnRefsUpdated and must be set before any of these calls.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Creator
{
    internal class DoMoralActEffect : StoryNodeEffect, IMoralActGenerator
    {
        private readonly StoryEnumSelectionNode<MoralActType> ActType;
        private readonly Link<Character> Actor;
        private readonly Link<Character> TargetCharacter;

        private readonly StoryStringNode Description;
        private readonly StoryStringNode ReciprocalDescription;

        private readonly StoryBoolNode ApplyStandardKinshipRuleToCrime;

        private readonly SimpleMoralRule MoralRule;

        private MoralityDom MoralityDom;

        private static readonly ILog Log = LogManager.GetLogger(typeof (DoMoralActEffect));
        /// <summary>
        /// Being false, the trace logging in GetOutcomes stays off whatever the log4net level is.
        /// </summary>
        private static readonly bool IsTraceDebugEnabled = false;

        /// <summary>
        /// Scratch list reused by GetOutcomes to hand one act to MoralityDom. It is cleared after
        /// each use, so it is empty between calls.
        /// </summary>
        private readonly List<MoralAct> MoralActList = new List<MoralAct>();

        public DoMoralActEffect() : base(null, null)
        {
            Serialization.TextKeyName = "MoralAct";
            Ordering = StoryNodeEffectOrdering.Earlier;
            AddFixedChild(ActType = new StoryEnumSelectionNode<MoralActType>(
                "Act Type",
                null));

            AddFixedChild(Actor = new Link<Character>("Actor"));
            AddFixedChild(TargetCharacter = new Link<Character>("Target Character", true));

            const string templateDescription = "This text has a limited local context consisting of \"Actor\" and \"TargetCharacter\".  \r\n" +
                                               "You can refer and manipulate them using normal substitution rules.\r\n\r\nIt is shown as the tooltip summary of the moral act when it happens.";
            // The description is stored as a text attribute. The reciprocal description below gets
            // the same treatment, but its second constructor argument differs.
            AddFixedChild(Description =
                new StoryStringNode(StringPropertySize.Small, false, null, "Description", templateDescription) {Serialization = {Mode = SerializationMode.TextAttribute}});
            const string templateReciprocalDescription = "This will be used as a suffix when referring to a past moral act, e.g.\r\n\r\n\"John declared war on Bob, in retaliation for <Reciprocal Description>\"\r\n\r\nIt is only relevant for Crimes and Favours.\r\n\r\nYou have access to the full context for this text.";
            AddFixedChild(ReciprocalDescription =
                new StoryStringNode(StringPropertySize.Small, true, null, "Reciprocal Description", templateReciprocalDescription) { Serialization = { Mode = SerializationMode.TextAttribute } });

            AddFixedChild(ApplyStandardKinshipRuleToCrime = new StoryBoolNode(
                "Apply Standard Kinship Rule If Crime",
                "If set, will double the severity of the moral crime if the actor commits it\r\ntowards a kin member.", true));

            // Only the magnitude of this rule's Strength is used. GetMoralAct derives the sign
            // from the act type and reuses the rule's TextKey.
            AddFixedChild(MoralRule = new SimpleMoralRule());
        }

        protected override void OnRefsUpdated()
        {
            if (Game == null)
            {
                MoralityDom = null;
            }
            else
            {
                MoralityDom = Game.Domains.Get<MoralityDom>();
            }
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            // Nothing is triggered when no act can be built, for example when the actor is unset.
            MoralAct moralAct = GetMoralAct();
            if (moralAct != null)
            {
                MoralityDom.TriggerMoralAct(update, moralAct);
            }
        }

        public override string GetDescriptionScript()
        {
            string description = null;

            MoralAct moralAct = GetMoralAct();
            if (moralAct != null)
            {
                // One act can produce several outcomes, for instance after kinship rules are
                // added. Each outcome becomes a line "actor commits <strength prefix> to target",
                // with a blank line between outcomes. A character that cannot be found in the
                // story context is left out of its line. Null is returned when there is no act.
                IList<MoralActOutcome> outcomes = MoralityDom.GetOutcomes(new List<MoralAct>() { moralAct });
                foreach (MoralActOutcome outcome in outcomes)
                {
                    if (string.IsNullOrEmpty(description) == false)
                    {
                        description += Environment.NewLine + Environment.NewLine;
                    }
                    IVariable actor = Story.Context.ReverseLookup<Character>(outcome.Actor);
                    IVariable target = Story.Context.ReverseLookup<Character>(outcome.TargetCharacter);
                    if (actor != null)
                    {
                        description += actor.GetDescriptionScript() + " commits " + outcome.GetStrengthPrefixScript();
                    }
                    if (target != null)
                    {
                        description += " to " + target.GetDescriptionScript();
                    }
                }
            }

            return description;
        }

        /// <summary>
        /// Outcomes are appended to outcomeList, never replacing what is there, and only when the
        /// asked actor is this effect's Actor.
        /// </summary>
        public void GetOutcomes(Character actor, List<MoralActOutcome> outcomeList)
        {
            if (IsTraceDebugEnabled && Log.IsDebugEnabled)
            {
                Log.Debug("Asked to predict outcomes for " + actor);
            }

            if (Actor.Get() == actor)
            {
                if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                {
                    Log.Debug("Actor of this moral act matches " + actor);
                }

                MoralAct moralAct = GetMoralAct();
                if (moralAct != null)
                {
                    if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                    {
                        Log.Debug("Act being committed is " + moralAct);
                    }

                    MoralActList.Add(moralAct);
                    outcomeList.AddRange(MoralityDom.GetOutcomes(MoralActList));

                    MoralActList.Clear();
                }
            }
        }

        private MoralAct GetMoralAct()
        {
            Character actor = Actor.Get();

            // With no actor no act is built, whatever the other fields hold.
            if (actor != null)
            {
                MoralActType actType = ActType.GetSelectedItem();
                Character targetCharacter = TargetCharacter.Get();

                // Certain types of moral acts must have a target to work
                // Thou shalts and Thou shalt nots don't require a targetcharacter
                // And the editor allows us to have a null target
                // But all other moral acts will fail if the target is null
                if (actType == MoralActType.ThouShalt ||
                    actType == MoralActType.ThouShaltNot ||
                    targetCharacter != null)
                {
                    // We will create a new moral act that is tied to the current state, with no cooldown
                    // This lets us attach it to an event directly
                    // And also see its compiled outcomes in the predictions
                    MoralAct moralAct = new MoralAct(Game, TextKey, actType, actor, targetCharacter);

                    // Example: a rule Strength of -5 or 5 becomes 5. A Crime or ThouShaltNot turns
                    // it into -5, while the other types keep 5.
                    int strength = Math.Abs(MoralRule.Strength);
                    if (actType == MoralActType.ThouShaltNot || actType == MoralActType.Crime)
                    {
                        strength *= -1;
                    }

                    moralAct.AddMoralRule(new MoralRule(Game, MoralRule.TextKey, strength));

                    if (actType == MoralActType.Crime && ApplyStandardKinshipRuleToCrime.IsChecked)
                    {
                        // Strength here is never positive, so the second value is a small positive
                        // number. With -6, -6 / -3.0 = 2 and Max(1, 2) gives 2. With -1, the
                        // result rounds to 0 and Max raises it to 1.
                        KinshipMoralRuleFactory.ApplyRule(Game, moralAct, strength, Math.Max(1, (int)Math.Round(strength/-3.0)));
                    }

                    return moralAct;
                }
            }

            return null;
        }
    }
}
