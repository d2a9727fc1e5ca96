/*
 * Builds the single ThouShaltNot moral act for a head and a house member over a next-child
 * permission, with one rule that counts against it and up to one that counts in its favour. The
 * dictionary overload pulls an optional 'Member' entry and defers to the typed overload. That
 * overload is an iterator, so its rules are worked out only when the result is enumerated.
 * FavourShownToCharacter supplies the measure used to compare members.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.MoralActs
{
    class ChildPermissionFavoritismShaltNot : IMoralActFactory
    {
        #region Construction and Destruction

        private readonly Game Game;
        private readonly PersonalDom PersonalDom;
        private readonly ChildrenDom ChildrenDom;

        public ChildPermissionFavoritismShaltNot ( Game game )
        {
            this.Game = game;
            this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
            this.ChildrenDom = this.Game.Domains.Get<ChildrenDom>();
        }

        #endregion

        #region IMoralActFactory Implementation

        public IEnumerable<MoralAct> GetMoralActs ( Character actor, Character targetCharacter,
                                                    Dictionary<String, Object> parameterDictionary )
        {
            // A null dictionary, a missing key or a value that is not a Character all leave the
            // member null.
            Object member = null;
            parameterDictionary?.TryGetValue("Member",
                                             out member);

            return this.GetMoralActs(actor,
                                     member as Character);
        }

        #endregion

        #region Helper Methods

        public IEnumerable<MoralAct> GetMoralActs ( Character currentHead, Character member )
        {
            MoralAct currentMoralAct = new MoralAct(this.Game,
                                                    "ChildrenSys.ChildPermissionFavouritismShaltNot",
                                                    MoralActType.ThouShaltNot,
                                                    currentHead);

            #region House Members: Don't Show Favouritism

            // This -1 rule is always added; at most one of the +1 rules below follows it.
            currentMoralAct.AddMoralRule(new MoralRule(this.Game, "Children.DontOverlyFavourMoralRule", -1));

            #region Only One Child

            House house = currentHead.House;
            int allowance = this.FavourShownToCharacter(member);
            // Branch order matters: exactly one common child wins even when the allowance is
            // negative, and the final branch is reached only with a non-negative allowance.
            if (this.PersonalDom.GetCommonChildren(member, this.PersonalDom.GetSpouse(member)).Count() == 1)
                currentMoralAct.AddMoralRule(new MoralRule(this.Game, "Children.OnlyOneChildMoralRule", 1));
            else if (allowance < 0)
                currentMoralAct.AddMoralRule(new MoralRule(this.Game,
                                                           "Children.UnderSociallyAcceptableLimitMoralRule", 1));
            else if (allowance >= 0)
            {
                bool isFavouringLesser = false;
                Character otherParent = this.PersonalDom.GetSpouse(member);
                // Looks for another married adult in the head's house who is not a head and not
                // the head's spouse there, has no permit yet, has fertility years left, and has
                // been shown less favour than the member. Finding one withholds the +1 rule.
                foreach (Character character in house.LivingMemberList)
                {
                    if (character == member || character == otherParent || !character.IsAdult() ||
                        !this.PersonalDom.IsMarried(character) || character.IsHead() ||
                        (this.PersonalDom.GetSpouse(character).IsHead() &&
                         this.PersonalDom.GetSpouse(character).House == house))
                        continue;
                    if (!this.ChildrenDom.IsPermittedToHaveNextChild(character) &&
                        this.ChildrenDom.CalcMarriageFertilityYears(character) > 0 &&
                        FavourShownToCharacter(character) < allowance)
                        isFavouringLesser = true;
                }

                if (!isFavouringLesser)
                    currentMoralAct.AddMoralRule(new MoralRule(this.Game,
                                                               "Children.NoLesserFavouredMoralRule", 1));
            }

            #endregion

            #endregion

            yield return currentMoralAct;
        }

        /// <summary>
        /// Counts common children with the spouse minus the socially acceptable maximum: 3 children
        /// against a maximum of 2 gives 1, while 1 against 2 gives -1.
        /// </summary>
        private int FavourShownToCharacter ( Character character )
        {
            return this.PersonalDom.GetCommonChildren(character, this.PersonalDom.GetSpouse(character)).Count() -
                   this.ChildrenDom.GetSociallyAcceptableMaximumChildren(character);
        }

        #endregion
    }
}
