/*
 * Code-behind for an agent user control that starts up its view model when the control loads,
 * tears it down when it unloads, and passes reason-code selection changes to it. On load it
 * subscribes the combo box handler. For any client type other than Softphone it then runs the
 * Teams initialization. For Softphone it initializes the contact manager, looks up the agent's
 * contact by SIP URI and passes that contact to InitAsync. Unload removes the handler and awaits
 * UninitAsync, and each handler catches and logs exceptions instead of letting them escape.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CommunityToolkit.Mvvm.DependencyInjection;
using Solsaren.Jalvatra.Client.GUI.Interface;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.ViewModel;

namespace Solsaren.Jalvatra.Snapper.View
{
    /// <summary>
    ///     Interaction logic for AgentViewV8.xaml
    /// </summary>
    public partial class AgentViewV8 : UserControl
    {
        private static readonly Logger _log = new(nameof(AgentViewV8));
        private AgentViewModel? _agentViewModel;

        public AgentViewV8()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        protected AgentViewModel Model
        {
            // The DataContext is cast on first access and cached, so a DataContext replaced later
            // is not seen. A DataContext of another type throws here, and a null one fails at the
            // first member access, which the handlers' catch blocks log.
            get { return _agentViewModel ??= (AgentViewModel) DataContext; }
        }

        private async void OnLoaded(object sender, RoutedEventArgs args)
        {
            try
            {
                if (Model.ClientType != ClientType.Softphone)
                {
                    // The handler is subscribed before the awaited initialization, so selection
                    // changes raised while it runs already reach the model.
                    ReasonCodeComboBox.SelectionChanged += OnReasonCodeComboBoxSelectionChanged;

                    await Model.InitAsyncTeams();
                }
                else
                {
                    ReasonCodeComboBox.SelectionChanged += OnReasonCodeComboBoxSelectionChanged;

                    var guiContactManager = Ioc.Default.GetRequiredService<IContactManager>();
                    await guiContactManager.InitializeAsync();

                    // Agent is asserted non-null; if it is null the lookup throws, the catch logs
                    // it, and InitAsync is never called.
                    var contact = await guiContactManager.GetContactBySipUriAsync(Model.Agent!.SipUri);
                    await Model.InitAsync(contact);
                }
            }
            catch (Exception e)
            {
                _log.Error("OnLoaded error", e);
            }
        }

        private async void OnUnloaded(object sender, RoutedEventArgs args)
        {
            try
            {
                ReasonCodeComboBox.SelectionChanged -= OnReasonCodeComboBoxSelectionChanged;

                await Model.UninitAsync();
            }
            catch (Exception e)
            {
                _log.Error("OnUnloaded error", e);
            }
        }

        // here are events that synchronously occurred from view to the model
        private void OnReasonCodeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            try
            {
                // This runs synchronously on the UI thread, and exceptions from the command are
                // logged only.
                Model.OnRemotePresenceChangeCommand(args);
            }
            catch (Exception e)
            {
                _log.Error("OnReasonCodeComboBoxSelectionChanged error", e);
            }
        }
    }
}
