/*
 * Checks library helpers with no servers running: the chat message byte codec in its common and
 * plugin forms, FormatterHelper's JSON, binary and dictionary conversions and its color markup,
 * and the MD5 and level-experience helpers. Each test converts a value, then gathers the fields it
 * reads back into one array or string, so a single assertion reports every field at once.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DallaRo.Network.Common.Defines.Chat;
using MessageColor = DallaRo.Network.Plugin.Defines.MessageColor;
using DallaRo.Network.Plugin.Lobby.Models;
using DallaRo.Network.Plugin.Utils;
using DallaRo.Network.Server.DataBase.Tools;
using VeldaNo.DB;
using Xunit;
using CommonChatMessage = DallaRo.Network.Common.Models.Chat.ChatMessage;
using PluginChatMessage = DallaRo.Network.Plugin.Lobby.Models.ChatMessage;

public class ChatMessageTests
{
    [Fact]
    public void CommonChatMessageGoesToBytesAndBack()
    {
        // The name and body are non-ASCII and the body holds a '#', the separator ToMsgString
        // uses, so the byte form must carry such text intact and must not split on it.
        byte[] data = new CommonChatMessage(MessageHeader.ALL, "玩家", 12, "你好#1").ToMsgData();
        var read = new CommonChatMessage(data);

        // MessageHeader.ALL reads back as the text code "AL", and the level comes back as a
        // ushort.
        Assert.Equal(new object[] { "AL", "玩家", (ushort)12, "你好#1" }, new object[] { read.msgHeader, read.userName, read.userLevel, read.msgBody });
        // Dropping the last byte must make reading throw EndOfStreamException rather than return a
        // shortened body, so the reader needs every written byte.
        Assert.Throws<EndOfStreamException>(() => new CommonChatMessage(data.Take(data.Length - 1).ToArray()));
    }

    [Fact]
    public void CommonToMsgStringJoinsTheFieldsWithHashes()
    {
        Assert.Equal("Msg AL#bob#3#hi", new CommonChatMessage("AL", "bob", 3, "hi").ToMsgString());
    }

    [Fact]
    public void PluginChatMessageReadsWhatTheServerWrites()
    {
        // The plugin type reads bytes written by the common type, so the two layouts have to stay
        // in step; OFFICAL_ANNOUNCEMENT reads back as "OA".
        var read = new PluginChatMessage(new CommonChatMessage(MessageHeader.OFFICAL_ANNOUNCEMENT, "官方", 1, "维护#通知").ToMsgData());

        Assert.Equal(new object[] { "OA", "官方", (ushort)1, "维护#通知" }, new object[] { read.msgHeader, read.userName, read.userLevel, read.msgBody });
    }
}

public class FormatterHelperTests
{
    [Fact]
    public void RoomsGoToJsonAndBack()
    {
        // Only the second room sets a name, so the first one shows the type's default name, and
        // the second shows isPlaying's default of false.
        var rooms = new List<GameRoomInfo> { new GameRoomInfo { guid = 7, isPlaying = true }, new GameRoomInfo { guid = 8, roomName = "高手房" } };

        var read = FormatterHelper.FromJson<GameRoomInfo>(FormatterHelper.ToJson(rooms));

        Assert.Equal(new[] { "7 一个游戏房间 True", "8 高手房 False" }, read.Select(r => r.guid + " " + r.roomName + " " + r.isPlaying));
    }

    [Fact]
    public void BinarySerializeGoesBackAndBadBytesGiveNull()
    {
        // Guid and externalPort survive the binary round trip.
        var read = (GameRoomInfo)FormatterHelper.Deserialize(FormatterHelper.Serialize(new GameRoomInfo { guid = 9, externalPort = 7777 }));

        Assert.Equal(9UL, read.guid);
        Assert.Equal(7777, read.externalPort);
        // Bytes that don't form a serialized object give null, not an exception.
        Assert.Null(FormatterHelper.Deserialize(new byte[] { 1, 2, 3 }));
    }

    [Fact]
    public void SerializeToDictionaryGivesEachPropertyAsText()
    {
        var fields = FormatterHelper.SerializeToDictionary(new GameRoomInfo { guid = 5, isPlaying = true });

        // Assert.Equal compares the sequences in order, so the keys must follow GetProperties
        // order; an unset string property comes back as "".
        Assert.Equal(typeof(GameRoomInfo).GetProperties().Select(p => p.Name), fields.Keys);
        Assert.Equal(new[] { "5", "", "True" }, new[] { fields["guid"], fields["masterName"], fields["isPlaying"] });
    }

    [Fact]
    public void GetHtmlColorStringWrapsTheTextInTheColorsHex()
    {
        Assert.Equal("<color=#FFFF00FF>bob</color>", FormatterHelper.GetHtmlColorString("bob", MessageColor.USER_NAME));
    }
}

public class VeldaNoTests
{
    [Fact]
    public void GetMD5GivesTheUppercaseHexDigest()
    {
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5Tool.GetMD5("abc"));
    }

    [Fact]
    public void EachLevelNeedsTenMoreExpThanTheOneBefore()
    {
        // Level 1 needs 50 and level 5 needs 90, which is 40 more over four levels, or 10 per
        // level: at these points the need is 40 + 10 × level.
        Assert.Equal(new[] { 50, 90 }, new[] { DBGameConfig.GetNextLevelNeedExp(1), DBGameConfig.GetNextLevelNeedExp(5) });
    }
}
