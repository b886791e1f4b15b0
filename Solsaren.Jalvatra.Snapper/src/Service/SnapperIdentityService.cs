/*
 * Works out the signed-in agent's identity from the core's Self.Me, choosing which identity field
 * counts by client type and the configured TeamsIdentityProperty. UCMA clients use the SIP URI;
 * other clients use the user principal name, mail or SIP URI as configured. IsLoggedOn checks that
 * the chosen field is present, and AgentSipUri and AgentDisplayName return empty strings until it
 * holds.
 */
using Solsaren.Jalvatra.Client.Interface;
using Solsaren.Jalvatra.Client.Interface.Authentication;
using Solsaren.Jalvatra.Snapper.Configuration;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using System;

namespace Solsaren.Jalvatra.Snapper.Service
{
	public class SnapperIdentityService : IIdentityService
	{
		private readonly ICore _core;
		private readonly IConfigurationService _configurationService;

		private TeamsIdentityProperty _teamsIdentityProperty;

		public SnapperIdentityService(ICore core, ClientType clientType, IConfigurationService configurationService)
		{
			_core = core ?? throw new ArgumentNullException(nameof(core));
			ClientType = clientType;
			_configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));

			var generalModule = configurationService.GerneralModule;
			// A missing setting falls back to SipUri; text that does not parse leaves the enum's
			// default value.
			System.Enum.TryParse(generalModule.Value("TeamsIdentityProperty")?.Value ?? TeamsIdentityProperty.SipUri.ToString(), out _teamsIdentityProperty);
		}

		public ISelf Self => _core.Self;

		public ClientType ClientType { get; private set; }

		public bool IsLoggedOn
		{
			get
			{
				if (_core.Self?.Me == null)
				{
					return false;
				}

				// UCMA clients ignore the configured identity property.
				if (ClientType == ClientType.UCMA)
				{
					return _core.Self.Me.SipUri != null;
				}
				else
				{
					switch (_teamsIdentityProperty)
					{
						case TeamsIdentityProperty.UserPrincipalName:
							return !string.IsNullOrEmpty(_core.Self.Me.UserPrincipalName);
						case TeamsIdentityProperty.Email:
							return !string.IsNullOrEmpty(_core.Self.Me.Mail);
						case TeamsIdentityProperty.SipUri:
						// Any other configured value is treated like SipUri.
						default:
							return _core.Self.Me.SipUri != null;
					}
				}
			}
		}

		public string AgentSipUri
		{
			get
			{
				// The IsLoggedOn check guarantees the chosen field is set before it is
				// dereferenced below.
				if (!IsLoggedOn)
				{
					return string.Empty;
				}

				if (ClientType == ClientType.UCMA)
				{
					return _core.Self.Me.SipUri.Uri;
				}
				else
				{
					switch (_teamsIdentityProperty)
					{
						case TeamsIdentityProperty.UserPrincipalName:
							return $"sip:{_core.Self.Me.UserPrincipalName.ToLower()}";
						case TeamsIdentityProperty.Email:
							return $"sip:{_core.Self.Me.Mail.ToLower()}";
						case TeamsIdentityProperty.SipUri:
						default:
							return _core.Self.Me.SipUri.Uri;
					}
				}
			}
		}

		public string AgentDisplayName
		{
			get
			{
				if (!IsLoggedOn)
				{
					return string.Empty;
				}

				return _core.Self.Me.DisplayName;
			}
		}
	}
}
