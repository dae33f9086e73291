/*
 * Each enable copies text into the label; Close just hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupError : MonoBehaviour {

    public Text tx;
    public string text;

    void OnEnable()
    {
        tx.text = text;
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
