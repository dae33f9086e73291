using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CoinsTests : GameTest
{
    static PopupShop Shop => Fight.Instance.popup_shop.GetComponent<PopupShop>();

    [Fact]
    public void ModLolsRefusesToGoBelowZero()
    {
        LoadScene("Final");
        var shop = ShopManager.Instance;
        // The Final scene starts with 3 lols. ModLols(-4) would give -1, so it returns false and
        // keeps the balance; -3 reaches exactly 0, which is allowed and written to PlayerPrefs.
        Assert.Equal(3, shop.lols);
        Assert.False(shop.ModLols(-4));
        Assert.Equal(3, shop.lols);
        Assert.True(shop.ModLols(-3));
        Assert.Equal(0, PlayerPrefs.GetInt("lols"));
    }

    [Fact]
    public void ShopBuysThroughTheStoreAndCreditsPaidPacks()
    {
        LoadScene("Final");
        Fight.Instance.OpenShop();
        Run(0.05f);
        var ps = Shop;
        // With no product details from the store these are the default labels; the last one is the
        // ad reward.
        Assert.Equal(new[] { "$4.99", "$0.99", "$1.99", "$2.99", "$3.99", "3" },
            new[] { ps.txt_price_unlimited, ps.txt_price_200, ps.txt_price_500, ps.txt_price_1000, ps.txt_price_3000, ps.txt_lols_ads }.Select(t => t.text));
        Assert.False(ps.btn5000.activeSelf);
        ps.BuyItem(2);
        Run(0.1f);
        // Index 2 requests lolpack1 once, and the balance only moves when the purchase completes.
        Assert.Equal("lolpack1", AndroidInAppPurchaseManager.Instance.PurchaseRequests.Single());
        Assert.Equal(3, ShopManager.Instance.lols);
        AndroidInAppPurchaseManager.CompletePurchaseForTest("lolpack1");
        Run(0.1f);
        // lolpack1 adds 200: 3 + 200 = 203.
        Assert.Equal(203, ShopManager.Instance.lols);
        Assert.Equal("203", ShopManager.Instance.lolsLabel.text);
        // The pack is consumed rather than owned, so it can be bought again.
        Assert.False(AndroidInAppPurchaseManager.Instance.Inventory.IsProductPurchased("lolpack1"));
        LoadScene("Final");
        Assert.Equal(203, ShopManager.Instance.lols);
    }

    [Fact]
    public void IndicesMapToSkusAndPacksCreditTheirLols()
    {
        LoadScene("Final");
        var ps = Shop;
        // Indices 0 to 4 map to lolpack5, lolpack2, lolpack1, lolpack4 and lolpack3; index 5 sends
        // no request.
        for (int i = 0; i < 6; i++) ps.BuyItem(i);
        Assert.Equal(new[] { "lolpack5", "lolpack2", "lolpack1", "lolpack4", "lolpack3" }, AndroidInAppPurchaseManager.Instance.PurchaseRequests);
        // Starting from 3, the running totals give lolpack2 +400, lolpack3 +800 and lolpack4
        // +2000.
        foreach (var (sku, lols) in new[] { ("lolpack2", 403), ("lolpack3", 1203), ("lolpack4", 3203) })
        {
            AndroidInAppPurchaseManager.CompletePurchaseForTest(sku);
            Run(0.05f);
            Assert.Equal(lols, ShopManager.Instance.lols);
        }
        Assert.Equal(0, PlayerPrefs.GetInt("lolpack5"));
        // With the label field cleared, crediting still updates the text on the object named
        // txt_lolscnt. lolpack5 adds 5000 (3203 + 5000 = 8203) and also sets its own PlayerPrefs
        // flag to 1.
        ShopManager.Instance.lolsLabel = null;
        AndroidInAppPurchaseManager.CompletePurchaseForTest("lolpack5");
        Run(0.05f);
        Assert.Equal(8203, ShopManager.Instance.lols);
        Assert.Equal("8203", GameObject.Find("txt_lolscnt").GetComponent<Text>().text);
        Assert.Equal(1, PlayerPrefs.GetInt("lolpack5"));
    }

    [Fact]
    public void StorePricesStatusPopupAndVipSprites()
    {
        LoadScene("Final");
        var f = Fight.Instance;
        // Store prices given as amount plus currency code are shown as symbol plus amount, keeping
        // a comma decimal; lolpack4 gets no details, so its label keeps the default $3.99.
        AndroidInAppPurchaseManager.SetProductDetailsForTest("lolpack1", "0.99 USD");
        AndroidInAppPurchaseManager.SetProductDetailsForTest("lolpack2", "1,99 EUR");
        AndroidInAppPurchaseManager.SetProductDetailsForTest("lolpack3", "2.49 GBP");
        f.OpenShop();
        Run(0.05f);
        var ps = Shop;
        Assert.Equal(new[] { "$0.99", "€1,99", "£2.49", "$3.99" }, new[] { ps.txt_price_200, ps.txt_price_500, ps.txt_price_1000, ps.txt_price_3000 }.Select(t => t.text));
        Assert.False(ps.statusPopup.activeSelf);
        ps.ShowStatusPopup("Thanks", false);
        Assert.True(ps.statusPopup.activeSelf);
        Assert.False(ps.statusPopupBtn.activeSelf);
        Assert.Equal("Thanks", ps.statusPopupLbl.text);
        Assert.True(ps.vipButton.interactable);
        // Opening the shop put the shop sprite on the save button and the disabled share sprite on
        // the gallery button; CloseShop restores both.
        Assert.Same(f.shopSprite, f.saveBtn.image.sprite);
        Assert.Same(f.galleryDisabledShareSprite, f.shareGalleryButtonImg.sprite);
        AndroidInAppPurchaseManager.CompletePurchaseForTest("lolpack5");
        Run(0.05f);
        // Once lolpack5 is bought and a status popup is shown, the VIP button is disabled and
        // tinted gray.
        ps.ShowStatusPopup("VIP", true);
        Assert.False(ps.vipButton.interactable);
        Assert.Equal(Color.gray, ps.vipButtonImg.color);
        f.CloseShop();
        Assert.Same(f.saveSprite, f.saveBtn.image.sprite);
        Assert.Same(f.galleryShareSprite, f.shareGalleryButtonImg.sprite);
    }
}
