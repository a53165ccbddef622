using MelveRel.AppFrame.Interface;
using Avalonia.Media;
using ReactiveUI;
using System;

namespace MelveRel.Sim.Interfaces.Models
{
    /// <summary>
    /// Console line; Text and Foreground notify so a shown line can be recoloured or rewritten.
    /// </summary>
    public class LogMessage : ReactiveObject
    {
        public string Text
        {
            get => _text;
            set => this.RaiseAndSetIfChanged(ref _text, value);
        }
        string _text;

        public IBrush Foreground
        {
            get => _foreground;
            set => this.RaiseAndSetIfChanged(ref _foreground, value);
        }
        IBrush _foreground;

        public MsgType Type { get; set; }

        public LogMessage(string text, IBrush foreground, MsgType type)
        {
            Text = text;
            Foreground = foreground;
            Type = type;
        }
    }

    /// <summary>
    /// Structured check result the console turns into a message through the WriteLine overload that
    /// takes it.
    /// </summary>
    public class LogMessageEntity
    {
        public DataItem DataItem { get; set; }

        public string DataItemName { get; set; }

        public ConstraintType Constraint { get; set; }

        /// <summary>
        /// Marks the check as a null check rather than a comparison against ExpectedValue.
        /// </summary>
        public bool IsNullableCheck { get; set; }

        public MsgType LogResultType { get; set; }

        public string ElementName { get; set; }

        public string ExpectedValue { get; set; }

        public string CurrentValueOrError { get; set; }

        public string CustomeMsg { get; set; }

        /// <summary>
        /// Whether the checked item is a property or a variable, or (nullable) a model element whose
        /// setting is missing or of the wrong kind; the enum names are shown as they stand.
        /// </summary>
        public enum ConstraintType
        {
            属性,
            变量,
            nullable
        }
    }
}
