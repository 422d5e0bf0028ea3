using UnityEngine;

/// <summary>
/// Holds the symbol sprites that lists are drawn from, and the heart shown with no ads.
/// </summary>
public class SpriteManager : MonoBehaviour {

    public static SpriteManager Instance;
    public Sprite[] iconSprites;
    public Sprite heartOutlined;

    void Awake()
    {
        Instance = this;
    }
}
