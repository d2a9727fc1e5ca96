/*
 * Starting traits that each guarantee one blueprint's installation in the player's home system by
 * swapping out a random in-disrepair installation of the chosen ranged kind. The six concrete
 * traits differ only in name, score and blueprint ID. Each one names the other five as
 * incompatible.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Installations
{
	/// <summary>
	/// Holds the blueprint to guarantee and whether the swap removes a ranged or a non-ranged
	/// installation.
	/// </summary>
	internal class InstallationStartingTrait : StartingTrait
	{
		private readonly string BlueprintID;

		private readonly bool ReplacesRanged;

		public InstallationStartingTrait(string name, int score, string blueprintID, bool replacesRanged)
			: base(name, score)
		{
			this.BlueprintID = blueprintID;
			this.ReplacesRanged = replacesRanged;
		}

		public override void Apply(Game game)
		{
			StarInstallations starInstallations = game.PlayerHouse.HomeSystem.Get<StarInstallations>();
			// Does nothing when the home system already holds this blueprint, so no other
			// installation is removed.
			if (starInstallations.GetInstallation(BlueprintID) == null)
			{
				// Removal considers only in-disrepair installations that are neither Always nor
				// Special. If none qualify, nothing is removed but the blueprint is still added,
				// so the count grows by one.
				if (ReplacesRanged)
				{
					starInstallations.RemoveRangedInDisrepairAtRandom();
				}
				else
				{
					starInstallations.RemoveNonRangedInDisrepairAtRandom();
				}
				// Added without being made functional; AddInstallation also skips a blueprint ID
				// the blueprint domain does not know.
				starInstallations.AddInstallation(BlueprintID, isFunctional: false);
			}
		}
	}

	/// <summary>
	/// All six traits pass replacesRanged false, so each swaps out a non-ranged installation. The
	/// score here is 2, the same as the corporate tower and assembly plant traits, while the other
	/// three use 1.
	/// </summary>
	internal class ParkStartingTrait : InstallationStartingTrait
	{
		public ParkStartingTrait()
			: base("Installations.ParkStartingTrait", 2, "Core_Park", replacesRanged: false)
		{
			// The incompatibility lists are symmetric: each of the six traits lists the other
			// five, so a new installation trait has to be added to every list.
			AddIncompatibleName("Installations.BlueDustMinesStartingTrait");
			AddIncompatibleName("Installations.ArkShipStartingTrait");
			AddIncompatibleName("Installations.CorporateTowerStartingTrait");
			AddIncompatibleName("Installations.AssemblyPlantStartingTrait");
			AddIncompatibleName("Installations.MessageDroneHangarStartingTrait");
		}
	}

	internal class BlueDustMinesStartingTrait : InstallationStartingTrait
	{
		public BlueDustMinesStartingTrait()
			: base("Installations.BlueDustMinesStartingTrait", 1, "Core_BlueDustMines", replacesRanged: false)
		{
			AddIncompatibleName("Installations.ParkStartingTrait");
			AddIncompatibleName("Installations.ArkShipStartingTrait");
			AddIncompatibleName("Installations.CorporateTowerStartingTrait");
			AddIncompatibleName("Installations.AssemblyPlantStartingTrait");
			AddIncompatibleName("Installations.MessageDroneHangarStartingTrait");
		}
	}

	internal class ArkShipStartingTrait : InstallationStartingTrait
	{
		public ArkShipStartingTrait()
			: base("Installations.ArkShipStartingTrait", 1, "Core_ArkShip", replacesRanged: false)
		{
			AddIncompatibleName("Installations.ParkStartingTrait");
			AddIncompatibleName("Installations.BlueDustMinesStartingTrait");
			AddIncompatibleName("Installations.CorporateTowerStartingTrait");
			AddIncompatibleName("Installations.AssemblyPlantStartingTrait");
			AddIncompatibleName("Installations.MessageDroneHangarStartingTrait");
		}
	}

	internal class CorporateTowerStartingTrait : InstallationStartingTrait
	{
		public CorporateTowerStartingTrait()
			: base("Installations.CorporateTowerStartingTrait", 2, "Core_CorporateTower", replacesRanged: false)
		{
			AddIncompatibleName("Installations.ParkStartingTrait");
			AddIncompatibleName("Installations.BlueDustMinesStartingTrait");
			AddIncompatibleName("Installations.ArkShipStartingTrait");
			AddIncompatibleName("Installations.AssemblyPlantStartingTrait");
			AddIncompatibleName("Installations.MessageDroneHangarStartingTrait");
		}
	}

	internal class AssemblyPlantStartingTrait : InstallationStartingTrait
	{
		public AssemblyPlantStartingTrait()
			: base("Installations.AssemblyPlantStartingTrait", 2, "Core_AssemblyPlant", replacesRanged: false)
		{
			AddIncompatibleName("Installations.ParkStartingTrait");
			AddIncompatibleName("Installations.BlueDustMinesStartingTrait");
			AddIncompatibleName("Installations.ArkShipStartingTrait");
			AddIncompatibleName("Installations.CorporateTowerStartingTrait");
			AddIncompatibleName("Installations.MessageDroneHangarStartingTrait");
		}
	}

	internal class MessageDroneHangarStartingTrait : InstallationStartingTrait
	{
		public MessageDroneHangarStartingTrait()
			: base("Installations.MessageDroneHangarStartingTrait", 1, "Core_MessageDroneHangar", replacesRanged: false)
		{
			AddIncompatibleName("Installations.ParkStartingTrait");
			AddIncompatibleName("Installations.BlueDustMinesStartingTrait");
			AddIncompatibleName("Installations.ArkShipStartingTrait");
			AddIncompatibleName("Installations.CorporateTowerStartingTrait");
			AddIncompatibleName("Installations.AssemblyPlantStartingTrait");
		}
	}
}
