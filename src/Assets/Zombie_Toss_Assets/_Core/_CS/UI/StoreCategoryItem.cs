using UnityEngine;

//sits on the store's category button prefab
public class StoreCategoryItem : MonoBehaviour
{
    public tk2dSprite overlaySprite = null;                             //icon drawn over the category button
}
