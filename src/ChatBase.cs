/*
 * Common contract for dialog boxes: each call shows text or closes the box and returns an
 * instruction a coroutine can yield on until it finishes.
 */
using UnityEngine;

public abstract class ChatBase : MonoBehaviour
{
    public abstract YieldInstruction SpeakLeft(string icon, string text, float wait = 0f);
    public abstract YieldInstruction SpeakRight(string icon, string text, float wait = 0f);
    public abstract YieldInstruction SpeakEmpty(string text, float wait = 0f);
    public abstract YieldInstruction SpeakEmptyLocalized(string key, float wait = 0f);
    public abstract YieldInstruction Close();
}
