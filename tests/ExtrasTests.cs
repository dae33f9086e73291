/*
 * Checks the extras panel: age masks, extras and the normal voice bought with lols, the gender and
 * microphone buttons, the RandomString extras question, the no-mask path, and the Localization
 * strings and sprites that label them. Mpc finds the scene's MainPlayController, and MaskTex reads
 * the texture now on its full mask, which is how the tests tell which entry of Masks is applied.
 * The localization tests change the static Localization.Lang and reload it, then set it back to
 * empty and reload so that later tests see the default strings.
 */
using System.Linq;
using LocalizationSystem;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

public class ExtrasTests : GameTest
{
    static MainPlayController Mpc => Object.FindObjectOfType<MainPlayController>();
    static Texture MaskTex => Mpc.FullMask.GetComponent<MeshRenderer>().material.mainTexture;

    [Fact]
    public void AgesExtrasAndNormalVoiceAreBoughtWithLolsAndApplied()
    {
        LoadScene("Final");
        var ep = ExtrasPanel.Instance; var mpc = Mpc; var shop = ShopManager.Instance;
        // Masks holds m45-1, m45-2 and m60-1 at 0 to 2 and w90-2 at 15; the scene starts on entry
        // 8.
        Assert.Equal("m45-1,m45-2,m60-1,w90-2", string.Join(",", new[] { 0, 1, 2, 15 }.Select(i => mpc.Masks[i].name)));
        Assert.Same(mpc.Masks[8], MaskTex);
        var age = ep.Level2Toggles[1];
        // With only 3 lols the age toggle is switched back off and the shop opens, with no charge.
        age.isOn = true;
        ep.Level2ButtonsClick(1);
        Assert.False(age.isOn);
        Assert.True(Fight.Instance.popup_shop.activeSelf);
        Assert.Equal(3, shop.lols);
        Assert.Equal("Random Mask 0 (0)", ep.MaskText.text);
        // At 100 lols the age costs 60, leaving 40; the second click charges nothing more, and the
        // toggle's Image child is hidden. The mask becomes entry 10 or 11, and that index shows in
        // MaskText.
        shop.ModLols(97);
        age.isOn = true;
        ep.Level2ButtonsClick(1);
        ep.Level2ButtonsClick(1);
        Assert.Equal(40, shop.lols);
        Assert.False(age.transform.Find("Image").gameObject.activeSelf);
        int variant = System.Array.IndexOf(mpc.Masks, MaskTex);
        Assert.InRange(variant, 10, 11);
        Assert.Equal($"Random Mask {variant} (0)", ep.MaskText.text);
        // Extra 3 costs 15 (40 to 25), hides the first child of its Image and shows as (4) in
        // MaskText; it hides the eye, mouth and nose renderers and shows fullMask2 with the w4
        // texture.
        var extra = ep.Level3Toggles[3];
        extra.isOn = true;
        ep.Level3ButtonsClick();
        Assert.Equal(25, shop.lols);
        Assert.False(extra.transform.Find("Image").GetChild(0).gameObject.activeSelf);
        Assert.Equal($"Random Mask {variant} (4)", ep.MaskText.text);
        Assert.All(new Renderer[] { mpc.eyeLRenderer, mpc.eyeRRenderer, mpc.mouthRenderer, mpc.noseRenderer }, r => Assert.False(r.gameObject.activeSelf));
        Assert.True(mpc.fullMask2.gameObject.activeSelf);
        Assert.Equal("w4", mpc.fullMask2.material.mainTexture.name);
        // Neither the normal voice nor extra 9 changes the 25 lols, and the voice toggle is
        // switched back off.
        ep.NormalVoiceToggle.isOn = true;
        ep.NormalVoiceClick();
        Assert.False(ep.NormalVoiceToggle.isOn);
        Assert.Equal(25, shop.lols);
        ep.Level3Toggles[9].isOn = true;
        ep.Level3ButtonsClick();
        Assert.Equal(25, shop.lols);
    }

    [Fact]
    public void GenderMicQuestionAndNoMaskButtons()
    {
        // ImageLoader comes from the getimage scene and must still be active after SetGender.
        LoadScene("getimage");
        LoadScene("Final");
        var ep = ExtrasPanel.Instance; var mpc = Mpc; var rs = Object.FindObjectOfType<RandomString>();
        // Choosing this gender applies Masks[0].
        ep.SetGender(true);
        Assert.Same(mpc.Masks[0], MaskTex);
        Assert.True(ImageLoader.Instance.gameObject.activeSelf);
        int ads = Advertisement.ShownPlacements.Count;
        // Four more gender changes show exactly one rewarded video.
        for (int i = 0; i < 4; i++) ep.SetGender(i % 2 == 0);
        Assert.Equal(ads + 1, Advertisement.ShownPlacements.Count);
        Assert.Equal("rewardedVideo", Advertisement.ShownPlacements.Last());
        // After DisableVMS hides the mic button, clicking it shows the button again and sets
        // animator state 1 to song_anim1.
        mpc.DisableVMS();
        Run(0.1f);
        Assert.False(ep.ButtonMic.gameObject.activeSelf);
        ep.ButtonMicClick();
        Run(0.1f);
        Assert.True(ep.ButtonMic.gameObject.activeSelf);
        Assert.Equal("song_anim1", mpc.animator.States[1]);
        // With age 0 and extra 2 chosen, SetMask(2) applies entry 8 or 9 with extra (3) and closes
        // the choice panel.
        ep.Level2Toggles[0].isOn = true;
        ep.Level3Toggles[2].isOn = true;
        rs.SetMask(2);
        Assert.Matches("^Random Mask [89] \\(3\\)$", ep.MaskText.text);
        Assert.False(rs.ChoicePanel.activeSelf);
        // Turning the extra off leaves the mask on; SetMask(2) with no extra then turns off age 0
        // and the full mask and starts the ears.
        ep.Level3Toggles[2].isOn = false;
        Assert.True(mpc.FullMask.activeSelf);
        rs.SetMask(2);
        Assert.False(ep.Level2Toggles[0].isOn || mpc.FullMask.activeSelf);
        Assert.True(mpc.isEarsStarted);
        ep.Level3Toggles[5].isOn = true;
        // NoMask removes the mask, clears extra 5 and plays song_anim1 exactly once.
        mpc.animator.Played.Clear();
        PhotoLoader.Instance.NoMask();
        Assert.False(mpc.FullMask.activeSelf || ep.Level3Toggles[5].isOn);
        Assert.Equal("song_anim1", mpc.animator.Played.Single());
    }

    [Fact]
    public void ExtrasQuestionAndLabelsComeFromTheEnglishStrings()
    {
        LoadScene("Final");
        var rs = Object.FindObjectOfType<RandomString>();
        // The third child of choice row 3 reads Add extra 4, so EXTRAS keys count from zero.
        Assert.Equal("Add extra 4", rs.ChoicePanelContent.transform.GetChild(3).GetChild(2).GetComponent<Text>().text);
        Assert.Matches("^Add extra ([1-9]|10)\\?$", rs.Label.text);
        // Lookup trims spaces and ignores case (" EXTRAS9 " finds extra 10), and a missing key
        // comes back unchanged.
        Assert.Equal("Add extra 10", Localization.Get(" EXTRAS9 "));
        Assert.Equal("no_such_key", Localization.Get("no_such_key"));
    }

    [Fact]
    public void FinalOpensInEachListedLanguage()
    {
        foreach (var lang in new[] { SystemLanguage.French, SystemLanguage.Spanish, SystemLanguage.Italian, SystemLanguage.German, SystemLanguage.Russian, SystemLanguage.Portuguese })
        {
            // Clearing Lang and reloading makes Localization take its language from
            // Device.Language.
            Device.Language = lang;
            Localization.Lang = "";
            Localization.Reload();
            LoadScene("Final");
            var label = Object.FindObjectOfType<RandomString>().ChoicePanelContent.transform.GetChild(3).GetChild(2).GetComponent<Text>().text;
            // Only the digit is checked, and the label must differ from the English one.
            Assert.Contains("4", label);
            Assert.NotEqual("Add extra 4", label);
        }
        Localization.Lang = "";
        Localization.Reload();
    }

    [Fact]
    public void LocalizedTextsButtonsAndSpritesFollowTheLanguage()
    {
        // In this XML the string hi holds "a\nb\" with its quotes and backslashes, and the x
        // element is not a string entry, so y stays unknown.
        Resources.Register("locales/strings-xx", new TextAsset("<?xml version=\"1.0\"?><resources><string name=\"hi\">\"a\\nb\\\"</string><x name=\"y\">z</x></resources>"));
        var flag = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
        Resources.Register("locales/xx/flag", flag);
        Localization.Lang = "xx";
        Localization.Reload();
        var txt = Host.Add<Text>("t");
        var loc = txt.gameObject.AddComponent<Localization>();
        loc.Key = "HI";
        var btn = Host.Add<Button>("b");
        Host.Add<Text>("label", btn.transform);
        btn.gameObject.AddComponent<Localization>().Key = "hi";
        var img = Host.Add<Image>("i");
        img.gameObject.AddComponent<LocalizationSprite>().SpriteName = "flag";
        Run(0.1f);
        // A Text gets the value with its outer quotes removed and \n turned into a newline, which
        // leaves the last backslash; the Button's child Text keeps the quotes. The key HI finds
        // hi.
        Assert.Equal("a\nb\\", txt.text);
        Assert.Equal("\"a\nb\\\"", btn.GetComponentInChildren<Text>().text);
        Assert.Equal("y", Localization.Get("y"));
        // LocalizationSprite loads the sprite from locales/ plus Lang plus SpriteName.
        Assert.Same(flag, img.sprite);
        // The default language has no hi, so UpdateString shows the key, lower-cased.
        Localization.Lang = "";
        Localization.Reload();
        loc.UpdateString();
        Assert.Equal("hi", txt.text);
    }
}
