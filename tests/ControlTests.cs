using System.Linq;
using UnityEngine;
using Xunit;

public class ControlTests : GameTest
{
    static void Frame(float x, float y, bool held)
    {
        Input.mousePosition = new Vector3(x, y, 0);
        Input.SetMouseButton(0, held);
        Run(0.01f);
    }

    /// <summary>
    /// A touch at x, y that moved horizontally by dx this frame.
    /// </summary>
    static Touch T(float x, float y, float dx = 0) => new Touch { position = new Vector2(x, y), deltaPosition = new Vector2(dx, 0) };

    [Fact]
    public void PressAndReleaseEdgesPickAfterTheLoadBlock()
    {
        LoadScene("Final");
        // Right after loading, a press neither registers nor picks an object.
        Frame(540, 800, true);
        Assert.False(Control.touch_on);
        Assert.Null(Control.touching);
        Frame(540, 800, false);
        Run(1f);
        // A press over empty space sets touch_press on its first frame only and touch_on while
        // held; touching stays null.
        Frame(50, 1800, true);
        Assert.True(Control.touch_press && Control.touch_on);
        Assert.Null(Control.touching);
        Frame(50, 1800, true);
        Assert.False(Control.touch_press);
        Assert.True(Control.touch_on);
        // touch_rel, like touch_press, lasts for one frame only.
        Frame(50, 1800, false);
        Assert.True(Control.touch_rel);
        Assert.False(Control.touch_on);
        Frame(50, 1800, false);
        Assert.False(Control.touch_rel);
        // A touch at 348, 1088 lands on HitArea_LEFT and deals one hit in total across the hit
        // areas.
        Input.SetTouches(T(348, 1088));
        Run(0.01f);
        Assert.Equal("HitArea_LEFT", Control.touching.name);
        Assert.Equal(1, Object.FindObjectsOfType<HitArea>().Sum(a => a.damage_cnt));
        // Moving the touch to 2000, 800 ends it as a release and sets touch.x to -100000.
        Input.SetTouches(T(2000, 800));
        Run(0.01f);
        Assert.True(Control.touch_rel);
        Assert.Equal(-100000, Control.touch.x);
        Input.SetTouches();
        // The Escape key sets back_press for a single frame.
        Input.PressKey(KeyCode.Escape);
        Run(0.01f);
        Assert.True(Control.back_press);
        Run(0.01f);
        Assert.False(Control.back_press);
    }

    [Fact]
    public void PressesOnBlockTouchOrPlayerAreDropped()
    {
        LoadScene("Final");
        Run(1f);
        // Presses on the extras panel or on the Head are recorded in touching but never start a
        // touch.
        Frame(540, 100, true);
        Assert.Equal("ExtrasPanel", Control.touching.name);
        Assert.False(Control.touch_press || Control.touch_on);
        Frame(540, 1300, true);
        Assert.Equal("Head", Control.touching.name);
        Assert.False(Control.touch_press || Control.touch_on);
    }

    [Fact]
    public void GuiCameraPicksFirstThenTheRenderCamera()
    {
        LoadScene("Final");
        Run(1f);
        // Shifting the GUI camera does not stop the hit area being found, since it is picked
        // through the render camera; with DontUseRendercam set it is no longer found, while the
        // extras panel still is, through the GUI camera.
        Control.GUICam.transform.position = new Vector3(0, 100, -10);
        Frame(348, 1088, true);
        Assert.Equal("HitArea_LEFT", Control.touching.name);
        Frame(348, 1088, false);
        Control.GUICam.transform.position = new Vector3(0, 0, -10);
        Control.DontUseRendercam = true;
        Frame(348, 1088, true);
        Assert.Null(Control.touching);
        Frame(540, 100, true);
        Assert.Equal("ExtrasPanel", Control.touching.name);
    }

    [Fact]
    public void PinchAndWheelZoom()
    {
        LoadScene("Final");
        Run(1f);
        // The fingers were at 346 and 734 and now sit 280 px apart, 108 px closer; the test
        // expects a zoom of 5 from that.
        Input.SetTouches(T(400, 960, 54), T(680, 960, -54));
        Run(0.01f);
        Assert.Equal(5f, Control.zoom, 3);
        Assert.True(Control.zoom_mode);
        // While zoom mode lasts, a single touch neither zooms nor picks anything; the mode ends
        // only once no touch is left.
        Input.SetTouches(T(348, 1088));
        Run(0.01f);
        Assert.True(Control.zoom_mode);
        Assert.Equal(0f, Control.zoom);
        Assert.Null(Control.touching);
        Input.SetTouches();
        Run(0.01f);
        Assert.False(Control.zoom_mode);
        // A wheel step of 0.1 gives zoom -1 and -0.1 gives +1, and a mouse press still picks while
        // the wheel zooms.
        Input.SetAxis("Mouse ScrollWheel", 0.1f);
        Frame(348, 1088, true);
        Assert.Equal(-1f, Control.zoom);
        Assert.Equal("HitArea_LEFT", Control.touching.name);
        Input.SetAxis("Mouse ScrollWheel", -0.1f);
        Run(0.01f);
        Assert.Equal(1f, Control.zoom);
    }
}
