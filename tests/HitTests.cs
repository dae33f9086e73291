/*
 * Taps the Final scene's face to check HitArea damage. It checks which limb animation plays for
 * each tap, which sound and damage texture follow the damage count, how damage spreads to other
 * areas once one is capped, and the three-step tutorial. Tap presses and releases the mouse over
 * two 0.04 s runs. Area finds the first hit area of a region, and Tex reads the name of a damage
 * overlay's texture.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HitTests : GameTest
{
    static HitArea Area(HitArea.HITREGION r) => Object.FindObjectsOfType<HitArea>().First(a => a.region == r);

    static void Tap(float x, float y)
    {
        Input.mousePosition = new Vector3(x, y, 0);
        Input.SetMouseButton(0, true);
        Run(0.04f);
        Input.SetMouseButton(0, false);
        Run(0.04f);
    }

    static string Tex(HitArea a) => a.dmg_obj.GetComponent<Renderer>().sharedMaterial.mainTexture.name;

    [Fact]
    public void TapOnHitAreaHitsTheFace()
    {
        LoadScene("Final");
        Run(1f);
        var center = Area(HitArea.HITREGION.CENTER);
        var f = Fight.Instance;
        // The screen point (540, 800) is expected to land on the CENTER area.
        Tap(540, 800);
        Assert.Equal(1, center.damage_cnt);
        Assert.True(center.dmg_obj.activeSelf);
        Assert.StartsWith("dmg_CENTER_light", Tex(center));
        Assert.StartsWith("hit_center", f.gfxAnimation.Played.Last());
        Assert.StartsWith("strike", f.left_leg.GetComponent<Animation>().Played.Single());
        Assert.StartsWith("hit", Camera.main.GetComponent<AudioSource>().LastOneShot.name);
    }

    [Fact]
    public void LimbsSoundAndStepsFollowTheDamage()
    {
        LoadScene("Final");
        Run(1f);
        var f = Fight.Instance;
        var center = Area(HitArea.HITREGION.CENTER);
        var limbs = new[] { f.left_leg, f.right_leg, f.left_fist, f.right_fist }.Select(g => g.GetComponent<Animation>()).ToArray();
        // Indices into left leg, right leg, left fist and right fist. Exactly one limb must play
        // per tap, in this order.
        var order = new[] { 0, 3, 2, 0, 1, 3, 2, 1 };
        var sounds = new[] { "hit", "hit", "hit", "hardhit", "hardhit" };
        var tex = new[] { "light", "medium", "hard", "extreme", "ultimate" };
        for (int i = 0; i < 8; i++)
        {
            var before = limbs.Select(a => a.Played.Count).ToArray();
            Tap(540, 800);
            Assert.Equal(order[i], Enumerable.Range(0, 4).Single(k => limbs[k].Played.Count > before[k]));
            if (i < 5)
            {
                Assert.Equal(i + 1, center.damage_cnt);
                Assert.StartsWith("dmg_CENTER_" + tex[i], Tex(center));
                // The first three levels play "hit" and the next two "hardhit". TrimEnd drops
                // trailing 0 or 1 so numbered clip variants match.
                Assert.Equal(sounds[i], Camera.main.GetComponent<AudioSource>().LastOneShot.name.TrimEnd('0', '1'));
            }
        }
        Assert.Equal(5, center.damage_cnt);
        // After eight taps the centre stays capped at 5, and the remaining three are spread over
        // left and right.
        Assert.Equal(3, Area(HitArea.HITREGION.LEFT).damage_cnt + Area(HitArea.HITREGION.RIGHT).damage_cnt);
    }

    [Fact]
    public void HitLowersLimitSpreadsAndDelaysTheTexture()
    {
        LoadScene("Final");
        var left = Area(HitArea.HITREGION.LEFT);
        var right = Area(HitArea.HITREGION.RIGHT);
        var center = Area(HitArea.HITREGION.CENTER);
        // With tex_ultimate emptied, left is expected to stop at damage 4. Its overlay appears
        // only after a delay between 0.05 s and 0.15 s.
        left.tex_ultimate = new Texture2D[0];
        Assert.True(left.Hit(5));
        Assert.False(left.dmg_obj.activeSelf);
        Run(0.05f);
        Assert.False(left.dmg_obj.activeSelf);
        Run(0.1f);
        Assert.True(left.dmg_obj.activeSelf);
        for (int i = 0; i < 3; i++) left.Hit(5);
        Assert.Equal(4, left.damage_cnt);
        // A hit on the capped area still returns true and moves one damage to right or centre.
        // When those are also at 4, Hit returns false and nothing changes.
        Assert.True(left.Hit(5));
        Assert.Equal(4, left.damage_cnt);
        Assert.Equal(1, right.damage_cnt + center.damage_cnt);
        right.damage_cnt = center.damage_cnt = 4;
        Assert.False(left.Hit(5));
        Assert.Equal(4, right.damage_cnt);
        Assert.Equal(4, center.damage_cnt);
        right.tex_ultimate = center.tex_ultimate = new Texture2D[0];
        right.damage_cnt = 3;
        Assert.True(left.Hit(5));
        Assert.Equal(4, right.damage_cnt);
    }

    [Fact]
    public void TutorialEndsAfterThreeHitboxTaps()
    {
        LoadScene("Final");
        Run(1f);
        var tap = Object.FindObjectOfType<TapCool>();
        Assert.True(tap.ring_left.activeSelf);
        // Taps off the ring change the prompt text; the tap at the centre while the left ring is
        // up gives the second text.
        Tap(540, 1300);
        Tap(50, 1800);
        Assert.Equal("HIT COOL here", tap.txt.text);
        Tap(540, 800);
        Assert.Equal("I said cooollll ...", tap.txt.text);
        Run(1.5f);
        Assert.True(tap.ring_right.activeSelf);
        Assert.False(tap.ring_left.activeSelf);
        Tap(732, 1088);
        Run(1.5f);
        Assert.True(tap.ring_center.activeSelf);
        // The flag is only set after the centre step. Once it is set, reloading the scene is
        // expected to leave no TapCool.
        Assert.Equal(0, PlayerPrefs.GetInt("tutorial_finished"));
        Tap(540, 800);
        Run(1.5f);
        Assert.False(tap.gameObject.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("tutorial_finished"));
        LoadScene("Final");
        Assert.Null(Object.FindObjectOfType<TapCool>());
    }
}
