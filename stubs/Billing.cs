// Stand-in for the Android Native plug-in's billing part (AndroidInAppPurchaseManager, Google Play
// In-app Billing): a plain store that answers unpaid. Setup and product retrieval succeed, a purchase
// fails (the user did not pay), and no product is owned or priced unless a test's own call says so
// (CompletePurchaseForTest, SetProductDetailsForTest). No licence key is held.
using System;
using System.Collections.Generic;
using UnityEngine;

public class BillingResult
{
    public const int BILLING_RESPONSE_RESULT_OK = 0;
    public const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;
    public const int BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED = 8;

    public int response { get; }
    public string message { get; }
    public GooglePurchaseTemplate purchase { get; }

    public BillingResult(int response, string message, GooglePurchaseTemplate purchase = null)
    {
        this.response = response;
        this.message = message;
        this.purchase = purchase;
    }

    public bool isSuccess
    {
        get { return response == BILLING_RESPONSE_RESULT_OK; }
    }
}

public class GooglePurchaseTemplate
{
    public string SKU;
    public string orderId;
    public string token;
}

public class GoogleProductTemplate
{
    public string SKU;
    public string LocalizedPrice;
}

public class AndroidInventory
{
    readonly Dictionary<string, GooglePurchaseTemplate> purchases = new Dictionary<string, GooglePurchaseTemplate>();
    readonly Dictionary<string, GoogleProductTemplate> products = new Dictionary<string, GoogleProductTemplate>();

    public bool IsProductPurchased(string SKU)
    {
        return purchases.ContainsKey(SKU);
    }

    // null for a product the store gave no details of, as in the plug-in.
    public GoogleProductTemplate GetProductDetails(string SKU)
    {
        GoogleProductTemplate p;
        return products.TryGetValue(SKU, out p) ? p : null;
    }

    public GooglePurchaseTemplate GetPurchaseDetails(string SKU)
    {
        GooglePurchaseTemplate p;
        return purchases.TryGetValue(SKU, out p) ? p : null;
    }

    internal void AddPurchase(GooglePurchaseTemplate p)
    {
        purchases[p.SKU] = p;
    }

    internal void RemovePurchase(string SKU)
    {
        purchases.Remove(SKU);
    }

    internal void SetProduct(GoogleProductTemplate p)
    {
        products[p.SKU] = p;
    }
}

public class AndroidNativeSettings
{
    static AndroidNativeSettings instance;

    public static AndroidNativeSettings Instance
    {
        get { return instance ?? (instance = new AndroidNativeSettings()); }
    }

    // The game's Play licence key is not part of this stand-in.
    public string base64EncodedPublicKey = string.Empty;
}

public class AndroidInAppPurchaseManager : MonoBehaviour
{
    public static event Action<BillingResult> ActionBillingSetupFinished;
    public static event Action<BillingResult> ActionRetrieveProducsFinished;
    public static event Action<BillingResult> ActionProductPurchased;
    public static event Action<BillingResult> ActionProductConsumed;

    static AndroidInAppPurchaseManager instance;
    static int orderCount;

    // Products the game registered with AddProduct.
    public readonly List<string> Products = new List<string>();
    public AndroidInventory Inventory { get; } = new AndroidInventory();
    // SKUs the game asked to buy, in order.
    public readonly List<string> PurchaseRequests = new List<string>();

    // Like the plug-in's singleton: one object kept across scene loads, made on first use.
    public static AndroidInAppPurchaseManager Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("AndroidInAppPurchaseManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<AndroidInAppPurchaseManager>();
            }
            return instance;
        }
    }

    public void AddProduct(string SKU)
    {
        if (!Products.Contains(SKU))
            Products.Add(SKU);
    }

    public void LoadStore(string base64EncodedPublicKey)
    {
        PlayerLoop.NextFrame(() =>
            ActionBillingSetupFinished?.Invoke(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_OK, "Setup successful.")));
    }

    public void RetrieveProducDetails()
    {
        PlayerLoop.NextFrame(() =>
            ActionRetrieveProducsFinished?.Invoke(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_OK, "Inventory refresh done.")));
    }

    // Nobody pays here: the purchase ends as cancelled by the user.
    public void Purchase(string SKU)
    {
        PurchaseRequests.Add(SKU);
        PlayerLoop.NextFrame(() =>
            ActionProductPurchased?.Invoke(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_USER_CANCELED, "User canceled.")));
    }

    public void Consume(string SKU)
    {
        PlayerLoop.NextFrame(() =>
        {
            GooglePurchaseTemplate p = Inventory.GetPurchaseDetails(SKU);
            if (p == null)
            {
                ActionProductConsumed?.Invoke(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED, "Item not owned."));
                return;
            }
            Inventory.RemovePurchase(SKU);
            ActionProductConsumed?.Invoke(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_OK, "Consume successful.", p));
        });
    }

    // Test hook: the user paid for SKU. The product becomes owned and ActionProductPurchased is raised
    // at once with a successful result carrying the purchase.
    public static GooglePurchaseTemplate CompletePurchaseForTest(string SKU)
    {
        orderCount++;
        var p = new GooglePurchaseTemplate
        {
            SKU = SKU,
            orderId = "TEST.ORDER." + orderCount,
            token = "test-token-" + orderCount
        };
        Instance.Inventory.AddPurchase(p);
        ActionProductPurchased?.Invoke(new BillingResult(BillingResult.BILLING_RESPONSE_RESULT_OK, "Purchase successful.", p));
        return p;
    }

    // Test hook: the store's price for SKU (e.g. "0.99 USD"), as GetProductDetails then reports it.
    public static void SetProductDetailsForTest(string SKU, string localizedPrice)
    {
        Instance.Inventory.SetProduct(new GoogleProductTemplate { SKU = SKU, LocalizedPrice = localizedPrice });
    }
}
