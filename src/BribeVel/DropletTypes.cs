/*
 * Droplet kinds: None is -1, so FuelCell is 0 and Relic 1.
 */
namespace BribeVel
{
	public enum DropletTypes
	{
		None = -1,
		FuelCell,
		Relic
	}
}
