using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Marriage;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage
{
    /// <summary>
    /// <para>Creates the moral acts appropriate for matchmaking or (later) for marriage, if the spouses
    /// are related more closely than this society allows.</para>
    /// </summary>
    internal class IncestMarriageMoralActFactory
    {
        private readonly Game Game;
        private readonly KinshipDom KinshipDom;

        public IncestMarriageMoralActFactory(Game game)
        {
            Game = game;
            KinshipDom = Game.Domains.Get<KinshipDom>();
        }

        /// <summary>
        /// Appends to the given list of moral acts all those that are appropriate for a matchmaking offer between the
        /// given spouses.
        /// </summary>        
        public IList<MoralAct> AppendMoralActs(Character firstSpouse, Character secondSpouse, IList<MoralAct> moralActList)
        {
            // Nothing is added unless the pair's genetic distance falls below the society's
            // minimum, so unrelated or distant pairs leave the list unchanged.
            if (KinshipDom.GetGeneticDistanceBetween(firstSpouse, secondSpouse) < MarriageDom.MinGeneticDistance)
            {
                Character firstSpouseHead = firstSpouse.GetCurrentHead();
                // A head who is one of the spouses is already judged through the spouse act, so
                // only a third party is charged as matchmaker.
                if (firstSpouseHead != firstSpouse && firstSpouseHead != secondSpouse)
                {
                    AddMatchMakerAct(firstSpouseHead, firstSpouse, secondSpouse, moralActList);
                }
                Character secondSpouseHead = secondSpouse.GetCurrentHead();
                // The extra check against the first head stops a shared household head from being
                // charged twice for one match.
                if (secondSpouseHead != firstSpouse && secondSpouseHead != secondSpouse && secondSpouseHead != firstSpouseHead)
                {
                    AddMatchMakerAct(secondSpouseHead, firstSpouse, secondSpouse, moralActList);
                }
                // Each spouse gets its own act with the partner as target, so a valid pair always
                // yields two spouse acts plus zero to two matchmaker acts.
                AddSpouseAct(firstSpouse, secondSpouse, moralActList);
                AddSpouseAct(secondSpouse, firstSpouse, moralActList);
            }
            return moralActList;
        }

        public PooledList<MoralAct> GetMoralActs(Character firstSpouse, Character secondSpouse)
        {
            // Four is the most acts one call can append: two heads and two spouses. The cast
            // relies on the list passed in being the pooled list itself.
            return AppendMoralActs(firstSpouse, secondSpouse, PooledList<MoralAct>.Get(4)) as PooledList<MoralAct>;
        }

        /// <summary>
        /// Appends to the given list of moral acts the one that is appropriate for a matchmaker proposing a match between
        /// relatives who are too closely related.
        /// </summary>
        /// <param name="matchMaker">the person who is proposing the match</param>
        /// <param name="firstSpouse">the first spouse-to-be</param>
        /// <param name="secondSpouse">the second spouse-to-be</param>
        /// <param name="moralActList">the list to append to</param>
        public IList<MoralAct> AppendMatchMakerMoralActs(Character matchMaker, Character firstSpouse, Character secondSpouse, IList<MoralAct> moralActList)
        {
            if (KinshipDom.GetGeneticDistanceBetween(firstSpouse, secondSpouse) < MarriageDom.MinGeneticDistance)
            {
                AddMatchMakerAct(matchMaker, firstSpouse, secondSpouse, moralActList);
            }
            return moralActList;
        }

        public PooledList<MoralAct> GetMatchMakerMoralActs(Character matchMaker, Character firstSpouse, Character secondSpouse)
        {
            // At most one matchmaker act is ever appended here, hence a capacity of one.
            return AppendMatchMakerMoralActs(matchMaker, firstSpouse, secondSpouse, PooledList<MoralAct>.Get(1)) as PooledList<MoralAct>;
        }

        private void AddSpouseAct(Character spouse, Character otherSpouse, IList<MoralAct> moralActList)
        {
            MoralAct moralAct = new MoralAct(Game,"Marriage.IncestMarriageThouShaltNot", MoralActType.ThouShaltNot, spouse, otherSpouse);
            moralAct.AddMoralRule(new IncestMoralRule(Game, spouse, otherSpouse));
            moralActList.Add(moralAct);
        }

        private void AddMatchMakerAct(Character matchMaker, Character firstSpouse,Character secondSpouse, IList<MoralAct> moralActList)
        {
            // The matchmaker act has no target character; both spouses are carried by the rule
            // instead.
            MoralAct moralAct = new MoralAct(Game, "Marriage.IncestMatchmakerThouShaltNot", MoralActType.ThouShaltNot, matchMaker, null);
            moralAct.AddMoralRule(new IncestMoralRule(Game, firstSpouse, secondSpouse));
            moralActList.Add(moralAct);
        }

        /// <summary>
        /// Rule weight is a fixed -2 for every incest act, whichever role the actor plays.
        /// </summary>
        private class IncestMoralRule : MoralRule
        {
            /// <summary>
            /// These fields are persisted so the text parameters survive a save and load.
            /// </summary>
            [PersistableField] private Character FirstSpouse;
            [PersistableField] private Character SecondSpouse;

            public IncestMoralRule(Game game, Character firstSpouse, Character secondSpouse) : base(game, "Marriage.IncestMarriageMoralRule", -2)
            {
                FirstSpouse = firstSpouse;
                SecondSpouse = secondSpouse;
            }

            protected override void ExtendTextGenerationDictionary(Dictionary<string, object> parameterDictionary)
            {
                // The base entries go in first; the spouse keys are written afterwards and
                // overwrite any base entry with the same name.
                base.ExtendTextGenerationDictionary(parameterDictionary);
                parameterDictionary["FirstSpouse"] = FirstSpouse;
                parameterDictionary["SecondSpouse"] = SecondSpouse;
            }
        }
    }
}
