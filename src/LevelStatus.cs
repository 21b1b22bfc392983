/// <summary>
/// State of a level button on the map.
/// </summary>
public enum LevelStatus
{
    Lock,
    Active,
    Complete
}
