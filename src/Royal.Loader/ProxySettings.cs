using System.Xml.Serialization;

namespace CytaTro.Server.DraroTec
{
	[XmlType("ProxySettings")]
	public class ProxySettings
	{
		public string Hostname { get; set; }

		public int Port { get; set; }

		public string Username { get; set; }

		public ProxySettings()
		{
			Hostname = "";
			Username = "";
		}
	}
}
