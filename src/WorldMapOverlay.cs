/*
 * Component holding only a public background flag, false by default.
 */
using UnityEngine;

public class WorldMapOverlay : MonoBehaviour
{
    public bool background = false;
}
