/*
 * Runs a dialog box that shows one message at a time: a bubble with a portrait on the left or
 * right, a text-only message, or a question with answers. Awake hides the box, corrects its
 * vertical offset for camera size and rolls the background in. On the first speak or question
 * call, a coroutine waits for textures and sounds, plays the opening, cross-fades in the new
 * message, types its text and then waits for a touch or a timeout. A message with the same
 * portrait and side is reused instead of rebuilt. The static skipChats flag cuts these animations
 * short, and Close fades the box out and destroys it.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Chat : ChatBase
{
    /// <summary>
    /// Static flag shared by all chat instances: when set, Close destroys the box at once and
    /// speech skips the opening, fade, typing and wait, leaving the message at zero opacity;
    /// questions ignore it.
    /// </summary>
    public static bool skipChats;

    public ChatMessage chatMessagePrototype;

    public ChatMessageEmpty chatMessageEmptyPrototype;

    public ChatMessageQuestion chatMessageQuestionPrototype;

    public PPOpacityController opacityController;

    /// <summary>
    /// Vertical offset applied in Start; Awake lowers it by how far the current camera's
    /// orthographic size exceeds the original size.
    /// </summary>
    public float startOffset;

    /// <summary>
    /// Closed x distance of each roll from the centre; Awake moves the rolls here and crops the
    /// background to match.
    /// </summary>
    public float rollStartOffset;

    /// <summary>
    /// Crop kept on each side beyond the rolls; the opening lerps the crop down to this value
    /// before clearing it to zero.
    /// </summary>
    public int extraCrop;

    public PPCroppedSprite background;

    public Transform leftRoll;

    public Transform rightRoll;

    // characters per second
    public float typeSpeed = 5f;

    /// <summary>
    /// Index of the answer picked in the latest question; it is set only after a choice is made, so
    /// read it after yielding on the returned instruction.
    /// </summary>
    public int lastAnswer
    {
        get;
        private set;
    }

    private PPTouchLayer _layer;
    private float _shiftY;
    private bool _isOpened;
    /// <summary>
    /// The message now on screen; a replaced message is faded out and destroyed by the coroutines.
    /// </summary>
    private ChatMessageBase _currentMessage;

    void Awake()
    {
        _layer = GetComponent<TouchLayerArea>().Layer;
        _shiftY = startOffset;

        Camera cameraSource = null;
        // Uses the first camera whose culling mask includes this object's layer. For example, a
        // camera size of 6 against an original size of 5 gives a shift of startOffset - 1.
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

        // Starts invisible; OpenChatCoroutine fades the box in on the first message.
        opacityController.opacity = 0f;

        var lr = leftRoll.localPosition;
        var rr = rightRoll.localPosition;
        // Crops the background so only the part between the rolls' closed positions shows. For
        // example, a left roll at x -120 with rollStartOffset 20 and extraCrop 2 gives a left crop
        // of 102.
        background.crop.left = Mathf.FloorToInt(-lr.x - rollStartOffset) + extraCrop;
        background.crop.right = Mathf.FloorToInt(rr.x - rollStartOffset) + extraCrop;
        background.Preload();

        // The rolls are moved together toward the centre; OpenChatCoroutine later moves them back
        // out by the crop amount.
        lr.x = -rollStartOffset;
        rr.x = rollStartOffset;
        leftRoll.localPosition = lr;
        rightRoll.localPosition = rr;
    }

    void Start()
    {
        transform.Translate(0f, _shiftY, 0f);
    }

    /// <summary>
    /// Creates a message one unit in front of the chat, parented to it, with its opacity chained to
    /// the chat's. An empty portrait selects the text-only prototype; otherwise the portrait bubble
    /// is used.
    /// </summary>
    ChatMessageBase BuildMessage(string portrait, string message, bool left, int wrap)
    {
        var p = transform.position;
        p.z -= 1f;

        if (string.IsNullOrEmpty(portrait))
        {
            var cm = (ChatMessageEmpty)Instantiate(chatMessageEmptyPrototype, p, Quaternion.identity);
            cm.transform.parent = transform;
            cm.opacityController.opacityController = opacityController;

            cm.Configure(message, wrap, 1f);

            return cm;
        }
        else
        {
            var cm = (ChatMessage)Instantiate(chatMessagePrototype, p, Quaternion.identity);
            cm.transform.parent = transform;
            cm.opacityController.opacityController = opacityController;

            cm.Configure(message, portrait, left, wrap);

            return cm;
        }
    }

    /// <summary>
    /// Same as Question except that Configure gets true as its second argument; the returned
    /// instruction finishes once an answer is picked.
    /// </summary>
    public YieldInstruction QuestionShuffle(string question, params string[] answers)
    {
        // Pushes the current message back one unit so the new one draws in front during the
        // cross-fade.
        if (_currentMessage != null)
            _currentMessage.transform.Translate(0f, 0f, 1f);

        var p = transform.position;
        p.z -= 1f;
        var cm = (ChatMessageQuestion)Instantiate(chatMessageQuestionPrototype, p, Quaternion.identity);
        cm.transform.parent = transform;
        cm.opacityController.opacityController = opacityController;

        cm.Configure(question, true, 0, answers);

        return StartCoroutine(QuestionCoroutine(cm));
    }

    public YieldInstruction Question(string question, params string[] answers)
    {
        if (_currentMessage != null)
            _currentMessage.transform.Translate(0f, 0f, 1f);

        var p = transform.position;
        p.z -= 1f;
        var cm = (ChatMessageQuestion)Instantiate(chatMessageQuestionPrototype, p, Quaternion.identity);
        cm.transform.parent = transform;
        cm.opacityController.opacityController = opacityController;

        cm.Configure(question, false, 0, answers);

        return StartCoroutine(QuestionCoroutine(cm));
    }

    #region chatBase
    public override YieldInstruction SpeakLeft(string icon, string text, float wait = 0f)
    {
        return SpeakAndWait(icon, text, true, wait, 0);
    }

    public override YieldInstruction SpeakRight(string icon, string text, float wait = 0f)
    {
        return SpeakAndWait(icon, text, false, wait, 0);
    }

    public override YieldInstruction SpeakEmpty(string text, float wait = 0f)
    {
        return SpeakAndWait(string.Empty, text, false, wait, 0);
    }

    /// <summary>
    /// Reads the text and an optional '.Wrap' integer from localization; a wrap of 0 falls back to
    /// the message's own wrapLength.
    /// </summary>
    public override YieldInstruction SpeakEmptyLocalized(string key, float wait = 0f)
    {
        var value = RalteNex.Localization.GetMessage(key);
        int wrap;
        RalteNex.Localization.TryGetInt(key + ".Wrap", out wrap);
        return SpeakAndWait(string.Empty, value, false, wait, wrap);
    }

    /// <summary>
    /// If nothing was ever shown, the box never opened and is destroyed at once; the null return
    /// makes a yielding coroutine wait a single frame.
    /// </summary>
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

    /// <summary>
    /// Reuses the current message when it has the same portrait and side, so only its text changes
    /// and no cross-fade runs. Otherwise the old message is pushed back and a new one is built;
    /// WaitCoroutine handles the fade and the waiting.
    /// </summary>
    YieldInstruction SpeakAndWait(string portrait, string message, bool left, float wait, int wrap)
    {
        ChatMessageBase cm = null;
        if (_currentMessage != null)
        {
            if (_currentMessage.CanReuse(portrait, left))
            {
                cm = _currentMessage;
                cm.Reuse(message, wrap, 1f);
            }
            else
            {
                _currentMessage.transform.Translate(0f, 0f, 1f);
            }
        }

        if (cm == null)
        {
            cm = BuildMessage(portrait, message, left, wrap);
        }

        return StartCoroutine(WaitCoroutine(cm, wait));
    }

    IEnumerator CloseCoroutine()
    {
        if (skipChats)
        {
            Destroy(gameObject);
            yield break;
        }

        var tr = transform;

        const float TIME = 0.22f;
        for (var time = 0f; time < TIME; time += Time.deltaTime)
        {
            var t = time / TIME;

            opacityController.opacity = Mathf.Lerp(1f, 0f, t);
            var scale = Easings.easeInOutQuad(1f, 0.88f, t);
            tr.localScale = new Vector3(scale, scale, 1f);

            yield return null;
        }

        opacityController.opacity = 0f;

        Destroy(gameObject);
    }

    IEnumerator WaitCoroutine(ChatMessageBase msg, float seconds)
    {
        // Waits at least one frame, then until textures and sounds finish loading, so the new
        // message's sprites are ready before it appears.
        do
            yield return null;
        while (GlobalSingleton<PPTextureManager>.current.isLoading ||
            GlobalSingleton<PPSoundManager>.current.isLoading);

        // _isOpened is set before the open animation starts, so only the first message triggers
        // the opening.
        if (!_isOpened && !skipChats)
        {
            _isOpened = true;
            yield return StartCoroutine(OpenChatCoroutine());
        }

        if (skipChats)
        {
            // In skip mode the old message is destroyed at once and the new one stays hidden; the
            // coroutine returns without typing or waiting.
            if (msg != _currentMessage && _currentMessage != null)
                Destroy(_currentMessage.gameObject);
            msg.opacityController.opacity = 0f;
            _currentMessage = msg;
            yield break;
        }

        if (msg != _currentMessage)
        {
            // Cross-fades over 0.2 s; a reused message equals _currentMessage and skips this step.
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

        // Typing ends early on a touch; after that the fast-forward marker is shown.
        yield return StartCoroutine(msg.TypeText(_layer, typeSpeed));
        msg.ShowFastForward();

        // Finishes on a new touch, one frame after seeing it. With a positive seconds value it
        // also finishes when that time runs out; zero or less waits for a touch only.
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

    IEnumerator QuestionCoroutine(ChatMessageQuestion msg)
    {
        do
            yield return null;
        while (GlobalSingleton<PPTextureManager>.current.isLoading ||
            GlobalSingleton<PPSoundManager>.current.isLoading);

        if (!_isOpened)
        {
            _isOpened = true;
            yield return StartCoroutine(OpenChatCoroutine());
        }

        var hideOld = _currentMessage != null;

        const float TIME = 0.2f;
        // The old message fades from its current opacity, because a message left by skip mode may
        // already be at 0.
        var fromOpacity = !hideOld ? 0f : _currentMessage.opacityController.opacity;
        for (var time = 0f; time < TIME; time += Time.deltaTime)
        {
            var t = time / TIME;

            msg.opacityController.opacity = Mathf.Lerp(0f, 1f, t);
            if (hideOld)
                _currentMessage.opacityController.opacity = Mathf.Lerp(fromOpacity, 0f, t);

            yield return null;
        }

        msg.opacityController.opacity = 1f;
        if (_currentMessage != null)
        {
            _currentMessage.opacityController.opacity = 0f;
            Destroy(_currentMessage.gameObject);
        }
        _currentMessage = msg;

        // Polls each frame until the question records a non-negative selectedIndex.
        while (msg.selectedIndex < 0)
            yield return null;

        lastAnswer = msg.selectedIndex;
    }

    IEnumerator OpenChatCoroutine()
    {
        var tr = transform;

        float time;

        // Phase one fades the box in and scales it from 0.9 to 1 over 0.35 s.
        const float P1 = 0.35f;
        for (time = 0f; time < P1; time += Time.deltaTime)
        {
            var t = time / P1;

            opacityController.opacity = Mathf.Lerp(0f, 1f, t);
            var scale = Easings.easeInOutQuad(0.9f, 1f, t);
            tr.localScale = new Vector3(scale, scale, 1f);

            yield return null;
        }

        tr.localScale = Vector3.one;
        opacityController.opacity = 1f;

        var startLeftCrop = background.crop.left;
        var startRightCrop = background.crop.right;
        var startLeftPos = leftRoll.localPosition;
        var startRightPos = rightRoll.localPosition;

        var endLeftPos = startLeftPos;
        // Each end position moves a roll out by its starting crop minus extraCrop, so the rolls
        // track the edges of the revealed background.
        endLeftPos.x -= startLeftCrop - extraCrop;
        var endRightPos = startRightPos;
        endRightPos.x += startRightCrop - extraCrop;

        // Phase two eases crop and roll positions together over 0.6 s. The loop stops before t
        // reaches 1, so afterwards the crop is cleared to 0 and the rolls are snapped to their end
        // positions.
        const float P2 = 0.6f;
        for (time = 0f; time < P2; time += Time.deltaTime)
        {
            var t = Easings.easeInOutQuad(0f, 1f, time / P2);

            background.crop.left = PPUtilities.LerpInt(startLeftCrop, extraCrop, t);
            background.crop.right = PPUtilities.LerpInt(startRightCrop, extraCrop, t);
            background.UpdateCrop();

            leftRoll.localPosition = Vector3.Lerp(startLeftPos, endLeftPos, t);
            rightRoll.localPosition = Vector3.Lerp(startRightPos, endRightPos, t);

            yield return null;
        }

        background.crop.left = 0;
        background.crop.right = 0;
        background.UpdateCrop();

        leftRoll.localPosition = endLeftPos;
        rightRoll.localPosition = endRightPos;
    }
}
