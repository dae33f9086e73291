/*
 * Lets the player pick a face photo from the gallery, the camera or up to seven cached earlier
 * photos, and passes the chosen texture to SetImage, which stores it in ImageLoader.editedTexture
 * and calls Fight.Instance.GoBack. Start uses the static isNeedPhotoLoader flag to pick which
 * popup to show, and fills the thumbnail Images from the cache files named by GetImgFile. Gallery
 * and camera requests subscribe to AndroidCamera events, and OnImagePicked removes those handlers
 * before using the result. NoMask resets the MainPlayController face parts and clears the
 * ExtrasPanel level 3 toggles.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class PhotoLoader : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; holds the last PhotoLoader to wake.
    /// </summary>
    public static PhotoLoader Instance;

    public GameObject addPhotoButton;
    public GameObject CrazyFace;
    public GameObject GetImagePopup;
    public Image[] images;
    public Image PreviewImage;
    public GameObject Processing;
    public GameObject StartPopup;
    public bool isGetImage = true;

    /// <summary>
    /// Static, so it keeps its value across scene loads; when false, Start shows StartPopup and
    /// previews ImageLoader.Instance.texture instead of the picker.
    /// </summary>
    public static bool isNeedPhotoLoader = true;
    private static int usesCount = 1;

    // Use this for initialization
    private void Start()
    {
        GetImagePopup.SetActive( isNeedPhotoLoader);
        StartPopup.SetActive( !isNeedPhotoLoader);

        // Slots 0 to 6 map to oldimg0.png to oldimg6.png, so images needs at least seven entries;
        // a slot without a usable file is hidden.
        for (int i = 0; i < 7; i++)
        {
            Sprite sprite = LoadImage(i);
            if (sprite != null)
            {
                images[i].sprite = sprite;
            }
            else
            {
                images[i].gameObject.SetActive( false);
            }
        }

        if (!isNeedPhotoLoader)
        {
            Texture2D tex = ImageLoader.Instance.texture;
            PreviewImage.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
    }

    public void CheckAdd()
    {
        Control.PlayClick();
        // The interstitial is requested only when a ShowAdmob instance exists.
        if( ShowAdmob.instance != null)
        {
            ShowAdmob.instance.StartInterstitialAd();
        }
    }


    public void LoadImageFromSave(int id)
    {
        string imgFile = GetImgFile(id);
        if (File.Exists(imgFile))
        {
            // Processing is shown only when the file exists, just before the coroutine starts
            // loading it.
            Processing.SetActive(true);
            StartCoroutine(CoLoadImageFromSave(id));
        }
    }

    private IEnumerator CoLoadImageFromSave(int id)
    {
        string file = GetImgFile(id);
        // Each wait yields across frames, so reading, allocating and decoding happen in separate
        // frames after Processing is activated.
        yield return new WaitForSeconds(0.1f);

        byte[] fileBytes = File.ReadAllBytes(file);
        // ARGB32 with no mipmaps and linear color; LoadImage below resizes it to the decoded
        // image.
        Texture2D tex = new Texture2D(1, 1, TextureFormat.ARGB32, false, true);
        yield return new WaitForSeconds(0.1f);
        tex.LoadImage(fileBytes);
        yield return new WaitForSeconds(0.1f);

        SetImage(tex);
        yield return 0;
    }

    public Sprite LoadImage(int id)
    {
        string file = GetImgFile(id);
        Debug.Log("IsExists? : " + file);
        if (File.Exists(file))
        {
            byte[] fileBytes = File.ReadAllBytes(file);
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(fileBytes);

            float tw = tex.width;
            float th = tex.height;
            // Images under 64 pixels on either side are rejected and their texture destroyed.
            if (tw < 64 || th < 64)
            {
                Destroy(tex);
                return null;
            }

            float px = 0;
            float py = 0;

            // Crops a centered 3:4 width-to-height rectangle. Example: 800x600 has ratio 1.33, so
            // tw = 800*0.75/1.33 = 450 and px = 175; 300x600 has ratio 0.5, so th = 600/0.75*0.5 =
            // 400 and py = 100.
            float ratio = tw / th;
            float ratioWanted = 3f / 4;
            if (ratio < ratioWanted)
            {
                th = th / ratioWanted;
                th *= ratio;
                py = (tex.height - th) / 2;
            }
            else
            {
                tw *= ratioWanted;
                tw /= ratio;
                px = (tex.width - tw) / 2;
            }

            // Pivot at the bottom-left corner, 100 pixels per unit.
            return Sprite.Create(tex, new Rect(px, py, tw, th), new Vector2(0f, 0f), 100);
        }
        return null;
    }

    public string GetImgFile(int id)
    {
        // Same name for thumbnails and full loads, e.g. oldimg3.png in the temporary cache folder.
        return string.Format(Application.temporaryCachePath + "/oldimg{0}.png", id);
    }

    public void Awake()
    {
        Instance = this;
    }

    public void SetImage(Texture2D imgTexture)
    {
        ImageLoader.editedTexture = imgTexture;

        Fight.Instance.GoBack();
    }

    public void AccertPhoto()
    {
        
    }

    #region Gallery or Camera

    public void GetImageFromGallery()
    {
        Control.PlayClick();
        Resources.UnloadUnusedAssets();

        // Handlers are added per request and removed in OnImagePicked, so a later request does not
        // stack a second handler.
        AndroidCamera.Instance.OnImagePicked += OnImagePicked;
        AndroidCamera.Instance.OnImageSaved += OnImageSaved;
        AndroidCamera.Instance.GetImageFromGallery();
    }

    public void OnImagePicked(AndroidImagePickResult result)
    {
        Debug.Log( "OnImagePicked");
        AndroidCamera.Instance.OnImagePicked -= OnImagePicked;
        AndroidCamera.Instance.OnImageSaved -= OnImageSaved;

        // Frees unused assets and forces a collection before the picked full-size image is used.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        // On failure the Processing overlay is hidden and no image is set.
        if (result.IsSucceeded)
        {
            SetImage(result.Image);
        }
        else Processing.SetActive(false);
    }
    
    private static void OnImageSaved(GallerySaveResult obj)
    {
    }

    public void GetImageFromCamera()
    {
        Control.PlayClick();
        AndroidCamera.Instance.OnImagePicked += OnImagePicked;
        AndroidCamera.Instance.OnImageSaved += OnImageSaved;
        AndroidCamera.Instance.GetImageFromCamera();
    }

    private IEnumerator LoadingScreen(AsyncOperation async)
    {
        Processing.SetActive(true);
        // Polls once per frame, keeping Processing visible until the operation reports done.
        while (!async.isDone)     //проверяем завершение загрузки уровня
        {
            yield return 0;
        }
            
        Processing.SetActive(false);
    }

    #endregion

    public void NoMask()
    {
        // Requires a MainPlayController in the scene; hides the mask and eye and mouth renderers,
        // calls SetupPrev(1, 0, 0, 0, 0), turns off sound, plays the selected animation and sets
        // needRepeat.
        MainPlayController mpc = FindObjectOfType<MainPlayController>();

        mpc.FullMask.SetActive( false);
        mpc.HideMouth = false;

        mpc.eyeLRenderer.gameObject.SetActive(false);
        mpc.eyeRRenderer.gameObject.SetActive(false);
        mpc.mouthRenderer.gameObject.SetActive(false);

        mpc.SetupPrev(1, 0, 0, 0, 0);
        mpc.SoundEnabled = false;
        mpc.PlaySelectedAnim();
        mpc.needRepeat = true;

        foreach( Toggle t in ExtrasPanel.Instance.Level3Toggles)
        {
            t.isOn = false;
        }
    }
}
