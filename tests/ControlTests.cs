using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ControlTests : GameTest
{
    readonly ITestOutputHelper o;
    public ControlTests(ITestOutputHelper o) { this.o = o; }
    [Fact]
    public void Probe()
    {
        Debug.Reset();
        LoadScene("Final");
        Run(1.5f);
        foreach (var l in Debug.Lines) o.WriteLine(l.Length > 400 ? l.Substring(0, 400) : l);
        var f = Fight.Instance;
        o.WriteLine("state " + f.state + " cam " + Camera.main + " gui " + Control.GUICam);
        var ha = Object.FindObjectsOfType<HitArea>();
        foreach (var h in ha) { var p = Camera.main.WorldToScreenPoint(h.transform.position); o.WriteLine(h.name + " " + p); }
        o.WriteLine("tap " + Object.FindObjectOfType<TapCool>());
    }
}
