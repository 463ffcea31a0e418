/*
 * Shows a message with no portrait; it can be reused for any empty portrait and scales its
 * character size per message.
 */
using UnityEngine;
using RalteNex;

public class ChatMessageEmpty : ChatMessageBase
{
    public int wrapLength;

    private float? _charSize;

    public void Configure(string text, int wrap, float scale)
    {
        content = text.Wrap(Utilities.IfZero(wrap, wrapLength));
        this.text.text = string.Empty;
        fastForward.opacity = 0f;

        // The original character size is stored the first time a scale other than 1 is used. From
        // then on every call sets the size from it, so a scale of 1 restores the original; for
        // example, 0.1 at scale 1.5 gives 0.15.
        if (scale != 1f)
        {
            if (_charSize == null)
            {
                _charSize = this.text.characterSize;
            }
        }
        if (_charSize != null)
            this.text.characterSize = _charSize.Value * scale;
    }

    public override bool CanReuse(string portrait, bool left)
    {
        return string.IsNullOrEmpty(portrait);
    }

    public override void Reuse(string message, int wrap, float scale)
    {
        content = RalteNex.PPText.Wrap(message ?? string.Empty, Utilities.IfZero(wrap, wrapLength));
        text.text = string.Empty;
        fastForward.opacity = 0f;

        if (scale != 1f)
        {
            if (_charSize == null)
            {
                _charSize = text.characterSize;
            }
        }
        if (_charSize != null)
            text.characterSize = _charSize.Value * scale;
    }
}
