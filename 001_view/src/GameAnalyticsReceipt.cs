using System;

// The receipt of a Unity IAP product as JSON: the store's name, the transaction and the store payload.
[Serializable]
public class GameAnalyticsReceipt
{
    public string Store;
    public string TransactionID;
    public string Payload;
}
