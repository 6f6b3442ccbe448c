//a category tab of the store, set up in the inspector on StoreGUI

[System.Serializable]
public class StoreCategory
{
    public enum StoreCategories
    {
        Melee,
        HeavyWeapons,
        Gauge,
        Supplies,
        Currency
    }

    public StoreCategories category;
    public string displayName;
    public string selectedSprite;
    public string unselectedSprite;
    public string overlaySprite;
}
