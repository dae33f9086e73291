/*
 * Covers the popups run by the Final scene's Fight controller: the launch order of the three
 * numbered popups kept in PlayerPrefs, stepping through them, the shop and exit popups, buying
 * music and crazy stuff with lols, the paid stamp text and the rate popup. Costs are read from
 * ShopManager.Instance.lols, which the assertions show at 3 after a scene load, so a buy made
 * right after adding exactly its price brings the balance back to 3.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PopupTests : GameTest
{
    /// <summary>
    /// Maps a digit of "prev_pops" to the Fight state expected after a launch that picked it: '1'
    /// gives START, '2' POPUP1, '3' POPUP2.
    /// </summary>
    static readonly Fight.STATE[] ByDigit = { Fight.STATE.START, Fight.STATE.POPUP1, Fight.STATE.POPUP2 };

    [Fact]
    public void LaunchesRotateThePopupOrder()
    {
        LoadScene("Final");
        // The order is a permutation of 1, 2 and 3 written as "a,b,c", so the i-th digit sits at
        // character 2 * i.
        var order = PlayerPrefs.GetString("prev_pops");
        Assert.Equal("1,2,3", string.Join(",", order.Split(',').OrderBy(d => d)));
        for (int i = 0; i < 3; i++)
        {
            if (i > 0) LoadScene("Final");
            // pops_idx counts launches 1 to 3 while the stored order stays the same; the fourth
            // launch wraps to 1 and again uses the first digit.
            Assert.Equal(i + 1, PlayerPrefs.GetInt("pops_idx"));
            Assert.Equal(ByDigit[order[2 * i] - '1'], Fight.Instance.state);
        }
        Assert.Equal(order, PlayerPrefs.GetString("prev_pops"));
        LoadScene("Final");
        Assert.Equal(1, PlayerPrefs.GetInt("pops_idx"));
        Assert.Equal(ByDigit[PlayerPrefs.GetString("prev_pops")[0] - '1'], Fight.Instance.state);
    }

    [Fact]
    public void OpenPopupStepsAndShopReturnsToIt()
    {
        LoadScene("Final");
        var f = Fight.Instance;
        f.state = Fight.STATE.START;
        // Each call advances one state: START, POPUP1, POPUP2, POPUP3, then END.
        f.OpenPopup();
        Assert.True(f.popup_pop1.activeSelf);
        Assert.Equal(Fight.STATE.POPUP1, f.state);
        f.OpenPopup();
        Assert.True(f.popup_pop2.activeSelf);
        Assert.Equal(Fight.STATE.POPUP2, f.state);
        f.OpenPopup();
        Assert.True(f.popup_pop3.activeSelf);
        Assert.Equal(Fight.STATE.POPUP3, f.state);
        f.OpenPopup();
        Assert.Equal(Fight.STATE.END, f.state);
        // The shop hides the open popup, and CloseShop shows the last one again, here pop3 rather
        // than pop1.
        f.OpenShop();
        Assert.True(f.popup_shop.activeSelf);
        Assert.False(f.popup_pop3.activeSelf || f.popup_pop1.activeSelf);
        f.CloseShop();
        Assert.False(f.popup_shop.activeSelf);
        Assert.True(f.popup_pop3.activeSelf);
        Assert.False(f.popup_pop1.activeSelf);
        // With all eight songs bought, closing a popup leads to the music list instead of the
        // random song offer.
        for (int i = 1; i < 9; i++) PlayerPrefs.SetInt("bought_music_" + i, 1);
        f.ClosePopup();
        Assert.True(f.popup_music_list.activeSelf);
        Assert.False(f.popup_pop3.activeSelf || f.popup_random_song.activeSelf);
        f.ClosePopup();
        Assert.False(f.popup_music_list.activeSelf);
        f.OpenShop();
        f.CloseShop();
        // No popup is left once the music list is closed and the shop is opened and closed again.
        Assert.False(f.IsAnyPopupActive());
        f.OpenExit();
        Assert.True(f.popup_exit.activeSelf);
        f.CloseExit();
        Assert.False(f.popup_exit.activeSelf);
        f.RestartApp();
        Assert.True(Application.QuitCalled);
    }

    [Fact]
    public void MusicIsSelectedOrBoughtForEightyLols()
    {
        LoadScene("Final");
        var f = Fight.Instance;
        for (int i = 1; i < 9; i++) PlayerPrefs.SetInt("bought_music_" + i, 1);
        f.popup_pop2.SetActive(true);
        f.ClosePopup();
        Assert.True(f.popup_music_list.activeSelf);
        Assert.Equal(Color.white, f.music_buttons[0].color);
        // Songs 4 and 7 are marked unbought; selecting song 2 plays song2, paints button 7 in
        // unboughtColor, button 2 white and button 0 in selectedColor.
        PlayerPrefs.SetInt("bought_music_4", 0);
        PlayerPrefs.SetInt("bought_music_7", 0);
        f.SelectMusic(2);
        Assert.Equal(f.unboughtColor, f.music_buttons[7].color);
        var src = f.GetComponent<AudioSource>();
        Assert.Equal("song2", src.clip.name);
        Assert.True(src.isPlaying);
        Assert.Equal(Color.white, f.music_buttons[2].color);
        Assert.Equal(f.selectedColor, f.music_buttons[0].color);
        PlayerPrefs.SetInt("bought_music_7", 1);
        // The random song offer appears by chance when pop1 closes, so the loop retries up to 50
        // times; song 4 is then the only unbought one, so it offers CUCARACHA and plays song4.
        for (int i = 0; i < 50 && !f.popup_random_song.activeSelf; i++) { f.popup_pop1.SetActive(true); f.ClosePopup(); }
        Assert.Equal("CUCARACHA", f.randrom_song_text.text);
        Assert.Equal("song4", src.clip.name);
        // With 3 lols the buy opens the shop and leaves song 4 unbought; adding 80 makes 83 and
        // the buy brings it back to 3, so a song costs 80, plays song_anim4 and is saved as
        // bought.
        f.BuyRandomMusic();
        Assert.True(f.popup_shop.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("bought_music_4"));
        ShopManager.Instance.ModLols(80);
        f.BuyRandomMusic();
        Assert.Equal(3, ShopManager.Instance.lols);
        Assert.Equal(1, PlayerPrefs.GetInt("bought_music_4"));
        Assert.Equal("song_anim4", f.animator.Played.Last());
        LoadScene("Final");
        Run(0.5f);
        Fight.Instance.OpenMusicPopup();
        Assert.Equal(Color.white, Fight.Instance.music_buttons[4].color);
    }

    [Fact]
    public void CrazyStuffShowsPricesAndKeepsTheSelection()
    {
        LoadScene("Final");
        var f = Fight.Instance;
        // Finds button k in the scroll content of the given crazy-stuff tab.
        Transform Btn(int tab, int k) => f.crazy_popups[tab].transform.Find("Scroll View/Viewport/Content/btn_" + k);
        f.SelectCrazyStuffPopup(3);
        Assert.Equal(f.selectedColor, f.crazy_popups_btns_imgs[3].color);
        // Tab 3 prices: 50, 35 and 60 for buttons 2, 3 and 8.
        Assert.Equal(new[] { "50", "35", "60" }, new[] { 2, 3, 8 }.Select(k => Btn(3, k).GetComponentInChildren<Text>().text));
        // Buying without funds opens the shop; with 103 lols item 2 costs 50, leaving 53, hides
        // its price tag and marks it selected, while item 1 costs nothing.
        f.SelectOrBuyCrazyStuff(2);
        Assert.True(f.popup_shop.activeSelf);
        ShopManager.Instance.ModLols(100);
        f.SelectOrBuyCrazyStuff(2);
        Assert.Equal(53, ShopManager.Instance.lols);
        Assert.False(Btn(3, 2).Find("price_lol").gameObject.activeSelf);
        Assert.Equal(f.selectedColor, Btn(3, 2).GetComponent<Image>().color);
        f.SelectOrBuyCrazyStuff(1);
        Assert.Equal(53, ShopManager.Instance.lols);
        // Switching tabs hides tab 3 and unpaints its tab button; tab 0's item 3 then costs 50 (53
        // down to 3) and turns on only the third mouth item.
        f.SelectCrazyStuffPopup(0);
        Assert.False(f.crazy_popups[3].activeSelf);
        Assert.Equal(Color.white, f.crazy_popups_btns_imgs[3].color);
        Assert.Equal("70", Btn(0, 6).GetComponentInChildren<Text>().text);
        f.SelectOrBuyCrazyStuff(3);
        Assert.Equal(3, ShopManager.Instance.lols);
        var mpc = Object.FindObjectOfType<MainPlayController>();
        Assert.Equal(new[] { false, false, true, false, false, false }, mpc.mouthStuff.Select(g => g.activeSelf));
        f.SelectCrazyStuffPopup(1);
        f.SelectOrBuyCrazyStuff(0);
        f.SelectCrazyStuffPopup(2);
        // 32 lols raise the balance to 35 before tab 2's item 1, which shows only the first ear
        // item; item 0 there turns all ear items off.
        ShopManager.Instance.ModLols(32);
        f.SelectOrBuyCrazyStuff(1);
        Assert.Equal(new[] { true, false, false, false }, mpc.earStuff.Select(g => g.activeSelf));
        f.SelectOrBuyCrazyStuff(0);
        Assert.DoesNotContain(mpc.earStuff, g => g.activeSelf);
        LoadScene("Final");
        Run(0.5f);
        f = Fight.Instance;
        // Last choices per tab, expected to survive the reload: 3, 0, 0 and 1, each the only image
        // in selectedColor on its tab.
        var sel = new[] { 3, 0, 0, 1 };
        for (int tab = 0; tab < 4; tab++)
        {
            f.SelectCrazyStuffPopup(tab);
            Assert.Equal(f.selectedColor, Btn(tab, sel[tab]).GetComponent<Image>().color);
            Assert.Single(f.crazy_popups[tab].GetComponentsInChildren<Image>(false), i => i.color == f.selectedColor);
        }
        Assert.False(Btn(0, 3).Find("price_lol").gameObject.activeSelf);
    }

    [Fact]
    public void StampTextCostsThreeLolsAndWraps()
    {
        LoadScene("Final");
        var f = Fight.Instance;
        // A balance of 2 is below the stamp price of 3, so the shop opens and no keyboard appears;
        // adding 7 makes 9.
        ShopManager.Instance.ModLols(-1);
        f.BuyStampText();
        Assert.True(f.popup_shop.activeSelf);
        Assert.Null(TouchScreenKeyboard.Last);
        ShopManager.Instance.ModLols(7);
        // Buys a stamp, submits text through the keyboard and returns the stamp text after 0.05 s.
        string Type(string text)
        {
            f.BuyStampText();
            TouchScreenKeyboard.Last.text = text;
            TouchScreenKeyboard.Last.done = true;
            Run(0.05f);
            return f.stampTextMesh.text;
        }
        // Words wrap into lines of at most 16 characters, each word followed by a space; "HELLO
        // WORLD THIS" is exactly 16. The first buy costs 3, leaving 6, and is saved in
        // currStampText.
        Assert.Equal("HELLO WORLD THIS\nIS A STAMP ", Type("HELLO WORLD THIS IS A STAMP"));
        Assert.Equal(6, ShopManager.Instance.lols);
        Assert.Equal("HELLO WORLD THIS\nIS A STAMP ", PlayerPrefs.GetString("currStampText"));
        // The space-padded repeat and the blank entry leave the balance at 6.
        Type(" HELLO WORLD THIS IS A STAMP ");
        Type("  ");
        Assert.Equal(6, ShopManager.Instance.lols);
        // Only three lines are kept, so GGGGG and HHHHH are dropped; a word with no spaces is cut
        // into 16-character lines, keeping 32 characters. These two buys spend the last 6 lols.
        Assert.Equal("AAAAA BBBBB\nCCCCC DDDDD\nEEEEE FFFFF ", Type("AAAAA BBBBB CCCCC DDDDD EEEEE FFFFF GGGGG HHHHH"));
        Assert.Equal("ABCDEFGHIJKLMNOP\nQRSTUVWXYZ012345", Type("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"));
        Assert.Equal(0, ShopManager.Instance.lols);
        // At 0 lols the stamp keeps its old text, which is also restored after a reload.
        Type("NO MONEY");
        Assert.Equal("ABCDEFGHIJKLMNOP\nQRSTUVWXYZ012345", f.stampTextMesh.text);
        LoadScene("Final");
        f = Fight.Instance;
        Assert.Equal("ABCDEFGHIJKLMNOP\nQRSTUVWXYZ012345", f.stampTextMesh.text);
        // Playing a song hides the stamp and share button at first; within a second they appear
        // with the extras panel and one of the numbered popups.
        f.ProcessAfterEarsFixing();
        Object.FindObjectOfType<MainPlayController>().PlaySelectedMusicAndAnimationWithIdx(3);
        Assert.False(f.stampGo.activeSelf || f.btn_share.open);
        Assert.True(Host.RunUntil(() => f.stampGo.activeSelf, 1));
        Assert.True(f.btn_share.open && f.extras_panel.activeSelf && (f.popup_pop1.activeSelf || f.popup_pop2.activeSelf || f.popup_pop3.activeSelf));
    }

    [Fact]
    public void RatePopupAfterEveryThirdShare()
    {
        LoadScene("Final");
        var f = Fight.Instance;
        var rate = f.popup_rate.GetComponent<PopupRate>();
        // Each end share counts towards the rate popup, which opens after the third and resets
        // sharecnt to 0.
        for (int i = 1; i <= 3; i++)
        {
            Assert.False(f.popup_rate.activeSelf);
            f.state = Fight.STATE.START;
            f.OpenEndShare();
        }
        Assert.True(f.popup_rate.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("sharecnt"));
        Assert.Equal(4, rate.stars.Count(s => s.gameObject.activeSelf));
        // Selecting star 2 leaves 2 stars active; rating with 2 opens no URL, while 5 opens the
        // rate URL and stores rated = 1.
        rate.SelectStar(2);
        Assert.Equal(2, rate.stars.Count(s => s.gameObject.activeSelf));
        rate.Rate();
        Assert.Null(Application.LastOpenedURL);
        rate.SelectStar(5);
        rate.Rate();
        Assert.Equal(Constants.RATE_APP_URL, Application.LastOpenedURL);
        Assert.Equal(1, PlayerPrefs.GetInt("rated"));
        rate.Close();
        // Once rated is 1, three more TestRate messages neither open the popup nor raise sharecnt.
        for (int i = 0; i < 3; i++) f.SendMessage("TestRate");
        Assert.False(f.popup_rate.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("sharecnt"));
    }
}
