/*
 * Runs the passive chance that a secret is discovered, and builds the tooltip explaining that
 * chance. A per-character trigger hands each of its character's secrets to the galaxy component at
 * pre-turn. The component rolls each secret at most once between PreTickEvent calls, using the
 * difficulty's probability, and on success picks a discoverer from a weighted candidate list.
 * Candidates are the ruling houses of the systems holding living perpetrators or the secret,
 * weighted by Security score, followed by the perpetrators' contacts, scaled to fill what remains
 * of 1000. GetChanceText rebuilds that same list to show each candidate's share.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Assignments;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Components
{
    [AttachOnCreate(typeof(Galaxy), false)]
    internal class PassiveSecretDiscovery : GalaxyComponent, IPreTickEventHandler, ISimulationTriggerHandler
    {
        /// <summary>
        /// Scale for candidate weights: contacts are scaled so that houses and contacts together
        /// reach it, and the tooltip reads weight/1000 as a candidate's share of a successful roll.
        /// </summary>
        private const float SumWeights = 1000f;

        /// <summary>
        /// Chance per roll that a secret of each difficulty is discovered at all; Never is 0 and is
        /// also excluded before rolling.
        /// </summary>
        private static readonly Dictionary<SecretDiscoveryDifficulty, float> PassiveDiscoveryProbability = new Dictionary<SecretDiscoveryDifficulty, float>
        {
            {SecretDiscoveryDifficulty.Easy, 0.16f},
            {SecretDiscoveryDifficulty.Medium, 0.08f},
            {SecretDiscoveryDifficulty.Hard, 0.04f},
            {SecretDiscoveryDifficulty.VeryHard, 0.02f},
            {SecretDiscoveryDifficulty.Never, (0f)},
        };

        /// <summary>
        /// Secrets already rolled since the last PreTickEvent; keeps a secret reached through
        /// several characters' triggers from being rolled more than once.
        /// </summary>
        private HashSet<Secret> HandledSecrets = new HashSet<Secret>();

        public static float GetProbabilityOfSecretBeingDiscovered(SecretDiscoveryDifficulty difficulty)
        {
            return PassiveDiscoveryProbability[difficulty];
        }

        /// <summary>
        /// Returns the Security score over 1000 times the difficulty probability, e.g. score 250 at
        /// Medium (0.08) gives 0.02. A house without HouseAreaScores gets 0, and a null house
        /// throws.
        /// </summary>
        public static float GetProbabilityOfDiscoveringSecret(House house, SecretDiscoveryDifficulty discoveryDifficulty)
        {
            if (house == null)
                throw new ArgumentNullException("house");

            var roleScores = house.Get<HouseAreaScores>();

            if (roleScores != null)
            {
                return (roleScores.GetRoleScore(HouseRole.Security)/SumWeights*PassiveDiscoveryProbability[discoveryDifficulty]);    
            }

            return 0f;
        }

        /// <summary>
        /// Returns text such as "8.0%" carrying the breakdown as a tooltip. For Never, the tooltip
        /// only states that the secret cannot be discovered, and the per-candidate and spy-network
        /// parts are skipped.
        /// </summary>
        public static LazyText GetChanceText(Game game, Secret secret)
        {
            SecretDiscoveryDifficulty difficulty = secret.EffectiveDiscoveryDifficulty;
            float probability = GetProbabilityOfSecretBeingDiscovered(difficulty);

            LazyText tooltipText;

            if (difficulty == SecretDiscoveryDifficulty.Never)
            {
                tooltipText = LazyText.Get(Parameters.GetString("Security.Secret.ChanceTextTooltip.CannotBeDiscovered"));
            }
            else
            {
                // Turns is the mean wait rounded up, e.g. 0.08 gives 1/0.08 = 12.5, shown as 13.
                tooltipText = game.GetText("Security.Secret.ChanceTextTooltip.Header.Revised",
                    "Prob", (probability*100f).ToString("n1"),
                    "Turns", (int) Math.Ceiling(1f/probability));

                using (var entityList = PooledList<Entity>.Get(1000))
                using (var weightList = PooledList<float>.Get(1000))
                {
                    // Rebuilds the list used by the real roll, so houses come first and the
                    // contacts follow as one block.
                    GetDiscoveringCandidates(game, secret, entityList, weightList);

                    // Running total of house weights; when the first non-house entry is reached,
                    // it holds the whole house total.
                    float sumWeights = 0f;

                    for (int index = 0; index < entityList.Count; index++)
                    {
                        tooltipText.Append(Environment.NewLine);

                        var house = entityList[index] as House;

                        if (house != null)
                        {
                            var reasonsLine = LazyText.Get();

                            // First reason: living perpetrators staying in this house's home
                            // system, worded for one character or for several.
                            using (var perpList = PooledList<Character>.Get(secret.PerpetratorList.Count))
                            {
                                for (int index2 = 0; index2 < secret.PerpetratorList.Count; index2++)
                                {
                                    var character = secret.PerpetratorList[index2];

                                    if (character.IsAlive() && character.Location == house.HomeSystem)
                                    {
                                        perpList.Add(character);
                                    }
                                }

                                if (perpList.Count == 1)
                                {
                                    game.ParsingManager.AppendParsedTextByKey("Security.Secret.ChanceTextTooltip.Line.House.Reason.CharLoc.Single", 
                                        "Character", perpList[0],
                                        "Location", house.HomeSystem,
                                        reasonsLine);
                                }
                                else if (perpList.Count > 0)
                                {
                                    game.ParsingManager.AppendParsedTextByKey("Security.Secret.ChanceTextTooltip.Line.House.Reason.CharLoc.List", 
                                        "CharacterList", perpList,
                                        "Location", house.HomeSystem,
                                        reasonsLine);
                                }
                            }

                            // Second reason, joined by a comma: the secret itself lies in the
                            // house's home system.
                            if (secret.Location == house.HomeSystem)
                            {
                                if (!reasonsLine.IsEmpty)
                                    reasonsLine.Append(", ");

                                game.ParsingManager.AppendParsedTextByKey("Security.Secret.ChanceTextTooltip.Line.House.Reason.SecretLoc", 
                                        "Location", house.HomeSystem,
                                        reasonsLine);
                            }

                            float score = 0f;
                            var houseRoleScores = house.Get<HouseAreaScores>();

                            if (houseRoleScores != null)
                            {
                                score = houseRoleScores.GetRoleScore(HouseRole.Security);
                            }

                            // Computes weight/1000 times the roll chance, in percent, e.g. weight
                            // 300 at 0.08 gives 300/1000*0.08*100 = 2.4.
                            float prob = weightList[index]/SumWeights*probability*100f;

                            var head = house.GetCurrentHead();

                            // Falls back to the Security council member when there is no head or
                            // the head already knows, in the order AddRulingHouseWeight checks
                            // them.
                            if (head == null || secret.AwareCharacterList.Contains(head))
                            {
                                head = game.Domains.Get<RolesDom>().GetCouncilMember(house, HouseRole.Security);
                            }

                            game.ParsingManager.AppendParsedTextByKey("Security.Secret.ChanceTextTooltip.Line.House",
                                "Prob", prob.ToString("n1"),
                                "Head", head,
                                "Reasons", reasonsLine,
                                "SecurityScore", (int) Math.Round(score),
                                tooltipText);
                        }
                        else
                        {
                            // All contacts share one line worth the part of 1000 the houses leave,
                            // e.g. houses totalling 600 at 0.08 give 400/1000*0.08*100 = 3.2. The
                            // break skips their individual entries.
                            float characterProb = (SumWeights - sumWeights)/SumWeights*probability*100f;

                            if (secret.PerpetratorList.Count == 1)
                            {
                                game.ParsingManager.AppendParsedTextByKey("Security.Secret.ChanceTextTooltip.Line.Character.SinglePerp",
                                        "Prob", characterProb.ToString("n1"), 
                                        "Perp", secret.PerpetratorList[0], tooltipText);
                            }
                            else
                            {
                                game.ParsingManager.AppendParsedTextByKey("Security.Secret.ChanceTextTooltip.Line.Character.PerpList",
                                            "Prob", characterProb.ToString("n1"),
                                            "PerpList", secret.PerpetratorList, tooltipText);
                            }

                            break;
                        }

                        sumWeights += weightList[index];
                    }

                }

                // Spy-network part: the distinct systems of living perpetrators plus the secret's
                // own system, with the chance a spy network at maximum effectiveness would have.
                using (var locationList = PooledList<StarSystem>.Get(secret.PerpetratorList.Count + 1))
                {
                    for (int index = 0; index < secret.PerpetratorList.Count; index++)
                    {
                        var character = secret.PerpetratorList[index];

                        if (character.IsAlive() && character.Location != null && !locationList.Contains(character.Location))
                        {
                            locationList.Add(character.Location);
                        }
                    }

                    if (secret.Location != null && !locationList.Contains(secret.Location))
                    {
                        locationList.Add(secret.Location);
                    }

                    tooltipText.Append(Environment.NewLine+Environment.NewLine); 

                    game.ParsingManager.AppendParsedTextByKey("Security.Secret.ChanceTextTooltip.Line.SpyNetwork",
                        "LocationList", locationList,
                        "Prob", (SpyNetworkAssignment.GetProbOfDiscoveringSecretAtMaxEffectiveness(difficulty)*100).ToString("n1"),
                        tooltipText);
                }
            }

            return LazyText.Get(new SimpleTextElement((probability*100f).ToString("n1") + "%", tooltipText));
        }

        #region Trigger

        /// <summary>
        /// Attached to each character when enabled and detached when disabled. At pre-turn it hands
        /// every secret in the character's CharacterSecrets to the galaxy component, using
        /// references cached in OnAttach.
        /// </summary>
        [AttachOnEnable(typeof(Character), false)]
        [DetachOnDisable]
        private class CharacterTrigger : CharacterComponent, IPreTurnEventHandler, ISimulationTriggerHandler
        {
            private PassiveSecretDiscovery PassiveSecretDiscovery;
            private CharacterSecrets Secrets;

            public override void OnAttach()
            {
                base.OnAttach();

                PassiveSecretDiscovery = Game.Galaxy.Get<PassiveSecretDiscovery>();
                Secrets = Character.Get<CharacterSecrets>();
            }

            public void PreTurnEvent()
            {
                for (int index = 0; index < Secrets.SecretList.Count; index++)
                {
                    PassiveSecretDiscovery.HandleSecretDiscovery(Secrets.SecretList[index]);
                }
            }
        }

        #endregion

        public void PreTickEvent()
        {
            HandledSecrets.Clear();
        }

        /// <summary>
        /// Marks the secret handled before rolling, so later calls in the same window do nothing
        /// whatever the outcome. A winning contact becomes aware directly; a winning house triggers
        /// SecurityDiscovery with its current head, which may be null.
        /// </summary>
        private void HandleSecretDiscovery(Secret secret)
        {
            if (!HandledSecrets.Contains(secret))
            {
                HandledSecrets.Add(secret);

                #region Evaluate Last Turn

                var entity = GetDiscoveringEntity(Game, secret);

                if (entity != null)
                {
                    var character = entity as Character;

                    if (character != null)
                    {
                        secret.BecomeAware(character);
                    }

                    var house = entity as House;

                    if (house != null)
                    {
                        secret.SecurityDiscovery(house.GetCurrentHead());
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Returns null if the secret is revealed, the tutorial has not unlocked secret discovery,
        /// the difficulty is Never, the roll fails or no candidate exists. Otherwise it returns the
        /// entity at the index WeightedOutcome picks from the parallel weight list.
        /// </summary>
        private static Entity GetDiscoveringEntity(Game game, Secret secret)
        {
            if (!secret.IsRevealed && game.TutorialStateManager.IsUnlocked(TutorialLock.SecretDiscovery))
            { 
                var secretDiscoveryDifficulty = secret.EffectiveDiscoveryDifficulty;

                if (secretDiscoveryDifficulty != SecretDiscoveryDifficulty.Never &&
                    game.Random.NextFloat() < GetProbabilityOfSecretBeingDiscovered(secretDiscoveryDifficulty))
                {
                    using (var entityList = PooledList<Entity>.Get(1000))
                    using (var weightList = PooledList<float>.Get(1000))
                    {
                        GetDiscoveringCandidates(game, secret, entityList, weightList);

                        if (entityList.Count > 0)
                        {
                            return entityList[game.Probability.WeightedOutcome(weightList)];
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Fills two parallel lists, with a pooled set keeping any entity from entering twice.
        /// Houses come first: each living perpetrator's location, then the secret's location.
        /// Contacts are added only while the house total is below 1000 and are rescaled to fill
        /// exactly the rest. For example, houses of 300 and 200 leave 500, so contacts with raw
        /// weights 0.5 and 0.25 are scaled by 500/0.75 to about 333.3 and 166.7. House weights are
        /// not capped, so houses alone can pass 1000.
        /// </summary>
        private static void GetDiscoveringCandidates(Game game, Secret secret, IList<Entity> entityList, IList<float> weightList)
        {
            using (var entitySet = PooledHashSet<Entity>.Get())
            {
                float sumWeights = 0f;

                for (int index = 0; index < secret.PerpetratorList.Count; index++)
                {
                    var character = secret.PerpetratorList[index];

                    if (character.IsAlive() && character.Location != null)
                    {
                        AddRulingHouseWeight(game, secret, character.Location, entityList, entitySet, weightList, ref sumWeights);
                    }
                }

                if (secret.Location != null)
                {
                    AddRulingHouseWeight(game, secret, secret.Location, entityList, entitySet, weightList, ref sumWeights);
                }

                if (sumWeights < SumWeights) 
                {
                    int index = weightList.Count;
                    float characterWeightSum = AddCharacterWeights(secret, entityList, entitySet, weightList);

                    // Normalize the character weights

                    if (characterWeightSum > 0f)
                    {
                        float normalizationFactor = (SumWeights-sumWeights) / characterWeightSum;

                        for (int index2 = index; index2 < weightList.Count; index2++)
                        {
                            weightList[index2] *= normalizationFactor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Candidates are the source characters of each living perpetrator's reverse relationships
        /// who are alive, adult, not yet listed and not yet aware. A contact in the secret's
        /// location gets one level more unless already Highest, and levels below Low are dropped.
        /// The weight is the level's ToQuadratic value times Security skill over MaxSkillLevel; the
        /// method returns the unscaled sum.
        /// </summary>
        private static float AddCharacterWeights(Secret secret, IList<Entity> entityList, HashSet<Entity> entitySet, IList<float> weightList)
        {
            float sumWeights = 0f;

            for (int index = 0; index < secret.PerpetratorList.Count; index++)
            {
                var character = secret.PerpetratorList[index];

                if (character.IsAlive())
                {
                    for (int index2 = 0; index2 < character.ReverseRelationshipList.Count; index2++)
                    {
                        var relationship = character.ReverseRelationshipList[index2];
                        var contact = relationship.SourceCharacter;

                        if (contact.IsAlive() && contact.IsAdult() && !entitySet.Contains(contact) &&
                            !secret.AwareCharacterList.Contains(contact))
                        {
                            ContactLevel contactLevel = relationship.GetContactLevel();

                            if (contactLevel != ContactLevel.Highest && contact.Location == secret.Location)
                                contactLevel = (ContactLevel) (contactLevel + 1);

                            if (contactLevel >= ContactLevel.Low)
                            {
                                float probabilityMultiplier = contactLevel.ToQuadratic();

                                if (probabilityMultiplier > 0f)
                                {
                                    const float BaseWeight = 1f;

                                    float skillLevel =
                                        contact.Get<CharacterRoles>().GetSkillLevel(HouseRole.Security)/
                                        CharacterRoles.MaxSkillLevel;

                                    float weight = BaseWeight*(probabilityMultiplier*skillLevel);

                                    if (weight > 0f)
                                    {
                                        // Added to the set as soon as it qualifies, so a contact
                                        // linked to several perpetrators keeps the weight from the
                                        // first relationship found.
                                        entitySet.Add(contact);


                                        entityList.Add(contact);
                                        weightList.Add(weight);
                                        sumWeights += weight;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return sumWeights;
        }

    
        /// <summary>
        /// Adds a system's ruling house once, weighted by its Security score. A house that is
        /// already listed, judged aware, has a zero score or lacks HouseAreaScores is left out.
        /// </summary>
        private static void AddRulingHouseWeight(Game game, Secret secret, StarSystem location, IList<Entity> entityList, HashSet<Entity> entitySet, IList<float> weightList, ref float sumWeights)
        {
            var house = location.RulingHouse;

            if (house != null && !entitySet.Contains(house))
            {
                // The house counts as aware unless its head is unaware. Only with no head or an
                // aware head is the Security council member checked, and a house with neither
                // counts as aware.
                bool alreadyAware = true;

                var head = house.GetCurrentHead();

                if (head != null && !secret.AwareCharacterList.Contains(head))
                {
                    alreadyAware = false;
                }
                else
                {
                    var securityHead = game.Domains.Get<RolesDom>().GetCouncilMember(house, HouseRole.Security);

                    if (securityHead != null && !secret.AwareCharacterList.Contains(securityHead))
                    {
                        alreadyAware = false;
                    }
                }

                if (!alreadyAware)
                {
                    var roleScores = house.Get<HouseAreaScores>();

                    if (roleScores != null)
                    {
                        float weight = roleScores.GetRoleScore(HouseRole.Security);

                        if (weight > 0f)
                        {
                            entitySet.Add(house);

                            entityList.Add(house);
                            weightList.Add(weight);
                            sumWeights += weight;
                        }
                    }
                }
            }
        }
    }
}
