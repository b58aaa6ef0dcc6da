using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringTable
{
	private static readonly Dictionary<int, string> strings;

	static StringTable()
	{
		MemoryStream memoryStream = new MemoryStream();
		Inflater.Inflate(typeof(StringTable).GetTypeInfo().Assembly.GetManifestResourceStream(DecodeResourceName(0)), memoryStream);
		memoryStream.Position = 0;
		long length = memoryStream.Length;
		BinaryReader binaryReader = new BinaryReader(memoryStream);
		strings = new Dictionary<int, string>();
		while (memoryStream.Position < length)
		{
			int id = ((int)memoryStream.Position + 47) ^ 9822;
			strings.Add(id, binaryReader.ReadString());
		}
	}

	public static string Get(int id)
	{
		return strings[id];
	}

	private static string DecodeResourceName(int key)
	{
		char[] chars = "íËÛÊâ".ToCharArray();
		for (int i = chars.Length - 1; i >= 0; i--)
		{
			chars[i] = (char)(chars[i] ^ 143 ^ key);
		}
		return new string(chars);
	}
}
