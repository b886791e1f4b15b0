/*
 * Code-behind that connects an agent control to the AgentViewModel in its DataContext. On load it
 * subscribes to reason-code selection changes and initializes the view model. For Skype for
 * Business it first resolves the agent's GUI contact through the container's contact manager;
 * other client types use InitAsyncTeams. On unload it unsubscribes and uninitializes the view
 * model. Each async void handler catches and logs its exceptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Solsaren.Jalvatra.Client.GUI.Interface;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.FrameworkShared.Configuration.Enum;
using Solsaren.Jalvatra.Snapper.ViewModel;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace Solsaren.Jalvatra.Snapper.View;

/// <summary>
/// Interaction logic for AgentView.xaml
/// </summary>
public partial class AgentView : UserControl
{
    private static readonly Logger _log = new(nameof(AgentView));

    private AgentViewModel _agentViewModel;

    public AgentView()
    {
        this.InitializeComponent();
        this.Loaded += this.OnLoaded;
        this.Unloaded += this.OnUnloaded;
    }

    protected AgentViewModel Model
    {
        get
        {
            // The DataContext is read and cast only while the cache is null. A null context is
            // re-read on the next access, and a context that is not an AgentViewModel throws
            // InvalidCastException.
            if (this._agentViewModel is null)
            {
                this._agentViewModel = (AgentViewModel)this.DataContext;
            }

            return this._agentViewModel;
        }
    }

    private async void OnLoaded(object sender, RoutedEventArgs args)
    {
        try
        {
            // Both branches attach the same handler; only the initialization path depends on the
            // client type.
            if (this.Model.ClientType != ClientType.SkypeForBusiness)
            {
                this.ReasonCodeComboBox.SelectionChanged += this.OnReasonCodeComboBoxSelectionChanged;
                await this.Model.InitAsyncTeams();
            }
            else
            {
                this.ReasonCodeComboBox.SelectionChanged += this.OnReasonCodeComboBoxSelectionChanged;

                //Get contact for agentcontrol
                IContactManager guiContactManager = Ioc.Default.GetRequiredService<IContactManager>();
                // The contact manager is initialized before the lookup, and the agent's SIP URI
                // then selects the contact that is passed to InitAsync.
                await guiContactManager.InitializeAsync();
                IContact guiContact = await guiContactManager.GetContactBySipUriAsync(this.Model.Agent.SipUri);

                await this.Model.InitAsync(guiContact);
            }
        }
        catch (Exception e)
        {
            _log.Error("OnLoaded error", e, nameof(OnLoaded));
        }
    }

    private async void OnUnloaded(object sender, RoutedEventArgs args)
    {
        try
        {
            // Detaching here keeps a later reload from attaching the handler twice, and stops
            // selection changes from reaching a view model that is being torn down.
            this.ReasonCodeComboBox.SelectionChanged -= this.OnReasonCodeComboBoxSelectionChanged;
            await this.Model.UninitAsync();
        }
        catch (Exception e)
        {
            _log.Error("OnUnloaded error", e, nameof(OnUnloaded));
        }
    }

    private void OnReasonCodeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        try
        {
            //Set presence for agent
            this.Model.OnRemotePresenceChangeCommand(args);
        }
        catch (Exception e)
        {
            _log.Error("OnReasonCodeComboBoxSelectionChanged error", e, nameof(OnReasonCodeComboBoxSelectionChanged));
        }
    }
}
