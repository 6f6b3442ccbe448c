//Amazon in-app purchasing
public class PurchaseAmazon : PurchaseRemoteDelegate
{
}
