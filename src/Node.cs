/*
 * World map node whose enabled state, events and scripts are stored in the save's world map data
 * under nodes and the node's name. Awake gathers child NodeEvent and NodeScript components into
 * name-keyed dictionaries, adds a straight Road for each connection lacking one, and hooks sprites
 * to opacity controllers. Configure binds the saved config. Activate and Refresh then make the
 * first enabled event current, show or hide the node, and forward the call to its scripts.
 */
using Braveland.GameData;
using LitJson;
using RalteNex;
using System.Collections.Generic;
using UnityEngine;

public class Node
    : MonoBehaviour
{
    public bool startEnabled;

    [HideInInspector]
    public PPButtonBase button;
    public Node[] connections;
    public bool isStartNode;
    public PPOpacityController icons;
    public bool hideIcons;
    public bool availableInDemo;

    public bool isActive { get; private set; }
    public WorldMap map { get; set; }

    protected PPSprite _sprite;
    private NodeEvent[] _events;
    private NodeScript[] _scripts;
    private JObject _config;
    private bool _hasHero;
    private WorldMapOpacityController _opacityController;

    public Node()
    {
        roads = new Dictionary<Node, Road>();
    }

    public Dictionary<Node, Road> roads { get; private set; }
    public Dictionary<string, NodeEvent> events { get; private set; }
    public Dictionary<string, NodeScript> scripts { get; private set; }

    public NodeEvent currentEvent { get; set; }

    public virtual bool isEnabled
    {
        // Read from the bound config, with startEnabled as the fallback. Writes go through
        // configW, which creates the save entry when needed.
        get { return config.Bool( "enabled", startEnabled ); }
        set { configW["enabled"] = value; }
    }

    public JObject configW
    {
        get
        {
            // Creates the entry for this node's name under nodes the first time it is needed and
            // caches it, so config returns the same object from then on.
            return _config ?? ( _config = Save.Current.WorldMap.data.EnsureObject( "nodes" )
                .EnsureObject( name ) );
        }
    }

    public JObject config { get { return _config; } }

    public void Configure( JObject config )
    {
        _config = config;

        // Each child event and script receives the sub-object named after it, which may be null.
        // When the events or scripts object is missing altogether, none of them are configured.
        var events = _config.Object( "events" );
        if( events != null )
            for( int i = 0; i < _events.Length; i++ )
            {
                var e = _events[i];
                var eventConfig = events.Object( e.name );
                e.Configure( eventConfig );
            }

        var scripts = _config.Object( "scripts" );
        if( scripts != null )
            for( int i = 0; i < _scripts.Length; i++ )
            {
                var e = _scripts[i];
                var scriptConfig = scripts.Object( e.name );
                e.Configure( scriptConfig );
            }
    }

    public void Activate()
    {
        SetActive( isEnabled );

        RefreshEvents();
        // Activate only hides the non-current events and leaves the current one as RefreshEvents
        // set it. Refresh below sets every event, including the current one.
        foreach( var e in events )
            if( e.Value != currentEvent )
                e.Value.SetActive( false );

        for( int i = 0; i < _scripts.Length; i++ )
            _scripts[i].Activate();
    }

    public void Refresh()
    {
        SetActive( isEnabled );

        RefreshEvents();
        for( int i = 0; i < _events.Length; i++ )
        {
            var e = _events[i];
            e.SetActive( e == currentEvent );
        }

        for( int i = 0; i < _scripts.Length; i++ )
            _scripts[i].Refresh();
    }

    private bool RefreshEvents()
    {
        NodeEvent selectedEvent = null;

        // The current event is the first enabled child event in hierarchy order, or none while the
        // node is disabled. The spot sprite is replayed on every call, and the return value tells
        // whether the current event changed.
        if( isEnabled ) foreach( var e in _events )
        {
            if( !e.isEnabled ) continue;
            selectedEvent = e;
            break;
        }

        if(_sprite) _sprite.Play( ResolveSpotSprite(selectedEvent) );

        if( selectedEvent == currentEvent ) return false;

        // The old event is hidden and loses the hero before the new one is shown and given the
        // node's flag.
        if( currentEvent != null )
        {
            currentEvent.SetActive( false );
            currentEvent.SetHasHero( false );
        }

        currentEvent = selectedEvent;

        if( currentEvent != null )
        {
            currentEvent.SetActive( true );
            currentEvent.SetHasHero( _hasHero );
        }

        return true;
    }

    protected virtual string ResolveSpotSprite( NodeEvent e )
    {
        // With no event the spot is spot_common. Otherwise the event chooses, which is spot_active
        // unless overridden.
        return !e ? "spot_common" : e.GetSpotSprite();
    }

    public NodeScript FindScript( string scriptName )
    {
        NodeScript s;
        if( !scripts.TryGetValue( scriptName, out s ) ) return null;
        return s;
    }

    public NodeEvent FindEvent( string eventName )
    {
        NodeEvent e;
        if( !events.TryGetValue( eventName, out e ) ) return null;
        return e;
    }

    private void Awake()
    {
        button = GetComponent<PPButtonBase>();
        _events = GetComponentsInChildren<NodeEvent>();
        _scripts = GetComponentsInChildren<NodeScript>();

        _sprite = GetComponent<PPSprite>();
        if( _sprite )
        {
            _sprite.Play( ResolveSpotSprite( null ) );

            _opacityController = gameObject.AddComponent<WorldMapOpacityController>();
            _sprite.opacityController = _opacityController;
        }
        // Keys are the child objects' names, so when two share a name the later component replaces
        // the earlier.
        scripts = new Dictionary<string, NodeScript>( _scripts.Length );
        for( int i = 0; i < _scripts.Length; i++ )
        {
            var s = _scripts[i];
            s.node = this;
            scripts[s.name] = s;
        }

        events = new Dictionary<string, NodeEvent>( _events.Length );
        for( int i = 0; i < _events.Length; i++ )
        {
            var e = _events[i];
            e.node = this;
            events[e.name] = e;
        }

        // Null connections are skipped, as are connections already served by a Road under this
        // node running from it to them. Each remaining connection gets a new straight Road with
        // its path baked at once.
        var roads = GetComponentsInChildren<Road>();
        foreach( var c in connections )
        {
            if( c == null ) continue;

            var exists = false;
            for( int i = roads.Length - 1; i >= 0; i-- )
                if( roads[i].from == this && roads[i].to == c )
                {
                    exists = true;
                    break;
                }
            if( exists ) continue;

            var r = new GameObject( "Road" );
            r.transform.parent = transform;

            var road = r.AddComponent<Road>();
            road.from = this;
            road.to = c;
            road.isBezier = false;
            road.BakePath();
        }

        // Icon opacity follows the node's start opacity, inverted when hideIcons is set. For
        // example, a start opacity of 1 gives icons 0.
        float startOpacity = !_opacityController ? 1 : _opacityController.startOpacity;

        foreach( Transform child in transform )
        {
            // Children holding a NodeEvent are skipped. Other child sprites without a controller
            // share icons, which is created when the first such sprite is found.
            var e = child.GetComponent<NodeEvent>();
            if( e != null ) continue;

            var s = child.GetComponent<PPSprite>();
            if( s != null && s.opacityController == null )
            {
                if( icons == null )
                {
                    icons = gameObject.AddComponent<WorldMapOpacityController>();
                    icons.startOpacity = hideIcons ? 1 - startOpacity : startOpacity;
                }
                s.opacityController = icons;
            }
        }

        if( icons != null ) icons.opacity = hideIcons ? 1 - startOpacity : startOpacity;
    }

    public void SetActive( bool active )
    {
        isActive = active;
        // With hideIcons set, the icons show only while the node is inactive.
        float o = !active ? 0 : 1;
        if(_opacityController)
            _opacityController.opacity = o;
        if( icons != null ) icons.opacity = hideIcons ? 1 - o : o;
    }

    public virtual void SetHasHero( bool hasHero )
    {
        // Stored so that an event becoming current later also receives the flag in RefreshEvents.
        _hasHero = hasHero;
        if( currentEvent != null ) currentEvent.SetHasHero( _hasHero );
    }
}
