//Google Play billing, answered through PurchaseAndroidObserver
public class PurchaseAndroid : PurchaseRemoteDelegate
{
}
