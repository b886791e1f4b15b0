using System.Threading.Tasks;
using System.Windows;
using Microsoft.Toolkit.Uwp.Notifications;
using Solsaren.Jalvatra.Snapper.Enum;
using Solsaren.Jalvatra.Snapper.Messages;

namespace Solsaren.Jalvatra.Snapper.Service
{
    /// <summary>
    /// The launched instance's side of the pipe.
    /// </summary>
    public partial class PipelineService
    {
        private const int _RUNNING_SNAPPER_TIMEOUT = 5000;
        private const int _STARTING_SNAPPER_TIMEOUT = 60000;

        /// <summary>
        /// A protocol launch hands its arguments to the Snapper of this session. A second sender
        /// (Snapper was already running) ends once they are handed over, before any window shows;
        /// otherwise this instance starts as Snapper and gets them itself once its own
        /// MainViewModel listens.
        /// </summary>
        public void RegisterClient(string[] args, Application application, bool isSecondSender)
        {
            _log.Debug(nameof(RegisterClient) + " " + isSecondSender);

            var message = new PipelineMessage(PipelineMessageType.Call, args);
            if (!isSecondSender)
            {
                // A click on one of Snapper's toasts after Snapper closed starts it with the
                // toast's own argument, which is no link.
                if (ToastNotificationManagerCompat.WasCurrentProcessToastActivated())
                {
                    return;
                }

                Task.Run(() => Send(message, _STARTING_SNAPPER_TIMEOUT));
                return;
            }

            Send(message, _RUNNING_SNAPPER_TIMEOUT);
            application.Shutdown();
        }
    }
}
