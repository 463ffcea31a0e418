/*
 * Sets the visual fully opaque when enabled XOR invertVisual is true and transparent otherwise, so
 * invertVisual shows it while the node is disabled.
 */
using Braveland.GameData;
using LitJson;

public class VisualScript : NodeScript
{
    public PPOpacityController visual;
    public bool invertVisual;
    
    public override void SetEnabled(bool enabled)
    {
        visual.opacity = !(enabled ^ invertVisual) ? 0 : 1;
    }
}
