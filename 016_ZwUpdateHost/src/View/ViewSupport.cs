/*
 * Gives the views property change notice, lookup of localized strings with the key as a fallback,
 * and a message box titled with the localized "online update" text.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ZwUpdateHost.View {
    public class ViewModelBase : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised even when the value is unchanged.
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null) {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Strings of the language dictionary (Resource/&lt;lang&gt;.xaml) that MainWindow put last.
    /// </summary>
    public static class ZwUpdateResourceManager {
        public static string GetLanguageResource(string id) {
            // A missing resource, or one that is not a string, returns the id itself, so the
            // screen shows the key.
            return Application.Current.TryFindResource(id) as string ?? id;
        }
    }

    public class CustomMessageBox {
        public void ShowCustomMessageBox(Window owner, string text) {
            // The owner window keeps the box on top of it.
            MessageBox.Show(owner, text, ZwUpdateResourceManager.GetLanguageResource("ID_Title_OnlineUpdate"));
        }
    }
}
