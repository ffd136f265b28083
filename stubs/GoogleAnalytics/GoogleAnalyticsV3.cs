// Stand-in for the Google Analytics v3 plug-in for Unity (GoogleAnalyticsV3 and the hit builders), plain, not the
// real plug-in: every hit is printed as one "[analytics] ..." line.
using System;

public class GoogleAnalyticsV3 : UnityEngine.MonoBehaviour
{
    public void StartSession() { Record("session start"); }

    public void LogScreen(string title) { Record("screen " + title); }

    public void LogException(string exceptionDescription, bool isFatal)
    {
        Record("exception" + (isFatal ? " (fatal)" : "") + " " + exceptionDescription);
    }

    /// <summary>
    /// The real EventHitBuilder also takes a label and a value; this one keeps only category and
    /// action.
    /// </summary>
    public void LogEvent(EventHitBuilder builder) { Record("event " + builder.Describe()); }

    public void LogTransaction(TransactionHitBuilder builder) { Record("transaction " + builder.Describe()); }

    public void LogItem(ItemHitBuilder builder) { Record("item " + builder.Describe()); }

    private void Record(string hit)
    {
        // One line per hit: a stack trace in an exception is folded onto the line.
        Console.WriteLine("[analytics] " + hit.Replace("\r", "").TrimEnd('\n').Replace("\n", " | "));
    }
}

public class EventHitBuilder
{
    private string _category = "", _action = "";

    public EventHitBuilder SetEventCategory(string eventCategory) { _category = eventCategory; return this; }
    public EventHitBuilder SetEventAction(string eventAction) { _action = eventAction; return this; }

    internal string Describe() { return _category + " / " + _action; }
}

public class TransactionHitBuilder
{
    private string _transactionId = "", _affiliation = "";

    public TransactionHitBuilder SetTransactionID(string transactionID) { _transactionId = transactionID; return this; }
    public TransactionHitBuilder SetAffiliation(string affiliation) { _affiliation = affiliation; return this; }

    internal string Describe() { return _transactionId + " (" + _affiliation + ")"; }
}

public class ItemHitBuilder
{
    private string _transactionId = "", _name = "", _sku = "", _currencyCode = "";
    private double? _price;

    public ItemHitBuilder SetTransactionID(string transactionID) { _transactionId = transactionID; return this; }
    public ItemHitBuilder SetName(string name) { _name = name; return this; }
    public ItemHitBuilder SetSKU(string sku) { _sku = sku; return this; }
    public ItemHitBuilder SetPrice(double price) { _price = price; return this; }
    public ItemHitBuilder SetCurrencyCode(string currencyCode) { _currencyCode = currencyCode; return this; }

    internal string Describe()
    {
        string price = _price.HasValue
            ? " " + _price.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + _currencyCode
            : "";
        return _transactionId + " " + _name + " [" + _sku + "]" + price;
    }
}
