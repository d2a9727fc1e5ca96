/*
 * Five character classes, declared Leader, Ruler, Noble, RulingMember, Member.
 */
namespace Telmetra.StarDynasties.Engine.AI
{
    public enum CharacterClass
	{
		Leader,
		Ruler,
		Noble,
		RulingMember,
		Member
	}
}
