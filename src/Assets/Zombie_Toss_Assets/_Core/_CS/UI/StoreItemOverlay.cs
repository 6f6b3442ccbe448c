/*
 * Shows one StoreItem in a popup: UpdateStoreItem stores the item, sets the texts, icon and button
 * visibility, then replays a scale-in animation. UpdateDisplay chooses one of three layouts. An
 * owned equippable item shows only an equip button, and only while it is not equipped. An
 * unaffordable item shows a message and the currency purchase button and plays a sound. An
 * affordable item shows its price with a currency icon or as a money amount.
 */
using UnityEngine;
using System.Collections;

public class StoreItemOverlay : MonoBehaviour
{
    public tk2dTextMesh displayName = null;
    public tk2dTextMesh description = null;
    public tk2dButton buyButton = null;
    public tk2dButton goldPurchaseButton = null;
    public tk2dButton equipButton = null;
    public tk2dSprite icon = null;
    /// <summary>
    /// Currency icon shown beside costText; it is hidden for owned and for unaffordable items.
    /// </summary>
    public tk2dSprite cost = null;
    public tk2dTextMesh costText = null;
	
    public AudioClip clipCantAfford = null;
	
    /// <summary>
    /// Last item passed to UpdateStoreItem; UpdateDisplay does nothing while it is null.
    /// </summary>
    private StoreItem myStoreItem = null;
	
    private Transform myTransform = null;
    private Vector3 endScale;

    void Awake()
    {
        myTransform = transform;
        // Records the scene scale as the full size that AnimateIn grows toward, before any
        // animation shrinks it.
        endScale = myTransform.localScale;
    }
    public void UpdateStoreItem(StoreItem storeItem)
    {

        myStoreItem = storeItem;
        UpdateDisplay();
        // Stopping first keeps an earlier scale-in from running alongside the new one when the
        // overlay is refreshed.
        StopAllCoroutines();
        StartCoroutine("AnimateIn");
		
    }
    //update item overlay to display correct elements for situations
    private void UpdateDisplay()
    {
        if (myStoreItem == null)
        {
            return;
        }
        //make sure equip button is only enabled when item is owned and not equipped
        if (myStoreItem.CanBeEquipped() && myStoreItem.IsOwned())
        {
            // Owned equippable items never show a price or buy buttons; the equip button appears
            // only while the item is not the equipped one.
            if (!myStoreItem.IsEquipped())
            {
                if (equipButton  && !equipButton.gameObject.active)
                    {
                        equipButton.gameObject.SetActiveRecursively(true);
                    }
            }
            else
            {
                if (equipButton && equipButton.gameObject.active)
                {
                    equipButton.gameObject.SetActiveRecursively(false);
                }
            }
            description.text = myStoreItem.description;
            description.Commit();
            // goldPurchaseButton, description, icon, displayName and costText are used without
            // null checks, so they must be assigned; equipButton, buyButton and cost are checked
            // before use.
            if (goldPurchaseButton.gameObject.active)
            {
                goldPurchaseButton.gameObject.SetActiveRecursively(false);
            }
            if (buyButton && buyButton.gameObject.active)
            {
                buyButton.gameObject.SetActiveRecursively(false);
            }
            if (cost && cost.gameObject.active)
            {
                cost.gameObject.SetActiveRecursively(false);
            }
        }
        //this is not owned by the user
        else
        {
            //disable equip button since we can't equip things we don't own
            if (equipButton && equipButton.gameObject.active)
            {
                equipButton.gameObject.SetActiveRecursively(false);
            }
            //item is too expensive user doesn't have enough resources and does't already own item
            if (!myStoreItem.CanAfford())
            {
                if (myStoreItem.storeCategory == StoreCategory.StoreCategories.Gauge && myStoreItem.IsGaugeLocked())
                {
                    description.text = "必须解锁前一个商品才能完成此次升级";
                }
                else
                {
                    description.text = "对不起，这个商品太贵了！\n你想先购买一些金牙吗？";
                }
                description.Commit();
                if (!goldPurchaseButton.gameObject.active)
                    {
                        goldPurchaseButton.gameObject.SetActiveRecursively(true);
                    }
                if (buyButton && buyButton.gameObject.active)
                {
                    buyButton.gameObject.SetActiveRecursively(false);
                }
                if (cost && cost.gameObject.active)
                {
                    cost.gameObject.SetActiveRecursively(false);
                }
                // The can't-afford sound plays each time such an item is displayed.
                if (clipCantAfford)
					AudioManager.Play(clipCantAfford);
            }
            //user has enough resources or already owns item
            else
            {
                if (goldPurchaseButton.gameObject.active)
                {
                    goldPurchaseButton.gameObject.SetActiveRecursively(false);
                }
                description.text = myStoreItem.description;
                description.Commit();
                // When PurchaseManager refuses the purchase, the buy button is hidden but the
                // price stays visible.
                if (!PurchaseManager.Instance.CanPurchaseItem(myStoreItem))
                {
                    if (buyButton && buyButton.gameObject.active)
                     {
                            buyButton.gameObject.SetActiveRecursively(false);
                     }
                }
                if (cost && !cost.gameObject.active)
                {
                    cost.gameObject.SetActiveRecursively(true);
                }
                //set cost sprite based on what currency is needed
                if (myStoreItem.costInDollars > 0)
                {
                    // A dollar price hides the currency icon and shows the amount with a currency
                    // suffix. Otherwise, a positive soft cost shows the bills icon, and anything
                    // else shows the tooth icon with the hard cost; for example, soft 0 and hard
                    // 25 shows the tooth and 25.
                    cost.renderer.enabled = false;

                   
                    costText.text = string.Format("{0}元", myStoreItem.costInDollars);
                }
                else if (myStoreItem.softCurrencyCost > 0)
                    {
                        cost.renderer.enabled = true;
                        cost.spriteId = cost.GetSpriteIdByName("icon_bills_sm");
                        costText.text = myStoreItem.softCurrencyCost.ToString();
                    }
                    else
                    {
                        cost.renderer.enabled = true;
                        cost.spriteId = cost.GetSpriteIdByName("icon_tooth_sm");
                        costText.text = myStoreItem.hardCurrencyCost.ToString();
                    }
                costText.Commit();
            }
        }
        // The icon and the upper-cased name are set in every layout.
        icon.spriteId = icon.GetSpriteIdByName(myStoreItem.iconSprite);
        
        displayName.text = myStoreItem.displayName.ToUpper();
        displayName.Commit();
    }
	
	/// <summary>
	/// Grows the overlay from 0.2 of endScale to full size over 0.3 seconds with a geoSinOut ease,
	/// then snaps to endScale because the last frame can end short.
	/// </summary>
	IEnumerator AnimateIn()
    {
        float animateTime = 0.3f;
        float startTime = Time.time;
        while (Time.time < startTime + animateTime)
        {
            float lerp = Mathf.Clamp01(((Time.time - startTime)/animateTime));
			float scaleFactor = iTween.Ease(iTween.EaseType.geoSinOut,.2f,1f,lerp);
			
            myTransform.localScale = endScale * scaleFactor;
            yield return null;
        }
		myTransform.localScale = endScale;
    }
}
