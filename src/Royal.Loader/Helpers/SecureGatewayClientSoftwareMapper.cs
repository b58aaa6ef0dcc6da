using System.Collections.Generic;

namespace CytaTro.Server.DraroTec.Helpers
{
	public class SecureGatewayClientSoftwareMapper
	{
		private static Dictionary<string, string> clientSoftwareNames;

		static SecureGatewayClientSoftwareMapper()
		{
			clientSoftwareNames = new Dictionary<string, string>();
			clientSoftwareNames.Add(StringTable.Get(10083), StringTable.Get(9315));
			clientSoftwareNames.Add(StringTable.Get(9228), StringTable.Get(9267));
			clientSoftwareNames.Add(StringTable.Get(9425), StringTable.Get(9454));
			clientSoftwareNames.Add(StringTable.Get(9379), StringTable.Get(9597));
			clientSoftwareNames.Add(StringTable.Get(9493), StringTable.Get(9472));
		}

		public static string Map(string clientSoftware)
		{
			if (string.IsNullOrEmpty(clientSoftware))
			{
				return string.Empty;
			}
			if (clientSoftwareNames.ContainsKey(clientSoftware))
			{
				return clientSoftwareNames[clientSoftware];
			}
			return clientSoftware;
		}
	}
}
