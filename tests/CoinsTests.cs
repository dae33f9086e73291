using UnityEngine;
using Xunit;

public class CoinsTests : GameTest
{
    [Fact]
    public void ModLolsRefusesToGoBelowZero()
    {
        LoadScene("Final");
        var shop = ShopManager.Instance;
        Assert.Equal(3, shop.lols);
        Assert.False(shop.ModLols(-4));
        Assert.Equal(3, shop.lols);
        Assert.True(shop.ModLols(-3));
        Assert.Equal(0, PlayerPrefs.GetInt("lols"));
    }
}
