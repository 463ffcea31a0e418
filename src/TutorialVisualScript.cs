/*
 * Shows the visual only when the node is enabled and tutorials are not disabled in the saved
 * progress.
 */
using Braveland.GameData;
using LitJson;

public class TutorialVisualScript : NodeScript
{
    public PPOpacityController visual;
    
    public override void SetEnabled(bool enabled)
    {
        visual.opacity = (enabled && !Save.Current.Progress.disableTutorial) ? 1 : 0;
    }
}
