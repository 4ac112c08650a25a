using System;

// The Google Play payload inside a Unity IAP receipt: the purchase JSON and its signature.
[Serializable]
public class GameAnalyticsPayloadAndroid
{
    public string json;
    public string signature;
}
