/*
 * Checks that the sound toggle is saved in PlayerPrefs, carried into the next scene and applied to
 * AudioListener.volume, and that loading getimage keeps one pending reminder.
 */
using System;
using UnityEngine;
using Xunit;

public class SettingsTests : GameTest
{
    [Fact]
    public void SoundToggleIsSavedAndApplied()
    {
        LoadScene("title");
        var s = UnityEngine.Object.FindObjectOfType<SoundOnOff>();
        Assert.False(s.off.activeSelf);
        Assert.Equal(1f, AudioListener.volume);
        // Turning sound off mutes the listener, and the choice is restored in Final; toggling back
        // stores sound = 1.
        s.Toggle();
        Assert.True(s.off.activeSelf);
        Assert.Equal(0f, AudioListener.volume);
        LoadScene("Final");
        Assert.True(UnityEngine.Object.FindObjectOfType<SoundOnOff>().off.activeSelf);
        Assert.Equal(0f, AudioListener.volume);
        UnityEngine.Object.FindObjectOfType<SoundOnOff>().Toggle();
        Assert.Equal(1, PlayerPrefs.GetInt("sound"));
        Assert.Equal(1f, AudioListener.volume);
    }

    [Fact]
    public void ReminderSetForNextMondayOrThursdayAtMostHourly()
    {
        LoadScene("getimage");
        var pending = AndroidNotificationManager.Instance.Pending;
        var n = Assert.Single(pending);
        // The reminder fires at 18:30 on the next Monday or Thursday, today included, within two
        // seconds.
        var due = DateTime.Today.AddHours(18.5);
        while (due.DayOfWeek != DayOfWeek.Monday && due.DayOfWeek != DayOfWeek.Thursday) due = due.AddDays(1);
        Assert.InRange((n.FireTime - due).TotalSeconds, -2, 2);
        Assert.Contains("OLD FACE TALKING", n.Message);
        // A reminder set 50 minutes ago is kept; one set 70 minutes ago is replaced by a new id.
        PlayerPrefs.SetString("lastNotifDtTicks", DateTime.Now.AddMinutes(-50).ToString());
        LoadScene("getimage");
        Assert.Equal(n.Id, Assert.Single(pending).Id);
        PlayerPrefs.SetString("lastNotifDtTicks", DateTime.Now.AddMinutes(-70).ToString());
        LoadScene("getimage");
        Assert.NotEqual(n.Id, Assert.Single(pending).Id);
    }
}
