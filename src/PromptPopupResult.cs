/// <summary>
/// The answer of a PromptPopup: Unknown until a button is pressed; closing without an answer
/// counts as No.
/// </summary>
public enum PromptPopupResult {
	Unknown,
	Yes,
	No
}
