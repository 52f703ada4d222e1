/*
 * Registers an achievement tracked server-side by NoirServer, through an empty shared abstract
 * base.
 */
using RoR2;

namespace ChallengingUnlocks
{
	public abstract class NoirAchievement : ServerTrackedAchievement
	{
	}
	[RegisterAchievement("BinmaNoirFalseson", "Skins.Binma.BinmaNoirFalseson", null, 5U, typeof(NoirServer))]
	public class NoirFalseson : NoirAchievement
	{
	}
}
