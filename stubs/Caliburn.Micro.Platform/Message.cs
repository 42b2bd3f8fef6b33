// Stand-in for Caliburn.Micro's WPF platform part (not served): the attached property Message.Attach, in
// the forms "[Event E] = [Action M(args)]" (several separated by ';') and "M(args)" (the element's
// default event), with the arguments $dataContext, $source, $eventArgs and literals ('1', 2).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Caliburn.Micro
{
    /// <summary>
    /// Attaches view model actions to an element's events.
    /// </summary>
    public static class Message
    {
        private static readonly Regex longForm = new(@"^\s*\[\s*Event\s+(?<event>\w+)\s*\]\s*=\s*\[\s*Action\s+(?<action>.+?)\s*\]\s*$");
        private static readonly Regex shortForm = new(@"^\s*(?:\[\s*Action\s+)?(?<action>[^\[\]]+?)\s*\]?\s*$");
        private static readonly Regex action = new(@"^(?<method>\w+)\s*(?:\((?<args>.*)\))?$");

        /// <summary>
        /// The messages to attach, e.g. <c>[Event Click] = [Action Delete($dataContext)]</c>.
        /// </summary>
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        /// <summary>Gets the messages.</summary>
        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

        /// <summary>Sets the messages.</summary>
        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ActionMessage.DetachAll(d);
            if (d is not FrameworkElement element || string.IsNullOrWhiteSpace(e.NewValue as string))
            {
                return;
            }
            foreach (var text in Split((string)e.NewValue, ';').Where(t => !string.IsNullOrWhiteSpace(t)))
            {
                string eventName = null;
                var match = longForm.Match(text);
                if (match.Success)
                {
                    eventName = match.Groups["event"].Value;
                }
                else
                {
                    match = shortForm.Match(text);
                }
                var call = action.Match(match.Groups["action"].Value);
                if (!match.Success || !call.Success)
                {
                    throw new System.FormatException($"Cannot parse the message '{text}'.");
                }
                var arguments = call.Groups["args"].Success
                    ? Split(call.Groups["args"].Value, ',').Select(a => a.Trim()).Where(a => a.Length > 0).ToArray()
                    : new string[0];
                ActionMessage.Attach(element, eventName ?? DefaultEventName(element), call.Groups["method"].Value, arguments);
            }
        }

        /// <summary>
        /// The event a message without [Event ...] is attached to.
        /// </summary>
        internal static string DefaultEventName(FrameworkElement element)
        {
            return element switch
            {
                ButtonBase or MenuItem => "Click",
                _ => "Loaded"
            };
        }

        /// <summary>
        /// Splits on the separator outside single-quoted literals.
        /// </summary>
        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            var quoted = false;
            foreach (var c in text)
            {
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                if (c == separator && !quoted)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            parts.Add(current.ToString());
            return parts;
        }
    }
}
