/*
 * Exposes a directed relationship from a source character to a target for display, reading
 * approval, contact, kinship and opinions from the game's domains on each access instead of
 * storing them. Each of these getters first calls ConfirmState, so reads throw
 * LockedSimulationDataException while the game is not static. The two character views come from
 * the shared view cache.
 */
namespace Telmetra.StarDynasties.Engine.Views
{
	using System.Collections.Generic;
	using Telmetra.StarDynasties.Engine.OpinionSys;
	using Telmetra.StarDynasties.Engine.Relationships.Contact;
	using Telmetra.StarDynasties.Engine.Simulation.Emotion;
	using Object = Telmetra.StarDynasties.Engine.DomainComponentModel.Entity;

	public class CharacterRelationshipView : ViewBase
	{
		internal CharacterRelationship Relationship { get { return (CharacterRelationship) Model; } }
		/// <summary>
		/// Resolved through GetView on each read, so repeated reads return the one cached view for
		/// that character.
		/// </summary>
		public CharacterView SourceCharacter { get { return GetView<CharacterView>(Relationship.SourceCharacter); } }
		public CharacterView TargetCharacter { get { return GetView<CharacterView>(Relationship.TargetCharacter); } }

		public float Approval
		{
			get
			{
				ConfirmState();
				// Queried with the source first and the target second.
				return Game.Domains.Get<RelationshipsDom>().GetApprovalTowards(Relationship.SourceCharacter, Relationship.TargetCharacter);
			}
		}

		public float Contact
		{
			get
			{
				ConfirmState();
				return Game.Domains.Get<RelationshipsDom>().GetLinearContactTo(Relationship.SourceCharacter, Relationship.TargetCharacter);
			}
		}

		public ContactLevel? ContactLevel
		{
			get
			{
				ConfirmState();
				return Game.Domains.Get<RelationshipsDom>().GetContactLevelTo(Relationship.SourceCharacter, Relationship.TargetCharacter);
			}
		}

		public int KinDistance
		{
			get
			{
				ConfirmState();
				return Game.Domains.Get<KinshipDom>().GetKinDistanceBetween(Relationship.SourceCharacter, Relationship.TargetCharacter);
			}
		}

		public bool AreKinRelated
		{
			get
			{
				ConfirmState();
				return Game.Domains.Get<KinshipDom>().AreKinRelated(Relationship.SourceCharacter, Relationship.TargetCharacter);
			}
		}

		public string KinshipVerbalised
		{
			get
			{
				ConfirmState();
				return Game.Domains.Get<KinshipDom>().Verbalizer.VerbaliseRelationship(Relationship.SourceCharacter, Relationship.TargetCharacter);
			}
		}



		public override string ToString()
		{
			// Reads Approval, so this also throws while data is locked. A missing character view
			// prints as empty braces, and approval is shown with three decimals.
			return "{" + SourceCharacter?.ToString() + "}->{" + TargetCharacter?.ToString() + "} (" + Approval.ToString("n3") + ")";
		}

		/// <summary>
		/// The flag also includes opinions that are hidden from the player.
		/// </summary>
		public IEnumerable<Feeling> GetOpinionHierarchy(bool alsoGetInvisibleToPlayer)
		{
			ConfirmState();
			return Game.Domains.Get<OpinionDom>().ViewManager.GetOpinionListHierarchical(Relationship.SourceCharacter, Relationship.TargetCharacter, alsoGetInvisibleToPlayer);
		}
	}
}
