/*
 * Holds two highlight flags with change notification. HighlightVisibility has a settable flag that
 * raises PropertyChanged on each set. ShowNewHighlights has a read-only flag that is always true.
 */
using System.ComponentModel;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public  class  HighlightVisibility : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every instance shares one value, and each new instance resets it to false for
        /// all of them.
        /// </summary>
        static bool HighlightVisible;
        public bool HighlightsAvaliable
        {
            get { return HighlightVisible; }
            set
            {
                HighlightVisible = value;
                // Only this instance's listeners are told, although the value is shared by all
                // instances.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HighlightsAvaliable"));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public HighlightVisibility()
        {
            HighlightsAvaliable = false;
        }
    }
    public class ShowNewHighlights : INotifyPropertyChanged
    {
        public bool HighlightsVisible { get => true; }
        public event PropertyChangedEventHandler PropertyChanged;
    }
    
}
