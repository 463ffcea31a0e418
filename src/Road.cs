/*
 * A world-map road between two nodes, drawn as a row of dot objects. BakePath builds a path
 * relative to the from node and caches its total length. The path is either a straight segment or
 * a chain of cubic Bezier curves through the midpoints, flattened into points. Setting isVisible
 * spawns evenly spaced dots along the baked path, or destroys them. The path must be baked and
 * scene set before the road is shown, since SetDots reads both.
 */
using UnityEngine;
using System.Collections.Generic;

public class Road : MonoBehaviour
{
    /// <summary>
    /// One cubic Bezier segment, with end points a and d and control points b and c.
    /// </summary>
    class Curve
    {
        public const float MinSplitSegment = 10;


        public Vector2 a, b;
        public Vector2 c, d;
        
        public Vector2 GetPoint(float t)
        {
            // Bernstein form with p3 = 1-t, giving (1-t)^3 a + 3(1-t)^2 t b + 3(1-t) t^2 c + t^3
            // d. t = 0 gives a and t = 1 gives d.
            var p3 = 1-t;
            var p2 = t*t;
            var p1 = p3*p3;
            return p1*p3*a + 3*p1*t*b + 3*p3*p2*c + p2*t*d;
        }

        public void Split(float from, float to, List<Vector2> points)
        {
            // Halves [from, to] recursively until each chord between sampled points is at most
            // MinSplitSegment long, and appends the points in order of t. The point at from is
            // never added, so the caller supplies the start point.
            var mid = 0.5f*(from + to);
            var pa = GetPoint(from);
            var pm = GetPoint(mid);
            var pb = GetPoint(to);

            var sqrDist = (pm - pa).sqrMagnitude;
            // Compares squared lengths to avoid a square root, so the limit of 10 becomes 100.
            if (sqrDist <= MinSplitSegment * MinSplitSegment)
            {
                points.Add(pm);
            }
            else
            {
                Split(from, mid, points);
            }

            sqrDist = (pb - pm).sqrMagnitude;
            if (sqrDist <= MinSplitSegment * MinSplitSegment)
            {
                points.Add(pb);
            }
            else
            {
                Split(mid, to, points);
            }
        }
    }
    
    public Node from;
    
    public Node to;
    
    public bool isBezier;

    public RoadBezierMidpoint[] midpoints;

    /// <summary>
    /// a is the first control point relative to the start, and b is the last control point's offset
    /// from the end.
    /// </summary>
    public Vector2 a, b;
    
    
    /// <summary>
    /// Flattened points relative to the from node's position, filled by BakePath.
    /// </summary>
    public Vector2[] bakedPath;
    public float bakedLength;
    
    private bool _isVisible;
    private List<GameObject> _dots;
    private WorldMapOpacityController _opacityController;
    
    public WorldMap scene
    {
        get;
        set;
    }
    
    public bool isVisible
    {
        get
        {
            return _isVisible;
        }
        set
        {
            // Assigning the current value again does nothing, so dots are not rebuilt.
            if (_isVisible == value)
            {
                return;
            }
            _isVisible = value;
            SetDots(value);
        }
    }
    
    private void Awake()
    {
    }
    
    private void SetDots(bool show)
    {
        if (!scene.roadDotPrototype)
        {
            return;
        }
        
        if (!show)
        {
            if (_dots == null || _dots.Count == 0)
            {
                return;
            }
            
            foreach(var go in _dots)
            {
                Destroy(go);
            }
            _dots.Clear();
            
            if (_opacityController != null)
            {
                Destroy(_opacityController);
                _opacityController = null;
            }
            return;
        }
        
        if (bakedPath == null || bakedPath.Length < 2)
        {
            return;
        }
        
        
        // The controller starts at opacity 0 and is raised to 1 only after all dots are placed.
        if (_opacityController == null)
        {
            _opacityController = gameObject.AddComponent<WorldMapOpacityController>();
            _opacityController.startOpacity = 0;
            _opacityController.Start();
        }
        
        var separation = scene.roadDotSpacing;
        var padding = scene.roadDotPadding;
        // Padding is removed at both ends to get the usable length.
        var length = bakedLength - 2 * padding;
        
        // A road shorter than twice the padding gets no dots.
        if (length < 0)
        {
            return;
        }
        var count = Mathf.FloorToInt(length / separation) + 1;
        
        // Centres the row. For example, length 100, padding 10 and spacing 25 give count
        // floor(80/25)+1 = 4 and offset 12.5, so dots sit at 12.5, 37.5, 62.5 and 87.5.
        var offset = 0.5f * (bakedLength - (count - 1) * separation);
        

        if (_dots == null)
        {
            _dots = new List<GameObject>(count);
        }
        else if (_dots.Capacity < count)
        {
            _dots.Capacity = count;
        }
        
        float acc = 0;
        float cur = offset;

        var parent = transform;
        var z = transform.position.z; 
        // Path points are relative to the from node, so each dot is shifted by its position and
        // keeps this road's z.
        var p = from.transform.position;
        
        
        for(var i = 1; i < bakedPath.Length; ++i)
        {
            var l = (bakedPath[i] - bakedPath[i - 1]).magnitude;
            acc += l;
            // acc is the distance walked to the end of segment i. Every dot distance cur up to acc
            // lies on this segment.
            while(cur <= acc)
            {
                // (acc-cur)/l is the fraction of segment i beyond the dot, so it interpolates back
                // from point i toward point i-1.
                var v = Vector2.Lerp(bakedPath[i], bakedPath[i - 1], (acc - cur) / l);
                
                var go = (GameObject)Instantiate(scene.roadDotPrototype, new Vector3(p.x + v.x, p.y + v.y, z), Quaternion.identity);
                go.transform.parent = parent;
                _dots.Add(go);
                var sprite = go.GetComponent<PPSprite>();
                if (sprite != null)
                {
                    sprite.opacityController = _opacityController;
                }
                --count;
                // Stops once exactly count dots have been placed.
                if (count <= 0)
                {
                    break;
                }
                cur += separation;
            }
            if (count <= 0)
            {
                break;
            }
        }

        _opacityController.opacity = 1;
    }
    
    public void BakePath()
    {
        // Must be rerun when the nodes, midpoints or tangents change, since SetDots reads only the
        // cached path and length.
        bakedPath = MakePath().ToArray();
        bakedLength = 0;
        for(var i = 1; i < bakedPath.Length; ++i)
        {
            bakedLength += (bakedPath[i] - bakedPath[i - 1]).magnitude;
        }
    }
    
    public List<Vector2> MakePath()
    {
        // Only the vector from the from node to the to node is kept. offset is then zeroed, so the
        // path starts at the origin of from-relative space.
        var offset = (Vector2)from.transform.position;
        var delta = (Vector2)to.transform.position - offset;
        offset = Vector2.zero;
        
        var result = new List<Vector2>();
        result.Add(offset);

        if (isBezier)
        {
            if (midpoints == null)
            {
                // A null array becomes empty, which gives one curve straight from start to end.
                midpoints = new RoadBezierMidpoint[0];
            }
            
            // N midpoints give N+1 curves, and each curve after the first starts at the previous
            // curve's end.
            for(var i = 0; i <= midpoints.Length; ++i)
            {
                var curve = new Curve();
                
                if (i == 0)
                {
                    curve.a = Vector2.zero;
                    curve.b = a;
                }
                else
                {
                    var pm = midpoints[i - 1];
                    curve.a = pm.offset;
                    // The outgoing control point is the midpoint minus the tangent, and the
                    // incoming one below is the midpoint plus it. The two mirror each other, so
                    // the joint is smooth.
                    curve.b = curve.a - pm.tangent;
                }
                
                if (i < midpoints.Length)
                {
                    var pm = midpoints[i];
                    curve.d = pm.offset;
                    curve.c = curve.d + pm.tangent;
                }
                else
                {
                    // The last curve ends at the to node, with b as the offset of its end control
                    // point.
                    curve.d = delta - offset;
                    curve.c = curve.d + b;
                }
                // Split adds only points after each curve's start, so shared joints are not
                // repeated.
                curve.Split(0, 1, result);
            }
        }
        else
        {
            // A straight road is just two points: the origin and the to node's offset.
            result.Add(delta);
        }
        return result;
    }
}

/// <summary>
/// A point the Bezier road passes through, relative to the from node. Its tangent sets the control
/// points on both sides.
/// </summary>
[System.Serializable]
public class RoadBezierMidpoint
{
    public Vector2 offset;
    public Vector2 tangent;
}
