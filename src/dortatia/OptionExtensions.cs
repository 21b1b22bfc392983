/*
 * True when all of flag's bits are set; a zero flag always passes.
 */
namespace dortatia
{
    public static class OptionExtensions
    {
        public static bool HasBitFlag(this Tile.Option options, Tile.Option flag)
        {
            return (options & flag) == flag;
        }
    }
}
