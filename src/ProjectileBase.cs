/*
 * Default projectile whose Show and Hide do nothing and which never reports hiding, so waits on
 * isHiding end at once.
 */
using UnityEngine;

public class ProjectileBase : MonoBehaviour
{
    public virtual void Show()
    {

    }

    public virtual void Hide()
    {

    }

    public virtual bool isHiding => false;
}
