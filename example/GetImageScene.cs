// Builder of the "getimage" scene (photo crop, face detection, the ImageLoader with its markers,
// Control on the main camera) and of the WebCamShooter prefab.
using UnityEngine;
using UnityEngine.UI;

public static class GetImageScene
{
    public static void Build()
    {
        // Screen-space canvas seen by the orthographic camera: 12 world units over 1920 px.
        const float orthoSize = 6f, canvasScale = 2 * orthoSize / 1920f;

        var camGo = Host.Make("Main Camera", null, "MainCamera", typeof(Camera), typeof(AudioSource));
        var cam = camGo.GetComponent<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = orthoSize;
        camGo.transform.position = new Vector3(0, 0, -10);
        camGo.AddComponent<Control>().iGUICam = cam;

        var googleCam = Host.Make("GoogleCamera", null, null, typeof(Camera));
        googleCam.GetComponent<Camera>().orthographic = true;
        googleCam.GetComponent<Camera>().orthographicSize = 1;
        googleCam.transform.position = new Vector3(0, 0, -5);
        googleCam.SetActive(false);

        Host.Add<Downloader>("Downloader");

        var mainCanvas = Host.Make("MainCanvas");
        var processing = Host.Inactive("Processing", mainCanvas.transform);
        var noFace = Host.Inactive("NoFaceDetectionPopup", mainCanvas.transform);

        // The photo quad: as wide as the screen (6.75 world units), so that ConvertUVToWorld and
        // ConvertWorldToUV are inverses; its collider is what Control touches to drag markers.
        var photo = Host.Make("Photo", null, null, typeof(MeshRenderer), typeof(BoxCollider));
        photo.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
        photo.transform.position = new Vector3(0, 2, 0);
        photo.transform.localScale = new Vector3(6.75f, 6.75f, 1);
        var l = photo.AddComponent<ImageLoader>();
        l.marker_left_eye = Host.Make("LeftEye");
        l.marker_right_eye = Host.Make("RightEye");
        l.marker_left_ear = Host.Make("LeftEar");
        l.marker_right_ear = Host.Make("RightEar");
        l.marker_mouth = Host.Make("Mouth");
        l.btn_ok = Host.Make("OK", mainCanvas.transform, null, typeof(Button));
        l.btn_plus = Host.Make("Plus", mainCanvas.transform, null, typeof(Button));
        l.image1 = Host.Add<Image>("Recent1", mainCanvas.transform);
        l.image2 = Host.Add<Image>("Recent2", mainCanvas.transform);
        l.processing = processing;
        l.google_camera = googleCam;
        l.noFaceDetectionPopup = noFace;

        var editCanvas = UI("EditCanvas", null);
        editCanvas.sizeDelta = new Vector2(1080, 1920);
        editCanvas.localScale = new Vector3(canvasScale, canvasScale, 1);

        var face = editCanvas.gameObject.AddComponent<DetectFaceCasscade>();
        face.canvasRect = editCanvas;
        face.img = UI("FaceImage", editCanvas, typeof(Image)).GetComponent<Image>();

        // EditToolOld's hierarchy as RotateImage/CutImage/UpdateMask index it: EditImage > Mask >
        // MaskImage, then Border and the corner handles "1".."4"; EditElements' children 0..3.
        var edit = UI("EditTool", editCanvas).gameObject.AddComponent<EditToolOld>();
        edit.canvasRect = editCanvas;
        edit.editImage = UI("EditImage", edit.transform, typeof(Image)).GetComponent<Image>();
        var img = edit.editImage.transform;
        edit.maskRect = UI("Mask", img, typeof(Image));
        edit.maskRect.sizeDelta = new Vector2(400, 400);
        edit.maskChildRect = UI("MaskImage", edit.maskRect, typeof(Image));
        edit.borderRect = UI("Border", img, typeof(Image));
        edit.PointsGameObject = UI("Points", img).gameObject;
        edit.Points = new RectTransform[4];
        for (int i = 0; i < 4; i++)
            edit.Points[i] = UI((i + 1).ToString(), edit.PointsGameObject.transform, typeof(Image));
        edit.editElementsRect = UI("EditElements", UI("EditPanel", edit.transform));
        edit.cancelB = UI("Cancel", edit.editElementsRect, typeof(Image)).gameObject;
        UI("RotateLeft", edit.editElementsRect, typeof(Image));
        UI("RotateRight", edit.editElementsRect, typeof(Image));
        UI("Cut", edit.editElementsRect, typeof(Image));
        edit.EditBImage = UI("EditButton", edit.transform, typeof(Image)).GetComponent<Image>();
        edit.EditBSprites = new Sprite[2];
        edit.loadingText = Host.Inactive("LoadingText", edit.transform);
        edit.loadingScreen = Host.Inactive("LoadingScreen", edit.transform);
        edit.MainScreen = mainCanvas;
        edit.PlanarImg = photo;
    }

    static RectTransform UI(string name, Transform parent, params System.Type[] components)
    {
        var go = Host.Make(name, parent, null, typeof(RectTransform));
        foreach (var t in components) go.AddComponent(t);
        return (RectTransform)go.transform;
    }

    // The prefab that ImageLoader.GetImageFromCamera instantiates: kept inactive so that
    // WebCamShooter.OnEnable runs on the copy only; its plane shows the camera picture.
    public static GameObject WebCamShooterPrefab()
    {
        var root = Host.Inactive("WebCamShooter");
        var plane = Host.Make("Plane", root.transform, null, typeof(MeshRenderer));
        plane.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
        root.AddComponent<WebCamShooter>().plane = plane;
        return root;
    }
}
