/*
 * Collect passes 1 to ShopManager.ModLols, sends TestRate to the current Fight if any, then hides;
 * enabling clears ProgressMonitor.inshare.
 */
using UnityEngine;

public class PopupSharebonus : MonoBehaviour
{
    public void Collect()
    {
        ShopManager.Instance.ModLols(1);
        if (null != Fight.Instance)
        {
            Fight.Instance.SendMessage("TestRate");
        }
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        ProgressMonitor.inshare = false;
    }
}
