/*
 * Takes the picture held in ImageLoader.editedTexture, shows it fitted to the canvas, finds faces
 * with a Haar cascade on an equalized grayscale copy, and crops a padded area around the first
 * face. Start drives the whole flow and fills _imgTexture and _rects, which CutB and CutFaceArea
 * then read, so those two only work after Start's detection has run. On success the crop, resized
 * to 600 pixels wide, replaces ImageLoader.editedTexture; with no face a popup is shown instead.
 */
using OpenCVForUnity;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rect = OpenCVForUnity.Rect;

public class DetectFaceCasscade : MonoBehaviour
{
    public RectTransform canvasRect;
    public Image img;
    Vector2 _centerOfRect;
    Rect[] _rects;
    Texture2D _imgTexture;
    Texture2D _croppedTexture;
    private Vector2 leye, reye, mouth;
    private float finalScale2;
    static Texture2D selectedTexture;

    void Start()
    {
        _imgTexture = ImageLoader.editedTexture;
        img.sprite = Sprite.Create(_imgTexture, new UnityEngine.Rect(0, 0, _imgTexture.width, _imgTexture.height),
            Vector2.one / 2);

        // Dividing by the larger ratio fits both sides in the canvas, e.g. a 1200x800 texture on a
        // 600x600 canvas gives 2 and 1.33, so it is shown at 600x400.
        var xCoef = _imgTexture.width / canvasRect.sizeDelta.x;
        var yCoef = _imgTexture.height / canvasRect.sizeDelta.y;

        var finalCoef = xCoef >= yCoef ? xCoef : yCoef;
        img.SetNativeSize();
        img.rectTransform.sizeDelta /= finalCoef;

        var imgMat = new Mat(_imgTexture.height, _imgTexture.width, CvType.CV_8UC4);

        Utils.texture2DToMat(_imgTexture, imgMat);

        var cascade = new CascadeClassifier(
            Utils.getFilePath("haarcascade_frontalface_alt.xml"));

        var gray = new Mat();
        Imgproc.cvtColor(imgMat, gray, Imgproc.COLOR_RGBA2GRAY);
        Imgproc.equalizeHist(gray, gray);
        var faceRects = new MatOfRect();
        if (cascade != null)
            cascade.detectMultiScale(gray, faceRects, 1.01f, 2, 6,
                new Size(gray.cols() * .15, gray.cols() * .15), new Size());
        _rects = faceRects.toArray();
        // With no face the method returns before CutB, so _croppedTexture stays null and
        // ImageLoader.editedTexture is left unchanged.
        if (_rects.Length < 1)
        {
            ImageLoader.Instance.noFaceDetectionPopup.SetActive(true);
            return;
        }

        CutB();

        // The object is hidden and the crop handed back to ImageLoader, which is then told to
        // refresh.
        gameObject.SetActive(false);
        ImageLoader.editedTexture = _croppedTexture;
        ImageLoader.Instance.updateTexture();
    }

    public void CutB()
    {
        // Only the first detected rectangle is used.
        _croppedTexture = CutFaceArea(_imgTexture, _rects[0]);

        img.sprite = Sprite.Create(_croppedTexture,
            new UnityEngine.Rect(0, 0, _croppedTexture.width, _croppedTexture.height), Vector2.one / 2);

        var xCoef = _croppedTexture.width / canvasRect.sizeDelta.x;
        var yCoef = _croppedTexture.height / canvasRect.sizeDelta.y;

        finalScale2 = xCoef >= yCoef ? xCoef : yCoef;
        img.SetNativeSize();
        img.rectTransform.sizeDelta /= finalScale2;
    }

    public void OnBackButton()
    {
        SceneManager.LoadScene("title");
    }

    Texture2D CutFaceArea(Texture2D texture2D, Rect rectOpenCV)
    {
        // A transparent border of borderThickDiv2 on every side lets the enlarged crop reach past
        // the image edges without GetPixels leaving the texture. For a 600 wide image: borderThick
        // 200, borderThickDiv2 100, faceWidthAdd 90, faceHeightAdd 180.
        var borderThick = texture2D.width / 3;
        var borderThickDiv2 = borderThick / 2;
        var faceWidthAdd = (int)(texture2D.width * .15f);
        var faceHeightAdd = faceWidthAdd * 2;
        
        // OpenCV measures y from the top and Unity from the bottom, so height minus top minus face
        // height gives the face's bottom edge; the added width and height are split evenly on both
        // sides.
        var x = (int)(rectOpenCV.br().x - rectOpenCV.width) - (faceWidthAdd / 2);
        var y = (int)(_imgTexture.height - rectOpenCV.tl().y - rectOpenCV.height) - (faceHeightAdd / 2);
        var width = rectOpenCV.width + faceWidthAdd;
        var height = rectOpenCV.height + faceHeightAdd; 

        // A full-width horizontal strip for the top and bottom borders, and below a full-height
        // vertical strip for the left and right ones.
        var clearBlock = new Color[(texture2D.width + borderThick) * borderThickDiv2];
        for (var k = 0; k < clearBlock.Length; k++)
        {
            clearBlock[k] = Color.clear;
        }

        var clearBlock2 = new Color[borderThickDiv2 * (texture2D.height + borderThick)];
        for (var k = 0; k < clearBlock2.Length; k++)
        {
            clearBlock2[k] = Color.clear;
        }

        var newTexture = new Texture2D(texture2D.width + borderThick, texture2D.height + borderThick);
        newTexture.SetPixels(borderThickDiv2, borderThickDiv2, texture2D.width, texture2D.height,
            texture2D.GetPixels());
        newTexture.SetPixels(0, 0, texture2D.width + borderThick, borderThickDiv2, clearBlock);
        newTexture.SetPixels(0, borderThickDiv2 + texture2D.height, texture2D.width + borderThick,
            borderThickDiv2, clearBlock);
        newTexture.SetPixels(0, 0, borderThickDiv2, texture2D.height + borderThick, clearBlock2);
        newTexture.SetPixels(texture2D.width + borderThickDiv2, 0, borderThickDiv2,
            texture2D.height + borderThick, clearBlock2);
        newTexture.Apply();

        // Crop coordinates are shifted by borderThickDiv2 into the padded texture's space.
        var res = newTexture.GetPixels(x + borderThickDiv2, y + borderThickDiv2, width, height);
        Destroy(newTexture);
        var result = new Texture2D(width, height);
        result.SetPixels(0, 0, width, height, res);
        result.Apply();

        // Scales the crop to 600 pixels wide, keeping its aspect, e.g. 300x420 gives ratio 0.5 and
        // 600x840; the pre-resize texture is then destroyed.
        var ratio = (float)result.width/600;
        var crop = result;
        result = ResizeTexture.ResizeSourceTexture(result, ImageFilterMode.Average,
            result.width/ratio,
            result.height / ratio);
        Destroy(crop);
        result.Apply();

        return result;
    }
}
