/*
 * Drives the shop popup: Start fills fixed labels and caches GooglePaymentManager.instance, Update
 * rewrites the price labels from it every frame, and BuyItem turns a button index into a purchase
 * request. With DEBUG set, BuyItem instead writes kicks and the VIP flag straight into
 * PlayerPrefs. ShowStatusPopup shows a message and greys out the VIP button once the VIP
 * PlayerPrefs key is above zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupShop : MonoBehaviour
{
    public Text txt_price_500;
    public Text txt_price_200;
    public Text txt_price_3000;
    public Text txt_price_1000;
    public Text txt_price_5000;
    public Text txt_price_unlimited;

    public Button vipButton;
    public Image vipButtonImg;

    public GameObject restoreBtn;
    public GameObject statusPopup;
    public Text statusPopupLbl;
    public GameObject statusPopupBtn;

    public Fight fight;

    public Text txt_full;
    public Text txt_full_s;

    public GameObject btn5000;

    public Text txt_lols_ads;
    public Text txt_lols_ads_s;

    /// <summary>
    /// Initialized false and never set in this class, so BuyItem always takes the store purchase
    /// branch.
    /// </summary>
    bool DEBUG = false;
    string price = string.Empty;
    GooglePaymentManager gpm ;
    void Start()
    {
        txt_lols_ads.text = Constants.LOLS_FOR_ADS.ToString();
        txt_lols_ads_s.text = txt_lols_ads.text;

        // Update reads prices through this reference every frame, so the instance has to exist
        // when Start runs.
        gpm = GooglePaymentManager.instance;

        // The rich text tag colors the LOL count; the _s label holds the same text without markup.
        txt_full.text = "<color=\"#FFE700FF\">5000 LOLs</color>\nVIP version - SAVE\nNO ADS";
        txt_full_s.text = "5000 LOLs\nVIP version - SAVE\nNO ADS";

        btn5000.SetActive(false) ; // disable as not purchased on MYKET ( could enable in future to keep align :-) )
    }

    void OnEnable()
    {
        // Each time the shop opens, the status popup and restore button start hidden.
        statusPopup.SetActive(false);
        restoreBtn.SetActive(false);
    }

    public void BuyItem(int itm)
    {
        Debug.Log("Try to purchase: " + itm);
        Control.PlayClick();

        // Grants directly and saves PlayerPrefs instead of contacting the store.
        if (DEBUG)
        {
            switch (itm)
            {
                case 0: 
                    PlayerPrefs.SetInt(GooglePaymentManager.ANDROID_VIP_VERSION, 1);
                    GooglePaymentManager.AddKicks( 5000);
                    break;

                case 1:
                    GooglePaymentManager.AddKicks( 400);
                    break;	

                case 2:
                    GooglePaymentManager.AddKicks( 200);
                    break;	

                case 3:
                    GooglePaymentManager.AddKicks( 2000);
                    break;	

                case 4:
                    GooglePaymentManager.AddKicks( 800);
                    break;	

                case 5:
                    GooglePaymentManager.AddKicks( 5000);
                    break;
            }
            PlayerPrefs.Save();
        }
        else
        {
            // Index to product: 0 VIP, 1 500 LOLs, 2 200, 3 3000, 4 1000; index 5 requests
            // nothing.
            switch (itm)
            {
                case 0: GooglePaymentManager.purchase(GooglePaymentManager.ANDROID_VIP_VERSION);
                    break;

                case 1:
                    GooglePaymentManager.purchase(GooglePaymentManager.ANDROID_LOLS_500);
                    break;

                case 2:
                    GooglePaymentManager.purchase(GooglePaymentManager.ANDROID_LOLS_200);
                    break;

                case 3:
                    GooglePaymentManager.purchase(GooglePaymentManager.ANDROID_LOLS_3000);
                    break;

                case 4:
                    GooglePaymentManager.purchase(GooglePaymentManager.ANDROID_LOLS_1000);
                    break;

                case 5:
                    break;
            }
        }
    }

    void Update()
    {
        // Prices are re-read every frame for the VIP item and four LOL packs, each call passing a
        // dollar string with the product id; txt_price_5000 is never written here.
        price = gpm.GetItemPrice(GooglePaymentManager.ANDROID_VIP_VERSION, "$4.99") ;
        // The VIP label keeps its previous text when the returned price is exactly "0.99 $".
        if(price != "0.99 $" ) txt_price_unlimited.text = price ;

        price = gpm.GetItemPrice(GooglePaymentManager.ANDROID_LOLS_200, "$0.99") ;
        txt_price_200.text = price ;

        price = gpm.GetItemPrice(GooglePaymentManager.ANDROID_LOLS_500, "$1.99") ;
        txt_price_500.text = price ;
        
        price = gpm.GetItemPrice(GooglePaymentManager.ANDROID_LOLS_1000, "$2.99") ;
        txt_price_1000.text = price ;
        
        price = gpm.GetItemPrice(GooglePaymentManager.ANDROID_LOLS_3000, "$3.99") ;
        txt_price_3000.text = price ;
    }

    public void ShowStatusPopup(string statusText, bool showClose)
    {
        statusPopup.SetActive(true);
        statusPopupBtn.SetActive(showClose);
        statusPopupLbl.text = statusText;
        // Showing any status also refreshes the VIP button, so it reflects a VIP purchase as soon
        // as a status is displayed.
        CheckButtons();
    }

    public void CloseStatusPopup()
    {
        statusPopup.SetActive(false);
    }

    public void RestorePurchases()
    {
    }

    private void CheckButtons()
    {
        // GetInt returns 0 for a missing key, so the VIP button stays enabled until the key is set
        // above zero.
        if (PlayerPrefs.GetInt(GooglePaymentManager.ANDROID_VIP_VERSION) > 0)
        {
            vipButtonImg.color = Color.gray;
            vipButton.interactable = false;
        }
        else
        {
            vipButtonImg.color = Color.white;
            vipButton.interactable = true;
        }
    }
}
