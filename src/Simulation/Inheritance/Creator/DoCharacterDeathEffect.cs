/*
 * Turns a story node into a batch of character deaths, with optional blame. When the effect runs,
 * Do reads the victims and the blamed character from the story context, records a murder moral act
 * for each enabled victim if the immoral-act box is ticked, and then passes each enabled victim to
 * DeathInheritance. The domain references used by both Do and GetOutcomes are cached in
 * OnRefsUpdated, so they must be refreshed before either method runs. GetOutcomes lets scoring
 * code preview the same murder outcomes for the blamed character.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance.Creator
{
    class DoCharacterDeathEffect : StoryNodeEffect, IMoralActGenerator
    {
        /// <summary>
        /// Reusable buffer that CharacterListLink.Get fills in place; Do clears it when it
        /// finishes.
        /// </summary>
        List<Character> CharacterList;
        InheritanceDom InheritanceDom;
        MoralityDom MoralityDom;
        MurderDom MurderDom;

        /// <summary>
        /// The three fixed children, in this order, are the story inputs that Do and GetOutcomes
        /// read.
        /// </summary>
        ListLink<Character> CharacterListLink;
        Link<Character> BlamedCharacter;
        StoryBoolNode IsImmoralAct;

        public DoCharacterDeathEffect()
            : base()
        {
            CharacterList = new List<Character>();
            AddFixedChild(CharacterListLink = new ListLink<Character>("Character(s)"));
            // The saved identifier "CharacterList" is separate from the display label
            // "Character(s)", so the label can change without affecting saved data.
            CharacterListLink.Serialization.IdentifierName = "CharacterList";
            AddFixedChild(BlamedCharacter = new Link<Character>("Blamed Character", canBeEmpty: false));
            AddFixedChild(IsImmoralAct = new StoryBoolNode("Is Immoral Act", "If this is set, the blamed character will be considered to have committed an immoral act"));
        }

        override protected void OnRefsUpdated()
        {
            // Domains are cleared when the node is detached from a game and fetched again when it
            // is attached.
            if (Game == null) { InheritanceDom = null; MurderDom = null; MoralityDom = null; }
            else { InheritanceDom = Game.Domains.Get<InheritanceDom>(); MurderDom = Game.Domains.Get<MurderDom>(); MoralityDom = Game.Domains.Get<MoralityDom>(); }
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            // Collect data from context
            CharacterListLink.Get(CharacterList);
            Character blamedCharacter = BlamedCharacter.Get();

            // If an 'immoral act' is wanted, create a murder crime
            if (IsImmoralAct.IsChecked && blamedCharacter != null)
            {
                // Moral acts for all victims are triggered before any CharacterDied call below
                // runs.
                for (int i = 0; i < CharacterList.Count; i++)
                {
                    if (!CharacterList[i].IsEnabled) continue;

                    MoralityDom.TriggerMoralActs(update, MurderDom.MurderCrime.GetMoralActs(blamedCharacter, CharacterList[i], null), false);
                }
            }

            // Trigger the deaths
            for (int i = 0; i < CharacterList.Count; i++)
            {
                if (!CharacterList[i].IsEnabled) continue;
                // Set again before every death, so each CharacterDied call is preceded by its own
                // edge setting.
                Game.Events.SetNextChildEdge(StoryAbstraction.LeakyDependent);
                InheritanceDom.DeathInheritance.CharacterDied(CharacterList[i], blamedCharacter);
            }

            CharacterList.Clear();
        }

        public override string GetDescriptionScript()
        {
            if (CharacterListLink.HasValue)
            {
                // Example: a single victim "Alia" with "Baro" blamed gives "Alia dies, Baro is
                // blamed". With no blamed value the appended null adds nothing, giving just "Alia
                // dies".
                return CharacterListLink.GetDescriptionScript() + (CharacterListLink.IsList ? " die" : " dies") +
                    (BlamedCharacter.HasValue ? ", " + BlamedCharacter.GetDescriptionScript() + " is blamed" : null);
            }
            return null;
        }

        // Score immoral acts for the blamed character
        void IMoralActGenerator.GetOutcomes(Character actor, List<MoralActOutcome> outcomeList)
        {
            // Outcomes apply only when the actor being scored is the blamed character and the box
            // is ticked.
            Character blamedCharacter = BlamedCharacter.Get();

            // Blame immoral act
            if(actor == blamedCharacter && IsImmoralAct.IsChecked)
            {
                CharacterListLink.Get(CharacterList);
                // Unlike Do, this loop does not check IsEnabled, and it leaves the buffer filled.
                for (int i = 0; i < CharacterList.Count; i++)
                {
                    outcomeList.AddRange(MurderDom.MurderCrime.GetOutcomes(actor, CharacterList[i], null));
                }
            }
        }
    }
}
