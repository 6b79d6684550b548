/*
 * Reads one key press per frame into a twelve-entry ring buffer. When the newest presses match the
 * stored sequence, it sets a flag on the player's CharacterControllerScript. The buffer empties
 * after a match, and also when the gap between presses exceeds minimumInterval, so the sequence
 * must be typed quickly.
 */
using UnityEngine;

public class KonamiCodeScript : MonoBehaviour
{
    [SerializeField]
    private Game game;

    [SerializeField]
    private float minimumInterval = 0.25f;

    private string[] konamiCode = new string[] {
        "W", "W", "S", "S",
        "A", "D", "A", "D",
        "B", "A"
    };

    private string[] currentInput = new string[12];
    private int startIndex, insertIndex, length;
    private float timeOfLastInput;

    void Update()
    {
        string input = "";

        // The loop scans every KeyCode and keeps the first one pressed this frame by its enum
        // name, so simultaneous keys count as one.
        foreach (KeyCode code in System.Enum.GetValues(typeof(KeyCode))) {
            if (Input.GetKeyDown(code)) {
                Debug.Log("Pressed key: " + code.ToString());
                input = code.ToString();
                break;
            }
        }

        // Reset current input if last input is too long ago
        if (length > 0 && Time.time > timeOfLastInput + minimumInterval) {
            // The timeout is checked before the new key is stored, so a key after a long pause
            // starts a fresh sequence.
            insertIndex = 0;
            length = 0;
            startIndex = 0;
        }

        if (input != "") {
            currentInput[insertIndex] = input;
            // The insert position wraps around. Once the buffer is full, startIndex advances to
            // drop the oldest key.
            insertIndex = (insertIndex + 1) % currentInput.Length;
            if (length < currentInput.Length) {
                length++;
            } else {
                startIndex = (startIndex + 1) % currentInput.Length;
            }
            timeOfLastInput = Time.time;
        }

        // See if current input matches cheat code
        if (MatchesKonamiCode()) {
            Debug.Log("(Cheat code) Code recognized as Konami Code");
            ActivateKonamiCode();

            // Then reset current input
            insertIndex = 0;
            length = 0;
            startIndex = 0;
        }
    }

    private void DebugCurrentCode()
    {
        if (length == 0) {
            return;
        } else {
            // The recorded keys are read oldest to newest by walking from startIndex and wrapping
            // modulo the buffer length.
            string s = "";
            for (int i = 0; i < length; i++) {
                int j = (startIndex + i) % currentInput.Length;
                string word = currentInput[j];
                s += ((s != "") ? " " : "") + word;
            }
            Debug.Log("(Cheat code) Current code: " + s + " Length: " + length);
        }
    }

    private bool CodeMatches(string[] code)
    {
        // Fewer recorded keys than the code length cannot match.
        if (length < code.Length) {
            return false;
        }
        for (int i = 0; i < code.Length; i++) {
            // Comparison runs backwards from the newest key. With insertIndex 2 and i = 3, k is -2
            // and wraps to 10.
            int j = code.Length - i - 1;
            int k = insertIndex - i - 1;
            k = (k < 0) ? (k + currentInput.Length) : k;
            if (code[j] != currentInput[k]) {
                return false;
            }
        }
        return true;
    }

    private bool MatchesKonamiCode()
    {
        return CodeMatches(konamiCode);
    }

    private void ActivateKonamiCode()
    {
        game.player.GetComponent<CharacterControllerScript>().activateKonamiCode = true;
    }
}
