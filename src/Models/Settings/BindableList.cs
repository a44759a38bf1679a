/*
 * An ObservableCollection that also raises change notices for Count and Item[] after each insert,
 * removal or clear, and for Item[] alone when an item is replaced.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SymeRio.Models.Settings;

public class BindableList<T> : ObservableCollection<T>
{
    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        OnPropertyChanged(new PropertyChangedEventArgs("Count"));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
    }

    protected override void RemoveItem(int index)
    {
        base.RemoveItem(index);
        OnPropertyChanged(new PropertyChangedEventArgs("Count"));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
    }

    protected override void ClearItems()
    {
        base.ClearItems();
        OnPropertyChanged(new PropertyChangedEventArgs("Count"));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
    }

    protected override void SetItem(int index, T item)
    {
        base.SetItem(index, item);
        // Replacing an item leaves the count unchanged, so only Item[] is raised.
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
    }
}
