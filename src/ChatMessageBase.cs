/*
 * Base for message boxes: subclasses fill content, and TypeText reveals it character by character.
 * The unrevealed rest is wrapped in a fully transparent colour tag, so the layout stays fixed
 * while the text appears.
 */
using UnityEngine;
using System.Collections;
using System.Text;

public abstract class ChatMessageBase : MonoBehaviour
{
    public TextMesh text;

    public PPSprite fastForward;

    public PPOpacityController opacityController;

    protected string content;

    public abstract bool CanReuse(string portrait, bool left);
    public abstract void Reuse(string message, int wrap, float scale);

    public IEnumerator TypeText(PPTouchLayer layer, float speed)
    {
        var tm = text.GetComponent<PPTextMesh>();

        // Content of two characters or fewer is shown all at once.
        if (content.Length > 2)
        {
            int i = 1;
            float time = 0f;
            var timePerChar = 1f / speed;

            // The capacity fits the content plus both tags, so each rebuild can reuse the same
            // buffer.
            var s = new StringBuilder(content.Length + "<color=#00000000>".Length + "</color>".Length);
            s.Length = 0;
            s.Append(content, 0, i);
            s.Append("<color=#00000000>");
            s.Append(content, i, content.Length - i);
            s.Append("</color>");

            // Prefers the PPTextMesh on the label when there is one, else the TextMesh.
            if (tm)
                tm.text = s.ToString();
            else
                text.text = s.ToString();

            // Each frame stops on a new touch, or else turns the accumulated time into characters
            // to reveal. For example, speed 5 gives 0.2 s per character, so a 0.45 s frame reveals
            // 2 and keeps 0.05 s.
            while (true)
            {
                var stop = false;
                foreach (var t in layer.Touches)
                    if (t.State == PPTouchState.Began)
                    {
                        stop = true;
                        break;
                    }

                if (stop)
                    break;

                var advance = 0;
                while (time >= timePerChar)
                {
                    ++advance;
                    time -= timePerChar;
                }

                for (int j = 0; j < advance; ++j)
                {
                    // skip extra whitespaces
                    do
                    {
                        ++i;
                    }
                    while (i < content.Length && char.IsWhiteSpace(content, i));
                }

                // Once the index passes the end, the loop ends and the full text is set below.
                if (i >= content.Length)
                    break;

                if (advance > 0)
                {
                    s.Length = 0;
                    s.Append(content, 0, i);
                    s.Append("<color=#00000000>");
                    s.Append(content, i, content.Length - i);
                    s.Append("</color>");

                    if (tm)
                        tm.text = s.ToString();
                    else
                        text.text = s.ToString();
                }

                yield return null;

                time += Time.deltaTime;
            }
        }

        // The label always ends with the plain content, whether typing finished or was cut short.
        if (tm)
            tm.text = content;
        else
            text.text = content;

        yield return null;
    }

    public void ShowFastForward()
    {
        fastForward.opacity = 1f;
    }
}
