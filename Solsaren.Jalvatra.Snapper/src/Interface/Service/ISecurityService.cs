using System.Threading.Tasks;
using System.Windows;
using Solsaren.Jalvatra.Client.Security;

namespace Solsaren.Jalvatra.Snapper.Interface.Service
{
	/// <summary>
	/// The access-control sign-in of the program: signs in at start, keeps the tokens renewed, and
	/// signs out or gives up the tokens at the end.
	/// </summary>
	public interface ISecurityService
	{
		SecurityTokenManager SecurityTokenManager { get; }

		Task ServiceInitAsync(Application app);

		Task ServiceLogoutAsync(bool isClosingApplication = false);

		/// <summary>
		/// Revokes the refresh token, so a crashed program leaves no session that can be renewed.
		/// </summary>
		Task ServiceInvalidateTokensAsync();
	}
}
