using UnityEngine;
using UnityEngine.UI;
using MiniJSON;
using System;

/// <summary>
/// Loads this image's sprite from Resources on enable, picking the HD or SD path, and clears it on
/// disable, unloading unused assets and collecting garbage both times.
/// </summary>
public class TextureFromResLoader : MonoBehaviour
{
    [SerializeField]
    private Image img;
    [SerializeField]
    private string sdPath;
    [SerializeField]
    private string hdPath;

    void OnEnable()
    {
        bool hd=ImageLoader.isHd;
        // With no previous loader, memory decides: under 600 MB uses SD, otherwise HD. Otherwise
        // ImageLoader.isHd stands.
        if (ImageLoader.prev_loader == null)
        {
            if (SystemInfo.systemMemorySize < 600)
            {
                hd = false;
            }
            else
            {
                hd = true;
            }
        }
        img.sprite=Resources.Load<Sprite>(hd ? hdPath : sdPath);
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    void OnDisable()
    {
        img.sprite = null;
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }
}
