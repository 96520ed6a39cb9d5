/*
 * Describes an integration channel as a type name and an address string. The Is properties test
 * ChannelType against "TCP" and "FileSystem" with StringMatcher.ExactMatchNoCase. The Try methods
 * parse Address into a typed endpoint and return false when it does not fit.
 */
using Connecter.IPC;

namespace Connecter.Integration
{
	public class IntegrationEndpoint
	{
		public string ChannelType { get; private set; }
		public string Address { get; private set; }

		public bool IsTCPEndpoint
		{
			get {
				return StringMatcher.ExactMatchNoCase(ChannelType, "TCP");
			}
		}

		public bool IsFileSystemEndpoint
		{
			get {
				return StringMatcher.ExactMatchNoCase(ChannelType, "FileSystem");
			}
		}

		public IntegrationEndpoint(string channelType, string address)
		{
			ChannelType = channelType;
			Address = address;
		}

		public bool TryGetTcpEndpoint(out TcpEndpoint tcpEndpoint)
		{
			bool ok = false;
			tcpEndpoint = null;

			string[] splitted = Address.Split(new char[] { ':' });
			if (splitted.Length == 2) {
				string ip = splitted[0];
				int port;
				if (ip.IsNotNullOrEmpty() && int.TryParse(splitted[1], out port)) {
					tcpEndpoint = new TcpEndpoint(ip, port);
					ok = true;
				}
			}

			return ok;
		}

		public bool TryGetFileSystemEndpoint(out FileSystemEndpoint fileSystemEndpoint)
		{
			// Any non-empty address is accepted as a directory path; nothing is checked on disk.
			if (Address.IsNotNullOrEmpty()) {
				fileSystemEndpoint = new FileSystemEndpoint(Address.ToDirectoryPath());
				return true;
			}
			fileSystemEndpoint = null;
			return false;
		}
	}
}
