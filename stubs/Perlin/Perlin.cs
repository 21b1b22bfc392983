// Stand-in for the Perlin noise helper class of Unity's procedural examples (not available here); only
// constructed by the game.
public class Perlin
{
}
