/*
 * Code-behind for an integer spinner. The up and down buttons and the mouse wheel step the Value
 * dependency property by one. When the text box loses focus holding text that is not an integer,
 * it falls back to the last text that parsed as one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelbeRio.View.UserControls
{
    /// <summary>
    /// NumericUpDown.xaml 的交互逻辑
    /// </summary>
    public partial class NumericUpDown : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Last text that parsed as an int; null until the box first holds valid text.
        /// </summary>
        private string _lastValidValue;

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Registered with a default of 0 and no coercion, so no minimum or maximum is applied
        /// here.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(NumericUpDown), new PropertyMetadata(0));

        public NumericUpDown()
        {
            InitializeComponent();
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            Value++;
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            Value--;
        }

        private void ValueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }

        private void ValueTextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only the direction decides the step: any positive delta adds one, and any other
            // delta subtracts one.
            Value += e.Delta > 0 ? 1 : -1;
        }

        private void ValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox && !IsValidValue(textBox.Text))
            {
                textBox.Text = _lastValidValue;
            }
        }

        private void ValueTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox textBox && IsValidValue(textBox.Text))
            {
                _lastValidValue = textBox.Text;
            }
        }

        private bool IsValidValue(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // int.TryParse decides validity: "42" and "-7" pass, while "4.5", "abc" and values
            // beyond the int range fail.
            if (!int.TryParse(text, out int result))
            {
                return false;
            }

            return true;
        }
    }
}
