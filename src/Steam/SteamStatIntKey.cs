/*
 * Lists keys for integer statistics; only a single testing key is defined.
 */
namespace Telmetra.StarDynasties.Engine.Steam
{
  public enum SteamStatIntKey
	{
    Testing_Int
	}
}
