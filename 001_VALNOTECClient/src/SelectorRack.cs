/*
 * Pairs a bindable item list with one selected item that raises a change notification when it
 * changes.
 */
using Caliburn.Micro;
using System.Collections.Generic;

namespace VALNOTEC.Client
{
    public class SelectorRack<T> : PropertyChangedBase
    {
        public SelectorRack()
        {
            Items = new BindableCollection<T>();
        }

        /// <summary>
        /// With autoSelectFirst, the first item is passed to SelectedItem through ForFirst.
        /// </summary>
        public SelectorRack(IEnumerable<T> items, bool autoSelectFirst = false)
        {
            Items = new BindableCollection<T>(items);

            if (autoSelectFirst)
                Items.ForFirst(dd =>
                {
                    SelectedItem = dd;
                });
        }


        /// <summary>
        /// The given selection is stored without checking that it appears in items.
        /// </summary>
        public SelectorRack(IEnumerable<T> items, T selectedItem)
        {
            Items = new BindableCollection<T>(items);
            SelectedItem = selectedItem;
        }

        /// <summary>
        /// Exposed read-only so callers cannot swap the list. The items are the constructor's input
        /// copied into a BindableCollection.
        /// </summary>
        public IReadOnlyCollection<T> Items { get;}
        
        T selectedItem;
        public T SelectedItem
        {
            get => selectedItem;
            set
            {
                // Equals ignores identical assignments, so no notification fires for them.
                if(Equals(selectedItem, value))
                    return;
                selectedItem = value;
                this.OnPropertyChanged();
            }
        }
    }
}
