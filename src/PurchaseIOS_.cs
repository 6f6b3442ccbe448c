//StoreKit, answered through PurchaseIOSObserver
public class PurchaseIOS : PurchaseRemoteDelegate
{
}
