/*
 * View models for a modal message box: the base class shows a title, a message and an icon chosen
 * by message kind, and closes the window on OK, while the yes/no variant always uses the question
 * icon and closes the window with a boolean result.
 */
using Avalonia.Controls;

namespace UapkiClient.ViewModels {
	public class MessageBoxViewModel : BaseViewModel
	{
		private readonly MessaboxType _type;

		public string ImageSource { get; }

		public string Title { get; }
		public string Message { get; }

		public MessageBoxViewModel(string title, string message, MessaboxType type) 
		{
			Title = title;
			Message = message;
			_type = type;

			// Any kind other than Warning, Error or Question falls back to the info icon.
			ImageSource = type switch
			{
				MessaboxType.Warning => "avares://ralnoza/Assets/mb_warning.svg",
				MessaboxType.Error => "avares://ralnoza/Assets/mb_error.svg",
				MessaboxType.Question => "avares://ralnoza/Assets/mb_question.svg",
				_ => "avares://ralnoza/Assets/mb_info.svg"
			};
		}

		internal void OnOkButtonClick(Window window)
		{
			window.Close();
		}
	}

	public class MessageBoxYesNoViewModel : MessageBoxViewModel
	{
		public MessageBoxYesNoViewModel(string title, string message)
			: base(title, message, MessaboxType.Question)
		{
		}

		internal void OnYesButtonClick(Window window)
		{
			dialogResult = true;
			// Passing the value to Close makes it the result returned to the code that showed the
			// window as a dialog.
			window.Close(dialogResult);
		}

		internal void OnNoButtonClick(Window window)
		{
			dialogResult = false;
			window.Close(dialogResult);
		}
	}
}
