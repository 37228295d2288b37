using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/*
    This class is intended to demonstrate the concepts around using multi-touch with a touchscreen. It can be used to do things like
    panning, zooming and rotating a map, interacting with a day/month/year scroller or even rotating a 3D object.

    The key concepts are:

        * Use IPointerDownHandler and IPointerUpHandler to keep track of the chain of touch events. These have to be implemented on
          a graphic element so that they are captured properly.
        * Keep track of the touch positions, both from the current and previous frame, so that you can calculate how the touches are
          moving and what to do about it.
        * Check if there are 1 or 2 current touches and do things accordingly.

    It means no actual graphics, so you need to make the material with the appropriate parameters in order to see the result on the screen.
    This is done in the material DrawWithMatrix.
*/

/*
    Details to keep track of the touch information within the Positions dictionary.
*/
public class Position
{
    public Vector2 Previous;
    public Vector2 Current;
}

/// <summary>
/// Draws a single quad and only transforms its UVs by Matrix. One touch pans, and two touches pan,
/// pinch-zoom and twist-rotate.
/// </summary>
public class InteractiveGraphic : Graphic, IDragHandler, IPointerDownHandler, IPointerUpHandler, IScrollHandler
{
    // State of the Unity screen - used to check for change
    float LastScreenWidth;
    float LastScreenHeight;

    // All the relevant details in pixels to avoid re-calculating these frequently while responding to touches
    Vector2 PixelOrigin;
    float PixelWidth;
    float PixelHeight;

    // Keep track of the positions of the touches in both this frame and last frame
    Dictionary<int, Position> Positions = new Dictionary<int, Position>();
    Vector2 ScrollPosition;
    float ScrollAmount;

    // Set when the touches change
    bool TouchesChanged;

    /*
        The transformation matrix that gets fed into the material to display the information correctly. In order to do
        the zoom and rotate functionality, you need to use it in this sort of way rather than just messing around with
        the scale.

        Take a look at DrawWithMatrix to see how we use this.
    */
    Matrix4x4 Matrix;

    public float Zoom
    {
        // Matrix[10] is the z scale. ApplyZoom multiplies it by 1/zoom, while translations and z
        // rotations leave it alone. For example, two ApplyZoom(2) calls give Matrix[10] = 0.25, so
        // Zoom is 4.
        get { return 1.0f / Matrix[10]; }
    }

    protected override void Awake()
    {
        base.Awake();

        // You'll want to call this whenever the screen size changes
        UpdateDimensions();

        // Set up an identity matrix to start with
        Matrix = Matrix4x4.identity;
    }

    void Log( string format, params object[] args)
    {
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        int touchId = eventData.pointerId;
        Log("OnPointerDown: {0} @ {1}x{2}", touchId, eventData.position.x, eventData.position.y);

        // A repeated down for the same id is ignored and keeps the existing Previous and Current.
        if(Positions.ContainsKey(touchId) == true)
        {
            Debug.LogError("Already have a touch with ID {0}", touchId);
            return;
        }

        // First frame for this input.
        Positions[touchId] = new Position { Previous = eventData.position, Current = eventData.position };

        // Update skips the next frame, and LateUpdate still copies Current into Previous, so any
        // drag reported in that frame is dropped.
        TouchesChanged = true;
    }

    public void OnPointerUp( PointerEventData eventData)
    {
        int touchId = eventData.pointerId;
        Log("OnPointerUp: {0} @ {1}x{2}", touchId, eventData.position.x, eventData.position.y);

        if (Positions.ContainsKey(touchId) == true)
        {
            Positions.Remove(touchId);
            TouchesChanged = true;
        }
        else
        {
            Debug.LogError("No existing touch with ID {0}", touchId);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        int touchId = eventData.pointerId;
        Log("OnDrag: {0} @ {1}x{2}", touchId, eventData.position.x, eventData.position.y);

        if (Positions.ContainsKey(touchId) == true)
        {
            // Only Current changes here. Previous holds last frame's point until LateUpdate, so
            // several drag events in one frame add up to one move.
            Position dict = Positions[eventData.pointerId];
            dict.Current = eventData.position;
        }
        else
        {
            Debug.LogError("No existing touch with ID {0}", touchId);
        }
    }

    public void OnScroll(PointerEventData eventData)
    {
        int touchId = eventData.pointerId;
        Log("OnScroll: {0} @ {1}x{2}, scrollDelta = {3}", touchId, eventData.position.x, eventData.position.y, eventData.scrollDelta);

        // Scroll events accumulate until Update applies them. For example, scrollDelta.y of 10
        // gives 0.1, which is applied as a zoom of 1.1 around the last scroll position.
        ScrollAmount += eventData.scrollDelta.y / 100.0f;
        ScrollPosition = eventData.position;
    }

    // Check for the appropriate types of movement.
    void Update()
    {
        // If the touches change, just wait another frame
        if(TouchesChanged == true)
        {
            // The early return also skips the arrow keys and the scroll zoom. ScrollAmount is not
            // reset, so it is applied on a later frame.
            TouchesChanged = false;
            return;
        }

        // Cheap to call every frame because it only recalculates after a screen size change.
        UpdateDimensions();
        if(Positions.Count == 1)
        {
            // With a single entry, the first value from the enumerator is the only touch.
            var enumerator = Positions.Values.GetEnumerator();
            enumerator.MoveNext();
            Position position = enumerator.Current;

            if(position.Current != position.Previous)
            {
                Vector2 move = position.Current - position.Previous;
                ApplyMove(move);
                Log("1 touch move: {0}", move);
            }
        }
        else if(Positions.Count == 2)
        {
            // Which touch comes first doesn't matter for the move, because each Position carries
            // both its previous and its current point.
            var enumerator = Positions.Values.GetEnumerator();
            enumerator.MoveNext();
            Position position1 = enumerator.Current;
            enumerator.MoveNext();
            Position position2 = enumerator.Current;

            // I haven't done enough reading up on the maths of this, but I think this is pretty good for the basic movement.
            Vector2 previousCentre = (position1.Previous + position2.Previous) / 2.0f;
            Vector2 currentCentre = (position1.Current + position2.Current) / 2.0f;
            Vector2 move = currentCentre - previousCentre;
            if(move != Vector2.zero)
            {
                ApplyMove(move);
                Log("2 touch move: {0}", move);
            }

            // Pinch to zoom and twist to rotate.
            Vector2 previousVector = position1.Previous - position2.Previous;
            Vector2 currentVector = position1.Current - position2.Current;
            float previousDistance = previousVector.magnitude;
            float currentDistance = currentVector.magnitude;
            // Avoids dividing by zero when both touches were on the same pixel last frame.
            if(previousDistance > 0.0f)
            {
                // Greater than 1 when the fingers spread. For example, 100px growing to 120px
                // gives 1.2.
                float zoom = currentDistance / previousDistance;
                if(zoom != 1.0f)
                {
                    // Zoom around the current centre of the vectors
                    Vector2 centre = ((previousCentre + currentCentre) / 2.0f) - PixelOrigin;
                    ApplyZoom(zoom, centre);
                    Log("2 touch zoom: {0}", zoom);
                }
            }

            float previousAngle = Mathf.Atan2(previousVector.x, previousVector.y);
            float currentAngle = Mathf.Atan2(currentVector.x, currentVector.y);
            // In radians. QuaternionEuler converts to degrees.
            float rotation = currentAngle-previousAngle;
            if(rotation != 0.0f)
            {
                // Rotatate around the current centre of the vectors
                ApplyRotation(rotation, currentCentre - PixelOrigin);
                Log("2 touch rotation: {0}", rotation);
            }
        }

        // This is handy for testing in the editor
        if(Input.GetKey( KeyCode.LeftArrow) == true)
        {
            Vector2 centre = new Vector2( PixelWidth / 2.0f, PixelHeight / 2.0f);
            // PI / 90 is 2 degrees per frame, applied around the middle of the rect.
            ApplyRotation( Mathf.PI / -90.0f, centre);
        }

        if (Input.GetKey(KeyCode.RightArrow) == true)
        {
            Vector2 centre = new Vector2(PixelWidth / 2.0f, PixelHeight / 2.0f);
            ApplyRotation(Mathf.PI / 90.0f, centre);
        }

        // Apply a touchscreen scroll amount
        if(ScrollAmount != 0.0f)
        {
            ApplyZoom(1.0f + ScrollAmount, ScrollPosition - PixelOrigin);
            ScrollAmount = 0.0f;
        }
    }

    // Movement uses the matrix translation functions.
    private void ApplyMove(Vector2 move)
    {
        // Converts pixels into fractions of the rect and negates them so the content follows the
        // finger. For example, a 50px drag right on a 500px-wide rect shifts the UVs by -0.1.
        // Post-multiplying means the existing zoom and rotation also act on this offset.
        Vector2 normalizedMove = new Vector2( -move.x / PixelWidth, -move.y / PixelHeight);

        Matrix *= Matrix4x4.TRS( normalizedMove, Quaternion.identity, Vector3.one);
        SetVerticesDirty();
    }

    private Quaternion QuaternionEuler(float x, float y, float z)
    {
        // Quaternion.Euler takes degrees, but every caller here works in radians.
        return Quaternion.Euler(x * Mathf.Rad2Deg, y * Mathf.Rad2Deg, z * Mathf.Rad2Deg);
    }
    
    // Rotation is based on translating to the origin, rotation, then translating back.
    private void ApplyRotation(float rotation, Vector2 centre)
    {
        Vector3 normalizedCentre = new Vector3( centre.x / PixelWidth, centre.y / PixelHeight);
        Quaternion actualRotation = QuaternionEuler(0.0f, 0.0f, rotation);
        Quaternion zeroRotation = QuaternionEuler(0.0f, 0.0f, 0.0f);

        // Translate, rotate, then translate back, so the rotation happens about the centre in UV
        // space and the centre stays fixed.
        Matrix *= Matrix4x4.TRS(normalizedCentre, actualRotation, Vector3.one);
        Matrix *= Matrix4x4.TRS(-normalizedCentre, zeroRotation, Vector3.one);
        SetVerticesDirty();
    }

    // Zooming is based on translating to the origin, zooming, then translating back.
    private void ApplyZoom(float zoom, Vector2 centre)
    {
        Vector3 normalizedCentre = new Vector3(centre.x / PixelWidth, centre.y / PixelHeight);

        // Scaling the UVs by 1/zoom magnifies the content. A zoom of 2 maps the quad onto half the
        // texture range about the centre.
        Matrix *= Matrix4x4.TRS(normalizedCentre, Quaternion.identity, Vector3.one / zoom);
        Matrix *= Matrix4x4.TRS(-normalizedCentre, Quaternion.identity, Vector3.one);
        SetVerticesDirty();
    }

    // Called at the end of the frame to cache these ready for the next fram.
    void LateUpdate()
    {
        // Runs after every Update in the frame. This is what turns the accumulated drag positions
        // into a per-frame delta.
        foreach(Position positions in Positions.Values)
        {
            positions.Previous = positions.Current;
        }
    }

    // Calculates the values that will be used to scale the inputs
    void UpdateDimensions()
    {
        // Only update the dimensions if the screen changes
        if(Screen.width != LastScreenWidth || Screen.height != LastScreenHeight)
        {
            // Take a note of the current screen size
            LastScreenWidth = Screen.width;
            LastScreenHeight = Screen.height;

            // Get the rect of this canvas in the screen space. This is needed because the canvas might not actually be the same size as the
            // screen, since the Unity GameSparks app always has a bit of a border.

            // First we do the world space corners
            Vector3[] worldCorners = new Vector3[4];
            (transform as RectTransform).GetWorldCorners(worldCorners);
            // Corner 0 is bottom-left and corner 2 is top-right, so this is the rect's width and
            // height in world units.
            Vector3 diff1 = worldCorners[2] - worldCorners[0];

            // And now the canvas local space corners - where 0 is bottom left and 3 top right.
            Vector3[] localCorners = new Vector3[4];
            (canvas.transform as RectTransform).GetWorldCorners(localCorners);
            Vector3 diff2 = localCorners[2] - localCorners[0];

            // We can figure out the scale that the canvas is at compared to the real screen.
            float scaleX = Screen.width / diff2.x;
            float scaleY = Screen.height / diff2.y;

            // We can then work out the pixel origin (bottom left) and width/height for use later
            Vector3 diffOrigin = worldCorners[0] - localCorners[0];
            // Offset of this rect's bottom-left corner from the canvas's bottom-left corner,
            // converted to pixels.
            PixelOrigin = new Vector2( diffOrigin.x * scaleX, diffOrigin.y * scaleY);
            PixelWidth = diff1.x * scaleX;
            PixelHeight = diff1.y * scaleY;
        }
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        // Let Unity work out the actual rect we are talking about, in pixels
        Rect pixelRect = GetPixelAdjustedRect();

        // Convert it into a Vector4 so we can add to x and y as though they were positions to get all four corners.
        Vector4 vertices = new Vector4(pixelRect.x, pixelRect.y, pixelRect.x + pixelRect.width, pixelRect.y + pixelRect.height);

        // Use Unity's simple vertex as a base
        UIVertex vert = UIVertex.simpleVert;
        vert.color = color;

        // This is the index in the helper
        int currentIndex = vh.currentVertCount;

        // Add the vertices, applying the transformation matrix to the UV coords
        vert.position = new Vector3(vertices.x, vertices.y);
        // Only the UVs go through Matrix, and the vertex positions stay on the rect. With the
        // identity matrix the quad shows UVs from (0,0) to (1,1).
        vert.uv0 = Matrix.MultiplyPoint(new Vector2(0.0f, 0.0f));
        vh.AddVert(vert.position, vert.color, vert.uv0, vert.uv1, vert.normal, vert.tangent);

        vert.position = new Vector3(vertices.x, vertices.w);
        vert.uv0 = Matrix.MultiplyPoint(new Vector3(0.0f, 1.0f));
        vh.AddVert(vert.position, vert.color, vert.uv0, vert.uv1, vert.normal, vert.tangent);

        vert.position = new Vector3(vertices.z, vertices.w);
        vert.uv0 = Matrix.MultiplyPoint(new Vector3(1.0f, 1.0f));
        vh.AddVert(vert.position, vert.color, vert.uv0, vert.uv1, vert.normal, vert.tangent);

        vert.position = new Vector3(vertices.z, vertices.y);
        vert.uv0 = Matrix.MultiplyPoint(new Vector3(1.0f, 0.0f));
        vh.AddVert(vert.position, vert.color, vert.uv0, vert.uv1, vert.normal, vert.tangent);

        // Add the tri
        vh.AddTriangle(currentIndex, currentIndex + 1, currentIndex + 2);
        vh.AddTriangle(currentIndex + 2, currentIndex + 3, currentIndex);
    }
}
