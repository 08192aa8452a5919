// Stand-in for the Unity engine: renderers, sprites, camera, canvas and 2D physics. Values are only stored.
using System;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class Material : Object { }

    public class Renderer : Component
    {
        int _sortingLayerID, _sortingOrder;
        Material _material;

        public int sortingLayerID { get => _sortingLayerID; set => _sortingLayerID = value; }
        public int sortingOrder { get => _sortingOrder; set => _sortingOrder = value; }
        public Material material { get => _material; set => _material = value; }

        /// <summary>A unit square at the transform's position, scaled by localScale.</summary>
        public Bounds bounds => new Bounds(transform.position, transform.localScale);
    }

    public class SpriteRenderer : Renderer
    {
        Sprite _sprite;
        Color _color = Color.white;

        public Sprite sprite { get => _sprite; set => _sprite = value; }
        public Color color { get => _color; set => _color = value; }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];
        Color _startColor = Color.white, _endColor = Color.white;
        float _startWidth = 1, _endWidth = 1;
        bool _useWorldSpace = true;
        int _numCapVertices, _numCornerVertices;

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, Math.Max(0, value));
        }
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, _positions.Length);
            Array.Copy(_positions, positions, n);
            return n;
        }
        public Vector3 GetPosition(int index) => _positions[index];

        public Color startColor { get => _startColor; set => _startColor = value; }
        public Color endColor { get => _endColor; set => _endColor = value; }
        public float startWidth { get => _startWidth; set => _startWidth = value; }
        public float endWidth { get => _endWidth; set => _endWidth = value; }
        public bool useWorldSpace { get => _useWorldSpace; set => _useWorldSpace = value; }
        public int numCapVertices { get => _numCapVertices; set => _numCapVertices = value; }
        public int numCornerVertices { get => _numCornerVertices; set => _numCornerVertices = value; }
    }

    public sealed class TextMesh : Component
    {
        string _text = "";
        public string text { get => _text; set => _text = value; }
    }

    public sealed class Camera : Behaviour
    {
        float _orthographicSize = 5;
        public float orthographicSize { get => _orthographicSize; set => _orthographicSize = value; }

        /// <summary>The first live, active Camera; if there is none, a default "Main Camera" object is created.</summary>
        public static Camera main
        {
            get
            {
                // This takes any live Camera whatever its tag, and makes one when none is found,
                // unlike Unity, whose Camera.main returns null when no enabled camera is tagged
                // MainCamera.
                var cam = FindObjectOfType<Camera>();
                if (cam == null)
                {
                    var go = new GameObject("Main Camera");
                    go._tag = "MainCamera";
                    cam = go.AddComponent<Camera>();
                    cam.transform.position = new Vector3(0, 0, -10);
                }
                return cam;
            }
        }

        /// <summary>Orthographic mapping: the screen centre is the camera position and the screen height
        /// spans 2 * orthographicSize world units. z is added to the camera's z.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2 * _orthographicSize / Screen.height;
            var c = transform.position;
            return new Vector3(c.x + (position.x - Screen.width / 2f) * unitsPerPixel,
                               c.y + (position.y - Screen.height / 2f) * unitsPerPixel,
                               c.z + position.z);
        }
    }

    /// <summary>
    /// Only ScreenSpaceOverlay is defined in this stub; Unity's RenderMode also has
    /// ScreenSpaceCamera and WorldSpace.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay = 0 }

    public sealed class Canvas : Behaviour
    {
        RenderMode _renderMode = RenderMode.ScreenSpaceOverlay;
        Camera _worldCamera;
        public RenderMode renderMode { get => _renderMode; set => _renderMode = value; }
        public Camera worldCamera { get => _worldCamera; set => _worldCamera = value; }
    }

    public class Collider2D : Behaviour { }

    public struct RaycastHit2D
    {
        Collider2D _collider;
        Vector2 _point;
        public Collider2D collider => _collider;
        public Vector2 point => _point;
    }

    public static class Physics2D
    {
        /// <summary>There is no physics in the stand-in: nothing is ever hit.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) => new RaycastHit2D[0];
    }

    public static class RectTransformUtility
    {
        /// <summary>Screen-space test against a rect of size sizeDelta centred on the transform's position.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            var p = rect.position;
            var r = rect.rect;
            return Math.Abs(screenPoint.x - p.x) <= r.width / 2 && Math.Abs(screenPoint.y - p.y) <= r.height / 2;
        }
    }
}
