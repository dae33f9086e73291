/*
 * Tracks a damage level for one hit region and shows matching damage textures. Hit raises
 * damage_cnt when it is below the limit and a texture set exists for the next level, then arms a
 * 0.1 second delay. Update counts that delay down, and ActivateDamage then draws the textures for
 * whatever level has been reached. A hit this region cannot take is handed to one of its spread
 * neighbours. Textures and colours are written to shared materials, so every renderer using the
 * same material changes too.
 */
using UnityEngine;

public class HitArea : MonoBehaviour {
	public enum HITREGION {LEFT = 0, RIGHT = 1, CENTER = 2}
	public HITREGION region;
	public GameObject dmg_obj;
	public GameObject ultimate_obj;
	public GameObject crazy_obj;
	public enum COLORMASK {NONE = 0, EYE_LEFT = 1, EYE_RIGHT = 2, MOUTH = 3};
	public COLORMASK mask = COLORMASK.NONE;
	public Renderer mask_object;
	public Texture2D[] tex_light;
	public Texture2D[] tex_medium;
	public Texture2D[] tex_hard;
	public Texture2D[] tex_extreme;
	public Texture2D[] tex_ultimate;
	public Texture2D[] tex_crazy;
	public Texture2D[] tex_linkcrazy;
	public HitArea[] spread;
	public int crazy_cnt;
	public int damage_cnt;
	/// <summary>
	/// Seconds left before the current damage level is drawn; zero or less means nothing is
	/// pending.
	/// </summary>
	float delay;
	void Start () {
		if(dmg_obj != null)
			dmg_obj.SetActive(false);
		if(ultimate_obj != null)
			ultimate_obj.SetActive(false);
		if(mask_object != null){
			mask_object.sharedMaterial.color = Color.white;
		}
	}
	
	void ActivateDamage(){
		// Levels 1 to 4 each pick a random texture from their own set; level 0 or any value above
		// 6 changes nothing.
		switch(damage_cnt){
		case 1:
			{
			if(dmg_obj != null)
			{
				dmg_obj.SetActive(true);
				dmg_obj.GetComponent<Renderer>().sharedMaterial.mainTexture = tex_light[Random.Range(0, tex_light.Length)];
			}
			break;
		}
		case 2:
			{
			if(dmg_obj != null)
			{
				dmg_obj.SetActive(true);
				dmg_obj.GetComponent<Renderer>().sharedMaterial.mainTexture = tex_medium[Random.Range(0, tex_medium.Length)];
			}
			if (mask_object != null)
			{
                // Only the channel chosen by mask drops to 0.39; with NONE the colour is written
                // back unchanged.
                Color col = mask_object.sharedMaterial.color;

				if (mask == COLORMASK.EYE_LEFT)
					col.r = 0.39f;
				if (mask == COLORMASK.MOUTH)
					col.g = 0.39f;
				if (mask == COLORMASK.EYE_RIGHT)
					col.b = 0.39f;
				mask_object.sharedMaterial.color = col;
			}
			break;
		}
		case 3:
			{
			if(dmg_obj != null)
			{
				dmg_obj.SetActive(true);
				dmg_obj.GetComponent<Renderer>().sharedMaterial.mainTexture = tex_hard[Random.Range(0, tex_hard.Length)];
			}
				break;
		}
		case 4:
			{
			if(dmg_obj != null)
			{
				dmg_obj.SetActive(true);
				dmg_obj.GetComponent<Renderer>().sharedMaterial.mainTexture = tex_extreme[Random.Range(0, tex_extreme.Length)];
			}

	
			break;
		}
		case 5:
			{
			if (tex_ultimate == null || tex_ultimate.Length <= 0) 
				break;

			//swap into bloody dmg_obj
			if (ultimate_obj != null && dmg_obj != ultimate_obj)
			{
				if(dmg_obj != null)
					dmg_obj.SetActive(false);
				// The swap is kept, so later levels draw onto ultimate_obj instead of the first
				// damage object.
				dmg_obj = ultimate_obj;
				dmg_obj.SetActive(true);
			}

			if(dmg_obj != null)
				dmg_obj.GetComponent<Renderer>().sharedMaterial.mainTexture = tex_ultimate[Random.Range(0, tex_ultimate.Length)];
			break;
		}
		case 6:
			{
			if (tex_crazy == null || tex_crazy.Length <= 0) 
					break;
			if(dmg_obj != null)
				dmg_obj.GetComponent<Renderer>().sharedMaterial.mainTexture = tex_crazy[Random.Range(0, tex_crazy.Length)];
			if (crazy_obj != null) 
			{
				crazy_obj.SetActive(true);
				crazy_obj.GetComponent<Renderer>().sharedMaterial.mainTexture = tex_linkcrazy[Random.Range(0, tex_linkcrazy.Length)];
			}
				break;
		}
		}

	}

	/// <summary>
	/// Checks the texture set that the next hit would show: damage_cnt 0 needs tex_light for level
	/// 1, and at 4 either ultimate or crazy textures qualify.
	/// </summary>
	bool hasActiveDamagemodel(){
		if (damage_cnt == 0 && tex_light.Length > 0)
			return true;
		else if (damage_cnt == 1 && tex_medium.Length > 0)
			return true;
		else if (damage_cnt == 2 && tex_hard.Length > 0)
			return true;
		else if (damage_cnt == 3 && tex_extreme.Length > 0)
			return true;
		else if (damage_cnt == 4 && tex_ultimate.Length > 0 || damage_cnt == 4 && tex_crazy.Length > 0)
			return true;
		else if (damage_cnt == 5 && tex_crazy.Length > 0)
			return true;
		return false;
	}

	public bool Hit(int dmg_limit)
	{
		// Without ultimate textures the limit drops by one, e.g. 5 becomes 4. Neighbours are
		// chosen under the lowered limit but receive the full one and apply their own rule.
		int full_limit = dmg_limit;
		if(tex_ultimate == null || tex_ultimate.Length < 1){
			dmg_limit--;
        }
		if(damage_cnt < dmg_limit && hasActiveDamagemodel()){

			damage_cnt += 1;
			// A pending delay is not restarted, so several hits within 0.1 seconds produce one
			// redraw at the latest level.
			if (delay <= 0)
			{
				delay = 0.1f;
			}
            return true;
		}
		else if (spread != null)
		{
			int index = Random.Range(0, spread.Length);
			for(int i = 0; i < spread.Length; i++)
			{
				// Scans every neighbour once from a random start, e.g. three neighbours with index
				// 1 are tried in the order 1, 2, 0; the first one that can take damage receives
				// the hit.
				int neighbourIdx = (index + i) % spread.Length;
				if (spread[neighbourIdx].hasActiveDamagemodel() && spread[neighbourIdx].damage_cnt < dmg_limit)
					return spread[neighbourIdx].Hit(full_limit);

			}
		}
		return false;
	}
    void Update()
    {
        if (delay > 0)
        {
            delay -= Time.deltaTime;
            if (delay <= 0)
            {
                ActivateDamage();
            }
        }
    }

}
