using UnityEngine;
using UnityEngine.UI;

public class ShopManager : MonoBehaviour 
{
    public static ShopManager Instance;

    public UnityEngine.UI.Text lolsLabel;//set in editor!

    public int lols { get; private set; }

    void Awake() 
    {
        Instance = this;

        //LOLs:
        this.lols = PlayerPrefs.GetInt("lols", 3);//pre install worth 3 lols!
        this.SetupLolsLabel();
    }

   	//n can be negative - if false (LOLs lack for any negative action)!
   	public bool ModLols (int n) 
    {
   		// A change that would drop below zero is refused and nothing is saved, so the balance
   		// never turns negative.
   		if (this.lols + n < 0) {
   			return false;
   		}

   		// Saved before the in-memory count changes; e.g. 3 lols with n = -2 stores 1.
   		PlayerPrefs.SetInt("lols", this.lols + n);
   		PlayerPrefs.Save();

        this.lols += n;
        this.SetupLolsLabel();

   		return true;
   	}

    void SetupLolsLabel () 
    {
        if (null == this.lolsLabel) //try to find in scene, to be sure cnt shows even doe UIManager lost the reference!!
        {
            GameObject o = GameObject.Find("txt_lolscnt");
            if (null != o) {
                this.lolsLabel = o.GetComponent<UnityEngine.UI.Text>();
            }
        }
        
    	if (null != this.lolsLabel) {
    		this.lolsLabel.text = this.lols.ToString();
    	}
    }

}
