/*
 * Lists the justice offers the player can currently make. Each offer pairs a victim, the enemy
 * being offered justice, with a criminal, the character they hold grievances or charges against.
 * Candidates come from MoralityDom grievance lists and CharacterCharging charges. They are
 * deduplicated through a pooled set and list pair, then filtered by ChargingDom.CanOfferJustice
 * before an OfferJusticeAction is yielded. Both methods are iterators, so the pooled collections
 * stay checked out until the caller finishes or disposes the enumeration.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Actions
{
    class OfferJusticePlayerActionFactory : PlayerActionFactory
    {
        private readonly MoralityDom MoralityDom;
        private readonly ChargingDom ChargingDom;

        public OfferJusticePlayerActionFactory(Game game)
            : base(game)
        {
            ChargingDom = Game.Domains.Get<ChargingDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
        }

        /// <summary>
        /// Treats every living known character other than the player as a possible criminal, called
        /// the executor here.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions()
        {
            using (var enemies = PooledHashSet<Character>.Get())
            using (var enemiesList = PooledList<Character>.Get(100))
            using (var grievance = PooledList<SocialDebt>.Get(100))
                for (int i = 0; i < Game.PlayerCharacter.KnownCharacterList.Count; i++)
                    if (Game.PlayerCharacter.KnownCharacterList[i] != Game.PlayerCharacter)
                    {
                        var executor = Game.PlayerCharacter.KnownCharacterList[i];

                        if (!executor.IsAlive())
                            continue;

                        //Gather enemies that have charged the executor themself
                        MoralityDom.AppendCrimesAccountableFor(executor, grievance);
                        for (int j = 0; j < grievance.Count; j++)
                            ExtraCollections.AddToBothIfNotPresentInLatter(grievance[j].TargetCharacter, enemiesList, enemies);

                        //Gather everrybody thatve been charged by the enemy
                        var executorCharging = executor.Get<CharacterCharging>();
                        // Those who have charged the executor are added as well. Someone already
                        // found through a grievance is not repeated.
                        for (int j = 0; j < executorCharging.ChargesAgainst.Count; j++)
                            ExtraCollections.AddToBothIfNotPresentInLatter(executorCharging.ChargesAgainst[j].Executor, enemiesList, enemies);

                        //Show actions
                        for (int j = 0; j < enemiesList.Count; j++)
                            if (ChargingDom.CanOfferJustice(Game.PlayerCharacter, enemiesList[j], executor) == VisibleValidity.Valid)
                                yield return new OfferJusticeAction(Game, Game.PlayerCharacter, enemiesList[j], executor);

                        // The three pooled collections are reused across the loop. Clearing them
                        // here stops one executor's enemies being offered against the next. A dead
                        // character is skipped before anything is added, so nothing is left over
                        // on that path.
                        grievance.Clear();
                        enemiesList.Clear();
                        enemies.Clear();
                    }
        }

        /// <summary>
        /// Builds offers that involve one given character in either role. The first pass treats it
        /// as the criminal, exactly as GetActions() does. The second pass treats it as the victim.
        /// A dead character yields nothing.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions(Character character)
        {
            using (var grievance = PooledList<SocialDebt>.Get(100))
            {
                if (character.IsAlive())
                {
                    var charging = character.Get<CharacterCharging>();

                    //Find all characters that are actionable for this charge
                    using (var enemies = PooledHashSet<Character>.Get())
                    using(var enemiesList = PooledList<Character>.Get(100))
                    {
                        //Gather enemies that have charged the executor themself
                        MoralityDom.AppendCrimesAccountableFor(character, grievance);
                        for (int j = 0; j < grievance.Count; j++)
                            ExtraCollections.AddToBothIfNotPresentInLatter(grievance[j].TargetCharacter, enemiesList, enemies);

                        //Gather everrybody thatve been charged by the enemy
                        for (int j = 0; j < charging.ChargesAgainst.Count; j++)
                            ExtraCollections.AddToBothIfNotPresentInLatter(charging.ChargesAgainst[j].Executor, enemiesList, enemies);

                        //Show actions
                        for (int j = 0; j < enemiesList.Count; j++)
                            if (ChargingDom.CanOfferJustice(Game.PlayerCharacter, enemiesList[j], character) == VisibleValidity.Valid)
                                yield return new OfferJusticeAction(Game, Game.PlayerCharacter, enemiesList[j], character);
                    }

                    //Find all characters that are actionable for this charge
                    using (var enemies = PooledHashSet<Character>.Get())
                    using(var enemiesList = PooledList<Character>.Get(100))
                    {
                        //Gather enemies that have charged the executor themself
                        grievance.Clear();
                        // The list still holds the first pass's grievances, so it is cleared
                        // before reuse. Here the Actor of each crime the character can avenge
                        // becomes a candidate criminal.
                        MoralityDom.AppendCrimesThatCanBeRevengedBy(character, grievance);
                        for (int j = 0; j < grievance.Count; j++)
                            ExtraCollections.AddToBothIfNotPresentInLatter(grievance[j].Actor, enemiesList, enemies);

                        //Show Actions
                        for (int j = 0; j < enemiesList.Count; j++)
                            if (ChargingDom.CanOfferJustice(Game.PlayerCharacter, character, enemiesList[j]) == VisibleValidity.Valid)
                                yield return new OfferJusticeAction(Game, Game.PlayerCharacter, character, enemiesList[j]);
                    }
                }
            }
        }
    }
}
