/*
 * Shows a random localized extras question that changes every 30 seconds and on each enable, and
 * fills the choice panel's ten entries with localized names. SetMask then tells ExtrasPanel to
 * apply a mask if any toggle in the panel is on, or to clear it otherwise, and closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using LocalizationSystem;

public class RandomString : MonoBehaviour
{
    public GameObject ChoicePanel;
    public GameObject ChoicePanelContent;

    public Text Label;

    private float _timer = 0;

    protected void Start ()
    {
        string s;
        for(int i=0;i<10;i++)
        {
            s = "extras" + i;
            // Expects at least ten children, each with a Text on its third child.
            ChoicePanelContent.transform.GetChild(i).GetChild(2).GetComponent<Text>().text = Localization.Get(s);

        }

	}

    protected void Update()
    {
        _timer += Time.deltaTime;
        // The timer resets after each change, so the question changes every 30 seconds.
        if (_timer >= 30)
        {
            UpdateView();
            _timer = 0;
        }
    }

    public void OnEnable()
    {
        UpdateView();
    }

    private void UpdateView()
    {
        // Random.Range with ints excludes the upper bound, so keys run from extras0 to extras9.
        Label.text = Localization.Get("extras" + Random.Range(0, 10)) + "?";
    }

    public void SetMask(int index)
    {
        bool anySelected = false;
        foreach (Transform child in ChoicePanelContent.transform)
        {
            // Every child of the content must carry a Toggle.
            Toggle toggle = child.GetComponent<Toggle>();
            if (toggle.isOn)
            {
                anySelected = true;
            }
        }

        if (anySelected)
        {
            ExtrasPanel.Instance.UpdateMask(true, -1, false);
        }
        else
        {
            ExtrasPanel.Instance.NoMask(true);
        }
        ChoicePanel.SetActive(false);
    }

    public void YesClick()
    {
        Control.PlayClick();
    }

    public void NoClick()
    {
        Control.PlayClick();
    }
}
