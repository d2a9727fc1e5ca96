/*
 * Builds the marriage actions offered to the player character, using two domains fetched once in
 * the constructor. The parameterless path walks every character the player has authority over. For
 * each, it offers arranging a marriage to the unmarried and a divorce to those with a spouse. The
 * single-character path applies the same two checks to one character. Both paths can add divorcing
 * the player's own spouse.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Marriage.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Marriage.Actions;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Marriage
{
   internal class MarriageActionsFactory : PlayerActionFactory
   {
      PersonalDom Personal;
      MarriageDom MarriageDom;

      public
         MarriageActionsFactory (Game game)
         : base (game)
      {
         this.Personal = Game.Domains.Get<PersonalDom> ();
         this.MarriageDom = Game.Domains.Get<MarriageDom> ();
      }


      public 
         override IEnumerable<ICharacterAction> GetActions () 
      {
         // The iterator runs lazily, so the member collection is disposed only when the caller
         // finishes or abandons enumeration.
         using (var members = this
            .MarriageDom
            .GetCharactersForWhichAuthority (this
               .Game
               .PlayerCharacter))
         {
            for (int i = 0; i < members.Count; i++)
            {
               if (!this
                  .Personal
                  .IsMarried (members[i]))
               {
                  yield return new ArrangeMarriageAction (this.Game, this.Game.PlayerCharacter, members[i]);
               }

               // This test is independent of IsMarried above, so one character can yield both
               // actions.
               if (this
                  .Personal
                  .GetSpouse (members[i]) != null)
               {
                  yield return new DivorceMemberAction (this.Game, this.Game.PlayerCharacter, members[i]);
               }
            }
         }

         if (this
               .Personal
               .GetSpouse (this.Game.PlayerCharacter) != null)
         {
            yield return new DivorceSpouseAction (this.Game, this.Game.PlayerCharacter);
         }
      }

      public 
         override IEnumerable<ICharacterAction> GetActions (Character character)
      {
         if (!this
            .Personal
            .IsMarried (character))
         {
            yield return new ArrangeMarriageAction (this.Game, this.Game.PlayerCharacter, character);
         }

         if (this
            .Personal
            .GetSpouse (character) != null)
         {
            yield return new DivorceMemberAction (this.Game, this.Game.PlayerCharacter, character);
         }

         // The player alone qualifies even without a spouse, since that side of the test never
         // checks GetSpouse.
         if (character == this.Game.PlayerCharacter ||
            character == this
               .Personal
               .GetSpouse (this
                  .Game
                  .PlayerCharacter))
         {
            yield return new DivorceSpouseAction (this.Game, this.Game.PlayerCharacter);
         }

         yield break;
      }
   }
}
