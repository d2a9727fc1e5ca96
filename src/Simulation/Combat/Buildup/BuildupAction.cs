/*
 * Describes one buildup action taken from an object pool. Get checks that the optional arguments
 * match the action type and then fills a pooled instance. ToString prints only the fields that
 * apply. The private constructor leaves Get as the only way to obtain one.
 */
using System;
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup
{
	[AutoResetOnRelease]
	internal class BuildupAction : DisposablePooledObject
	{
		/// <summary>
		/// A location is required for JoinRequest and rejected for any other type. A unit count is
		/// required for HireMercs and rejected otherwise. Only zero counts as missing, so a
		/// negative unit count passes.
		/// </summary>
		public static BuildupAction Get(BuildupActionType type, StarSystem joinRequestLocation = null, int hireMercsUnits = 0)
		{
			if (joinRequestLocation != null && type != BuildupActionType.JoinRequest)
			{
				throw new ArgumentException("joinRequestLocation should be null when action type is not JoinRequest");
			}
			if (joinRequestLocation == null && type == BuildupActionType.JoinRequest)
			{
				throw new ArgumentException("joinRequestLocation should not be null when action type is JoinRequest");
			}
			if (hireMercsUnits != 0 && type != BuildupActionType.HireMercs)
			{
				throw new ArgumentException("hireMercsUnits should be 0 when action type is not HireMercs");
			}
			if (hireMercsUnits == 0 && type == BuildupActionType.HireMercs)
			{
				throw new ArgumentException("hireMercsUnits should be non-zero when action type is HireMercs");
			}
			BuildupAction action = Get<BuildupAction>(() => new BuildupAction());
			action.ActionType = type;
			action.JoinRequestLocation = joinRequestLocation;
			action.HireMercsUnits = hireMercsUnits;
			return action;
		}

		public BuildupActionType ActionType { get; private set; }

		public StarSystem JoinRequestLocation { get; private set; }

		public int HireMercsUnits { get; private set; }

		private BuildupAction()
		{
		}

		public override string ToString()
		{
			// For example, HireMercs with 5 units prints "HireMercs, Units: 5".
			return ActionType + (JoinRequestLocation == null ? "" : ", Loc: " + JoinRequestLocation) + (HireMercsUnits == 0 ? "" : ", Units: " + HireMercsUnits);
		}
	}
}
