/*
 * Checks the SimpleJSON parser and its writers: a parsed reply and its compact text, malformed
 * texts that must throw, and how single values are written as text and in binary.
 */
using System;
using System.IO;
using SimpleJSON;
using Xunit;

public class JsonTests {
	[Fact]
	public void ParsesAReplyAndWritesItBack() {
		var o = JSON.Parse(" {\"a\": {\"b\": [12, -2.5, true, false, null, \"x\\\"\\n\\u0131/\"]}, \"c\" : \"d\"} ");
		var list = o["a"]["b"];
		Assert.Equal(6, list.Count);
		Assert.Equal(12, list[0].AsInt);
		Assert.Equal(-2.5, list[1].AsDouble);
		Assert.True(list[2].AsBool);
		Assert.False(list[3].AsBool);
		// A JSON null reads as a null node, as a missing key does.
		Assert.Null(list[4]);
		Assert.Equal("x\"\nı/", list[5].Value);
		Assert.Equal("d", o["c"].Value);
		Assert.Null(o["missing"]);
		// Written with no spaces; the quote and the newline are escaped again, but ı stays a raw
		// character.
		Assert.Equal("{\"a\":{\"b\":[12,-2.5,true,false,null,\"x\\\"\\nı/\"]},\"c\":\"d\"}", o.ToJSON(0));
	}

	[Theory]
	[InlineData("")]
	[InlineData("{\"a\":1")]
	[InlineData("{\"a\" 1}")]
	[InlineData("[1,]")]
	[InlineData("\"abc")]
	[InlineData("\"\\q\"")]
	[InlineData("\"\\u12\"")]
	[InlineData("tru")]
	[InlineData("{} 2")]
	public void TextThatIsNotJsonThrows(string text) {
		Assert.ThrowsAny<FormatException>(() => JSON.Parse(text));
	}

	[Fact]
	public void DataIsWrittenWithTheTagOfItsValue() {
		Assert.Equal("true", new JSONData(true).ToJSON(0));
		Assert.Equal("7", new JSONData(7).ToJSON(0));
		Assert.Equal("\"7\"", new JSONData("7").ToJSON(0));

		var stream = new MemoryStream();
		var writer = new BinaryWriter(stream);
		new JSONData(7).Serialize(writer);
		new JSONData(1.5f).Serialize(writer);
		JSON.Parse("false").Serialize(writer);
		new JSONData("yedi").Serialize(writer);
		stream.Position = 0;
		var reader = new BinaryReader(stream);
		// In binary each value is one tag byte followed by its payload: an Int32, a Single, a
		// Boolean or a length-prefixed string. A parsed false keeps the bool tag.
		Assert.Equal(JSONBinaryTag.IntValue, (JSONBinaryTag)reader.ReadByte());
		Assert.Equal(7, reader.ReadInt32());
		Assert.Equal(JSONBinaryTag.FloatValue, (JSONBinaryTag)reader.ReadByte());
		Assert.Equal(1.5f, reader.ReadSingle());
		Assert.Equal(JSONBinaryTag.BoolValue, (JSONBinaryTag)reader.ReadByte());
		Assert.False(reader.ReadBoolean());
		Assert.Equal(JSONBinaryTag.Value, (JSONBinaryTag)reader.ReadByte());
		Assert.Equal("yedi", reader.ReadString());
	}
}
