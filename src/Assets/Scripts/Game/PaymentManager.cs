// Real-money purchases through the app store; the interface waits while one is open.
public static class PaymentManager
{
    private static bool _Active;

    public static bool IsActive()
    {
        return _Active;
    }

    public static void MakePayment(string purchaseId, System.Action<bool, string> callback)
    {
        _Active = true;
        AppStore.Purchase(purchaseId, delegate(bool success, string transactionID)
        {
            _Active = false;
            callback(success, transactionID);
        });
    }
}
