/*
 * Renders strings into textures off-screen. Render queues a request, and LateUpdate drains the
 * queue. For each request, DoRender lays the text out on a world-space canvas in a dedicated layer
 * and renders it with a disabled orthographic camera into a temporary render texture. That
 * camera's post-render handler copies the pixels into a Texture2D and replaces the sentinel clear
 * colour with the background colour inside each text line's box and with a transparent colour
 * elsewhere. The result is then auto-cropped and passed to the request's callback. The Current
 * fields carry one request from DoRender to PostRender, so only one render is in progress at a
 * time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[PersistSubPath( "Text Renderer" )]
public class TextRenderer : PersistentSingleton< TextRenderer > {
    public TextRenderer() {
    }

    /// <summary>
    /// The texture arrives later through the callback, while LateUpdate drains the queue, not from
    /// this call.
    /// </summary>
    public static void Render( string text, TextSettings settings, Action< Texture2D > callback ) {
        Requests.Add( new Request{ Text = text, Settings = settings, Callback = callback } );
        Create();
    }

    protected override void OnLoad() {
        base.OnLoad();

        // An existing RectTransform means the canvas, text and camera were already built, so setup
        // is skipped.
        if ( gameObject.GetComponent< RectTransform >() != null ) {
            // Wake-up
            return;
        }

        // Canvas, text object and camera culling mask share this layer, so the camera draws only
        // this text.
        int layer = LayerMask.NameToLayer( "TextRenderer" );
        gameObject.layer = layer;

        gameObject.AddComponent< RectTransform >();
        Canvas canvas = gameObject.AddComponent< Canvas >();
        canvas.renderMode = RenderMode.WorldSpace;

        GameObject go = new GameObject( "Text" );
        go.layer = layer;
        RectTransform rt = go.AddComponent< RectTransform >();
        rt.SetParent( transform );

        // The text stretches across the canvas rect; DoRender then insets it by the padding.
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.pivot = Vector2.zero;

        Text = go.AddComponent< UnityEngine.UI.Text >();
        // The material's ForegroundColour and BackgroundColour are set per request in DoRender.
        Material = new Material( Shader.Find( "TextRenderer" ) );
        Text.material = Material;

        go = new GameObject( "Camera" );
        go.transform.SetParent( transform );
        Camera = go.AddComponent< Camera >();
        Camera.clearFlags = CameraClearFlags.SolidColor;
        Camera.cullingMask = 1 << layer;
        Camera.orthographic = true;
        Camera.nearClipPlane = -10.0f;
        Camera.farClipPlane = 100.0f;
        // Kept disabled so it draws only through the explicit Render call in DoRender.
        Camera.enabled = false;

        // onPostRender is a static event raised for every camera, hence the camera check in
        // PostRender and the removal in OnDestroy.
        Camera.onPostRender += PostRender;
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        Camera.onPostRender -= PostRender;
    }

    private void LateUpdate() {
        // Process all requests, otherwise when we also have a bunch of UGUI requests, it starts to fall behind badly
        PhaseTimer.LateUpdateStart( "TextRenderer" );

        // Drains every queued request in one frame; each DoRender, including its callback,
        // finishes before the next request is taken.
        while ( Requests.Count > 0 ) {
            Camera.enabled = true;

            Request request = Requests.TakeFirst();
            DoRender( request.Text, request.Settings, request.Callback );
        }

        Camera.enabled = false;

        PhaseTimer.LateUpdateStop( "TextRenderer" );
    }

    private void DoRender( string text, TextSettings settings, Action< Texture2D > callback ) {
        CurrentText = text;
        CurrentSettings = settings;
        CurrentCallback = callback;

        // The canvas rect becomes Width × Height units; with orthographicSize Height/2 the camera
        // sees exactly Height units, so one unit maps to one render-texture pixel.
        RectTransform rt = transform as RectTransform;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = new Vector2( CurrentSettings.Width, CurrentSettings.Height );

        Camera.orthographicSize = CurrentSettings.Height / 2;
        // The camera clears to the sentinel so that untouched pixels can later be told apart from
        // glyph pixels.
        Camera.backgroundColor = SentinelColour;

        rt = Text.transform as RectTransform;
        Vector2 padding = new Vector2( CurrentSettings.HorizontalPadding, CurrentSettings.VerticalPadding );
        // Text is inset by the padding on each side.
        rt.offsetMin = padding;
        rt.offsetMax = -padding;

        Text.text = CurrentText;
        Text.font = CurrentSettings.Font;
        Text.fontStyle = CurrentSettings.FontStyle;
        Text.fontSize = CurrentSettings.FontSize;
        Text.lineSpacing = CurrentSettings.LineSpacing;
        Text.alignment = CurrentSettings.Alignment;
        Text.horizontalOverflow = CurrentSettings.HorizontalOverflow;
        Text.verticalOverflow = CurrentSettings.VerticalOverflow;

        Material.SetColor( "ForegroundColour", CurrentSettings.Foreground );
        Material.SetColor( "BackgroundColour", CurrentSettings.Background );

        // The render texture is left active so that ReadPixels in PostRender reads from it;
        // PostRender also releases it.
        CurrentRT = RenderTexture.GetTemporary( CurrentSettings.Width, CurrentSettings.Height, 0, RenderTextureFormat.ARGB32 );
        RenderTexture.active = CurrentRT;
        Camera.targetTexture = CurrentRT;

        // Render raises onPostRender synchronously, so PostRender has finished before the target
        // is cleared below.
        Camera.Render();

        Camera.targetTexture = null;
    }

    private void PostRender( Camera cam ) {
        if ( Camera == cam ) {
            Vector2 padding = new Vector2( CurrentSettings.HorizontalPadding, CurrentSettings.VerticalPadding );

            // ReadPixels copies from the render texture made active in DoRender.
            Texture2D texture = new Texture2D( CurrentSettings.Width, CurrentSettings.Height, TextureFormat.ARGB32, false );
            texture.name = "Rendered Text";
            texture.ReadPixels( new Rect( 0, 0, CurrentSettings.Width, CurrentSettings.Height ), 0, 0 );

            // Transparent version of the background, used for pixels outside the line boxes.
            Color clear = CurrentSettings.Background;
            clear.a = 0.0f;
            // The Text's cached generator still holds the layout from this render, which gives the
            // line and character positions.
            FillBackground( texture, CurrentSettings.Background, clear, padding, Text.cachedTextGenerator, CurrentText.Length );

            texture.Apply( false );

            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary( CurrentRT );

            // Crops the intermediate texture, which is destroyed right after; the callback
            // receives the cropped copy.
            Texture2D finalTexture = CreateTexture.AutoCrop( texture );

            UnityEngine.Object.Destroy( texture );

            CurrentCallback( finalTexture );

            CurrentText = string.Empty;
            CurrentCallback = null;
        }
    }

    /// <summary>
    /// Each line runs from its startCharIdx to the next line's startCharIdx, and the last line ends
    /// at length. Line boxes get the opaque background first; every remaining sentinel pixel in the
    /// texture then gets the transparent colour.
    /// </summary>
    private void FillBackground( Texture2D texture, Color colour, Color clear, Vector2 padding, TextGenerator generator, int length ) {
        IList< UILineInfo > lines = generator.lines;
        int idx = 0;
        int counter = lines.Count;
        for ( int i = 1; i < counter; i++ ) {
            FillBackground( texture, colour, padding, generator, lines[ i - 1 ], lines[ i ].startCharIdx );
            idx = i;
        }
        FillBackground( texture, colour, padding, generator, lines[ idx ], length );
        
        FillBackground( texture, clear );
    }

    /// <summary>
    /// Line box: x from vertex 0 of the first character to vertex 2 of the last, y from the highest
    /// vertex 0 and lowest vertex 2 across the line, then grown on the max side by twice the
    /// padding. Padding (4,2) turns maxX 100 and maxY 30 into 108 and 34.
    /// </summary>
    private void FillBackground( Texture2D texture, Color colour, Vector2 padding, TextGenerator generator, UILineInfo line, int endCharIdx ) {
        IList< UIVertex > verts = generator.verts;
        Vector3 bl = verts[ line.startCharIdx * 4 ].position;
        float minX = bl.x, minY = bl.y;
        Vector3 tr = verts[ ( endCharIdx - 1 ) * 4 + 2 ].position;
        float maxX = tr.x, maxY = tr.y;
        for ( int i = line.startCharIdx + 1; i < endCharIdx; ++i ) {
            int vertIdx = i * 4;
            float top = verts[ vertIdx ].position.y;
            float bottom = verts[ vertIdx + 2 ].position.y;

            maxY = Math.Max( maxY, top );
            minY = Math.Min( minY, bottom );
        }

        maxX += ( padding.x * 2.0f );
        maxY += ( padding.y * 2.0f );

        FillBackground( texture, colour, Mathf.RoundToInt( minX ), Mathf.RoundToInt( minY ), Mathf.RoundToInt( maxX ), Mathf.RoundToInt( maxY ) );
    }

    private void FillBackground( Texture2D texture, Color colour ) {
        FillBackground( texture, colour, 0, 0, texture.width - 1, texture.height - 1 );
    }

    /// <summary>
    /// Bounds are clamped to the texture and inclusive at both ends; only sentinel pixels change,
    /// so glyph pixels keep their rendered colour.
    /// </summary>
    private void FillBackground( Texture2D texture, Color colour, int minX, int minY, int maxX, int maxY ) {
        minX = Math.Max( 0, minX );
        maxX = Math.Min( texture.width - 1, maxX );
        minY = Math.Max( 0, minY );
        maxY = Math.Min( texture.height - 1, maxY );
        for ( int y = minY; y <= maxY; ++y ) {
            for ( int x = minX; x <= maxX; ++x ) {
                Color pixel = texture.GetPixel( x, y );
                if ( pixel == SentinelColour ) {
                    // Can't use blending, as then where the text borders with parent GUI elements that aren't solid colour,
                    // we'll get bits bleeding through as the text box is blended with those. IMHO that's too complicated :)
                    texture.SetPixel( x, y, colour );
                }
            }
        }
    }

    private static List< Request > Requests = new List< Request >();

    /// <summary>
    /// Fully transparent magenta: the camera clears to it and FillBackground replaces it pixel by
    /// pixel.
    /// </summary>
    private static readonly Color SentinelColour = new Color( 1, 0, 1, 0 );

    private struct Request {
        public string Text;
        public TextSettings Settings;
        public Action< Texture2D > Callback;
    }

    private UnityEngine.UI.Text Text;
    private Material Material;
    private Camera Camera;

    /// <summary>
    /// Per-request state shared by DoRender and PostRender, because the post-render event passes
    /// only the camera.
    /// </summary>
    private string CurrentText;
    private TextSettings CurrentSettings;
    private RenderTexture CurrentRT;
    private Action< Texture2D > CurrentCallback;
}
