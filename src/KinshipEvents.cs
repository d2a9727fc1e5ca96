/*
 * Kinship event component attached to characters on creation, raising events when kin distance
 * changes. On enable it brings the kinship domain's close-kin awareness up to date for the
 * character and tells the genetic visibility rule that the character is enabled.
 */
namespace Telmetra.StarDynasties.Engine {
    using Telmetra.StarDynasties.Engine.DomainComponentModel;

    [AttachOnCreate(typeof(Character), false), DetachOnDisable(false)]
    class CharacterKinship : EntityEvent<KinDistanceChangedEventArgs> {
        public override void OnEnable() {
            base.OnEnable();
            
            Game.Domains.Get<KinshipDom>().CharactersAwareOfCloseKin.EnsureCorrect(Entity as Character);
            Game.Domains.Get<KinshipDom>().GeneticVisibilityRule.OnCharacterEnabled(Entity as Character);
        }
    }

    /// <summary>
    /// Read-only payload giving the kin distance between Character and TargetCharacter before and
    /// after the change.
    /// </summary>
    class KinDistanceChangedEventArgs {
        public readonly Character Character, TargetCharacter;
        public readonly int PrevDistance, NewDistance;

        public KinDistanceChangedEventArgs(Character character, Character targetCharacter, int prevDistance, int newDistance) {
            Character = character;
            TargetCharacter = targetCharacter;
            PrevDistance = prevDistance;
            NewDistance = newDistance;
        }
    }
}
