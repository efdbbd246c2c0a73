/*
 * Lists droplet kinds, with None as -1 and the others counting up from 0 to 3.
 */
namespace PriraTix
{
    public enum DropletTypes
    {
        None = -1,
        FuelCell,
        Relic,
        RelicEmpty,
        SagesBook
    }
}
