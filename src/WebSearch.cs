/*
 * Searches for images by keyword, shows the results a page at a time in a grid of Image slots, and
 * loads the full image for a chosen slot. The search reply's image URLs are stored with a
 * thumbnail-service prefix. Load7Images fills the slots from those links, using _linkCount as the
 * next link to load and _pageEndCount to step back a page. Each slot is named "img" plus the
 * 1-based index of its link, which is how LoadHighQualityImage finds the link again. When
 * cacheImages is set, downloaded thumbnails are kept in SavedSprites and reused when pages are
 * shown again.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class WebSearch : MonoBehaviour
{
    /// <summary>
    /// Static, so the setting applies to every WebSearch at once.
    /// </summary>
    public static bool cacheImages = false;

    JsonObj _jsonObj;

    /// <summary>
    /// The index of the next link to load, which is also the number of links consumed so far.
    /// </summary>
    int _linkCount;

    string _url;

    /// <summary>
    /// LoadHighQualityImage removes this many characters to recover the original image URL, so
    /// every stored link must start with this prefix.
    /// </summary>
    private string _urlThumb = "http://images.example/thumb.php?img=";

    string _keyword;

    public RectTransform canvasRect;
    public RectTransform successfulText;

    public GridLayoutGroup grid;

    private List<string> LinksOfTheImages = new List<string>();

    public Image ImagePreview;

    public InputField inputText;

    Coroutine _highQualityImageRoutine;

    public GameObject nextB;

    public GameObject previousB;

    public GameObject selectedImage;

    public GameObject addMenu2;

    public List<Image> WebImages;

    public GameObject AccertButton;
    public GameObject WaitTextGameObject;

    private List<Sprite> SavedSprites = new List<Sprite>();

    void Start ()
    {
        inputText.shouldHideMobileInput = true;
    }

    void Update()
    {
        // Set every frame so the mobile input field stays hidden while this component runs.
        TouchScreenKeyboard.hideInput = true;
    }

    public void SaveWordSearch()
    {
        ClearWebSearchData();
        // Reserved characters are escaped and spaces become "+" for the query string.
        _keyword = System.Net.WebUtility.UrlEncode(inputText.text);

        StartCoroutine(GetImagesFromWeb());

    }

    private void ClearWebSearchData()
    {
        LinksOfTheImages.Clear();
        SavedSprites.Clear();

        // Stops any search or page load still running, so it cannot write into the cleared slots.
        StopAllCoroutines();
        nextB.SetActive(false);
        previousB.SetActive(false);
        for (int i = 0; i < WebImages.Count; i++)
        {
            WebImages[i].enabled = false;
        }
        _linkCount = 0;
    }

    /// <summary>
    /// The link count at the end of the shown page, counted as if that page were full. With 18
    /// links and 7 slots, the third page ends at link 18 but stores 18 - 4 + 7 = 21.
    /// </summary>
    int _pageEndCount;

   IEnumerator GetImagesFromWeb()
    {
        WaitTextGameObject.SetActive(true);

        _url = "http://images.example/searchImages2.php?key=" + _keyword;
        WWW www = new WWW(_url);
        yield return www;

        // A failed request, or a body that is no result list, ends the wait with nothing shown.
        _jsonObj = null;
        if (www.error == null)
        {
            try { _jsonObj = JsonUtility.FromJson<JsonObj>(www.text); }
            catch (System.ArgumentException) { }
        }
        www.Dispose();
        if (_jsonObj == null || _jsonObj.searchResultList == null)
        {
            WaitTextGameObject.SetActive(false);
            yield break;
        }

        for (int i = 0; i < _jsonObj.searchResultList.Count; i++)
        {
            LinksOfTheImages.Add(_urlThumb + _jsonObj.searchResultList[i].imgurl);
        }

        // Any results fill the first page; with none, Load7Images only ends the wait.
        StartCoroutine(Load7Images(true));
    }

    public void LoadImagesB(bool isLoadNext)
    {
        for (int i = 0; i < WebImages.Count; i++)
        {
            WebImages[i].enabled = false;
        }

        if (!isLoadNext)
        {
            // Steps back two pages from the stored end and then loads one page forward. An end of
            // 21 with 7 slots gives 7, so links 8 to 14 are shown.
            _linkCount = _pageEndCount - WebImages.Count * 2;
            if (cacheImages)
            {
                for (int i = _linkCount; i < WebImages.Count; i++)
                {
                    WebImages[i].name = "img" + (i+1).ToString();
                }
            }
        }
        nextB.SetActive(false);
        previousB.SetActive(false);
        StartCoroutine(Load7Images(isLoadNext));
    }

    /// <summary>
    /// Fills each grid slot from the next link in order, advancing _linkCount; at the end of the
    /// list it stops and shows only the previous button, which the first page does without.
    /// </summary>
    IEnumerator Load7Images(bool isLoadNext)
    {
        for (int i = 0; i < WebImages.Count; i++)
        {
            if (_linkCount == LinksOfTheImages.Count)
            {
                previousB.SetActive(_linkCount > WebImages.Count);
                nextB.SetActive(false);
                _pageEndCount = _linkCount - i + WebImages.Count;
                WaitTextGameObject.SetActive(false);
                yield break;
            }

            // A cached sprite is reused only for a link whose index SavedSprites already reaches.
            if (cacheImages && SavedSprites.Count > _linkCount)
            {
                WebImages[i].sprite = SavedSprites[_linkCount];
                _linkCount += 1;
                WebImages[i].name = "img" + _linkCount.ToString();
                WebImages[i].gameObject.SetActive(true);
            }
            else
            { 
                WWW imageRequest = new WWW(LinksOfTheImages[_linkCount]);
                _linkCount += 1;

                // GetComponentsInChildren lists the slot's own Image first, so index 1 is the
                // first Image beneath it, used here as a progress bar; inactive children are
                // included.
                Image progressBar = WebImages[i].GetComponentsInChildren<Image>(true)[1];
                progressBar.enabled = true;
				while (!imageRequest.isDone) {
					progressBar.fillAmount = imageRequest.progress;
					// Yields one frame between progress updates.
					yield return 0;
				}
                WaitTextGameObject.SetActive(false);
                progressBar.enabled = false;
                progressBar.fillAmount = 0;
                Texture2D tex = imageRequest.texture;
                imageRequest.Dispose();

                WebImages[i].sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f);
                   
                WebImages[i].gameObject.SetActive(true);
                WebImages[i].name = "img" + _linkCount.ToString();
                // New sprites are appended, so while pages load in order, positions in
                // SavedSprites follow link order.
                if (cacheImages && SavedSprites.Count <= _linkCount)
                {
                    SavedSprites.Add(WebImages[i].sprite);
                }
            }

            WebImages[i].enabled = true;
        }

        WaitTextGameObject.SetActive(false);
        // The next button appears only when links remain.
        nextB.SetActive(_linkCount < LinksOfTheImages.Count);

        // The previous button appears only past the first page, and only a full page records its
        // end here.
        if (_linkCount > WebImages.Count)
        {
            _pageEndCount = _linkCount;
            previousB.SetActive(true);
        }
    }

    public void SelectImage(int imgNumber)
    {
        _highQualityImageRoutine = StartCoroutine(LoadHighQualityImage(imgNumber));
    }

    IEnumerator LoadHighQualityImage(int imgNumber)
    {
        // A slot named "img12" gives 12, which selects LinksOfTheImages[11] with the thumbnail
        // prefix removed.
        int choseLink = int.Parse(WebImages[imgNumber].name.Remove(0, 3));

        WWW imageRequest = new WWW(LinksOfTheImages[choseLink - 1].Remove(0, _urlThumb.Length));

        PhotoLoader.Instance.Processing.SetActive(true);
        selectedImage.SetActive(true);
        AccertButton.SetActive(true);

		while (!imageRequest.isDone) {
			yield return 0;
		}
        PhotoLoader.Instance.Processing.SetActive(false);
        Texture2D tex = imageRequest.texture;
        imageRequest.Dispose();

        ImagePreview.sprite = Sprite.Create(tex, new Rect(0, 0,tex.width, tex.height), Vector2.one * 0.5f);
                
        AccertButton.SetActive(true);
    }

    public void AcceptImage(Image tex)
    {
        PhotoLoader.Instance.SetImage(tex.sprite.texture);
    }

    public void CancelImage()
    {
        if (selectedImage.activeInHierarchy)
        {
            // Stops the full-size download so that it cannot finish later and fill the hidden
            // preview.
            StopCoroutine(_highQualityImageRoutine);
            PhotoLoader.Instance.Processing.SetActive(false);
            // Clears the preview Image, which is the second Image found under selectedImage.
            selectedImage.GetComponentsInChildren<Image>()[1].sprite = null;
            selectedImage.GetComponentsInChildren<Button>(true)[0].gameObject.SetActive(false);
            selectedImage.SetActive(false);
            AccertButton.SetActive(false);
        }
    }
}
