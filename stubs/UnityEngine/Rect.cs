// Stand-in for the Unity engine: Rect, RectOffset and TextAnchor.
namespace UnityEngine
{
    /// <summary>
    /// Every member is read-only here, whereas Unity's Rect also lets x, y, width, height and the
    /// min and max edges be set.
    /// </summary>
    public struct Rect
    {
        private float _x;
        private float _y;
        private float _width;
        private float _height;

        public Rect(float x, float y, float width, float height)
        {
            _x = x;
            _y = y;
            _width = width;
            _height = height;
        }

        public float width => _width;
        public float height => _height;
        public float xMin => _x;
        public float yMin => _y;
        public float xMax => _x + _width;
        public float yMax => _y + _height;
        public Vector2 position => new Vector2(_x, _y);
        public Vector2 size => new Vector2(_width, _height);
        public Vector2 center => new Vector2(_x + _width / 2f, _y + _height / 2f);
    }

    public class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }
}
