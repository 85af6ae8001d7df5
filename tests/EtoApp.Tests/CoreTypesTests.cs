using Microsoft.FSharp.Core;
using WelsaRen;
using Xunit;

namespace EtoApp.Tests;

public class CoreTypesTests
{
    [Fact]
    public void SettingsWrittenToAFileAreReadBackByANewStorageAndClearEmptiesIt()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "settings.json");
        var storage = CoreTypes.createFileStringStorage(file);

        FSharpFunc<string, string>.InvokeFast(storage.Set, "Name", "laptop");
        FSharpFunc<string, string>.InvokeFast(storage.Set, "Theme", "Dark");
        FSharpFunc<string, string>.InvokeFast(storage.Set, "Name", "desk");

        var reopened = CoreTypes.createFileStringStorage(file);
        Assert.Equal("desk", reopened.Get.Invoke("Name"));
        Assert.Equal(CoreTypes.Theme.Dark, reopened.GetTheme());
        Assert.Null(reopened.Get.Invoke("DeviceId"));

        reopened.Clear.Invoke(null);
        Assert.Null(CoreTypes.createFileStringStorage(file).Get.Invoke("Name"));
        Assert.Equal(CoreTypes.Theme.Light, reopened.GetTheme());
    }

    [Fact]
    public void AStoredPrivateKeyIsKeptAndABadOneReplaced()
    {
        var storage = CoreTypes.createFileStringStorage(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));

        byte[] key = storage.CreateOrGetPrivateKey();
        Assert.Equal(32, key.Length);
        Assert.Equal(key, storage.CreateOrGetPrivateKey());

        FSharpFunc<string, string>.InvokeFast(storage.Set, "PrivateKey", Shared.Security.ToURIBase64(new byte[5]));
        byte[] replaced = storage.CreateOrGetPrivateKey();
        Assert.Equal(32, replaced.Length);
        Assert.NotEqual(key, replaced);
    }
}
