/*
 * Shares sprites assigned in the Inspector through a lazily located instance.
 */
using UnityEngine;

public class TileLibrary : MonoBehaviour
{
    // Singleton instance
    private static TileLibrary _instance;
    
    public Sprite wallSprite;
    public Sprite sandSprite;
    public Sprite stoneSprite;
    public Sprite stoneDamagedSprite;
    
    public static TileLibrary Instance
    {
        get
        {
            if (_instance == null)
            {
                // Searched while unset; with none in the scene, null is returned and the search
                // repeats next read.
                _instance = FindObjectOfType<TileLibrary>();
            }
            return _instance;
        }
    }
}
