using Solsaren.Jalvatra.Client.Core.SDK.Interface;

namespace Solsaren.Jalvatra.Client.SDK
{
    /// <summary>
    /// A plug-in of the program: the plug-in manager loads it and hands it the client API.
    /// </summary>
    public interface ISolsarenClientPlugin
    {
        void Init(ISolsarenClientApi solsarenClientApi);
    }
}
