namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Negotiation
{
	/// <summary>
	/// Negotiable that ends the war, so it may be combined with deals that are otherwise blocked
	/// during a war.
	/// </summary>
	internal interface IEndsWarNegotiable
	{
	}
}
