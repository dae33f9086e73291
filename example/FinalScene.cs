// Builder of the "Final" scene: the head, hit areas, cameras, Fight and its popups, the player and voice
// controllers, the photo picker, extras, shop, adverts and share menu, with the inspector fields their scripts read.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class FinalScene
{
    public static void Build()
    {
        // Every top-level object goes through Root, which deactivates it and records it here. The
        // last loop reactivates them in this order, so the scripts' Awake and OnEnable run only
        // after every field below is assigned.
        var roots = new List<GameObject>();
        // Types passed in c are added by Host.Make while the object is still active. Only
        // components added afterwards with AddComponent wait for the activation at the end.
        GameObject Root(string n, string tag = null, params Type[] c) { var g = Host.Make(n, null, tag, c); g.SetActive(false); roots.Add(g); return g; }
        // Adds no tag and does not deactivate. The object stays inactive in the hierarchy as long
        // as its parent root is off.
        GameObject Go(string n, Transform p, params Type[] c) => Host.Make(n, p, null, c);
        // Returns its argument, so a hidden object can be made and assigned in one expression.
        GameObject Off(GameObject g) { g.SetActive(false); return g; }
        Image Img(string n, Transform p) => Host.Add<Image>(n, p);
        Text Txt(string n, Transform p) => Host.Add<Text>(n, p);
        // Adding RectTransform replaces the plain Transform, which is why the cast succeeds. Only
        // the size is set, so anchors and pivot keep their defaults.
        RectTransform Rect(string n, Transform p, float w, float h) { var r = (RectTransform)Go(n, p, typeof(RectTransform)).transform; r.sizeDelta = new Vector2(w, h); return r; }
        // Uses a blank 4x4 texture as a whole, with the pivot at its center. Only the name tells
        // the sprites apart.
        Sprite Spr(string n) { var s = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)); s.name = n; return s; }
        // Names run from n plus 0 to n plus k-1, so Texs("dmg_LEFT_light", 2) gives
        // dmg_LEFT_light0 and dmg_LEFT_light1.
        Texture2D[] Texs(string n, int k) { var a = new Texture2D[k]; for (int i = 0; i < k; i++) a[i] = new Texture2D(4, 4) { name = n + i }; return a; }
        AudioClip Clip(string n, float sec)
        {
            // Gives 44100 samples per second, truncated: 0.1 s gives 4410 samples and 0.2 s gives
            // 8820.
            int len = (int)(44100 * sec);
            var d = new float[len];
            // Writes a sine of 440 cycles per second at amplitude 0.2, so each clip holds real,
            // non-silent data.
            for (int i = 0; i < len; i++) d[i] = 0.2f * Mathf.Sin(2 * Mathf.PI * 440 * i / 44100f);
            // Creates a mono, non-streamed clip at 44100 Hz. SetData then fills it from sample 0.
            var c = AudioClip.Create(n, len, 1, 44100, false);
            c.SetData(d, 0);
            return c;
        }
        AudioClip[] Clips(string n, int k, float sec) { var a = new AudioClip[k]; for (int i = 0; i < k; i++) a[i] = Clip(n + i, sec); return a; }
        // Each 0.5 s clip is added, under its own name, to every Animation in on. With an empty
        // array, as for the song animations, the clips are returned without being registered
        // anywhere.
        AnimationClip[] Anims(string n, int k, Animation[] on) { var a = new AnimationClip[k]; for (int i = 0; i < k; i++) { a[i] = new AnimationClip { name = n + i, length = 0.5f }; foreach (var an in on) an.AddClip(a[i], a[i].name); } return a; }
        // Each renderer gets a new material of its own, so changing one renderer's texture leaves
        // the others untouched.
        Renderer Rend(string n, Transform p, string tag = null) { var r = Host.Make(n, p, tag, typeof(MeshRenderer)).GetComponent<MeshRenderer>(); r.sharedMaterial = new Material(Shader.Find("Unlit/Transparent")); return r; }
        // The added Image becomes the button's image, so the button has a graphic to tint.
        Button Btn(string n, Transform p) { var b = Host.Add<Button>(n, p); b.image = b.gameObject.AddComponent<Image>(); return b; }
        // Adds a child named "Image" under the new component. The age toggles, the level-4 buttons
        // and NormalVoice all take this shape.
        T Priced<T>(string n, Transform p) where T : Component { var t = Host.Add<T>(n, p); Img("Image", t.transform); return t; }

        // Services (kept across loads by their own Awake where the code says so)
        Root("Downloader").AddComponent<Downloader>();
        // The ShopManager is kept so the lols counter made on the canvas can be handed to it.
        var shop = Root("ShopManager").AddComponent<ShopManager>();
        Root("GooglePaymentManager").AddComponent<GooglePaymentManager>();
        Root("ShowAdmob").AddComponent<ShowAdmob>();
        Root("UnityAd").AddComponent<UnityAd>();
        Root("CustomAdvert").AddComponent<CustomAdvert>();

        // Cameras: the GUI camera and the main render camera that Control sits on, both 12 world units high
        var guiCam = Root("GUI Camera", null, typeof(Camera)).GetComponent<Camera>();
        // Camera and AudioSource come through Root's c, so both exist before the object is
        // switched off.
        var camGo = Root("Main Camera", "MainCamera", typeof(Camera), typeof(AudioSource));
        var cam = camGo.GetComponent<Camera>();
        // Both cameras share one size and sit 10 units back on z, so a point appears at the same
        // spot in both views.
        foreach (var c in new[] { guiCam, cam }) { c.orthographic = true; c.orthographicSize = Constants.ORTHOSIZE_MAX; c.transform.position = new Vector3(0, 0, -10); }
        // Limits the GUI camera to the GUI layer alone. The main camera keeps its default mask.
        guiCam.cullingMask = 1 << LayerMask.NameToLayer("GUI");
        // Control is added after Root has switched the camera off, so it wakes at the end with
        // iGUICam and both sounds already set.
        var control = camGo.AddComponent<Control>();
        control.iGUICam = guiCam;
        control.sfx_click = Clip("click", 0.1f);
        control.sfx_camera = Clip("camera", 0.1f);

        // Canvas: 1080x1920 reference pixels over the camera's 12 units
        var canvasGo = Root("Canvas", null, typeof(RectTransform));
        var ui = (RectTransform)canvasGo.transform;
        ui.sizeDelta = new Vector2(1080, 1920);
        // 12 / 1920 gives 0.00625 units per pixel. The 1080-pixel width becomes 6.75 world units
        // and the 1920-pixel height becomes the full 12.
        ui.localScale = new Vector3(12 / 1920f, 12 / 1920f, 1);
        shop.lolsLabel = Txt("txt_lolscnt", ui);

        // Fight, its fists and legs, and its popups
        var tapGo = Root("TapCool"); // made before Fight: its Update reads the tap before Fight.Update takes it
        var ctlGo = Go("FaceController", null, typeof(AudioSource)); // so is MainPlayController's, which drags the ears
        var fightGo = Root("Fight", null, typeof(AudioSource));
        var f = fightGo.AddComponent<Fight>();
        f.IsFightMode = true;
        var limbs = new Animation[4];
        var limbNames = new[] { "left_fist", "right_fist", "left_leg", "right_leg" };
        // The index order follows limbNames, which the four assignments on the next line rely on.
        for (int i = 0; i < 4; i++) limbs[i] = Go(limbNames[i], fightGo.transform, typeof(Animation)).GetComponent<Animation>();
        f.left_fist = limbs[0].gameObject; f.right_fist = limbs[1].gameObject; f.left_leg = limbs[2].gameObject; f.right_leg = limbs[3].gameObject;
        // Both strike clips are added to all four limbs' Animation components, so any limb can
        // play strike0 or strike1.
        f.strikes = Anims("strike", 2, limbs);
        f.sfx_hit = Clips("hit", 2, 0.2f);
        f.sfx_hardhit = Clips("hardhit", 2, 0.2f);
        f.sfx_miss = Clips("miss", 1, 0.2f);
        f.unboughtColor = Color.gray;
        f.selectedColor = new Color(1f, 0.8f, 0f, 1f);
        f.saveSprite = Spr("save"); f.shopSprite = Spr("shop");
        f.galleryShareSprite = Spr("gallery"); f.galleryDisabledShareSprite = Spr("gallery_disabled");
        f.readyToRecordSprite = Spr("rec_ready"); f.recordingSprite = Spr("recording");
        // The record button starts hidden and sits directly on the canvas.
        f.everyplayRecordButton = Off(Img("btn_record", ui).gameObject);
        // Every popup made through Pop is a child of the canvas and starts hidden.
        GameObject Pop(string n) => Off(Go(n, ui));
        // This popup is made with Go rather than Pop, so it is the only popup here that starts
        // shown.
        f.popup_ears_fix = Go("PopupEarsFix", ui);
        f.popup_pop1 = Pop("Popup1"); f.popup_pop2 = Pop("Popup2"); f.popup_pop3 = Pop("Popup3");
        f.popup_exit = Pop("PopupExit");
        f.popup_no_sound = Pop("PopupNoSound");
        f.popup_internet = Pop("PopupInternet");
        // This popup object is shared with the share menu later, so both scripts point at one
        // PopupInternet.
        f.popup_internet.AddComponent<PopupInternet>();
        f.popup_random_song = Pop("PopupRandomSong");
        f.randrom_song_text = Txt("txt_song", f.popup_random_song.transform);
        f.popup_music_list = Pop("PopupMusicList");
        f.music_buttons = new Image[9];
        f.music_buttons_texts = new Text[9];
        // The two arrays are parallel: music_i holds button i, and its text is that button's child
        // "txt".
        for (int i = 0; i < 9; i++) { f.music_buttons[i] = Img("music_" + i, f.popup_music_list.transform); f.music_buttons_texts[i] = Txt("txt", f.music_buttons[i].transform); }
        f.popup_video_share = Pop("PopupVideoShare");
        f.shareGalleryButtonImg = Img("btn_gallery", f.popup_video_share.transform);
        f.popup_rate = Pop("PopupRate");
        var rate = f.popup_rate.AddComponent<PopupRate>();
        rate.stars = new Image[5];
        for (int i = 0; i < 5; i++) rate.stars[i] = Img("star" + i, f.popup_rate.transform);
        f.popup_customad = Pop("PopupCustomAd");
        var cad = f.popup_customad.AddComponent<PopupCustomAd>();
        // Back-references to Fight are set by hand here, as they are for the shop popup and the
        // stamp below.
        cad.fight = f;
        cad.spinner = Img("spinner", f.popup_customad.transform);
        cad.img = Img("img", f.popup_customad.transform);
        cad.btn = Txt("btn_close", f.popup_customad.transform);
        f.popup_shop = Pop("PopupShop");
        var ps = f.popup_shop.AddComponent<PopupShop>();
        var pst = f.popup_shop.transform;
        ps.fight = f;
        ps.txt_price_200 = Txt("txt_price_200", pst); ps.txt_price_500 = Txt("txt_price_500", pst);
        ps.txt_price_1000 = Txt("txt_price_1000", pst); ps.txt_price_3000 = Txt("txt_price_3000", pst);
        ps.txt_price_5000 = Txt("txt_price_5000", pst); ps.txt_price_unlimited = Txt("txt_price_unlimited", pst);
        // vipButtonImg and the button's own image field refer to the same Image.
        ps.vipButton = Btn("btn_vip", pst); ps.vipButtonImg = ps.vipButton.image;
        ps.restoreBtn = Go("btn_restore", pst);
        // The status popup is a child of the shop popup and starts shown, unlike the popups made
        // through Pop.
        ps.statusPopup = Go("StatusPopup", pst);
        ps.statusPopupLbl = Txt("txt_status", ps.statusPopup.transform);
        ps.statusPopupBtn = Go("btn_status_close", ps.statusPopup.transform);
        ps.txt_full = Txt("txt_full", pst); ps.txt_full_s = Txt("txt_full_s", pst);
        ps.btn5000 = Go("btn_5000", pst);
        ps.txt_lols_ads = Txt("txt_lols_ads", pst); ps.txt_lols_ads_s = Txt("txt_lols_ads_s", pst);

        // Crazy stuff popups: Scroll View/Viewport/Content/btn_k/price_lol, as processSelectedStuff finds them
        var crazyTabs = Go("CrazyStuff", ui).transform;
        // Tabs and popups are parallel arrays. tab_i and CrazyPopupi are siblings under
        // CrazyStuff, interleaved in that order.
        f.crazy_popups = new GameObject[4];
        f.crazy_popups_btns_imgs = new Image[4];
        // These are the button counts per tab: tab 0 gets btn_0 to btn_6, tab 1 gets btn_0 to
        // btn_9, tab 2 gets btn_0 to btn_4, and tab 3 gets btn_0 to btn_12.
        var crazyCounts = new[] { 7, 10, 5, 13 };
        for (int i = 0; i < 4; i++)
        {
            f.crazy_popups_btns_imgs[i] = Img("tab_" + i, crazyTabs);
            f.crazy_popups[i] = Go("CrazyPopup" + i, crazyTabs);
            // The path is built from the inside call outward, and only the innermost Content
            // transform is kept.
            var content = Go("Content", Go("Viewport", Go("Scroll View", f.crazy_popups[i].transform).transform).transform).transform;
            // Each button is an Image whose only child is a Text named price_lol.
            for (int k = 0; k < crazyCounts[i]; k++) Txt("price_lol", Img("btn_" + k, content).transform);
        }

        // Share menu and its popups
        var shareGo = Go("btn_share", ui);
        // One ShareMenu serves as both Fight's btn_share and the local share.
        var share = f.btn_share = shareGo.AddComponent<ShareMenu>();
        share.back = Rect("back", shareGo.transform, 200, 100);
        // No field stores these four buttons. They exist only as children of back, ahead of
        // btn_save.
        foreach (var n in new[] { "btn_facebook", "btn_twitter", "btn_instagram", "btn_more" }) Btn(n, share.back);
        f.saveBtn = Btn("btn_save", share.back);
        share.bubble = Pop("Bubble");
        share.bubble.AddComponent<ModelLock>();
        GameObject SharePic(string n) { var g = Pop(n); g.AddComponent<ScreenshotCam>(); return g; }
        share.fb_sharepic = SharePic("ShareFacebook");
        share.tw_sharepic = SharePic("ShareTwitter");
        share.instagram_sharepic = SharePic("ShareInstagram");
        share.all_sharepic = SharePic("ShareAll");
        share.save_sharepic = SharePic("ShareSave");
        // Only the save picture gets a ShareCam camera, with a ShareImage child that holds
        // NormalShareImage.
        Go("ShareImage", Go("ShareCam", share.save_sharepic.transform, typeof(Camera)).transform, typeof(NormalShareImage));
        share.all_sharevideo = Pop("ShareVideo");
        foreach (var t in new[] { typeof(PopupShareVideoFB), typeof(FacebookManager), typeof(TwitterManager) }) share.all_sharevideo.AddComponent(t);
        // This is the same object as Fight's popup_internet, not a second copy.
        share.popup_internet = f.popup_internet;
        share.popup_sharebonus = Pop("PopupSharebonus");
        share.popup_sharebonus.AddComponent<PopupSharebonus>();
        // Pop returns the GameObject, so err.transform is the popup's own transform.
        var err = Pop("PopupError").AddComponent<PopupError>();
        err.tx = Txt("txt", err.transform);
        share.popup_error = err;
        var sound = Go("btn_sound", ui);
        sound.AddComponent<SoundOnOff>().off = Go("off", sound.transform);

        // Extras panel (BlockTouch strip at the bottom)
        var epGo = Go("ExtrasPanel", ui, typeof(BoxCollider));
        // Tag and layer are set directly, because Go takes no tag.
        epGo.tag = "BlockTouch";
        epGo.layer = LayerMask.NameToLayer("GUI");
        // Local units here are canvas pixels. With the 200-pixel-high collider centered at -860,
        // the strip spans -960 to -760, the bottom edge of the 1920-pixel canvas. That is 5.375
        // world units below center, and it sits 5 units toward the camera.
        epGo.transform.localPosition = new Vector3(0, -860, -5);
        // The collider is 1080 wide, which matches the full width of the canvas.
        epGo.GetComponent<BoxCollider>().size = new Vector3(1080, 200, 1);
        f.extras_panel = epGo;
        var ep = epGo.AddComponent<ExtrasPanel>();
        var ept = epGo.transform;
        ep.ButtonMic = Img("btn_mic", Go("MicHolder", ept).transform);
        var ages = new Toggle[4];
        for (int i = 0; i < 4; i++) ages[i] = Priced<Toggle>("age_" + i, ept);
        ep.Level2Toggles = ages;
        // The panel measures 600 by 120 canvas pixels.
        var level3Panel = Rect("Level3Panel", ept, 600, 120);
        ep.Level3ButtonPanel = level3Panel;
        var choice = Go("ChoicePanel", level3Panel);
        var choiceContent = Go("Content", choice.transform);
        var extras = new Toggle[10];
        for (int i = 0; i < 10; i++)
        {
            // Each toggle's children come in this order: Background, then Image (holding PriceTag
            // and its Text), then Label.
            extras[i] = Host.Add<Toggle>("extra_" + i, choiceContent.transform);
            Img("Background", extras[i].transform);
            Txt("Text", Go("PriceTag", Img("Image", extras[i].transform).transform).transform);
            Txt("Label", extras[i].transform);
        }
        ep.Level3Toggles = extras;
        var voices = new Button[6];
        for (int i = 0; i < 6; i++) voices[i] = Priced<Button>("level4_" + i, ept);
        ep.Level4Buttons = voices;
        ep.NormalVoiceToggle = Priced<Toggle>("NormalVoice", ept);
        ep.MaskText = Txt("MaskText", ept);
        ep.TapHereText = Go("TapHere", ept);
        ep.SaveSuccessfulPopup = Off(Go("SaveSuccessful", ept));
        var slider = Host.Add<Slider>("Pitch", ept);
        // Min and max are set before value because Slider clamps value to its range. Setting 1.3
        // while the maximum was still 1 would store 1.
        slider.minValue = 0.5f; slider.maxValue = 2f; slider.value = 1.3f;
        ep.Slider1 = slider;
        var question = Txt("Question", ept);
        var rs = question.gameObject.AddComponent<RandomString>();
        // RandomString shares ChoicePanel and its Content with the Level3 toggles, so both scripts
        // see the same ten toggles.
        rs.Label = question; rs.ChoicePanel = choice; rs.ChoicePanelContent = choiceContent;

        // Photo picker: recent photos, star of the day, web search
        var plGo = Go("PhotoLoader", ui);
        var pl = plGo.AddComponent<PhotoLoader>();
        // GetImagePopup and StartPopup are sibling children of PhotoLoader, and both start shown.
        pl.GetImagePopup = Go("GetImagePopup", plGo.transform);
        var pick = pl.GetImagePopup.transform;
        pl.StartPopup = Go("StartPopup", plGo.transform);
        pl.PreviewImage = Img("Preview", pl.StartPopup.transform);
        // Processing sits on the canvas rather than under PhotoLoader, and it starts hidden.
        pl.Processing = Off(Go("Processing", ui));
        pl.images = new Image[7];
        for (int i = 0; i < 7; i++) pl.images[i] = Img("recent" + i, pick);
        var starGo = Go("StarDay", pick);
        var star = starGo.AddComponent<StarDay>();
        star.ImagesContent = Go("ImagesContent", starGo.transform).transform;
        // The eight thumbnails can be reached only through ImagesContent, because no field holds
        // them.
        for (int i = 0; i < 8; i++) Img("thumb" + i, star.ImagesContent);
        var wsGo = Go("WebSearch", pick);
        var ws = wsGo.AddComponent<WebSearch>();
        ws.canvasRect = ui;
        ws.inputText = Host.Add<InputField>("Input", wsGo.transform);
        ws.nextB = Go("btn_next", wsGo.transform);
        ws.previousB = Go("btn_prev", wsGo.transform);
        ws.WaitTextGameObject = Off(Go("WaitText", wsGo.transform));
        ws.WebImages = new List<Image>();
        // Slots are named img1 to img7 (one-based), while the list index is zero-based. Each
        // slot's progress Image starts disabled.
        for (int i = 0; i < 7; i++) { var slot = Img("img" + (i + 1), wsGo.transform); Img("progress", slot.transform).enabled = false; ws.WebImages.Add(slot); }
        // Preview and the close button are children of the hidden Selected object, so they appear
        // only with it.
        ws.selectedImage = Off(Img("Selected", wsGo.transform).gameObject);
        ws.ImagePreview = Img("Preview", ws.selectedImage.transform);
        Btn("btn_close", ws.selectedImage.transform);
        ws.AccertButton = Off(Go("btn_accept", wsGo.transform));

        // The head: "Player" root with the face and Damage renderers ("gfxobj"), hit areas ("hitbox"),
        // ears, mask and extra renderers, jaw and lip, stamp, animators and the player/voice controllers
        var head = Root("Head", "Player", typeof(Animator), typeof(Animation), typeof(BoxCollider), typeof(AudioSource));
        var ht = head.transform;
        head.GetComponent<BoxCollider>().size = new Vector3(6, 8, 1);
        var animator = head.GetComponent<Animator>();
        animator.layerNames.AddRange(new[] { "Base Layer", "Main Layer", "Secondary Layer" });
        var gfxAnim = head.GetComponent<Animation>();
        // The head itself serves as Fight's gfx, together with its own Animation and Animator.
        f.gfx = head; f.gfxAnimation = gfxAnim; f.animator = animator;
        f.left_hits = Anims("hit_left", 2, new[] { gfxAnim });
        f.right_hits = Anims("hit_right", 2, new[] { gfxAnim });
        f.center_hits = Anims("hit_center", 2, new[] { gfxAnim });
        // Face and the three Damage renderers share the gfxobj tag.
        Rend("Face", ht, "gfxobj");
        var regions = new[] { HitArea.HITREGION.LEFT, HitArea.HITREGION.RIGHT, HitArea.HITREGION.CENTER };
        // Positions are parallel to regions: LEFT at (-1.2, 0.8), RIGHT at (1.2, 0.8) and CENTER
        // at (0, -1). Each sits one unit toward the camera.
        var hitPos = new[] { new Vector3(-1.2f, 0.8f, -1), new Vector3(1.2f, 0.8f, -1), new Vector3(0, -1, -1) };
        var areas = new HitArea[3];
        for (int i = 0; i < 3; i++)
        {
            // The name uses the enum's name, for example HitArea_LEFT.
            var a = areas[i] = Go("HitArea_" + regions[i], ht, typeof(BoxCollider)).AddComponent<HitArea>();
            a.tag = "hitbox";
            a.transform.localPosition = hitPos[i];
            a.GetComponent<BoxCollider>().size = new Vector3(1.5f, 1.5f, 0.2f);
            a.region = regions[i];
            // The damage renderer is a sibling under the head, not a child of the area.
            a.dmg_obj = Rend("Damage_" + regions[i], ht, "gfxobj").gameObject;
            string n = "dmg_" + regions[i] + "_";
            // Light, medium, hard and extreme get two textures each, and ultimate and crazy get
            // one each. For example, the LEFT area gets dmg_LEFT_light0 and dmg_LEFT_light1.
            a.tex_light = Texs(n + "light", 2); a.tex_medium = Texs(n + "medium", 2); a.tex_hard = Texs(n + "hard", 2);
            a.tex_extreme = Texs(n + "extreme", 2); a.tex_ultimate = Texs(n + "ultimate", 1); a.tex_crazy = Texs(n + "crazy", 1);
            a.tex_linkcrazy = new Texture2D[0];
        }
        // This needs all three areas to exist, so it runs after the first loop. LEFT gets RIGHT
        // and CENTER, RIGHT gets CENTER and LEFT, and CENTER gets LEFT and RIGHT.
        for (int i = 0; i < 3; i++) areas[i].spread = new[] { areas[(i + 1) % 3], areas[(i + 2) % 3] };
        // A hidden child of the head, shared by Fight's stampGo and the StampPutController placed
        // on it.
        var stamp = f.stampGo = Off(Go("Stamp", ht));
        f.stampTextMesh = stamp.AddComponent<TextMesh>();
        stamp.AddComponent<StampPutController>().fightScr = f;
        var mc = head.AddComponent<MainController>();
        mc.triggers = Go("Triggers", ht);
        mc.btn_play = Btn("btn_play", ui).gameObject;
        mc.audio_src = head.GetComponent<AudioSource>();
        mc.face_animator = animator;

        // Passing false keeps the local values. From here the controller is inactive in the
        // hierarchy, so the three scripts added next wait for the head's activation.
        ctlGo.transform.SetParent(ht, false);
        var mpc = ctlGo.AddComponent<MainPlayController>();
        var vr = ctlGo.AddComponent<VoiceRepeater>();
        var vms = ctlGo.AddComponent<VoiceMouthSync>();
        // This is a second AudioSource: ctlGo's own source goes to MainPlayController, and this
        // one goes to VoiceRepeater and VoiceMouthSync.
        var voice = Go("Voice", ctlGo.transform, typeof(AudioSource)).GetComponent<AudioSource>();
        mpc.audioSrc = ctlGo.GetComponent<AudioSource>();
        mpc.audioClips = Clips("song", 11, 1f);
        // The head's AudioSource starts with the same clip object as song0.
        mc.audio_src.clip = mpc.audioClips[0];
        mpc.animClips = Anims("song_anim", 9, new Animation[0]);
        mpc.animator = animator;
        mpc.actionsBlocker = Off(Go("ActionsBlocker", ui));
        mpc.FullMask = Off(Rend("FullMask", ht).gameObject);
        mpc.fullMask2 = Rend("FullMask2", ht);
        mpc.eyeLRenderer = Rend("EyeL", ht); mpc.eyeRRenderer = Rend("EyeR", ht);
        mpc.mouthRenderer = Rend("Mouth", ht); mpc.noseRenderer = Rend("Nose", ht);
        // All five renderers start hidden, as FullMask does above.
        foreach (var r in new[] { mpc.fullMask2, mpc.eyeLRenderer, mpc.eyeRRenderer, mpc.mouthRenderer, mpc.noseRenderer }) r.gameObject.SetActive(false);
        // Sixteen empty slots; no textures are filled in.
        mpc.Masks = new Texture2D[16];
        mpc.mouthStuff = new GameObject[6];
        // Names are one-based (mouth_stuff1 to mouth_stuff6) at indexes 0 to 5. The same pattern
        // holds for ear_stuff below.
        for (int i = 0; i < 6; i++) mpc.mouthStuff[i] = Off(Go("mouth_stuff" + (i + 1), ht));
        mpc.earStuff = new GameObject[4];
        for (int i = 0; i < 4; i++) mpc.earStuff[i] = Off(Go("ear_stuff" + (i + 1), ht));
        mpc.isEarsPlaced = false;
        mpc.leftEarGameObject = Go("LeftEar", ht, typeof(BoxCollider));
        mpc.rightEarGameObject = Go("RightEar", ht, typeof(BoxCollider));
        // The ears sit at ±2.5 units, inside the head collider's ±3 half-width, and half a unit
        // toward the camera.
        mpc.leftEarGameObject.transform.localPosition = new Vector3(-2.5f, 0.5f, -0.5f);
        mpc.rightEarGameObject.transform.localPosition = new Vector3(2.5f, 0.5f, -0.5f);
        mpc.vms = vms; mpc.vRepeater = vr;
        vr.audioSource = voice;
        vms.audioSrc = voice;
        // This is the same Animator that the head, MainController and MainPlayController use.
        vms.animController = animator;
        vms.jaw = Go("Jaw", ht).transform;
        vms.topLip = Go("TopLip", ht).transform;
        vms.statusSpot = Img("StatusSpot", ui);

        // First-run tap tutorial
        var tap = tapGo.AddComponent<TapCool>();
        tap.txt = Go("txt", tapGo.transform).AddComponent<TextMesh>();
        tap.shadow = Go("shadow", tapGo.transform).AddComponent<TextMesh>();
        tap.ring_left = Go("ring_left", tapGo.transform);
        tap.ring_right = Go("ring_right", tapGo.transform);
        tap.ring_center = Go("ring_center", tapGo.transform);

        // Bars above and below the photo, scaled with the camera
        var overlays = Root("Overlays");
        // Given the main render camera, not the GUI camera.
        overlays.AddComponent<ScaleOrthoDependency>().mainCam = cam;
        // Only the top overlay sets upper; the bottom one keeps the default.
        Go("OverlayTop", overlays.transform).AddComponent<Overlappos>().upper = true;
        Go("OverlayBottom", overlays.transform).AddComponent<Overlappos>();

        // Activates the 13 roots in creation order: services, cameras, canvas, TapCool, Fight,
        // Head, then Overlays.
        foreach (var r in roots) r.SetActive(true);
    }
}
