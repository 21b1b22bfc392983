using UnityEngine;

/// <summary>
/// Board limits and the art that pieces and tiles read, held by one object in the Gameplay scene,
/// and the coins of the six coin packs the shop sells.
/// </summary>
public class Configuration : MonoBehaviour
{
    [System.Serializable]
    public class SpecialSprite
    {
        public Sprite stripedH;
        public Sprite stripedV;
        public Sprite wrapped;
        public Sprite crossed;
        public Sprite squared;
        public Sprite coloredBomb;
    }

    public static Configuration Instance;

    public static int[] Coin = { 100, 300, 800, 2000, 5000, 12000 };

    public int maxRows = 9;
    public int maxCols = 9;
    public int maxColors = 6;
    public float ITEM_WIDTH = 1.16f;
    public float ITEM_HEIGHT = 1.16f;

    [Header("Items")]
    public Sprite[] itemSpriteNormal;
    public SpecialSprite[] itemSpriteSpecial;

    [Header("Tiles")]
    public Sprite[] frostingSprite;
    public Sprite[] iceSprite;
    public Sprite lockSprite;
    public Sprite[] portSprite;

    [Header("Hidden Items")]
    public GameObject[] hiddenItems;

    private void Awake()
    {
        Instance = this;
    }
}
