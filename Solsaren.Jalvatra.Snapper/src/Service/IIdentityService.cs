using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;

namespace Solsaren.Jalvatra.Snapper.Service
{
	/// <summary>
	/// Who the agent is: the signed-in user of the client, and the SIP address and name the contact
	/// centres know the agent by.
	/// </summary>
	public interface IIdentityService
	{
		ISelf Self { get; }

		ClientType ClientType { get; }

		/// <summary>
		/// True once the client's user has the address the agent is identified by.
		/// </summary>
		bool IsLoggedOn { get; }

		/// <summary>
		/// Empty while not logged on.
		/// </summary>
		string AgentSipUri { get; }

		/// <summary>
		/// Empty while not logged on.
		/// </summary>
		string AgentDisplayName { get; }
	}
}
