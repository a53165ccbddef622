using Avalonia.Metadata;

// The property panel's views are written without a prefix in its .axaml files (e.g. <PropertyView/>).
[assembly: XmlnsDefinition("https://github.com/avaloniaui", "GARVELIO.MelveRel.Property.Views")]
