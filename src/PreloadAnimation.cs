/*
 * Starts preloading sprite bundles and sounds, and reports done once both the texture and sound
 * managers say they are no longer loading.
 */
using UnityEngine;

public class PreloadAnimation : AnimationBase
{
    public PPSpriteBundle[] bundles;
    public string[] sounds;
    public string signalEvent;
	
    public override void Play()
    {
        if (bundles != null) {
            foreach (PPSpriteBundle b in bundles) {
                b.Preload();
            }
        }
        
        if (sounds != null) {
            foreach (string s in sounds) {
                GlobalSingleton<PPSoundManager>.current.PreloadSound(s);
            }
        }
    }
	
    /// <summary>
    /// signalEvent is returned on every read while neither manager is loading, including before
    /// Play runs, and not just once.
    /// </summary>
    public override string currentEvent =>
        !GlobalSingleton<PPTextureManager>.current.isLoading &&
        !GlobalSingleton<PPSoundManager>.current.isLoading ? signalEvent : null;

    public override bool isFinished =>
        !GlobalSingleton<PPTextureManager>.current.isLoading &&
        !GlobalSingleton<PPSoundManager>.current.isLoading;
}
