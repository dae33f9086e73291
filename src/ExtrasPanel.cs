/*
 * Runs the mask and extras picker for a face in a photo scene: age toggles pick a base face,
 * extras toggles add overlay textures, and locked items are bought with ShopManager.ModLols.
 * Unlock flags live in PhotoSettings under keys "L2_i", "L3_i", "L4_i" and "NormalVoice";
 * UpdateView reads them to show or hide price badges. Start must run before the click handlers,
 * because it sets Instance and _activeAge, loads all sixteen face textures into
 * PlayController.Masks and shows the first one for the current gender. Every click ends in
 * UpdateMask, which picks the face slot and turns the overlay renderers on or off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

internal class ExtrasPanel : MonoBehaviour
{
	public static ExtrasPanel Instance;
    public Image ButtonMic;
	public ScrollRect ButtonsScrollRect;
	public GameObject CrazyFace;
    public bool IsMan;
    public bool IsShowTapHere;
    public Toggle[] Level2Toggles;
	public Toggle[] Level3Toggles;
	public Button[] Level4Buttons;
	public RectTransform Level3ButtonPanel;
	public Texture2D[] LowerTeeth;
    public Text MaskText;
	public MorphAnim MorphAnim;
	public Texture2D[] Mouths;
	public Toggle NormalVoiceToggle;
	public Renderer OverlayMeshRenderer;
	public GameObject SaveSuccessfulPopup;
	public Slider Slider1;
    public GameObject TapHereText;
	public Texture2D[] UpperTeeth;
    public Sprite[] LEyeSprites;
    public Sprite[] REyeSprites;
    public Sprite[] MouthSprites;
    public Sprite[] NoseSprites;
    public Sprite[] FullMasks2Sprites;
    /// <summary>
    /// Static, so it counts SetGender calls across every panel instance; each fourth call shows a
    /// reward ad.
    /// </summary>
    private static int _usesCount;


	/// <summary>
	/// Maps an unlock key to its bought flag; a key that is not present reads as locked.
	/// </summary>
	public Dictionary<string, bool> PhotoSettings = new Dictionary<string, bool>();
	public int GetAnim => IsMan ? 1 : 2;
    /// <summary>
    /// Holds the chosen variant, 0 or 1, for each of the four ages; it is added to ageIndex*2 to
    /// pick a face slot.
    /// </summary>
    private readonly int[] _currentMasks = new int[4];

	/// <summary>
	/// Indexed by age toggle position; the first age costs 0 but still goes through the purchase
	/// call.
	/// </summary>
	private readonly int[] _level2Prices = new int[] { 0, 60, 75, 90 };
	private readonly int[] _level3Prices = new int[] { 10, 15, 10, 15, 10, 5, 15, 15, 10, 5, 10, 5 };
    /// <summary>
    /// The last age toggle found unlocked; it is switched back on when the user turns every age
    /// toggle off.
    /// </summary>
    private Toggle _activeAge;
    private bool _isNeedResize;
	private MainPlayController _mainPlayController;
	/// <summary>
	/// Captured in Start; Update animates the panel width back toward it.
	/// </summary>
	private Vector2 _panelSize;
    public Text PitcText;

    /// <summary>
    /// Looks up the controller on first use and reuses the cached one after that.
    /// </summary>
    public MainPlayController PlayController => _mainPlayController ?? (_mainPlayController = FindObjectOfType<MainPlayController>());

	public bool GetPhotoSetting(string key)
	{
		if (PhotoSettings.ContainsKey(key))
		{
			return PhotoSettings[key];
		}
		return false;
	}

	public void UpdatePhotoSetting(string key, bool value)
	{
		if (!PhotoSettings.ContainsKey(key))
		{
			PhotoSettings.Add(key, value);
		}
		else
		{
			PhotoSettings[key] = value;
		}

	}

	public bool IsNormalVoice()
	{
		return NormalVoiceToggle != null && NormalVoiceToggle.isOn;
	}

	protected void Start()
	{
        _activeAge = Level2Toggles[0];
		// This hides the mic button's parent, while Update only toggles the button itself, so the
		// mic stays hidden until the parent is activated again.
		ButtonMic.transform.parent.gameObject.SetActive(false);
        Instance = this;
        _panelSize = Level3ButtonPanel.sizeDelta;
        UpdateView();
		var slot = 0;
		// Fills PlayController.Masks with slots 0 to 7 for the man and 8 to 15 for the woman, two
		// variants per age. For example, age 75 (slot = 4) fills the man slots 4 and 5 and the woman
		// slots 12 and 13.
		foreach (var age in new[] {45, 60, 75, 90})
		{
			PlayController.Masks[slot] = GetMask(true, age, 1);
			PlayController.Masks[slot + 1] = GetMask(true, age, 2);
			PlayController.Masks[slot + 8] = GetMask(false, age, 1);
			PlayController.Masks[slot + 9] = GetMask(false, age, 2);

			slot += 2;
		}
		// Slot 0 or 8 is the first variant of the first age for the current gender.
		PlayController.UpdateMask(IsMan ? 0: 8);

    }

	private static Texture2D GetMask(bool man, int age, int ext)
	{
		// For example, man, age 60, variant 2 loads "Masks/MAN/face/m60-2", with
		// Path.DirectorySeparatorChar as the separator; a missing asset gives null.
		return Resources.Load<Texture2D>("Masks" + Path.DirectorySeparatorChar + (man ? "MAN" : "WOMAN") + Path.DirectorySeparatorChar +
						  "face" + Path.DirectorySeparatorChar + (man ? "m" : "w") + age + "-" + ext);
	}

	/// <summary>
	/// Both gender buttons only reroll the variants; the gender itself is changed by SetGender.
	/// </summary>
	public void MenButtonClick()
	{
		UpdateMask();
	}

	public void WomanButtonClick()
	{
		UpdateMask();
    }

    public void Level2ButtonsClick(int value)
    {
	    // FirstOrDefault gives null when no toggle is on, and IndexOf(null) then gives -1.
	    var activeIndex = Level2Toggles.ToList().IndexOf(Level2Toggles.FirstOrDefault(toggle => toggle.isOn));
	    if (activeIndex < 0)
	    {
			_activeAge.isOn = true;
		    return;
	    }
        // Only an unlocked age is remembered as the fallback.
        if (GetPhotoSetting("L2_" + activeIndex))
        {
            _activeAge = Level2Toggles[activeIndex];
        }
        Control.PlayClick();
        if (!GetPhotoSetting("L2_" + value))
        {

            // A negative amount deducts the price; a false result means the balance was too low.
            if (ShopManager.Instance.ModLols(-_level2Prices[value]))
            {
                UpdatePhotoSetting("L2_" + value, true);
                UpdateView();
            }
            else
            {
                // A failed purchase turns the toggle back off and opens the shop.
                Level2Toggles[value].isOn = false;
                Fight.Instance.OpenShop();
            }
        }
        // With l2Click set, UpdateMask changes the face only if this toggle is still on after a
        // possible failed purchase.
        UpdateMask(true, value, true);
	}

	public void Level3ButtonsClick()
	{
		Control.PlayClick();

		// -1 means no extra is selected; the value >= 0 test then skips the purchase.
		var value = -1;
		if (Level3Toggles.Any(toggle => toggle.isOn))
		{
			value = Level3Toggles.ToList().IndexOf(Level3Toggles.First(toggle => toggle.isOn));
		}
		if (!GetPhotoSetting("L3_" + value) &&  value >= 0)
	    {

		    if (ShopManager.Instance.ModLols(-_level3Prices[value]))
		    {
			    UpdatePhotoSetting("L3_" + value, true);
			    UpdateView();
		    }
		    else
		    {
			    Level3Toggles[value].isOn = false;
			   Fight.Instance.OpenShop();
		    }
		}

		// Passing false keeps the current variants, so choosing an extra does not change the face.
		UpdateMask(false);
	}

	protected void UpdateButtons()
	{
	}

	protected void StopAnim()
	{
		PlayController.SetupPrev(1, 0, 0, 0, 0);
		PlayController.PlaySelectedAnim();
	}

	protected void Update()
	{
		if (_isNeedResize)
		{
            // Width moves 9000 units per second toward the stored size, about 150 per frame at 60
            // fps, and the height is fixed at 120.
            Level3ButtonPanel.sizeDelta = new Vector2(Mathf.MoveTowards(Level3ButtonPanel.sizeDelta.x, _panelSize.x, Time.deltaTime * 9000f), 120f);
		}
		// Checked every frame: the mic shows only while both vms and vRepeater are enabled.
		if (PlayController != null && PlayController.vms.enabled && PlayController.vRepeater.enabled)
		{
			ButtonMic.gameObject.SetActive(true);
		}
		else
		{
			ButtonMic.gameObject.SetActive(false);
		}
    }

	public void UpdateMask(bool useRnd = true, int value = -1, bool l2Click = false)
	{
		PlayController.SoundEnabled = false;
		
		// With no age on, NoMask(true) clears every toggle and the face, and the label shows
		// zeros.
		if (!Level2Toggles.Any(toggle => toggle.isOn))
		{
			Level3ButtonPanel.gameObject.SetActive(false);
			NoMask(true);
			MaskText.text = $"Random Mask {0} ({0})";
			return;
		}
		// This index is 1-based at this point and goes back to 0-based below.
		var ageIndex = Level2Toggles.ToList().IndexOf(Level2Toggles.First(toggle => toggle.isOn)) + 1;
		if (ageIndex < 0)
		{
			Level3ButtonPanel.gameObject.SetActive(false);
            MaskText.text = $"Random Mask {0} ({0})";
			NoMask(true);
		}
		
		var extraNumber = 0;
		if (Level3Toggles.Any(toggle => toggle.isOn))
		{
			extraNumber = Level3Toggles.ToList().IndexOf(Level3Toggles.First(toggle => toggle.isOn)) + 1;
		}
		ageIndex--;
		if (ageIndex >= 0)
		{
			// && binds tighter than ||, so calls that are not from an age click always apply, and
			// age clicks apply only while toggle value is on.
			if (value >= 0 && Level2Toggles[value].isOn || !l2Click)
			{
				if (useRnd)
				{
					// Random.Range with ints excludes the max, so each age gets 0 or 1, and all
					// four are rerolled together.
					for (int i = 0; i < 4; i++)
					{
						_currentMasks[i] = Random.Range(0, 2);
					}
				}
				// For example, woman, ageIndex 2, variant 1: 4 + 1 + 8 = 13, the same slot Start
				// filled for age 75.
				int maskIndex = (ageIndex*2) + _currentMasks[ageIndex] + (IsMan ? 0 : 8);
				if (ageIndex >= 0)
				{
					MaskText.text = $"Random Mask {maskIndex} ({extraNumber})";
				}
				PlayController.UpdateMask(maskIndex);
			}
        }
        // All overlays are hidden first; the loop then turns back on only those the selected extra
        // has textures for.
        PlayController.eyeLRenderer.gameObject.SetActive(false);
        PlayController.eyeRRenderer.gameObject.SetActive(false);
        PlayController.mouthRenderer.gameObject.SetActive(false);
        PlayController.noseRenderer.gameObject.SetActive(false);
        PlayController.fullMask2.gameObject.SetActive(false);
        // Only the first ten extras toggles are checked, and the break applies just the first one
        // that is on.
        for (int i = 0; i < 10; i++)
        {
            var toggle = Level3Toggles[i];
            if (toggle.isOn)
            {
                var texL = GetExtraTexture("eye_l", i + 1);
                var texR = GetExtraTexture("eye_r", i + 1);
                var mouth = GetExtraTexture("mouth", i + 1);
                var nose = GetExtraTexture("nose", i + 1);
                var mask = GetExtraTexture("mask", i + 1);
                if (texL != null)
                {
                    PlayController.eyeLRenderer.gameObject.SetActive(true);
                    PlayController.eyeLRenderer.material.mainTexture = texL;
                }
                if (texR != null)
                {
                    PlayController.eyeRRenderer.gameObject.SetActive(true);
                    PlayController.eyeRRenderer.material.mainTexture = texR;
                }

                if (nose != null)
                {
                    PlayController.noseRenderer.gameObject.SetActive(true);
                    PlayController.noseRenderer.material.mainTexture = nose;
                }
                if (mouth != null)
                {
                    PlayController.mouthRenderer.gameObject.SetActive(true);
                    PlayController.mouthRenderer.material.mainTexture = mouth;
                    // HideMouth is true only when the extra brings its own mouth texture.
                    PlayController.HideMouth = true;
                } else
                {
                    PlayController.HideMouth = false;
                }
                if (mask != null)
                {
                    PlayController.fullMask2.gameObject.SetActive(true);
                    PlayController.fullMask2.material.mainTexture = mask;
                }
                
                break;
            }
        }
    }

	private Texture GetExtraTexture(string type, int ext, bool isSecond = false)
	{
		// For example, this gives "m3", or "w3_2" when isSecond is set.
		var name = string.Format(isSecond ? "{0}{1}_2" : "{0}{1}", IsMan ? "m" : "w", ext);
		return Resources.Load<Texture>("Masks" + Path.DirectorySeparatorChar + (IsMan ? "MAN" : "WOMAN") + Path.DirectorySeparatorChar + type + Path.DirectorySeparatorChar + name);
    }

	protected void SetIsNeedResize()
	{
		_isNeedResize = true;
	}

	/// <summary>
	/// Always marks the ears as placed; only with ignoreMaskButton does it also clear every toggle
	/// and remove the face.
	/// </summary>
	public void NoMask(bool ignoreMaskButton = false)
	{
		PlayController.isEarsStarted = true;
		PlayController.EarsPlaced();
		if (ignoreMaskButton)
		{
			foreach (var toggle in Level2Toggles)
			{
				toggle.isOn = false;
			}
			foreach (var toggle in Level3Toggles)
			{
				toggle.isOn = false;
			}
			PlayController.NoMask();
        }
    }

    public void ButtonMicClick()
    {
        PlayController.SoundEnabled = false;
        PlayController.needRepeat = true;
        PlayController.EnableVMS();
        PlayController.SetupPrev(1, 0, 0, 0, 0);
        PlayController.PlaySelectedAnim();
    }

	/// <summary>
	/// Sets the layer on obj itself but descends only into children not on layer 0, so a child on
	/// layer 0 and everything below it keep their layers.
	/// </summary>
	public static void SetLayerRecursively(GameObject obj, int newLayer)
	{
		obj.layer = newLayer;
		foreach (Transform transform in obj.transform)
		{
			if (transform.gameObject.layer != 0)
			{
				SetLayerRecursively(transform.gameObject, newLayer);
			}
		}
	}

	public void SetGender(bool man)
	{
		Control.PlayClick();
		IsMan = man;
		PlayController.UpdateMask(IsMan ? 0 : 8);
		_usesCount++;
		// The ad shows on the 4th, 8th, 12th and later calls.
		if (_usesCount%4 == 0)
		{
			UnityAd.instance.ShowAdReward(gameObject);
		}
        ImageLoader.Instance.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the price badge of each unlocked item: four ages, ten extras, six Level4 buttons and
    /// the voice toggle.
    /// </summary>
    private void UpdateView()
	{
		for (var i = 0; i < 4; i++)
		{
			UpdateToggle(Level2Toggles[i], GetPhotoSetting("L2_" + i));
        }
		for (var i = 0; i < 10; i++)
		{
			var toggle = UpdateExtrasToggle(Level3Toggles[i].gameObject, GetPhotoSetting("L3_" + i));
		    if (toggle != null)
		    {
		        // Extras show their price from _level3Prices, taken from the first child of the
		        // "Image" child.
		        toggle.GetChild(0).GetComponent<Text>().text = _level3Prices[i].ToString();
		    }
        }
		for (var i = 0; i < 6; i++)
		{
			UpdateToggle(Level4Buttons[i].gameObject, GetPhotoSetting("L4_" + i));
		}
        UpdateToggle(NormalVoiceToggle, GetPhotoSetting("NormalVoice"));
    }

	private static void UpdateToggle(Component toggle, bool value)
	{
		UpdateToggle(toggle.gameObject, value);
	}

    /// <summary>
    /// Returns the first child of the "Image" child, the price label, hiding it when the item is
    /// unlocked; returns null if there is no "Image" child.
    /// </summary>
    private static Transform UpdateExtrasToggle(GameObject toggle, bool value)
	{
	   

			var price = toggle.transform.FindChild("Image");
            if (price != null)
            {
                var priceLabel = price.transform.GetChild(0);
                if (priceLabel != null)
                {
                    priceLabel.gameObject.SetActive(!value);
                }
                return priceLabel;
            }
		    return null;
	}
     

    private static void UpdateToggle(GameObject toggle, bool value)
	{
		var price = toggle.transform.FindChild("Image");
		var normalImage = toggle.transform.FindChild("Normal");
		if (price != null)
		{
			price.gameObject.SetActive(!value);
			if (normalImage != null)
			{
				// The "Normal" image is shown exactly when the price badge is, that is while the
				// item is locked.
				normalImage.gameObject.SetActive(price.gameObject.activeSelf);
			}
		}
	}

	public void NormalVoiceClick()
	{
		// The 40 is charged only the first time the toggle is turned on; turning it off does
		// nothing.
		if (NormalVoiceToggle.isOn)
		{
			if (!GetPhotoSetting("NormalVoice"))
			{
				if (ShopManager.Instance.ModLols(-40))
				{
					UpdatePhotoSetting("NormalVoice", true);
					UpdateView();
				}
				else
				{
					Fight.Instance.OpenShop();
					NormalVoiceToggle.isOn = false;
				}
			}
		}
	}

	public void ShowSaveSuccessfulPopup()
	{
		SaveSuccessfulPopup.SetActive(true);
	}

	public void CloseSaveSuccessfulPopup()
	{
		SaveSuccessfulPopup.SetActive(false);
	}

	public void SliderValueChanged()
	{
		if (VoiceRepeater.Instance != null)
		{
			// The slider value is used directly as the pitch, where 1 is normal speed.
			VoiceRepeater.Instance.audioSource.pitch = Slider1.value;
        }
    }

	public void SetSliderValue(float value)
	{
		Slider1.value = value;
	}

    public void SetTeeth(int teeth)
    {
    }

    protected void OnDestroy()
    {
        // Writes pending PlayerPrefs changes to disk when the panel is destroyed.
        PlayerPrefs.Save();
    }
}
