/*
 * Sells currency packs and a VIP pack through Android in-app billing, and grants the goods only
 * when a purchase has been consumed. init registers the five SKUs, hooks the purchase, consume and
 * setup callbacks, then loads the store. A successful purchase of a known SKU triggers consume,
 * and a successful consume credits the amount. Both callbacks reset a shared five-second countdown
 * that Update uses to reload the store once and then consume any SKU still owned.
 */
using UnityEngine;

public class GooglePaymentManager : MonoBehaviour {
	/// <summary>
	/// Set in init before billing connects, so Update starts running its countdown even if setup
	/// later fails.
	/// </summary>
	private static bool _isInited = false;
	
	/// <summary>
	/// Seconds left in the retry window; it is counted down with unscaled time, so a zero time
	/// scale does not stall it.
	/// </summary>
	private static float retry_consume = 0;
	/// <summary>
	/// One-shot flag that limits the store reload to once per countdown.
	/// </summary>
	private static bool refresh_store = false;
	
	public static GooglePaymentManager instance;

    public static string ANDROID_LOLS_200 = "lolpack1";
    public static string ANDROID_LOLS_500 = "lolpack2";
    public static string ANDROID_LOLS_1000 = "lolpack3";
    public static string ANDROID_LOLS_3000 = "lolpack4";
    public static string ANDROID_VIP_VERSION = "lolpack5";



    public static void AddKicks(int num)
    {
        if (null != ShopManager.Instance)
        {
            ShopManager.Instance.ModLols(num);
        }
    }
    /// <summary>
    /// Keeps the first instance alive across scene loads and destroys later copies; init runs once
    /// because the flag is static.
    /// </summary>
    void Awake()
    {
        if (instance != null)
        {
            DestroyObject(gameObject);			
            return;
        }
        DontDestroyOnLoad(gameObject);		
        instance = this;
		
        if(!_isInited)
        {
            init();
        }
    }



	/// <summary>
	/// Products and handlers are registered before LoadStore, so the setup result reaches
	/// OnBillingConnected.
	/// </summary>
	public static void init() {
		
		_isInited = true;

		
		AndroidInAppPurchaseManager.Instance.AddProduct(ANDROID_VIP_VERSION);
		AndroidInAppPurchaseManager.Instance.AddProduct(ANDROID_LOLS_200);		
		AndroidInAppPurchaseManager.Instance.AddProduct(ANDROID_LOLS_500);
		AndroidInAppPurchaseManager.Instance.AddProduct(ANDROID_LOLS_1000);
		AndroidInAppPurchaseManager.Instance.AddProduct(ANDROID_LOLS_3000);
		

		//ACTIONS	
		AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;			
		AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
		AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
		
		AndroidInAppPurchaseManager.Instance.LoadStore(AndroidNativeSettings.Instance.base64EncodedPublicKey);
	}

	public static void purchase(string SKU)
	{
		AndroidInAppPurchaseManager.Instance.Purchase(SKU);
	}
	
	public static void consume(string SKU)
	{
		AndroidInAppPurchaseManager.Instance.Consume(SKU);
	}
	
	public static bool isInited {
		get {
			return _isInited;
		}
	}


	private static void OnProcessingPurchasedProduct(GooglePurchaseTemplate purchase) {
	}
	
	private static void OnProcessingConsumeProduct(GooglePurchaseTemplate purchase) {
		Debug.Log ("OnProcessingConsumeProduct: " + purchase.SKU);
		// The credited amounts are set here and do not follow the field names, e.g.
		// ANDROID_LOLS_500 credits 400.
		if (purchase.SKU == ANDROID_LOLS_200) {
			AddKicks(200);
		}
        else if (purchase.SKU == ANDROID_LOLS_500)
        {
            AddKicks(400);
        }
        else if (purchase.SKU == ANDROID_LOLS_1000)
        {
            AddKicks(800);
        }
        else if (purchase.SKU == ANDROID_LOLS_3000)
        {
            AddKicks(2000);
        }
        else if (purchase.SKU == ANDROID_VIP_VERSION)
        {
            // VIP stores a PlayerPrefs flag keyed by the SKU string, turns ads off and also
            // credits 5000.
            PlayerPrefs.SetInt(ANDROID_VIP_VERSION, 1);
            ShowAdmob.showad = false;
            AddKicks(5000);
        }
    }

    private static void OnProductPurchased(BillingResult result) {
        // The countdown restarts on every purchase result, whether it failed or succeeded.
        retry_consume = 5.0f;
        refresh_store = true;

        if (result.isSuccess) {
            // Unknown SKUs are not consumed and go only to the empty handler above.
            if (result.purchase.SKU == ANDROID_LOLS_200 || result.purchase.SKU == ANDROID_LOLS_3000 || result.purchase.SKU == ANDROID_LOLS_1000
                || result.purchase.SKU == ANDROID_LOLS_500 || result.purchase.SKU == ANDROID_VIP_VERSION) {
                consume(result.purchase.SKU);
            }
            OnProcessingPurchasedProduct(result.purchase);
        }

    }
	
	private static void OnProductConsumed(BillingResult result) {
		retry_consume = 5.0f;
		refresh_store = true;
		
		if(result.isSuccess) {
			OnProcessingConsumeProduct(result.purchase);
		}
	}
	
	
	private static void OnBillingConnected(BillingResult result) {
		// Unsubscribes at once so each store load runs this handler a single time; Update
		// subscribes again before it reloads.
		AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected; 
		
		if (result.isSuccess) {
			AndroidInAppPurchaseManager.Instance.RetrieveProducDetails();
			AndroidInAppPurchaseManager.ActionRetrieveProducsFinished +=  OnRetriveProductsFinised;
		}
	}
	

	
	/// <summary>
	/// Turns a known currency code into its symbol and removes spaces, e.g. "4.99 EUR" becomes '€'
	/// + "4.99 ", then "€4.99". Any exception, such as missing product details, returns defprice.
	/// </summary>
	public string GetItemPrice(string SKU, string defprice)
    {
		try
        {


			string loc = AndroidInAppPurchaseManager.Instance.Inventory.GetProductDetails(SKU).LocalizedPrice;
            if (loc.Contains("EUR"))
            {
                loc = '€' + loc.Replace("EUR", string.Empty);
            }
            if (loc.Contains("USD"))
            {
                loc = '$' + loc.Replace("USD", string.Empty);
            }
            if (loc.Contains("GBP"))
            {
                loc = '£' + loc.Replace("GBP", string.Empty);
            }
            loc = loc.Trim().Replace(" ", string.Empty);
			return loc;
		}
        catch (System.Exception)
        {
			return defprice;
		}
	}
	
	
	/// <summary>
	/// After details load, every owned SKU is consumed, so a purchase whose consume never finished
	/// is still credited.
	/// </summary>
	private static void OnRetriveProductsFinised(BillingResult result) {
		AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetriveProductsFinised; 
		if (result.isSuccess) {
			_isInited = true;
			if (AndroidInAppPurchaseManager.Instance.Inventory.IsProductPurchased(ANDROID_VIP_VERSION)) {
				consume(ANDROID_VIP_VERSION);
            }
            if (AndroidInAppPurchaseManager.Instance.Inventory.IsProductPurchased(ANDROID_LOLS_200))
            {
                consume(ANDROID_LOLS_200);
            }
            if (AndroidInAppPurchaseManager.Instance.Inventory.IsProductPurchased(ANDROID_LOLS_500))
            {
				consume(ANDROID_LOLS_500);
            }
            if (AndroidInAppPurchaseManager.Instance.Inventory.IsProductPurchased(ANDROID_LOLS_1000))
            {
				consume(ANDROID_LOLS_1000);
            }
            if (AndroidInAppPurchaseManager.Instance.Inventory.IsProductPurchased(ANDROID_LOLS_3000))
            {
				consume(ANDROID_LOLS_3000);
            }
        }
		
	}
	
	/// <summary>
	/// Timeline after a callback sets 5.0: about one second later the value drops below 4 and the
	/// store reloads once. At 0 the owned SKUs are consumed again, and the window closes until the
	/// next callback.
	/// </summary>
	void Update()
    {
		if (!isInited)
        {
			return;
		}
		if (retry_consume > 0.0f)
        {
			retry_consume -= Time.unscaledDeltaTime;
			if (retry_consume < 4.0f && refresh_store)
            {
				AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
				AndroidInAppPurchaseManager.Instance.LoadStore(AndroidNativeSettings.Instance.base64EncodedPublicKey);
				refresh_store = false;
			}
			// This sweep reads the inventory from the reload above and retries any consume that
			// did not go through.
			if (retry_consume <= 0.0f)
            {
				if (AndroidInAppPurchaseManager.Instance.Inventory.IsProductPurchased(ANDROID_LOLS_200))
                {
					consume(ANDROID_LOLS_200);
				}
				if (AndroidInAppPurchaseManager.Instance.Inventory.IsProductPurchased(ANDROID_LOLS_500))
                {
					consume(ANDROID_LOLS_500);
				}
				if (AndroidInAppPurchaseManager.Instance.Inventory.IsProductPurchased(ANDROID_LOLS_1000))
                {
					consume(ANDROID_LOLS_1000);
				}
				if (AndroidInAppPurchaseManager.Instance.Inventory.IsProductPurchased(ANDROID_LOLS_3000))
                {
					consume(ANDROID_LOLS_3000);
				}
				if (AndroidInAppPurchaseManager.Instance.Inventory.IsProductPurchased(ANDROID_VIP_VERSION))
                {
					consume(ANDROID_VIP_VERSION);
				}
			}
		}
	}
}
