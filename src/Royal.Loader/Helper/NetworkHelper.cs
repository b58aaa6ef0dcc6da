using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CytaTro.Server.DraroTec.Helper
{
	public abstract class NetworkHelper
	{
		public static List<string> GetLocalIPv4(NetworkInterfaceType interfaceType)
		{
			List<string> addresses = new List<string>();
			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (networkInterface.NetworkInterfaceType == interfaceType && networkInterface.OperationalStatus == OperationalStatus.Up)
				{
					addresses.AddRange(networkInterface.GetIPProperties().UnicastAddresses
						.Where(unicast =>
						{
							AddressFamily family = unicast.Address.AddressFamily;
							return family == AddressFamily.InterNetwork || family == AddressFamily.InterNetworkV6;
						})
						.Select(unicast => unicast.Address.ToString()));
				}
			}
			return addresses;
		}

		public static bool DestinationIsLocalhost(List<string> localAddresses, string destination)
		{
			try
			{
				if (string.Equals(destination, StringTable.Get(10085)))
				{
					destination = StringTable.Get(9325);
				}
				IPAddress[] destinationAddresses = Dns.GetHostAddresses(destination);
				IPAddress[] hostAddresses = Dns.GetHostAddresses(Dns.GetHostName());
				foreach (IPAddress address in destinationAddresses)
				{
					if (IPAddress.IsLoopback(address))
					{
						return true;
					}
					if (hostAddresses.Contains(address))
					{
						return true;
					}
				}
			}
			catch
			{
			}
			return localAddresses.Contains(destination, StringComparer.OrdinalIgnoreCase);
		}

		protected NetworkHelper()
		{
		}
	}
}
