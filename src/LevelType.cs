/// <summary>
/// Kind of a level, from Levels/type; indexes Board.headerBackground.
/// </summary>
public enum LevelType
{
    None,
    Order,
    Chocolate,
    IceCream,
    Fighting,
    Taiwan
}
