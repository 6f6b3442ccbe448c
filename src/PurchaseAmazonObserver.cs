/*
 * Receives named callbacks that each carry a single string and writes each one to the Unity log
 * with a class-name prefix. No handler keeps state or passes its message on, so the class only
 * records the order and content of responses.
 */
using UnityEngine;

public class PurchaseAmazonObserver : MonoBehaviour
{
    public void onGetUserIdResponse(string message) {
        Debug.Log("PurchaseAmazonObserver: onGetUserIdResponse: " + message);
	}

    public void onPurchaseResponse(string message) {
        Debug.Log("PurchaseAmazonObserver: onPurchaseResponse: " + message);
	}
	
    public void onItemDataResponse(string message) {
        Debug.Log("PurchaseAmazonObserver: onItemDataResponse: " + message);
	}
	
    public void onItemDataUpdate(string message) {
        Debug.Log("PurchaseAmazonObserver: onItemDataUpdate: " + message);
	}
	
    public void onItemPurchase(string message) {
        Debug.Log("PurchaseAmazonObserver: onItemPurchase: " + message);
	}
	
    public void onSkuRevoked(string message) {
        Debug.Log("PurchaseAmazonObserver: onSkuRevoked: " + message);
	}
	
    public void onSkuRestored(string message) {
        Debug.Log("PurchaseAmazonObserver: onSkuRestored: " + message);
	}
}
