/*
 * Edits a text material whose text is also its display name, and maps font size and colours
 * between WPF values and the byte lists stored in the material. Colours are written as four bytes
 * in A, R, G, B order. They are read back from three bytes (R, G, B) or four (A, R, G, B), with
 * fixed fallbacks for empty lists or other lengths. A text left empty closes the item when it
 * loses focus.
 */
using Autofac;
using VALNOTEC.Core.Models;
using VALNOTEC.Widgets;
using NLog;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;

namespace VALNOTEC.Client.Views
{
    public class TextMaterialViewModel : MaterialViewModel<TextMaterial>
    {
        public TextMaterialViewModel(ILifetimeScope lifetimeScope) : base(lifetimeScope)
        {
            // Each new text material gets its own id and starts at a 16:9 ratio.
            Material = new TextMaterial
            {
                Type = MaterialType.TextMaterial,
                Ratio = MaterialRatio.Ratio16x9,
                Id = Guid.NewGuid()
            };
        }

        public override ToolButtonType ToolButtonTypes => ToolButtonType.Head
            | ToolButtonType.Title
            | ToolButtonType.MinCommand
            | ToolButtonType.CloseCommand;

        public override bool CanMax => false;

        public override string DisplayName => Material.Text;

        /// <summary>
        /// The size is stored as an int, so fractions are truncated: setting 12.7 stores and reads
        /// back 12.
        /// </summary>
        public double FontSize
        {
            get => Material.FontSize;
            set
            {
                if (this.FontSize == value) return;
                Material.FontSize = (int)value;
                NotifyOfPropertyChange(nameof(FontSize));
            }
        }

        public SolidColorBrush Foreground
        {
            get
            {
                // An empty list shows red; three bytes are read as opaque R, G, B, four as A, R,
                // G, B, and any other length as red.
                if (Material.Foreground.IsNullOrEmpty()) return Brushes.Red;
                if (Material.Foreground.Count == 3)
                {
                    return new SolidColorBrush(Color.FromRgb(
                        Material.Foreground[0],
                        Material.Foreground[1],
                        Material.Foreground[2]));
                }
                else if (Material.Foreground.Count == 4)
                {
                    return new SolidColorBrush(
                        Color.FromArgb(
                        Material.Foreground[0],
                        Material.Foreground[1],
                        Material.Foreground[2],
                        Material.Foreground[3]));
                }
                else { return Brushes.Red; }
            }
            set
            {
                if (Equals(this.Foreground, value)) return;

                // A null brush stores an empty list, which reads back as red. Semi-transparent
                // blue (A 128, R 0, G 0, B 255) is stored as [128, 0, 0, 255] and reads back
                // unchanged through FromArgb.
                if (value == null) { Material.Foreground = new List<byte>(); }
                else
                    Material.Foreground = new List<byte> {
                    value.Color.A,
                    value.Color.R,
                    value.Color.G,
                    value.Color.B
                };
                NotifyOfPropertyChange(nameof(Foreground));
            }
        }

        public SolidColorBrush Background
        {
            get
            {
                // Unlike the foreground, an empty list means transparent, but a list of any length
                // other than three or four still shows red.
                if (Material.Background.IsNullOrEmpty()) return Brushes.Transparent;
                if (Material.Background.Count == 3)
                {
                    return new SolidColorBrush(Color.FromRgb(
                        Material.Background[0],
                        Material.Background[1],
                        Material.Background[2]));
                }
                else if (Material.Background.Count == 4)
                {
                    return new SolidColorBrush(
                        Color.FromArgb(
                        Material.Background[0],
                        Material.Background[1],
                        Material.Background[2],
                        Material.Background[3]));
                }
                else { return Brushes.Red; }
            }
            set
            {
                if (Equals(this.Background, value)) return;

                if (value == null) { Material.Background = new List<byte>(); }
                else
                    Material.Background = new List<byte> {
                    value.Color.A,
                    value.Color.R,
                    value.Color.G,
                    value.Color.B
                };
                NotifyOfPropertyChange(nameof(Background));
            }
        }

        /// <summary>
        /// DisplayName is the text itself, so an item that loses focus with no text closes itself.
        /// </summary>
        public void LostFocus()
        {
            if (string.IsNullOrEmpty(DisplayName))
                this.TryCloseAsync();
        }
    }
}
