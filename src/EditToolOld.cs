/*
 * Image editor screen: shows ImageLoader.editedTexture (or testTexture) fitted to the canvas and
 * lets the user set a rectangular mask with four corner handles, move or pinch it by touch, rotate
 * the picture by 90 degrees and crop to the mask. UpdateEditTool sets up the sprite, sizes,
 * _halfImageSize and the corner Points; DragPoint and the touch handlers change the mask, and
 * UpdateMask rebuilds it from the Points. CutImage maps the mask from UI units back to texture
 * pixels through the same scale coefficient used for display. EndEdit crops and hands the result
 * back to ImageLoader. The static textures and Instance are shared through the class, with
 * Instance set in Awake.
 */
using DG.Tweening;
using MyExtensions;
using OpenCVForUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Rect = UnityEngine.Rect;

public class EditToolOld : MonoBehaviour
{
    public static Texture2D firstTexture;
    public static Texture2D secondTexture;
    public static Texture2D selectedTexture;

    public static string shareName;
    public static bool IsShare = true;
    /// <summary>
    /// Dark semi-transparent tint laid on the image while the crop mask is shown.
    /// </summary>
    readonly Color _colorBG = new Color(0.23137255f, 0.23137255f, 0.23137255f, 0.5019608f);
    public static EditToolOld Instance;
    Texture2D _editTexture;
    Vector2 _halfImageSize;
    bool _isCropped;
    int _rotateDirection;
    public GameObject BackShareButton;
    public Text DebugText;

    public Image EditBImage;
    public Sprite[] EditBSprites;

    public RectTransform editElementsRect, canvasRect, maskRect, maskChildRect, borderRect;
    public Image editImage;
    public OpenCVForUnity.Rect faceRect;
    public bool isInit;
    public bool isTest;
    public GameObject loadingText;
    public GameObject cancelB;
    public GameObject loadingScreen;
    public GameObject MainScreen, PlanarImg;
    public RectTransform[] Points;
    public RectTransform[] Points2;
    public GameObject PointsGameObject;
    public Texture2D testTexture;

    void Awake()
    {
        Instance = this;
    }
    void Start()
    {
        UpdateEditTool();
    }

    public void UpdateEditTool()
    {
        // Outside share mode, large pictures are scaled to fit 800x600 with aspect kept (integer
        // math): 1600x900 becomes 800x450, and 700x700 takes the else branch and becomes 600x600.
        selectedTexture = isTest ? testTexture : ImageLoader.editedTexture;
        if (!IsShare)
        {
            if (selectedTexture.width > 800 || selectedTexture.height > 600)
            {
                if (selectedTexture.width > selectedTexture.height)
                {
                    TextureScaler.scale(selectedTexture, 800, (800 * selectedTexture.height / selectedTexture.width), FilterMode.Trilinear);
                }
                else
                {
                    TextureScaler.scale(selectedTexture, 600 * selectedTexture.width / selectedTexture.height, 600, FilterMode.Trilinear);
                }
            }
        }
        editImage.sprite = Sprite.Create(selectedTexture, new Rect(0, 0, selectedTexture.width, selectedTexture.height),
            Vector2.one / .5f);

        maskChildRect.GetComponent<Image>().sprite = editImage.sprite;

        _editTexture = editImage.sprite.texture;

        // The mask child's copy of the image gets the same coefficient, so it lines up with
        // editImage.
        var scaleCoef = CalculateScaleCoef(_editTexture);
        editImage.SetNativeSize();
        editImage.rectTransform.sizeDelta /= scaleCoef;

        maskChildRect.GetComponent<Image>().SetNativeSize();
        maskChildRect.sizeDelta /= scaleCoef;
        DetectImageRect();
        if (IsShare)
        {
            ActivateEditElements();
            editElementsRect.parent.gameObject.SetActive(false);
        }
     
        var imageRect = editImage.GetComponent<RectTransform>();
        // Points order is top-left, top-right, bottom-left, bottom-right; UpdateMask and DragPoint
        // depend on it.
        Points[0].localPosition = new Vector2(imageRect.rect.xMin, imageRect.rect.yMax);
        Points[1].localPosition = new Vector2(imageRect.rect.xMax, imageRect.rect.yMax);
        Points[2].localPosition = new Vector2(imageRect.rect.xMin, imageRect.rect.yMin);
        Points[3].localPosition = new Vector2(imageRect.rect.xMax, imageRect.rect.yMin);
        UpdateMask();
    }

    public void UpdatePoints(OpenCVForUnity.Rect rect1, int width, int height)
    {
    }

    public void DetectImageRect()
    {
        // Half the displayed size is the clamp bound for MoveImage and ScaleImage and the origin
        // offset in CutImage, so it has to be refreshed whenever the displayed size changes, as
        // RotateImage does.
        _halfImageSize = editImage.rectTransform.sizeDelta / 2;
    }

    public void ActivateEditElements()
    {
        // Before cropping, each call flips the mask on or off.
        if (!_isCropped)
            maskRect.gameObject.SetActive(!maskRect.gameObject.activeInHierarchy);

        var setActive = editElementsRect.gameObject.activeInHierarchy ? 0 : 1;
        if (setActive == 1)
        {
            editElementsRect.gameObject.SetActive(true);
            if (!_isCropped)
                editImage.color = _colorBG;
        }
        else
        {
            editImage.color = Color.white;
        }

        // Scaling Y to 0 or 1 over 0.3 s animates the panel; when hiding, it is deactivated only
        // on completion so the collapse stays visible, and the button sprite is set again then
        // because the active state changes at that point.
        editElementsRect.DOScaleY(setActive, .3f).OnComplete(() =>
        {
            if (setActive == 0)
                editElementsRect.gameObject.SetActive(false);
            EditBImage.sprite = editElementsRect.gameObject.activeInHierarchy ? EditBSprites[1] : EditBSprites[0];
        });
        EditBImage.sprite = editElementsRect.gameObject.activeInHierarchy ? EditBSprites[1] : EditBSprites[0];
    }

    public void MoveOrScale(RectTransform myRect)
    {
        // One finger moves, two fingers pinch; any other count does nothing.
        if (Input.touchCount == 1)
            MoveImage(myRect);
        else if (Input.touchCount == 2)
            ScaleImage(myRect);
    }

    public void CancelAllChanges()
    {
        // Rerunning Start reloads the picture from ImageLoader and resets the corner Points, after
        // which mask positions, child toggles and tint are reset.
        Start();
        _isCropped = false;
        editElementsRect.GetChild(0).gameObject.SetActive(false);
        editElementsRect.GetChild(3).gameObject.SetActive(true);
        maskRect.localPosition = Vector3.zero;
        maskChildRect.localPosition = Vector3.zero;
        maskRect.gameObject.SetActive(true);
        editImage.color = _colorBG;
    }

    public void ChangeRotateDirection(int dir)
    {
        _rotateDirection = dir;
    }

    public void RotateImage(Image rotImage)
    {
        if (!cancelB.activeInHierarchy)
        {
            cancelB.SetActive(true);
        }

        loadingText.SetActive(true);
        // The child lookups below go by index into GetComponentsInChildren results, so they depend
        // on the hierarchy order; the mask is reset to 400x400 at the centre.
        var rotated = RotateTexture(rotImage.sprite.texture, _rotateDirection);

        rotImage.sprite = Sprite.Create(rotated, new Rect(0, 0, rotated.width, rotated.height), Vector2.one / 2);

        var scaleCoef = CalculateScaleCoef(rotated);
        rotImage.rectTransform.sizeDelta = rotImage.sprite.textureRect.size / scaleCoef;

        rotImage.GetComponentsInChildren<Image>(true)[2].sprite = rotImage.sprite;
        var rectsizes = rotImage.GetComponentsInChildren<RectTransform>(true);

        rectsizes[2].sizeDelta = rotImage.rectTransform.sizeDelta;
        rectsizes[2].localPosition = Vector3.zero;

        rectsizes[1].sizeDelta = new Vector2(400, 400);
        rectsizes[1].localPosition = Vector3.zero;

        // Updating the half size and _editTexture makes later clamps and crops use the rotated
        // size and pixels.
        _halfImageSize = rotImage.rectTransform.sizeDelta / 2;
        _editTexture = rotated;
        _editTexture.Apply();

        loadingText.SetActive(false);

        UpdateMask();
    }

    float CalculateScaleCoef(Texture2D tex)
    {
        // The larger ratio fits both sides within the canvas less a margin (150 in share mode, 50
        // otherwise), e.g. 1000x500 on a 1080x1920 canvas outside share mode gives 0.97 and 0.27,
        // so 0.97.
        var xCoef = tex.width / (canvasRect.sizeDelta.x - (IsShare ? 150 : 50));
        var yCoef = tex.height / (canvasRect.sizeDelta.y - (IsShare ? 150 : 50));

        return xCoef >= yCoef ? xCoef : yCoef;
    }

    public void CutImage()
    {
        if (!cancelB.activeInHierarchy)
        {
            cancelB.SetActive(true);
        }

        // Mask position is relative to the image centre; adding half the image size and taking off
        // half the mask size gives its bottom-left corner, then scaleCoef turns it into pixels.
        // Example: shown 500x400, mask 300x200 at (20,-10), coefficient 2 gives posx 240, posy
        // 180, size 600x400.
        var scaleCoef = CalculateScaleCoef(_editTexture);
        var imgwidth = Mathf.FloorToInt(
            Mathf.FloorToInt(maskRect.sizeDelta.x) * scaleCoef);
        var imgheight = Mathf.FloorToInt(
            Mathf.FloorToInt(maskRect.sizeDelta.y) * scaleCoef);
        var posx = Mathf.FloorToInt((Mathf.CeilToInt(_halfImageSize.x) -
                                     Mathf.FloorToInt(maskRect.sizeDelta.x / 2) +
                                     Mathf.CeilToInt(maskRect.localPosition.x)) * scaleCoef);
        var posy = Mathf.FloorToInt((Mathf.CeilToInt(_halfImageSize.y) -
                                     Mathf.FloorToInt(maskRect.sizeDelta.y / 2) +
                                     Mathf.CeilToInt(maskRect.localPosition.y)) * scaleCoef);
        // Negative positions clamp to 0 and the size is capped at what remains of the texture,
        // keeping GetPixels in range.
        var finalImgWidth = Mathf.Clamp(imgwidth, 0,
            _editTexture.width - Mathf.Clamp(posx, 0, int.MaxValue));
        var finalImgHeight = Mathf.Clamp(imgheight, 0,
            _editTexture.height - Mathf.Clamp(posy, 0, int.MaxValue));
        var croppedPixels = _editTexture.GetPixels(Mathf.Clamp(posx, 0, int.MaxValue),
            Mathf.Clamp(posy, 0, int.MaxValue), finalImgWidth, finalImgHeight);
        var croppedTexture = new Texture2D(finalImgWidth, finalImgHeight);
        croppedTexture.SetPixels(0, 0, finalImgWidth, finalImgHeight, croppedPixels);
        croppedTexture.Apply();
        editImage.sprite = Sprite.Create(croppedTexture, new Rect(0, 0, croppedTexture.width, croppedTexture.height),
            Vector2.one / .5f);
        editElementsRect.GetComponentsInChildren<Image>(true)[3].gameObject.SetActive(false);
        editImage.color = Color.white;
        editImage.SetNativeSize();
        editImage.rectTransform.sizeDelta /= CalculateScaleCoef(editImage.sprite.texture);
        // With _isCropped set, ActivateEditElements no longer toggles the mask or applies the
        // tint.
        maskRect.gameObject.SetActive(false);
        _isCropped = true;
    }
    void ScaleImage(RectTransform scaleObjRect)
    {
        var firstFinger = Input.GetTouch(0);
        var secondFinger = Input.GetTouch(1);

        // Old finger positions come from deltaPosition; a positive difference means the fingers
        // came closer, so the mask shrinks, 1.5 times as fast.
        var firstFingerOldPos = firstFinger.position - firstFinger.deltaPosition;
        var secondFingerOldPos = secondFinger.position - secondFinger.deltaPosition;

        var prevMagnitude = (firstFingerOldPos - secondFingerOldPos).magnitude;
        var currentMagnitude = (firstFinger.position - secondFinger.position).magnitude;

        var deltaMagnitudediff = prevMagnitude - currentMagnitude;

        var restWidth = _halfImageSize.x - Mathf.Abs(scaleObjRect.localPosition.x);
        var restHeight = _halfImageSize.y - Mathf.Abs(scaleObjRect.localPosition.y);
        // maxSize is twice the smaller distance from the mask centre to an image edge, keeping the
        // square mask inside the image; 300 is the minimum.
        var maxSize = restWidth > restHeight ? restHeight * 2 : restWidth * 2;

        scaleObjRect.sizeDelta -= new Vector2(deltaMagnitudediff, deltaMagnitudediff) * 1.5f;
        scaleObjRect.sizeDelta = new Vector2(Mathf.Clamp(scaleObjRect.sizeDelta.x, 300, maxSize),
            Mathf.Clamp(scaleObjRect.sizeDelta.y, 300, maxSize));
    }

    void MoveImage(RectTransform moverRect)
    {
        // The touch point is turned into canvas units; clamping keeps the whole mover inside the
        // image.
        var targetPosition = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position) / canvasRect.localScale.x;
        Vector2 halfMoverSize = moverRect.sizeDelta / 2;
        var xLeft = -_halfImageSize.x + halfMoverSize.x;
        var xRight = _halfImageSize.x - halfMoverSize.x;
        var yBottom = -_halfImageSize.y + halfMoverSize.y;
        var yTop = _halfImageSize.y - halfMoverSize.y;
        var clampTargetPosition = new Vector2(Mathf.Clamp(targetPosition.x, xLeft, xRight),
            Mathf.Clamp(targetPosition.y, yBottom, yTop));
        moverRect.localPosition =
            Vector2.Lerp(moverRect.localPosition, clampTargetPosition, .2f);
        // Easing 20 percent per call smooths the motion; the child moves the opposite way so the
        // image inside the mask stays aligned with the picture beneath.
        moverRect.GetChild(0).localPosition = Vector2.Lerp(moverRect.GetChild(0).localPosition, -clampTargetPosition, .2f);
    }

    Texture2D RotateTexture(Texture2D image, int direction)
    {
        // Width and height swap for a 90 degree turn.
        var textureAfterWork = new Texture2D(image.height, image.width, image.format, false);

        var pixels = image.GetPixels32(0);
        pixels = RotateTextureGrid(pixels, image.width, image.height, direction);

        textureAfterWork.SetPixels32(pixels);
        textureAfterWork.Apply();

        return textureAfterWork;
    }

    Color32[] RotateTextureGrid(Color32[] pixels, int texWidth, int texHeight, int direction)
    {
        var outPixels = new Color32[texWidth * texHeight];

        // Unity rows run bottom-up. With direction 1, source bottom-left moves to top-left: in a
        // 3x2 image, pixel (0,0) goes to index 0 + 2*2 = 4, i.e. (0,2) in the 2x3 output. Any
        // other value sends it to index 1, the bottom-right.
        if (direction == 1)
        {
            for (var y = 0; y < texHeight; y++)
            {
                for (var x = 0; x < texWidth; x++)
                {
                    outPixels[y + (texWidth - 1 - x) * texHeight] = pixels[x + y * texWidth];
                }
            }
        }
        else
        {
            for (var y = 0; y < texHeight; y++)
            {
                for (var x = 0; x < texWidth; x++)
                {
                    outPixels[texHeight - 1 - y + x * texHeight] = pixels[x + y * texWidth];
                }
            }
        }

        return outPixels;
    }

    public Texture2D MergeTwoPhoto(Texture2D firstObj, Texture2D secondObj)
    {
        // Whichever picture is narrower is rescaled so both heights match, e.g. 400x800 and
        // 600x400 give ratio 2, the first becomes 200x400, and the result is 800x400 with the
        // first at x 0 and the second at x 200.
        var ratio = (float)firstObj.height / secondObj.height;
        if (firstObj.width < secondObj.width)
            firstObj = ResizeTexture.ResizeSourceTexture(firstObj, ImageFilterMode.Average,
                Mathf.Floor(firstObj.width / ratio),
                Mathf.Floor(firstObj.height / ratio));
        else
            secondObj = ResizeTexture.ResizeSourceTexture(secondObj, ImageFilterMode.Average,
                Mathf.Floor(secondObj.width * ratio),
                Mathf.Floor(secondObj.height * ratio));
        var texWidth = firstObj.width >= secondObj.width ? firstObj.width : secondObj.width;
        var texHeight = firstObj.height >= secondObj.height ? firstObj.height : secondObj.height;
        var texOffSet = firstObj.width >= secondObj.width ? secondObj.width : firstObj.width;

        var mergeTex = new Texture2D(texWidth + texOffSet, texHeight);
        mergeTex.SetPixels(0, 0, firstObj.width, firstObj.height, firstObj.GetPixels());
        mergeTex.SetPixels(firstObj.width, 0, secondObj.width, secondObj.height, secondObj.GetPixels());
        mergeTex.Apply();

        return mergeTex;
    }

    public void EndEdit()
    {
        // Cropping first leaves the cropped texture in editImage, which is then handed to
        // ImageLoader before the screens swap.
        Control.PlayClick();
        CutImage();
        ImageLoader.editedTexture = editImage.sprite.texture;
        MainScreen.SetActive(true);
        this.gameObject.SetActive(false);
        PlanarImg.SetActive(true);
        ImageLoader.Instance.updateTexture();
        
    }
   
    void ShareSave(Texture2D otex)
    {
        // The name uses day of year, hour, minute and second, so two saves within one second share
        // a path; JPEG quality is 85.
        var date = DateTime.Now;
        var path = VideoEncoder.GetExternalStorage() + "/crazyface_" + date.DayOfYear + "_" + date.Hour + "_" +
                   date.Minute + "_" + date.Second + ".jpg";
        File.WriteAllBytes(path, otex.EncodeToJPG(85));
        VideoEncoder.UpdateGallery(path);
        ProgressMonitor.inshare = false;
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Shows the loading screen and checks once per frame until the operation is done.
    /// </summary>
    IEnumerator LoadingScreen(AsyncOperation async)
    {
        loadingScreen.SetActive(true);
        while (!async.isDone)
        {
            yield return 0;
        }
        loadingScreen.SetActive(false);
    }

    protected void Update()
    {
        // The border copies the mask each frame, and the corner handles show only while it is
        // visible.
        borderRect.gameObject.SetActive(maskRect.gameObject.activeInHierarchy);
        PointsGameObject.SetActive(borderRect.gameObject.activeInHierarchy);
        if (borderRect.gameObject.activeInHierarchy)
        {
            borderRect.position = maskRect.position;
            borderRect.sizeDelta = maskRect.sizeDelta;
        }
    }

    public void DragPoint(RectTransform moverRect)
    {
        // The handle is clamped to the image rectangle. Handles named "1" to "4" match Points[0]
        // to Points[3], and the two corners next to the dragged one are aligned with it so the
        // four stay an axis-aligned rectangle, e.g. dragging "1" sets Points[1]'s y and
        // Points[2]'s x.
        var targetPosition = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position) / canvasRect.localScale.x;
        var imageRect = editImage.GetComponent<RectTransform>().rect;

        var clampedPosition = new Vector2(Mathf.Clamp(targetPosition.x, imageRect.xMin, imageRect.xMax),
            Mathf.Clamp(targetPosition.y, imageRect.yMin, imageRect.yMax));
        moverRect.localPosition = clampedPosition;

        switch (moverRect.gameObject.name)
        {
            case "1":
                Points[1].position = new Vector3(Points[1].position.x, Points[0].position.y);
                Points[2].position = new Vector3(Points[0].position.x, Points[2].position.y);
                break;
            case "2":
                Points[0].position = new Vector3(Points[0].position.x, Points[1].position.y);
                Points[3].position = new Vector3(Points[1].position.x, Points[3].position.y);
                break;
            case "3":
                Points[0].position = new Vector3(Points[2].position.x, Points[0].position.y);
                Points[3].position = new Vector3(Points[3].position.x, Points[2].position.y);
                break;
            case "4":
                Points[1].position = new Vector3(Points[3].position.x, Points[1].position.y);
                Points[2].position = new Vector3(Points[2].position.x, Points[3].position.y);
                break;
        }

        UpdateMask();
    }

    void UpdateMask()
    {
        // Width is taken from the top edge and height from the left edge.
        var LT = (Vector2)Points[0].localPosition;
        var RT = (Vector2)Points[1].localPosition;
        var LB = (Vector2)Points[2].localPosition;
        var RB = (Vector2)Points[3].localPosition;
        var w = RT.x - LT.x;
        var h = LT.y - LB.y;
        maskRect.SetSize(new Vector2(w, h));
        maskRect.SetLeftTopPosition(LT);
        maskRect.SetRightTopPosition(RT);
        maskRect.SetLeftBottomPosition(LB);
        maskRect.SetRightBottomPosition(RB);
        // Pinning the mask's child to the parent's position keeps the image inside the mask
        // aligned with the picture.
        maskRect.transform.GetChild(0).position = maskRect.transform.parent.position;
    }
}
