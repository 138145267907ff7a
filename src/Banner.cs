/*
 * Rebuilds the attached Shapes2D shape as a closed six-segment path that fits inside the unit
 * local square: a straight left edge, a two-curve wavy top, a straight right edge and a matching
 * wavy bottom. OnEnable caches the Shape and builds the path once. After that, Update rebuilds
 * only when world scale, path thickness, outline size or curviness differs from the values cached
 * at the end of Recalc. OnValidate does the same for curviness edits made in the Inspector.
 */
using UnityEngine;
using Shapes2D;

[RequireComponent (typeof(Shape))]
[ExecuteInEditMode]
public partial class Banner : MonoBehaviour
{
    private float oldPathThickness, oldCurviness, oldOutlineSize;
    private Shape shape;
    private Vector2 oldScale;

    public float curviness = 0.2f;

    void OnValidate ()
    {
        // OnValidate can run before OnEnable has cached the Shape, so nothing is rebuilt then.
        if (shape == null)
            return;
        if (oldCurviness != curviness)
            Recalc ();
    }

    private void OnEnable ()
    {
        shape = GetComponent<Shapes2D.Shape> ();
        Recalc ();
    }

    void Update ()
    {
        if ((Vector2)transform.lossyScale != oldScale || oldPathThickness != shape.settings.pathThickness || oldCurviness != curviness
            || oldOutlineSize != shape.settings.outlineSize)
            Recalc ();
    }

    void Recalc ()
    {
        shape.settings.shapeType = Shapes2D.ShapeType.Path;

        PathSegment[] segments = new PathSegment[6];

        // Half-shape sizes in local space
        float halfWidthLocal = (transform.lossyScale.x - shape.settings.pathThickness / 2f - shape.settings.outlineSize / 2f) / transform.lossyScale.x - 0.5f;
        // halfWidthLocal shrinks 0.5 by half the stroke and half the outline, converting from
        // world units by dividing by the scale. For example, scale 2, thickness 0.2 and outline 0
        // give (2 - 0.1) / 2 - 0.5 = 0.45. The curve control points sit halfway between the centre
        // and that edge.
        float halfCurveWidthLocal = halfWidthLocal/2f;

        float halfHeightLocal = (transform.lossyScale.y - shape.settings.pathThickness / 2f - shape.settings.outlineSize / 2f) / transform.lossyScale.y
            - 0.5f - Mathf.Abs(curviness)/2f;
        // The height also loses half of |curviness| so the wave's bulge stays inside the bounds.
        // Curviness moves the control points down on the left half and up on the right half, so
        // the top is S-shaped and the bottom runs parallel to it.
        float halfCurveHeightLocal = curviness;

        segments[0] = new PathSegment(new Vector2(-halfWidthLocal, -halfHeightLocal),
            new Vector2(-halfWidthLocal, halfHeightLocal));
        segments[1] = new PathSegment(new Vector2(-halfWidthLocal, halfHeightLocal), new Vector2(-halfCurveWidthLocal, halfHeightLocal - halfCurveHeightLocal),
            new Vector2(0f, halfHeightLocal));
        segments[2] = new PathSegment(new Vector2(0f, halfHeightLocal), new Vector2(halfCurveWidthLocal, halfHeightLocal + halfCurveHeightLocal),
            new Vector2(halfWidthLocal, halfHeightLocal));
        segments[3] = new PathSegment(new Vector2(halfWidthLocal, halfHeightLocal), new Vector2(halfWidthLocal, -halfHeightLocal));
        segments[4] = new PathSegment(new Vector2(halfWidthLocal, -halfHeightLocal),
            new Vector2(halfCurveWidthLocal, -halfHeightLocal + halfCurveHeightLocal), new Vector2(0f, -halfHeightLocal));
        segments[5] = new PathSegment(new Vector2(0f, -halfHeightLocal), new Vector2(-halfCurveWidthLocal, -halfHeightLocal - halfCurveHeightLocal),
            new Vector2(-halfWidthLocal, -halfHeightLocal));

        shape.settings.pathSegments = segments;

        oldScale = new Vector2 (gameObject.transform.lossyScale.x, gameObject.transform.lossyScale.y);
        oldPathThickness = shape.settings.pathThickness;
        oldCurviness = this.curviness;
        oldOutlineSize = shape.settings.outlineSize;
    }
}
