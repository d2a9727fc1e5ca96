/*
 * Resolves the two outcomes of a frame-for-crime attempt, each recorded inside one event update
 * that is opened, filled and then closed. Construction fetches the emotion, morality, security and
 * core domains once and registers the assignment factory with the assignment domain. GotCaught
 * charges the framer's head with the FramedCrime act and may arrest the framer. Succeeded charges
 * the victim with the FalseCrime act and plants a FramedSecret that can later expose the framer
 * and their head.
 */
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.FrameForCrime
{
    internal class FrameForCrime
    {
        public readonly FramedCrime FramedCrime;
        public readonly FalseCrime FalseCrime;

        readonly Game Game;
        readonly EmotionDom EmotionDom;
        readonly MoralityDom MoralityDom;
        readonly SecurityDom SecurityDom;
        readonly CoreDom CoreDom;

        public FrameForCrime(Game game)
        {
            Game = game;

            EmotionDom = Game.Domains.Get<EmotionDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            SecurityDom = Game.Domains.Get<SecurityDom>();
            CoreDom = Game.Domains.Get<CoreDom>();

            FramedCrime = new FramedCrime(Game);
            FalseCrime = new FalseCrime(Game);

            Game.Domains.Get<AssignmentDom>().RegisterFactory(new FrameForCrimeAssignmentFactory(Game));
        }

        public void GotCaught(Character framingChar, Character framedChar)
        {
            // Heads are resolved first because the moral act is attributed to the framer's current
            // head as mastermind, and any arrest is transferred to the framed head's house.
            Character framingHead = framingChar.GetCurrentHead();
            Character framedHead = framedChar.GetCurrentHead();
            EventUpdate framingUpd = Game.Events.OpenUpdate("Morality.CaughtFrameAttempt", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            framingUpd.SetLocation(framedChar.Location, "StarSystem");
            framingUpd.AddRelatedCharacter(framingChar, MinimumImportance.High, "Assignee");
            framingUpd.AddRelatedCharacter(framedChar, MinimumImportance.High, "TargetCharacter");
            framingUpd.AddRelatedCharacter(framingHead, MinimumImportance.High);
            framingUpd.AddRelatedCharacter(framedHead, MinimumImportance.High);
            framingUpd.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
            EmotionDom.AddEventEmotion(framingUpd, "Morality.FrameAttemptFailedEmotion", framingChar, null);
            EmotionDom.AddEventEmotion(framingUpd, "Morality.FrameAttemptDiscoveredEmotion", framingChar, null);
            // The victim's resentment is assigned to both the framer and the framer's head through
            // ResponsibleParty.Equal.
            EmotionDom.AddEventEmotion(framingUpd, "Morality.AttemptedFrameEmotion", framedChar, ResponsibleParty.Equal(framingChar, framingHead));
            MoralityDom.TriggerMoralAct(framingUpd, FramedCrime.GetMoralAct(framingHead, framingChar, framedChar));
            // Arrest happens only away from the framer's home system, and only when
            // IsDirectOrIndirectMaster(framedHead, ruler) holds for the local ruler; if the framed
            // head is not that ruler personally, the prisoner is transferred to the framed head's
            // house.
            if (framingChar.Location != framingChar.GetHomeSystem())
            {
                Character ruler = framingChar.Location.GetCurrentRuler();
                if (CoreDom.Traversal.IsDirectOrIndirectMaster(framedHead, ruler))
                {
                    CharacterArrest arrest = framingChar.Get<CharacterArrest>();
                    arrest.Arrest(true);
                    if (framedHead != ruler)
                        arrest.Transfer(framedHead.House);
                }
            }
            // Closed last so the emotions and moral act added above are attached to this update.
            Game.Events.CloseUpdate(framingUpd);
        }

        public void Succeeded(Character framingChar, Character framedChar)
        {
            Character framingHead = framingChar.GetCurrentHead();
            Character framedHead = framedChar.GetCurrentHead();
            // Player characters get their own update and emotion tags; both heads are only shown
            // the update, not listed as related characters.
            string tag = framedChar.IsPlayerCharacter() ? "Morality.FramedPCUpdate" : "Morality.FramedUpdate";
            EventUpdate framedUpd = Game.Events.OpenUpdate(tag, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            framedUpd.SetLocation(framedChar.Location, "StarSystem");
            framedUpd.AddRelatedCharacter(framedChar, MinimumImportance.Medium, "TargetCharacter");
            framedUpd.AddShownAdditionalToCharacter(framingHead, false);
            framedUpd.AddShownAdditionalToCharacter(framedHead, false);
            if (framedChar.IsPlayerCharacter())
                EmotionDom.AddEventEmotion(framedUpd, "Morality.FramedPCEmotion", framedChar, null);
            else
                EmotionDom.AddEventEmotion(framedUpd, "Morality.FramedEmotion", framedChar, null);
            MoralityDom.TriggerMoralAct(framedUpd, FalseCrime.GetMoralAct(framedChar));
            // The secret records who framed whom and starts inactive; revealing it later raises
            // the same FramedCrime act that GotCaught triggers.
            SecurityDom.TriggerSecret(new FramedSecret(Game, framingChar, framingHead, framedChar));
            Game.Events.CloseUpdate(framedUpd);
        }
    }
}
