namespace EvnoTec.ZaldeLix.ViewModel.TextIPEControl;

using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

public partial class TextIPEStackCtrl
{
    private FractionStyle m_mutexFractionStatus = FractionStyle.kInvalidStack;

    /// <summary>The one stack style chosen; IsDiagonal and IsHorizontal follow it.</summary>
    public FractionStyle MutexFractionStatus
    {
        get => m_mutexFractionStatus;
        set
        {
            m_mutexFractionStatus = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MutexFractionStatus)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDiagonal)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsHorizontal)));
        }
    }
}

public partial class VisibilityMenuIconConverter
{
    /// <summary>A menu item's icon shows while the item is checked (true) and is hidden otherwise.</summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is bool isChecked && isChecked ? Visibility.Visible : Visibility.Hidden;
    }
}
