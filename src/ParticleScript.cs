/*
 * Plays the referenced particle effect when the node is enabled and stops it when disabled; invert
 * swaps the two.
 */
using Braveland.GameData;
using LitJson;

public class ParticleScript : NodeScript
{
    public ParticleReference particle;
    public bool invert;
    
    public override void SetEnabled(bool enabled)
    {
        
        if (enabled ^ invert)
        {
            particle.Play();
        }
        else
        {
            particle.Stop();
        }
    }
}
