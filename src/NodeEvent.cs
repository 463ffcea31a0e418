/*
 * Base for something that happens at a world map node. Its enabled flag is saved under the node's
 * events entry, keyed by this object's name. Node makes the first enabled event current and calls
 * SetActive and SetHasHero on it. Subclasses override Fire, ProcessNotification, GetSpotSprite and
 * the lifecycle hooks. Awake gathers child sprites, particles and opacity controllers under one
 * controller, visuals, so SetActive can show or hide the whole event with a single opacity.
 */
using LitJson;
using RalteNex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class NodeEvent
    : MonoBehaviour
{
    public bool startEnabled = true;

    public bool isBlocking, isPassable;

    public PPOpacityController visuals;

    public bool visibleWhenNotActive;
    public bool invertVisibility;

    private JObject _config;

    public static NodeEvent current { get; set; }
    public Node node { get; set; }
    public bool isVisible { get; private set; }
    public bool stopExecution { get; set; }

    public virtual bool isAutoActivated
    {
        get { return true; }
    }

    public bool isEnabled
    {
        get { return config.Bool( "enabled", startEnabled ); }
        set { configW["enabled"] = value; }
    }

    public JObject configW
    {
        get
        {
            // Creates the entry under the node's events object on first use, which in turn creates
            // the node's own entry if needed.
            return _config ?? ( _config = node.configW.EnsureObject( "events" )
                .EnsureObject( name ) );
        }
    }

    public JObject config { get { return _config; } }

    public virtual void Configure( JObject config )
    {
        _config = config;
    }

    public virtual IEnumerator Fire()
    {
        return null;
    }

    public virtual IEnumerator ProcessNotification( JValue notification )
    {
        return null;
    }

    public virtual void SetActive( bool active )
    {
        // The event is visible when active, or when inactive but both flagged visibleWhenNotActive
        // and enabled. invertVisibility then flips the result, so an inactive, enabled,
        // visibleWhenNotActive and inverted event is hidden.
        isVisible = ( ( active || visibleWhenNotActive && isEnabled ) ) ^ invertVisibility;

        if( visuals != null )
            visuals.opacity = isVisible ? 1 : 0;
    }

    public virtual void SetHasHero( bool hasHero )
    {
    }

    public virtual string GetSpotSprite()
    {
        return "spot_active";
    }

    protected virtual void Awake()
    {
        // Only runs when no visuals controller was assigned in the inspector.
        if( visuals == null )
        {
            var sprites = GetComponentsInChildren<PPSprite>();
            var particles = GetComponentsInChildren<ParticleReference>();
            var opacityControllers = GetComponentsInChildren<PPOpacityController>();
            if( sprites.Length > 0 || particles.Length > 0 || opacityControllers.Length > 0 )
            {
                // Reuses a controller on this object if there is one. Any sprite at all causes a
                // controller to be added, but particles and nested controllers only cause one when
                // they still lack a parent. The shared controller is never chained to itself.
                var m = gameObject.GetComponent<PPOpacityController>();

                for( int i = 0; i < sprites.Length; i++ )
                {
                    EnsureOC( ref m );
                    if( sprites[i].opacityController != null ) continue;
                    sprites[i].opacityController = m;
                }

                for( int i = 0; i < particles.Length; i++ )
                {
                    if( particles[i].opacityController != null ) continue;
                    EnsureOC( ref m );
                    particles[i].opacityController = m;
                }

                for( int i = 0; i < opacityControllers.Length; i++ )
                {
                    if(opacityControllers[i].opacityController != null || opacityControllers[i] == m )
                        continue;
                    EnsureOC( ref m );
                    opacityControllers[i].opacityController = m;
                }
                visuals = m;
            }
        }
    }

    private void EnsureOC( ref PPOpacityController oc )
    {
        if( oc == null ) oc = gameObject.AddComponent<WorldMapOpacityController>();
    }

    protected virtual void Start()
    {
    }

    protected virtual void OnDestroy()
    {
    }
}
