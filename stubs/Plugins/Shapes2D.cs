// Stand-in for the Shapes2D plug-in: a Shape component with its settings (type, path segments,
// path thickness, outline size). Nothing is drawn.
using UnityEngine;

namespace Shapes2D
{
    public enum ShapeType { Rectangle, Ellipse, Polygon, Triangle, Path }

    public struct PathSegment
    {
        public Vector3 p0, p1, p2;
        public PathSegment(Vector2 p0, Vector2 p2) { this.p0 = p0; p1 = (p0 + p2) / 2f; this.p2 = p2; }
        public PathSegment(Vector2 p0, Vector2 p1, Vector2 p2) { this.p0 = p0; this.p1 = p1; this.p2 = p2; }
    }

    [System.Serializable]
    public class ShapeSettings
    {
        public ShapeType shapeType;
        public PathSegment[] pathSegments = new PathSegment[0];
        public float pathThickness = 0.1f;
        public float outlineSize;
    }

    public class Shape : MonoBehaviour
    {
        public ShapeSettings settings = new ShapeSettings();
    }
}
