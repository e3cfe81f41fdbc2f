using VD.Core.Interfaces;

namespace TelmeLin.Common
{
	/// <summary>
	/// The Mac app's part in encrypting the TalviNia service's token; the core asks it for nothing
	/// more than being there.
	/// </summary>
	public class TalviNiaTokenCryptor : ITalviNiaTokenCryptor
	{
	}
}
