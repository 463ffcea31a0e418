/*
 * Shows a bubble with a portrait that can face left or right. Configure flips the layout only when
 * the side changes and sets portrait and text; Reuse replaces only the text, keeping portrait and
 * side.
 */
using UnityEngine;
using RalteNex;

public class ChatMessage : ChatMessageBase
{
    public PPSprite bubble;

    public PPSprite portrait;

    public Transform portraitTransform;

    public float portraitRightOffset;

    public Transform[] invertTransforms;

    public int wrapLength;

    private string _portrait;
    private bool _left = true;

    public void Configure(string text, string portrait, bool left, int wrap)
    {
        var cp = transform.position;
        // Flipping mirrors each transform in invertTransforms around the message's own x and
        // negates the bubble and portrait x scale. For example, a child at x 30 under a message at
        // x 10 moves to -10.
        if (left != _left)
        {
            // change facing
            portraitTransform.Translate(0f, left ? -portraitRightOffset : portraitRightOffset, 0f, Space.World);
            foreach (var tr in invertTransforms)
            {
                var pos = tr.position;
                var diff = pos.x - cp.x;
                pos.x = cp.x - diff;
                tr.position = pos;
            }
            bubble.scale = new Vector2(left ? 1f : -1f, 1f);
            this.portrait.scale = new Vector2(left ? 1f : -1f, 1f);
            _left = left;
        }

        // A wrap of 0 falls back to wrapLength; the label stays empty until TypeText reveals the
        // text.
        content = text.Wrap(Utilities.IfZero(wrap, wrapLength));
        this.text.text = string.Empty;

        _portrait = portrait;
        this.portrait.Play(portrait);
        this.portrait.Preload();
        fastForward.opacity = 0f;
    }

    public override bool CanReuse(string portrait, bool left)
    {
        return _left == left && _portrait == portrait;
    }

    public override void Reuse(string message, int wrap, float scale)
    {
        // Reuse wraps with WrapRich and treats a null message as empty.
        content = RalteNex.PPText.WrapRich(message ?? string.Empty, Utilities.IfZero(wrap, wrapLength));
        text.text = string.Empty;
        fastForward.opacity = 0f;

        // ignore scale, use default
    }
}
