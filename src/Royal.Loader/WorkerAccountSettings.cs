using System.Xml.Serialization;

namespace CytaTro.Server.DraroTec
{
	[XmlType("WorkerAccountSettings")]
	public class WorkerAccountSettings
	{
		[XmlElement("UserName")]
		public string Username { get; set; }

		public string Password { get; set; }

		public WorkerAccountSettings()
		{
			Username = "";
			Password = "";
		}
	}
}
