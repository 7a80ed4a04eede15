/*
 * ICommand implementations for two entries of a ColorComboBox; each command holds its owner and
 * asks it whether the command is enabled.
 */
using System;
using System.Windows.Input;

namespace EvnoTec.ZaldeLix.Windows
{
    /// <summary>The combo box's "More colors..." entry: picks a colour in the host's colour dialog.</summary>
    internal sealed class MoreColorsCommand : ICommand
    {
        private readonly ColorComboBox m_owner;

        public MoreColorsCommand(ColorComboBox owner)
        {
            m_owner = owner;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => m_owner.SupportsMoreColors;

        public void Execute(object parameter)
        {
            // The popup is closed before the modal colour dialog opens.
            m_owner.ClosePopup();
            var dialog = new ColorDialog { Color = m_owner.CurrentCyvovelColor };
            // ShowDialog returns a nullable bool, and only true changes the colour, so cancelling
            // or closing the dialog leaves the current colour as it was.
            if (dialog.ShowDialog() == true)
                m_owner.CurrentCyvovelColor = dialog.Color;
        }
    }

    /// <summary>The combo box's recover entry: empties the recent colours.</summary>
    internal sealed class RecoverColorsCommand : ICommand
    {
        private readonly ColorComboBox m_owner;

        public RecoverColorsCommand(ColorComboBox owner)
        {
            m_owner = owner;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => m_owner.SupportsRecoverColors;

        public void Execute(object parameter)
        {
            // When there is no recent-colours collection, nothing happens.
            m_owner.RecentColors?.Clear();
        }
    }
}
