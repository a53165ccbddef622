/*
 * Keeps a SelectableTextBlock's inlines in step with an observable collection of LogMessage
 * attached to it. A static constructor subscribes once to every change of the attached property.
 * OnSourceChanged unhooks the previous collection's handler and records a new per-block handler in
 * a weak table. It then attaches that handler to the new collection and triggers a rebuild. Every
 * change to the collection, of any kind, rebuilds the whole inline list on the UI thread.
 */
using MelveRel.Sim.Interfaces.Models;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

namespace MelveRel.Sim.UserControls.AttachedProperties
{
    public class SelectableTextBlockInlinesGenerator
    {
        /// <summary>
        /// Registered only for SelectableTextBlock; it can be bound from markup or set through
        /// SetSource.
        /// </summary>
        public static readonly AttachedProperty<ObservableCollection<LogMessage>> SourceProperty =
            AvaloniaProperty.RegisterAttached<SelectableTextBlockInlinesGenerator, SelectableTextBlock, ObservableCollection<LogMessage>>("Source");

        /// <summary>
        /// Remembers which handler was hooked to each block's current collection so it can be
        /// unhooked later; weak keys let a discarded block be collected.
        /// </summary>
        private static readonly ConditionalWeakTable<SelectableTextBlock, NotifyCollectionChangedEventHandler> _handlers = new();

        static SelectableTextBlockInlinesGenerator()
        {
            // Runs once for the type, so value changes on any block in the app are routed into
            // OnSourceChanged.
            SourceProperty.Changed.Subscribe(new Action<AvaloniaPropertyChangedEventArgs<ObservableCollection<LogMessage>>>(OnSourceChanged));
        }

        public static ObservableCollection<LogMessage> GetSource(AvaloniaObject obj)
        {
            return obj.GetValue(SourceProperty);
        }

        public static void SetSource(AvaloniaObject obj, ObservableCollection<LogMessage> value)
        {
            obj.SetValue(SourceProperty, value);
        }

        private static void OnSourceChanged(AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Sender is not SelectableTextBlock selectableTextBlock)
                return;

            // The old handler is only detached when both the old value is a collection and a
            // handler was recorded for this block.
            if (e.OldValue is ObservableCollection<LogMessage> oldCollection && _handlers.TryGetValue(selectableTextBlock, out var oldHandler))
            {
                oldCollection.CollectionChanged -= oldHandler;
                _handlers.Remove(selectableTextBlock);
            }

            if (e.NewValue is ObservableCollection<LogMessage> newCollection)
            {
                // The lambda captures the block because CollectionChanged only supplies the
                // collection as sender, not the target control.
                NotifyCollectionChangedEventHandler handler = (sender, args) => Collection_CollectionChanged(selectableTextBlock, sender, args);
                _handlers.AddOrUpdate(selectableTextBlock, handler);
                newCollection.CollectionChanged += handler;
                UpdateInlines(selectableTextBlock, newCollection);
            }
            else
            {
                // Setting the source to null empties the text right away, not through the
                // dispatcher.
                selectableTextBlock.Inlines?.Clear();
            }
        }

        /// <summary>
        /// The change kind (add, remove, reset) is ignored; every notification leads to a full
        /// rebuild.
        /// </summary>
        private static void Collection_CollectionChanged(SelectableTextBlock selectableTextBlock, object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is ObservableCollection<LogMessage> sourceCollection)
            {
                UpdateInlines(selectableTextBlock, sourceCollection);
            }
        }

        private static void UpdateInlines(SelectableTextBlock selectableTextBlock, ObservableCollection<LogMessage>? source)
        {
            // Work is posted to the UI thread, so the source is enumerated when the posted action
            // runs; several quick changes each queue their own full rebuild.
            Dispatcher.UIThread.InvokeAsync(() => {
                selectableTextBlock.Inlines?.Clear();

                if (source == null) return;

                foreach (var item in source)
                {
                    // เช็ค null ของ Inlines เองอีกชั้น
                    var inlines = selectableTextBlock.Inlines;
                    if (inlines == null) continue;
                    
                    // Each message becomes a coloured Run followed by a LineBreak, so two messages
                    // give Run, LineBreak, Run, LineBreak, with a trailing break.
                    inlines.Add(new Run(item.Text) { Foreground = item.Foreground });

                    selectableTextBlock.Inlines?.Add(new LineBreak());
                }
                });
        }
    }
}
