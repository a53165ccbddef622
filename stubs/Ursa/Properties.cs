// Stands in for the XAML namespace declarations of Irihi.Ursa (not served here for Avalonia 11):
// "https://irihi.tech/ursa" and its Semi navigation theme namespace both name Ursa.Controls.
using Avalonia.Metadata;

[assembly: XmlnsDefinition("https://irihi.tech/ursa", "Ursa.Controls")]
[assembly: XmlnsDefinition("https://irihi.tech/ursa/themes/semi/navigation", "Ursa.Controls")]
[assembly: XmlnsPrefix("https://irihi.tech/ursa", "u")]
