// Runs the game as Unity would: from the first scene through "start" and "title" into "Final";
// with a photo path, picks it from the gallery, lets "getimage" place the markers and accepts it.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        // The photo path is optional. A path with no file behind it exits with 2, other failures
        // exit with 1, and success exits with 0.
        string photo = args.FirstOrDefault();
        if (photo != null && !File.Exists(photo))
        {
            Console.Error.WriteLine("[host] no photo at " + photo);
            return 2;
        }
        Host.Setup();
        Console.WriteLine("[host] storage root: " + Device.StorageRoot);
        Host.LoadFirstScene();
        // Allows up to 10 seconds of ticks for title to load. The next call then runs one full
        // second, because its condition is never true.
        if (!Host.RunUntil(() => Host.ActiveScene == "title", 10)) return Fail("\"title\" did not load");
        Host.RunUntil(() => false, 1);

        Console.WriteLine("[host] pressing the title's button (MenuTitle.LoadMainMenu)");
        // Calls the title's button handler directly instead of simulating a tap.
        UnityEngine.Object.FindObjectOfType<MenuTitle>().LoadMainMenu();
        if (!Host.RunUntil(() => Host.ActiveScene == "Final", 10)) return Fail("\"Final\" did not load");
        Host.RunUntil(() => false, 1);
        if (photo == null) return Done();

        Directory.CreateDirectory(Device.GalleryFolder);
        // Overwrites any gallery file that has the same name.
        File.Copy(photo, Path.Combine(Device.GalleryFolder, Path.GetFileName(photo)), true);
        Console.WriteLine("[host] picking " + photo + " from the gallery (PhotoLoader.GetImageFromGallery)");
        PhotoLoader.Instance.GetImageFromGallery();
        if (!Host.RunUntil(() => Host.ActiveScene == "getimage", 10)) return Fail("\"getimage\" did not load");

        // Markers count as placed once ImageLoader exists, the left-eye marker is active in the
        // hierarchy, and the processing indicator is off.
        bool placed() => ImageLoader.Instance != null && ImageLoader.Instance.marker_left_eye.activeInHierarchy
            && !ImageLoader.Instance.processing.activeSelf;
        // Either outcome ends the wait, and the next check tells the two apart.
        if (!Host.RunUntil(() => placed() || ImageLoader.Instance.noFaceDetectionPopup.activeSelf, 60))
            return Fail("the markers were not placed");
        if (!placed()) return Fail("no face detected (noFaceDetectionPopup shown)");
        Host.RunUntil(() => false, 0.5f);
        var loader = ImageLoader.Instance;
        Console.WriteLine("[host] photo " + loader.width + "x" + loader.height + ", markers (world):");
        foreach (var m in new[] { loader.marker_left_eye, loader.marker_right_eye, loader.marker_left_ear,
                     loader.marker_right_ear, loader.marker_mouth })
            Console.WriteLine("  " + m.name + " " + m.transform.position);

        Console.WriteLine("[host] accepting the photo (ImageLoader.AcceptPhoto)");
        loader.AcceptPhoto();
        GameObject[] heads = null;
        // heads is assigned inside the condition so that the last set found is printed below.
        // Unity's Vector3 == compares approximately, so the scale must match scl3d only within a
        // small tolerance.
        if (!Host.RunUntil(() => Host.ActiveScene == "Final"
                && (heads = GameObject.FindGameObjectsWithTag("Player")).Length > 0
                && heads[0].transform.localScale == loader.scl3d, 10))
            return Fail("the head was not fitted in \"Final\"");

        string saved = Path.Combine(Application.temporaryCachePath, "oldimg0.png");
        // Acceptance must have written oldimg0.png into the temporary cache path.
        if (!File.Exists(saved)) return Fail("the photo was not saved");
        var tex = new Texture2D(2, 2);
        // LoadImage resizes the 2x2 texture to the file's dimensions, which are the ones reported.
        tex.LoadImage(File.ReadAllBytes(saved));
        Console.WriteLine("[host] saved photo: " + saved + " (" + tex.width + "x" + tex.height + ")");
        foreach (var h in heads)
            Console.WriteLine("[host] head " + h.name + ": scale " + h.transform.localScale + ", position " + h.transform.position);
        return Done();
    }

    static int Done()
    {
        Console.WriteLine("[host] reached \"" + Host.ActiveScene + "\"");
        return 0;
    }

    static int Fail(string reason)
    {
        Console.Error.WriteLine("[host] failed in \"" + Host.ActiveScene + "\": " + reason);
        return 1;
    }
}
