/*
 * Checks the display getters of the server list models. Remote flag addresses become local asset
 * paths, grey ones when disabled, and the favourite, connection and group-name fields become image
 * paths and labels.
 */
using PelreLix;
using PelreLix.Models;
using Xunit;

public class DisplayValueTests
{
    const string Remote = "https://dalriren.com/flags/de.png";

    [Fact]
    public void ListRowsShowLocalImagesAndLabels()
    {
        var Row = new New_Servers { flag = Remote, enable = 1, is_favourited = true, isConnected = true };
        // The remote de.png maps to the local flag asset, and enable 0 switches to the gray_
        // prefixed asset.
        Assert.Equal("/DalriRen;component/Assets/flag/de.png", Row.flag);
        Assert.Equal("/Assets/new-favourite.png", Row.favSrc);
        Assert.Equal("Connected", Row.connect);
        Row.enable = 0;
        Row.is_favourited = false;
        Row.isConnected = false;
        Assert.Equal("/DalriRen;component/Assets/GreyFlags/gray_de.png", Row.flag);
        Assert.Equal("/Assets/new-unfavourite.png", Row.favSrc);
        Assert.Equal("Connect", Row.connect);

        // Server uses different favourite images from New_Servers.
        var Old = new Server { flag = Remote, is_favourited = true };
        Assert.Equal("/DalriRen;component/Assets/flag/de.png", Old.flag);
        Assert.Equal("/DalriRen;component/Assets/fav.png", Old.fav);
        Old.is_favourited = false;
        Assert.Equal("/DalriRen;component/Assets/nofav.png", Old.fav);
        Assert.Equal("/DalriRen;component/Assets/flag/de.png", new New_FastestServers { flag = Remote }.flag);
        // A New_FastestServers with no flag set reads as an empty string.
        Assert.Equal("", new New_FastestServers().flag);
    }

    [Fact]
    public void GroupNamedServersShowsAsCountries()
    {
        // Only the name Servers is renamed; other names and null pass through.
        Assert.Equal("Countries", new New_ParentServers { name = "Servers" }.name);
        Assert.Equal("Favourites", new New_ParentServers { name = "Favourites" }.name);
        Assert.Null(new New_ParentServers().name);
    }

    [Fact]
    public void OtherFlagAddressesPassThrough()
    {
        // A flag address from another host is returned unchanged.
        Assert.Equal("https://cdn.example/de.png", new Server { flag = "https://cdn.example/de.png" }.flag);
        // Server has no such default: reading an unset flag throws.
        Assert.Throws<System.NullReferenceException>(() => new Server().flag);
    }
}
