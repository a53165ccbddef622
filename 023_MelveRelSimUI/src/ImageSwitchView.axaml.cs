/*
 * Turns a press on the image into a signal, using the view model's currently active state for the
 * sender classifier and the signal id and name. The message is queued to the scheduler under the
 * view model's instance id.
 */
using System.Diagnostics.CodeAnalysis;
using MelveRel.Engine.SchedulingEngine.MQ;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using MelveRel.Sim.UI.ViewModels;

namespace MelveRel.Sim.UI;

public partial class ImageSwitchView : ReactiveUserControl<ImageSwitchViewModel>
{
    public ImageSwitchView()
    {
        InitializeComponent();
    }

    private void ImageControl_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is ImageSwitchViewModel vm)
        {
            var activeState = vm.CurrentActive;
            // With no active state, nothing is sent.
            if (activeState == null)
                return;
            var instanceId = vm.InstanceId;
            var e1 = new SignalMessageEventArg();
            e1.Sender = activeState.Classifier;
            e1.Message = new SignalMessage() { SendType = SignalSendType.Signal, Id = activeState.Signal,Name = activeState.SignalName};
            SchedulingMQ.SendMessage(instanceId, e1);

        }            
    }
}
