/*
 * Carries no data and only signals that a house's role scores changed; instances are taken from a
 * pool and disposed right after publishing.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine
{
	internal class HouseRoleScoresChangedEventArgs : DisposablePooledObject
	{
		public static HouseRoleScoresChangedEventArgs Get()
		{
			return Get<HouseRoleScoresChangedEventArgs>(() => { return new HouseRoleScoresChangedEventArgs(); }, 128);
		}

		/// <summary>
		/// Protected, so outside code obtains instances through Get and its pool rather than by
		/// direct construction.
		/// </summary>
		protected HouseRoleScoresChangedEventArgs()
		{
		}
	}
}
