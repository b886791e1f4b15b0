using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Snapper.Tests.Services;
using Solsaren.Jalvatra.Client.Generic;
using Solsaren.Jalvatra.Snapper.Service;
using Xunit;

namespace Snapper.Tests.AutoAnswer
{
    /// <summary>
    /// The automatic answer as App starts it (AutoAnswerService.Init after the conversation
    /// service), over calls that ring in the Skype for Business client, direct or offered by the
    /// contact centre.
    /// </summary>
    [Collection(CallsCollection.Name)]
    public class AutoAnswerServiceTests : IAsyncLifetime
    {
        private static readonly TimeSpan _timeout = TimeSpan.FromSeconds(5);

        private AgentWorkplace _workplace;

        public async Task InitializeAsync()
        {
            _workplace = await AgentWorkplace.OpenAsync();
            new AutoAnswerService().Init();
        }

        public Task DisposeAsync()
        {
            _workplace.Dispose();
            return Task.CompletedTask;
        }

        [Fact]
        public async Task With_automatic_answer_on_a_ringing_call_is_accepted_once_the_interval_is_over()
        {
            Settings(automaticAnswer: true, uccOnly: false, interval: 1);
            var clock = Stopwatch.StartNew();

            var call = await _workplace.DirectCallAsync("sip:caller@contoso.com");

            await Task.Delay(500);
            Assert.Equal(ModalityState.Notified, call.Voice.State);
            Assert.True(await AgentWorkplace.EventuallyAsync(() => call.Voice.State == ModalityState.Connected, _timeout));
            // The runtime's timers count on a coarser clock than the stopwatch, so the interval's
            // delay may end a tick (a few milliseconds) before the stopwatch reaches it.
            Assert.True(clock.Elapsed >= TimeSpan.FromSeconds(1) - TimeSpan.FromMilliseconds(20));
        }

        [Fact]
        public async Task With_automatic_answer_off_the_call_keeps_ringing()
        {
            Settings(automaticAnswer: false, uccOnly: false, interval: 1);

            var call = await _workplace.DirectCallAsync("sip:caller@contoso.com");

            await Task.Delay(2000);
            Assert.Equal(ModalityState.Notified, call.Voice.State);
        }

        /// <summary>
        /// The UCC switch limits the answer to the calls the contact centre offers; on its own, as
        /// the settings page lets it be, it answers those too.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task With_only_contact_centre_calls_a_direct_call_is_left_ringing_and_an_offered_one_accepted(bool automaticAnswer)
        {
            Settings(automaticAnswer, uccOnly: true, interval: 1);

            var direct = await _workplace.DirectCallAsync("sip:caller@contoso.com");
            var (_, offered) = await _workplace.CustomerCallsAsync("tel:+31201234567");

            Assert.True(await AgentWorkplace.EventuallyAsync(() => offered.Voice.State == ModalityState.Connected, _timeout));
            await Task.Delay(500);
            Assert.Equal(ModalityState.Notified, direct.Voice.State);
        }

        private void Settings(bool automaticAnswer, bool uccOnly, int interval)
        {
            var general = _workplace.Configuration.GerneralModule;
            general.Value("EnableAutomaticAnswer").Value = automaticAnswer.ToString();
            general.Value("EnableAutomaticUccAnswer").Value = uccOnly.ToString();
            general.Value("AutomaticAnswerInterval").Value = interval.ToString();
            general.Commit();
        }
    }
}
