/*
 * Node add-on that counts as enabled only while its node is enabled, its own saved flag is set and
 * CheckEnabled agrees. Activate computes this state once and passes it to SetEnabled. After that,
 * Refresh calls SetEnabled again only when the state flips, and Refresh does nothing before
 * Activate has run.
 */
using LitJson;
using RalteNex;
using UnityEngine;

public class NodeScript
    : MonoBehaviour
{
    public Node node { get; set; }
    public bool startEnabled = true;

    private JObject _config;
    private bool _isActivated;
    private bool _effectiveEnabled;

    public bool isEnabled
    {
        get { return config.Bool( "enabled", startEnabled ); }
        set
        {
            // Assigning the current value writes nothing. A real change is saved and re-evaluated
            // immediately.
            if( value == isEnabled ) return;
            configW["enabled"] = value;
            Refresh();
        }
    }

    protected JObject configW
    {
        get
        {
            return _config ?? ( _config = node.configW.EnsureObject( "scripts" )
                .EnsureObject( name ) );
        }
    }

    protected JObject config { get { return _config; } }

    public void Activate()
    {
        // Only the first call computes the state; later calls are ignored.
        if( _isActivated ) return;
        _isActivated = true;

        _effectiveEnabled = node.isEnabled && isEnabled && CheckEnabled();
        SetEnabled( _effectiveEnabled );
    }

    public void Refresh()
    {
        if( !_isActivated ) return;

        var newState = node.isEnabled && isEnabled && CheckEnabled();
        if( _effectiveEnabled != newState )
        {
            _effectiveEnabled = newState;
            SetEnabled( _effectiveEnabled );
        }
    }

    public virtual void Configure( JObject config )
    {
        _config = config;
    }

    public virtual void SetEnabled( bool enabled )
    {
    }

    public virtual bool CheckEnabled()
    {
        return true;
    }
}
