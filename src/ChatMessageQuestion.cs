/*
 * Shows a question message with one tap button per answer and records the answer the player taps
 * first. Configure builds the buttons from a prototype, optionally in shuffled order, and wraps
 * the question text. Any tap after the first is ignored.
 */
using RalteNex;
using UnityEngine;

public class ChatMessageQuestion : ChatMessageBase {
	public int wrapLength;

	public PPButtonBase buttonPrototype;
	public Transform buttonsContainer;
	public float buttonsSpacing;
	public int buttonTextWrap;
	public int selectedIndex { get; private set; }

	public void Configure(string text, bool shuffle, int wrap, params string[] answers) {
		// Generate the index map
		int[] map = new int[answers.Length];
		int j;
		for (j = 0; j < map.Length; j++) {
			map[j] = j;
		}
		// This is a Fisher–Yates shuffle: each slot i swaps with a random slot in 0..i, because
		// the int overload of Random.Range excludes its upper bound.
		if (shuffle) {
			for (int i = map.Length - 1; i > 0; i--) {
				int newIndex = Random.Range(0, i + 1);
				if (newIndex != i) {
					j = map[i];
					map[i] = map[newIndex];
					map[newIndex] = j;
				}
			}
		}
		// Centres the row on the container. With 3 answers and spacing 2, the buttons land at x =
		// -2, 0 and 2.
		Vector3 position = new Vector3(-0.5f * this.buttonsSpacing * (map.Length - 1), 0f);
		for (int i = 0; i < map.Length; i++) {
			PPButtonBase prototype = (PPButtonBase)GameObject.Instantiate(this.buttonPrototype);
			prototype.transform.parent = this.buttonsContainer;
			prototype.transform.localPosition = position;
			prototype.gameObject.SetActive(true);
			prototype.GetComponentInChildren<PPTextMesh>().text = PPText.Wrap(answers[map[i]] ?? string.Empty, this.buttonTextWrap);
			prototype.GetComponent<PPOpacityController>().opacityController = this.opacityController;
			// Stores the answer's original index, so selectedIndex follows the order of the
			// answers array, not the shuffled order on screen.
			prototype.Index = map[i];
			prototype.Tap += this.OnButtonTap;
			position.x += this.buttonsSpacing;
		}
		this.selectedIndex = -1;
		Utilities.SetText(this.text, PPText.Wrap(text, Utilities.IfZero(wrap, this.wrapLength)));
	}

	public override bool CanReuse(string portrait, bool left) {
		return false;
	}

	public override void Reuse(string message, int wrap, float scale) {
	}

	private void OnButtonTap(PPButtonBase button) {
		if (this.selectedIndex >= 0) {
			return;
		}
		this.selectedIndex = button.Index;
	}
}
