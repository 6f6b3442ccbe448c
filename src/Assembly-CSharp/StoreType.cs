/// <summary>
/// Values that name an app store, plus the None and Other catch-alls.
/// </summary>
public enum StoreType {
	None,
	Other,
	Amazon,
	GooglePlay
}
