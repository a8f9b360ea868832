using System.Collections.Generic;
using Newtonsoft.Json;
using Xunit;

public class ServerClientTests : GameTest
{
    [Fact]
    public void ARequestEncryptedByServerManagerDecryptsBack()
    {
        string json = "{\"cmd\":\"user.login\",\"userID\":7,\"pass\":\"s\u00e9cret\"}";
        string first = ServerManager.BouncyCastleEncrypt(json, out string iv1);
        string second = ServerManager.BouncyCastleEncrypt(json, out string iv2);

        Assert.NotEqual(iv1, iv2);
        Assert.NotEqual(first, second);
        Assert.DoesNotContain("user.login", first);
        Assert.Equal(json, ServerManager.BouncyCastleDecrypt(first, iv1));
    }

    [Fact]
    public void AReplyIsAppliedToTheLocalUser()
    {
        UseGameData();
        LoadBindata();
        BlitzHelper.currentUser = new LocalUser(7, "Tester", "s", 0, new Dictionary<int, long> { { 1, 10 }, { 2, 500 } },
            new Dictionary<int, int> { { 3, 1 } }, new Dictionary<int, Character>(), new Dictionary<int, int>(), null, new Dictionary<int, Pet>(),
            new int[0], 0, 0, 0, null, null, null, null, new[] { 1 }, 0, null);
        // As ServerManager reads a reply: "[]" is null, booleans may be numbers.
        string text = "{\"success\":1,\"currency\":{\"1\":25,\"2\":450},\"itemsAdded\":[{\"itemID\":3,\"quantity\":2},{\"itemID\":1,\"quantity\":1}],\"removedItems\":[]}".Replace("[]", "null");
        var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        settings.Converters.Add(new ServerManager.BoolConverter());
        var reply = JsonConvert.DeserializeObject<ServerObjects.ServerObj_Response>(text, settings);
        string raw = null;
        ServerObjects.ServerObj_Response processed = null;

        new ServerResponseHandler().ProcessWWWResponse("test", text, reply, t => raw = t, r => processed = r);

        Assert.Same(reply, processed);
        Assert.Equal(text, raw);
        Assert.Equal(25, BlitzHelper.currentUser.currency[1]);
        Assert.Equal(450, BlitzHelper.currentUser.currency[2]);
        Assert.Equal(3, BlitzHelper.currentUser.items[3]);
        Assert.Equal(1, BlitzHelper.currentUser.items[1]);
    }
}
