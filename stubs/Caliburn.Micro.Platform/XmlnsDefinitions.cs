// Stand-in for Caliburn.Micro's WPF platform part (not served): the XAML namespaces the views use for `cal:`.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
[assembly: XmlnsDefinition("http://caliburnmicro.com", "Caliburn.Micro")]
