/*
 * Animates a wrap-up countdown bar with one width animation that is built once. The animation
 * restarts when the wrap-up view model raises Start or AgentDischarge, or when the control resizes
 * while wrap-up time remains, and Stop halts it. Each restart derives the starting width from the
 * remaining and total wrap-up seconds and shrinks the bar to zero over the remaining time.
 * Storyboard work goes through the application dispatcher, so these events can be raised from any
 * thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Solsaren.Jalvatra.Generic;
using Solsaren.Jalvatra.Snapper.ViewModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Application = System.Windows.Application;

namespace Solsaren.Jalvatra.Snapper.View;

/// <summary>
/// Interaction logic for WrapupV8.xaml
/// </summary>
public partial class WrapupV8 : UserControl
{
    private static readonly Logger _log = new(nameof(WrapupV8));

    private readonly Storyboard _countDownStoryboard;

    private double _wrapupSeconds;
    private double _wrapupTotalSeconds;

    public WrapupV8()
    {
        this.InitializeComponent();
        DoubleAnimation animation = new DoubleAnimation();
        Storyboard.SetTargetProperty(animation, new System.Windows.PropertyPath(WidthProperty));
        this._countDownStoryboard = new();
        this._countDownStoryboard.Children.Add(animation);
        WrapupViewModel.Start += this.OnWrapupStart;
        WrapupViewModel.Stop += this.OnWrapupStop;
        WrapupViewModel.AgentDischarge += this.OnAgentDischarge;
    }

    protected WrapupViewModel WrapupViewModel => Ioc.Default.GetRequiredService<MainViewModelV8>().DashboardViewModel.Wrapup;

    private void OnWrapupStart(object sender, System.EventArgs e)
    {
        this.UpdateStoryBoard();
    }

    private void OnWrapupStop(object sender, System.EventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            this._countDownStoryboard.Stop(this.CountDownWrapup);
        });
    }

    private void OnAgentDischarge(object sender, System.EventArgs e)
    {
        this.UpdateStoryBoard();
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // A restart rescales the bar to the new TimeGrid width; with no time remaining there is
        // nothing to animate.
        if (this.WrapupViewModel.Wrapup.TotalSeconds > 0)
        {
            this.UpdateStoryBoard();
        }
    }

    private void UpdateStoryBoard()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            this._wrapupSeconds = this.WrapupViewModel.Wrapup.TotalSeconds;
            // A zero WrapupTotal falls back to the remaining seconds, so the bar starts full.
            this._wrapupTotalSeconds = this.WrapupViewModel.WrapupTotal != TimeSpan.Zero ? this.WrapupViewModel.WrapupTotal.TotalSeconds : this._wrapupSeconds;

            // The width is proportional to remaining over total time. For example, 30 of 120
            // seconds in a 400-wide grid gives 100, and remaining time above the total is capped
            // at full width.
            double countDownGridWidth = this._wrapupSeconds > this._wrapupTotalSeconds ? this.TimeGrid.ActualWidth : (this.TimeGrid.ActualWidth / this._wrapupTotalSeconds) * this._wrapupSeconds;

            DoubleAnimation doubleAnimation = (DoubleAnimation)this._countDownStoryboard.Children[0];
            doubleAnimation.To = 0;
            doubleAnimation.From = countDownGridWidth;
            doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(this._wrapupSeconds));

            // Passing true makes the storyboard controllable, which Stop on CountDownWrapup needs.
            this._countDownStoryboard.Begin(this.CountDownWrapup, true);
        });
    }
}
