/*
 * Carries an operation's outcome, with error text for a failure and an optional message for a
 * success.
 */
using quariria.viewinterfaces;

namespace quariria.helpers {
	public struct ResponseResult {
		public string ErrorText;
		public bool   Success;
		public string AnyMessage;

		public ResponseResult(bool result, string error) {
			ErrorText = error;
			Success   = result;
			AnyMessage = "";
		}

		public ResponseResult(bool result, string error, string anyMessage)
		{
			ErrorText = error;
			Success = result;
			AnyMessage = anyMessage;
		}

		/// <summary>
		/// Blank text falls back to a generic message; success shows an OK dialog and failure shows
		/// a warning.
		/// </summary>
		public void DisplayResult(IDialog dialog, string title) {
			if (Success) {
				dialog.OK(string.IsNullOrWhiteSpace(AnyMessage) ? @"Result is successful" : AnyMessage, title);
			}
			else {
				dialog.Warning(string.IsNullOrWhiteSpace(ErrorText) ? @"Result is not successful" : ErrorText, title);
			}
		}
	}
}
