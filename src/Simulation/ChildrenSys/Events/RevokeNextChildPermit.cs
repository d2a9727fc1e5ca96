using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Events
{
	/// <summary>
	/// Logic to determine if a character's permission to have more children with their partner can be revoked.
	/// Note that only the head of the house has the power to do this.
	/// </summary>
	class RevokeNextChildPermit
	{
		readonly Game Game;
		readonly PersonalDom PersonalDom;
		readonly ChildrenDom ChildrenDom;
		readonly EmotionDom EmotionDom;
		
		public RevokeNextChildPermit(Game game)
		{
			Game = game;
			PersonalDom = Game.Domains.Get<PersonalDom>();
			ChildrenDom = Game.Domains.Get<ChildrenDom>();
			EmotionDom = Game.Domains.Get<EmotionDom>();
		}

		/// <summary>
		/// Determine if a character can revoke someone else's permission to have a child.
		/// For this to happen, actor must be the head of their house, and the target 
		/// should have already been granted permission to have a child, and not be
		/// expecting one.
		/// </summary>
		/// <param name="actor">Actor deciding if they can revoke someone's child permit.</param>
		/// <param name="character">Target considered as someone who can have their permit revoked.</param>
		/// <returns>True if the target can have their permit with their spouse revoked.</returns>
		internal bool CanRevokeNextChildPermit(Character actor, Character character) =>
			CanRevokeNextChildPermit(actor, character, null) == VisibleValidity.Valid;
		

		/// <summary>
		/// Determine if a character can revoke someone else's permission to have a child.
		/// For this to happen, actor must be the head of their house, and the target 
		/// should have already been granted permission to have a child, and not be
		/// expecting one.
		/// </summary>
		/// <param name="actor">Actor deciding if they can revoke someone's child permit.</param>
		/// <param name="character">Target considered as someone who can have their permit revoked.</param>
		/// <returns>True if the target can have their permit with their spouse revoked.</returns>
		internal VisibleValidity CanRevokeNextChildPermit(Character actor, Character character, LazyText invalidReason)
		{
			// Target checks run first, so their InvalidShow reasons reach the player before the
			// actor checks, which only hide.
			var revokeCheck = CanNextChildPermitBeRevoked(character, invalidReason);

			if (revokeCheck != VisibleValidity.Valid)
				return revokeCheck;

			// The character is non-null here because the target check rejects null. Every
			// actor-side failure hides the option instead of explaining it.
			if (actor == null || actor == character || !character.IsAlive())
				return VisibleValidity.InvalidHide;

			// Can't revoke own spouse's perimssion
			if (PersonalDom.GetSpouse(actor) == character)
				return VisibleValidity.InvalidHide;

			// Only current head can revoke
			if (!actor.IsCurrent() || !actor.IsRuler())
				return VisibleValidity.InvalidHide;

			// Can't revoke someone from another house
			if (actor.House != character.House)
				return VisibleValidity.InvalidHide;

			return VisibleValidity.Valid;
		}
		
		/// <summary>
		/// Test to determine if a character can have their permission to have a child
		/// with their partner revoked.
		/// </summary>
		/// <param name="character">Character who may or may not qualify for having their
		/// next child permit revoked.</param>
		/// <returns>True if the given character can have their permit revoked.</returns>
		internal bool CanNextChildPermitBeRevoked(Character character) =>
			CanNextChildPermitBeRevoked(character, null) == VisibleValidity.Valid;

		
		/// <summary>
		/// Test to determine if a character can have their permission to have a child
		/// with their partner revoked.
		/// </summary>
		/// <param name="character">Character who may or may not qualify for having their
		/// next child permit revoked.</param>
		/// <returns>True if the given character can have their permit revoked.</returns>
		internal VisibleValidity CanNextChildPermitBeRevoked(Character character, LazyText invalidReason)
		{
			// Every check that returns InvalidHide needs no reason text. Only the last two checks
			// explain themselves.
			if (character == null)
				return VisibleValidity.InvalidHide;

			// the character's house must be ruled by someone
			if(!character.House.IsRuling())
				return VisibleValidity.InvalidHide;

			// Character must have been granted permission to have an additional child.
			if(!ChildrenDom.HasHeadPermissionForAdditionalChild(character))
				return VisibleValidity.InvalidHide;

			// Head can't revoke someone's own permit to have child
			if (character.IsHead() || PersonalDom.GetSpouse(character).IsHead())
				return VisibleValidity.InvalidHide;

			// Don't allow permit to be revoked if they can't have children anyway.
			if (!ChildrenDom.CanHaveChildrenWithSpouse(character))
			{
				if(invalidReason != null) invalidReason.Append(character, " cannot have any more children with their spouse anyway");
				return VisibleValidity.InvalidShow;
			}
			
			if (ChildrenDom.IsExpectingChild(character))
			{
				if(invalidReason != null) invalidReason.Append(character, "'s permission to have a child cannot be revoked while they are expecting one");
				return VisibleValidity.InvalidShow;
			}
			
			return VisibleValidity.Valid;
		}

		/// <summary>
		/// Preform the action of revoking the permission the given character may have
		/// been granted to have another child. Nothing happens if the permit cannot
		/// be revoked.
		/// </summary>
		/// <param name="character">Character whose permission is being revoked.</param>
		public void RevokeByHead(Character character)
		{
			// Only the target-side checks apply. The revoker is always the character's current
			// head, whoever triggered this.
			if (CanNextChildPermitBeRevoked(character))
			{
				var head = character.GetCurrentHead();
				Character spouse = PersonalDom.GetSpouse(character);

				// Perform underlying revocation of permission to have child
				var update = Game.Events.OpenUpdate("ChildrenSys.RevokeChildPermitUpdate");
				update.SetLocation(character.Location);
				// The head is listed at PlayerOnly importance, while the character and spouse are
				// listed at Highest.
				update.AddRelatedCharacter(head, MinimumImportance.PlayerOnly);
				update.AddRelatedCharacter(character, MinimumImportance.Highest, "Character");
				update.AddRelatedCharacter(spouse, MinimumImportance.Highest);

				// The one whose permit is being stripped and their spouse
				// both feel some kind of sense that fairness is being lost.
				ChildrenDom.RemoveHeadPermissionForAdditionalChild(character);
				// The character and their spouse get the same emotion, each blamed solely on the
				// head.
				EmotionDom.AddEventEmotion(update, "ChildrenSys.LostChildPermitEmotion", character, ResponsibleParty.Solely(head));
				EmotionDom.AddEventEmotion(update, "ChildrenSys.LostChildPermitEmotion", spouse, ResponsibleParty.Solely(head));
				Game.Events.CloseUpdate(update);
			}
		}
	}

}
