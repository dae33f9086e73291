/*
 * Downloads a JSON image list once and starts a thumbnail download for every entry, showing
 * thumbnails in ImagesContent's children as they arrive. Next, Prev and SelectImage move the
 * selected index, and SetImage starts the full picture download. Update polls that download
 * through trytoset: it hands the sprite's texture to PhotoLoader, or hides the processing overlay
 * if the download finished without a sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using MiniJSON;

public class StarDay : MonoBehaviour {

	/// <summary>
	/// Holds one entry's two URLs and the pipes downloading them. p_pic stays null until SetImage
	/// runs for that entry.
	/// </summary>
	class Img { 
		public Downloader.Pipe p_pic;
		public Downloader.Pipe p_thumb;
		public string pic;
		public string thumb;
	}

    public static Sprite img;
    List<Img> images;
    Downloader.Pipe p_json;
    int selected;
    /// <summary>
    /// -1 means no full picture is awaited; otherwise it is the index whose p_pic Update polls.
    /// </summary>
    int trytoset;
    public Transform ImagesContent;

    // Use this for initialization
    void Start () 
    {
        p_json = Downloader.instance.Download("http://images.example/getStarDayImage.php", "starday.txt", true);
        img = null;
        images = new List<Img>();
        trytoset = -1;
    }

    public void SetImage()
    {
        Control.PlayClick();
        if (images.Count <= 0) return;
        PhotoLoader.Instance.Processing.SetActive(true);
        Img im = images[selected];
        // The local name comes from the URL's hash, so repeated requests for one entry use the
        // same name.
        im.p_pic = Downloader.instance.Download(im.pic, "pic"+im.pic.GetHashCode()+".jpg", false);
        trytoset = selected;
    }

    public void NextImage()
    {
        if (images.Count <= 0) return;
        selected = (selected + 1) % images.Count;
    }
    public void PrevImage()
    {
        if (images.Count <= 0) return;
        // Adding Count before the modulo keeps the index non-negative. From 0 with 4 images,
        // (0-1+4)%4 gives 3.
        selected = (selected - 1 + images.Count) % images.Count;
    }

    // Update is called once per frame
    void Update () 
    {
	    //download json
        if (p_json != null && p_json.ready)
        {
            // An error, missing text, text under 5 characters or text that is no JSON object is
            // ignored; the pipe is dropped either way, so the list is built only once.
            if (p_json.error != null || p_json.outputText == null || p_json.outputText.Length < 5) { }
            else
            {
                print(p_json.outputText);
                var dict = Json.Deserialize(p_json.outputText) as Dictionary<string, object>;
                // Only a dictionary whose "status" equals "OK" is read. Below 600 MB of memory the
                // medium picture URL is taken instead of the normal one.
                if (dict != null && dict["status"].Equals("OK"))
                {
                List<object> data = dict["data"] as List<object>;

                for (int i = 0; i < data.Count; i++)
                {

                    Dictionary<string, object> d = data[i] as Dictionary<string, object>;
                    Img im = new Img();
                    im.thumb = d["little_image_url"].ToString();
                    if (SystemInfo.systemMemorySize < 600)
                        im.pic = d["medium_image_url"].ToString();
                    else
                        im.pic = d["normal_image_url"].ToString();
                    //download thumb
                    im.p_thumb = Downloader.instance.Download(im.thumb, "thumb" + im.thumb.GetHashCode() + ".jpg", false);
                    images.Add(im);
                }

                }
            }
            p_json = null;
        }

        // A sprite means success: it is kept in the static img and its texture passed on, and
        // resetting trytoset stops the polling.
        if (trytoset >= 0 && images[trytoset].p_pic.outputSprite != null)
        {
            img = images[trytoset].p_pic.outputSprite;
            trytoset = -1;
            PhotoLoader.Instance.SetImage(img.texture);
        }
        // A finished download without a sprite has failed: polling stops and the overlay goes.
        else if (trytoset >= 0 && images[trytoset].p_pic.ready)
        {
            trytoset = -1;
            PhotoLoader.Instance.Processing.SetActive(false);
        }

        //thumb
        for (int i = 0; i < ImagesContent.childCount; i++)
        {
            // Children beyond the image count are hidden. A sprite is assigned only when it
            // differs from the one already shown.
            Image im = ImagesContent.GetChild(i).GetComponent<Image>();
            im.gameObject.SetActive(i<images.Count);
            if (images.Count > i && images[i].p_thumb.outputSprite != null && im.sprite != images[i].p_thumb.outputSprite)
                im.sprite = images[i].p_thumb.outputSprite;
        }

    }

    /// <summary>
    /// SetImage reads images[selected] directly, so index must lie within the list.
    /// </summary>
    public void SelectImage(int index)
    {
        Control.PlayClick();
        selected = index;
        SetImage();
    }
}
