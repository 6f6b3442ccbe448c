/*
 * Base class whose virtual members do nothing: Start and Shutdown are empty, and the two queries
 * and PurchaseProduct all return false unless overridden.
 */
using UnityEngine;

public class PurchaseDelegate 
{
    public virtual void Start(string[] productIDs)
    {
    }
	
    public virtual void Shutdown()
    {
    }
	
	public virtual bool CanMakePurchases()
    {
       return false;
    }

    public virtual bool IsServiceActive()
    {
       return false;
    }
	
	public virtual bool PurchaseProduct(string productID, PurchaseManager.PurchaseStatusRemote callback)
    {
       return false;
    }
}
