/*
 * Shows a message with a single OK button that closes the popup.
 */
using UnityEngine;
using RalteNex;

public class AlertPopup : Popup
{
    [SerializeField]
    PPButtonBase _okButton;

    [SerializeField]
    TextMesh _messageLabel;

    [HideInInspector]
    public string message;

    public static AlertPopup Create(float z, string message)
    {
        // Loads the AlertPopup prefab from Resources at the origin at depth z, and stores the
        // message that OnConfigure later wraps at 35 characters into the label.
        var go = (GameObject)Instantiate(Resources.Load("AlertPopup"), new Vector3(0f, 0f, z), Quaternion.identity);
        var script = go.GetComponent<AlertPopup>();
        script.message = message;
        return script;
    }

    protected override void OnConfigure()
    {
        Utilities.SetText(_messageLabel, message.Wrap(35));
    }

    protected override void OnOpen()
    {
        _okButton.Tap = Close;
    }
}
