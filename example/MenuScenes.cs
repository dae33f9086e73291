// Builders of the first scene, "start" and "title": the objects and inspector fields their scripts read.
using UnityEngine;

public static class MenuScenes
{
    // BRANELORObbLoader.isObb as set in the first scene (the game ships with expansion files).
    public static bool IsObb = true;

    public static void Loader()
    {
        Host.Add<BRANELORObbLoader>("OBBLoader").isObb = IsObb;
    }

    public static void Start()
    {
        var canvas = Host.Make("Canvas");
        Host.Add<SetupQuality>("SetupQuality").progress = Host.Inactive("Progress", canvas.transform);
    }

    public static void Title()
    {
        var canvas = Host.Make("Canvas");
        Host.Add<MenuTitle>("MenuTitle").progress = Host.Inactive("Progress", canvas.transform);
        Host.Add<MainMenuController>("MainMenu").noSoundPopup = Host.Inactive("NoSoundPopup", canvas.transform);
        var sound = Host.Add<SoundOnOff>("SoundButton", canvas.transform);
        sound.off = Host.Make("Off", sound.transform);
    }
}
