// A stand-in for WaitForUIButtons, a small outside helper that is not to be had here, written
// from its one caller (PiecePromotion): a coroutine yields Reset() to wait for one of the buttons.
using System.Collections;
using UnityEngine.UI;

public class WaitForUIButtons {
	public Button PressedButton { get; private set; }

	public WaitForUIButtons(Button[] buttons) {
		foreach (Button button in buttons) {
			button.onClick.AddListener(() => PressedButton = button);
		}
	}

	/// <summary>
	/// Forgets any earlier press and returns the instruction to yield, which waits until one of the
	/// buttons is pressed.
	/// </summary>
	public IEnumerator Reset() {
		PressedButton = null;
		return Wait();
	}

	private IEnumerator Wait() {
		while (PressedButton == null) {
			yield return null;
		}
	}
}
