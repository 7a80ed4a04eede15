/*
 * Static helpers that show modal WPF message boxes under one fixed caption, choosing the icon by
 * severity. Each call blocks until the user closes the box, and only the question variant reports
 * the user's answer.
 */
using System.Windows;


namespace BelbeRio.ViewModel
{
	public class WindowManager
	{
		public static void WarningMessageWindow(string errorMessage)
		{
			string caption = "ZWCAD";
			MessageBoxButton btn = MessageBoxButton.OK;
			MessageBoxImage icon = MessageBoxImage.Warning;

			MessageBox.Show(errorMessage, caption, btn, icon);
		}

		public static void ErrorMessageWindow(string errorMessage)
		{
			string caption = "ZWCAD";
			MessageBoxButton btn = MessageBoxButton.OK;
			MessageBoxImage icon = MessageBoxImage.Error;

			MessageBox.Show(errorMessage, caption, btn, icon);
		}

		public static void OkMessageWindow(string okMessage)
		{
			string caption = "ZWCAD";
			MessageBoxButton btn = MessageBoxButton.OK;
			MessageBoxImage icon = MessageBoxImage.Information;

			MessageBox.Show(okMessage, caption, btn, icon);
		}

		public static bool QuestionMessageWindow(string questionMessage)
		{
			string caption = "ZWCAD";
			// OKCancel lets the user decline, so the caller can abort the pending action.
			MessageBoxButton btn = MessageBoxButton.OKCancel;
			MessageBoxImage icon = MessageBoxImage.Question;

			// Escape or the close button also yields Cancel, so anything but OK returns false.
			if (MessageBox.Show(questionMessage, caption, btn, icon) == MessageBoxResult.OK)
				return true;
			else
				return false;
		}
	}
}
