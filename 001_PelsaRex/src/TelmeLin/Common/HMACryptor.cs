using System.Security.Cryptography;

namespace TelmeLin.Common
{
	/// <summary>
	/// The HMAC-SHA1 that the Twitter requests are signed with; TwitterIntegrationHelper sets its
	/// key from the consumer and token secrets.
	/// </summary>
	public class HMACryptor : HMACSHA1
	{
	}
}
