/*
 * Runs a text-only dialog box. Every speak call shows a text-only message, whatever icon or side
 * is passed. Awake hides the box and shifts it for camera size. The first message waits for
 * textures and sounds, fades the box in, then fades the message in, types it and waits for a touch
 * or a timeout. Later calls reuse the same message, changing its wrap and scale in place, and
 * Close fades the box out and destroys it.
 */
using UnityEngine;
using System.Collections;

public class ChatComics : ChatBase
{
    public ChatMessageEmpty chatMessagePrototype;

    public PPOpacityController opacityController;

    /// <summary>
    /// Vertical offset applied in Start, lowered in Awake by how far the matching camera's
    /// orthographic size exceeds the original size.
    /// </summary>
    public float startOffset;

    public PPSprite background;

    // characters per second
    public float typeSpeed = 5f;

    private PPTouchLayer _layer;
    private float _shiftY;
    private bool _isOpened;
    private ChatMessageBase _currentMessage;

    void Awake()
    {
        _layer = GetComponent<TouchLayerArea>().Layer;
        _shiftY = startOffset;

        // Picks the first camera that renders this object's layer, as Chat does.
        Camera cameraSource = null;
        foreach (var camera in Camera.allCameras)
        {
            if ((camera.cullingMask & (1 << gameObject.layer)) != 0)
            {
                cameraSource = camera;
                break;
            }
        }
        if (cameraSource != null)
            _shiftY -= cameraSource.orthographicSize - AutoSingletonBehaviour<PPGraphicsCore>.current.originalCameraSize;

        opacityController.opacity = 0f;
    }

    void Start()
    {
        transform.Translate(0f, _shiftY, 0f);
    }

    ChatMessageBase BuildMessage(string message, int wrap, float scale)
    {
        var p = transform.position;
        p.z -= 1f;

        var cm = (ChatMessageEmpty)Instantiate(chatMessagePrototype, p, Quaternion.identity);
        cm.transform.parent = transform;
        cm.opacityController.opacityController = opacityController;

        cm.Configure(message, wrap, scale);

        return cm;
    }

    #region chatBase
    /// <summary>
    /// Icon and side are ignored; all text goes through SpeakEmpty.
    /// </summary>
    public override YieldInstruction SpeakLeft(string icon, string text, float wait = 0f)
    {
        return SpeakEmpty(text, wait);
    }

    public override YieldInstruction SpeakRight(string icon, string text, float wait = 0f)
    {
        return SpeakEmpty(text, wait);
    }

    public override YieldInstruction SpeakEmpty(string text, float wait = 0f)
    {
        return SpeakAndWait(text, wait, 0, 1f);
    }

    /// <summary>
    /// Also reads an optional '.Size' float that scales the character size; if the key is missing
    /// the scale is 1.
    /// </summary>
    public override YieldInstruction SpeakEmptyLocalized(string key, float wait = 0f)
    {
        var value = RalteNex.Localization.GetMessage(key);
        int wrap;
        RalteNex.Localization.TryGetInt(key + ".Wrap", out wrap);
        float size;
        if (!RalteNex.Localization.TryGetFloat(key + ".Size", out size))
            size = 1f;
        return SpeakAndWait(value, wait, wrap, size);
    }

    public override YieldInstruction Close()
    {
        if (!_isOpened)
        {
            Destroy(gameObject);
            return null;
        }

        return StartCoroutine(CloseCoroutine());
    }
    #endregion

    YieldInstruction SpeakAndWait(string message, float wait, int wrap, float scale)
    {
        ChatMessageBase cm = null;
        // Every message here is text-only, so CanReuse with an empty portrait holds and the
        // existing message is reused after the first call.
        if (_currentMessage != null)
        {
            if (_currentMessage.CanReuse(string.Empty, false))
            {
                cm = _currentMessage;
                cm.Reuse(message, wrap, scale);
            }
            else
            {
                _currentMessage.transform.Translate(0f, 0f, 1f);
            }
        }

        if (cm == null)
        {
            cm = BuildMessage(message, wrap, scale);
        }

        return StartCoroutine(WaitCoroutine(cm, wait));
    }

    /// <summary>
    /// Plain 0.22 s fade with no scaling; there is no skip mode here.
    /// </summary>
    IEnumerator CloseCoroutine()
    {
        const float TIME = 0.22f;
        for (var time = 0f; time < TIME; time += Time.deltaTime)
        {
            var t = time / TIME;

            opacityController.opacity = Mathf.Lerp(1f, 0f, t);

            yield return null;
        }

        opacityController.opacity = 0f;

        Destroy(gameObject);
    }

    IEnumerator WaitCoroutine(ChatMessageBase msg, float seconds)
    {
        // Waits one frame, then until textures and sounds finish loading.
        yield return null;
        while (GlobalSingleton<PPTextureManager>.current.isLoading ||
            GlobalSingleton<PPSoundManager>.current.isLoading)
            yield return null;

        // Opening is a plain 0.25 s fade, with no scaling or rolls.
        if (!_isOpened)
        {
            _isOpened = true;
            const float OPEN_TIME = 0.25f;
            for (var time = 0f; time < OPEN_TIME; time += Time.deltaTime)
            {
                var t = time / OPEN_TIME;

                opacityController.opacity = Mathf.Lerp(0f, 1f, t);

                yield return null;
            }

            opacityController.opacity = 1f;
        }

        if (msg != _currentMessage)
        {
            var hideOld = _currentMessage != null;

            const float TIME = 0.2f;
            for (var time = 0f; time < TIME; time += Time.deltaTime)
            {
                var t = time / TIME;

                msg.opacityController.opacity = Mathf.Lerp(0f, 1f, t);
                if (hideOld)
                    _currentMessage.opacityController.opacity = Mathf.Lerp(1f, 0f, t);

                yield return null;
            }

            msg.opacityController.opacity = 1f;
            if (_currentMessage != null)
            {
                _currentMessage.opacityController.opacity = 0f;
                Destroy(_currentMessage.gameObject);
            }
        }
        _currentMessage = msg;

        yield return StartCoroutine(msg.TypeText(_layer, typeSpeed));
        msg.ShowFastForward();

        // Finishes on a new touch, one frame after seeing it, or when a positive wait time runs
        // out.
        while (true)
        {
            // skip on touch begin
            foreach (var t in _layer.Touches)
                if (t.State == PPTouchState.Began)
                {
                    yield return null;
                    yield break;
                }
            
            yield return null;

            if (seconds > 0f)
            {
                seconds -= Time.deltaTime;
                if (seconds <= 0f)
                    break;
            }
        }
    }
}
