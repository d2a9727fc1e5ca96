/*
 * Exposes the flag and house type of a domain.
 */
namespace Telmetra.StarDynasties.Engine.Views
{
  public interface IDomainView
  {
    HouseFlag Flag { get; }

    HouseType HouseType { get; }
  }
}
