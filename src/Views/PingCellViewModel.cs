/*
 * Holds one ping grid cell's display state: its address, last octet, colours, border, tooltip and
 * scan flags. Every property setter goes through SetField, which stores the value and raises
 * PropertyChanged only when the value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace Netkiton.Views;

/// <summary>
/// One host's cell in the ping grid; changes raise PropertyChanged so the bound cell repaints.
/// </summary>
public sealed class PingCellViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Each setter uses the compiler's backing field through the field keyword and passes it to
    /// SetField by reference.
    /// </summary>
    public string Ip { get; set => SetField(ref field, value); } = string.Empty;

    public int LastOctet { get; set => SetField(ref field, value); }

    public Brush Background { get; set => SetField(ref field, value); } = Brushes.Transparent;

    public Brush BorderBrush { get; set => SetField(ref field, value); } = Brushes.Transparent;

    public Thickness BorderThickness { get; set => SetField(ref field, value); }

    public string Tooltip { get; set => SetField(ref field, value); } = string.Empty;

    public bool IsScanning { get; set => SetField(ref field, value); }

    public bool HasResult { get; set => SetField(ref field, value); }

    public bool IsOnline { get; set => SetField(ref field, value); }

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so each setter passes only its field
    /// and the new value. Brushes compare by reference, so assigning the same shared brush again
    /// raises no event.
    /// </summary>
    private void SetField<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(storage, value))
        {
            return;
        }

        storage = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
