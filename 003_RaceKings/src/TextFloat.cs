/*
 * Draws a float in a uGUI Text without laying the number out again for each new value. When the
 * cache is empty, it lays out, for each digit 0–9, a fixed-width string of that digit with the
 * decimal separator and caches the vertices. Each mesh population then formats the value into a
 * character buffer and copies, column by column, the quad of the matching digit from the matching
 * cached layout. Prefix and suffix are cached the same way, and all three parts are shifted
 * together to honour the alignment. A font texture rebuild drops the caches, and they are rebuilt
 * with retries. Values go through SetValue; the text property is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class TextFloat : Text {
    /// <summary>
    /// ProfilerId is static and starts at -1, so only the first instance registers the custom
    /// timing entry and all later instances share it.
    /// </summary>
    public TextFloat() {
        if ( ProfilerId < 0 ) {
            ProfilerId = FrameTimerReport.AddCustomTiming( "TextFloat", new Color( 1, 1, 1 ) );
        }
    }

    /// <summary>
    /// Only the first character of the culture's separator string is used; PopulateMesh finds the
    /// integer/fraction boundary in Chars by searching for this character.
    /// </summary>
    private char DecimalSeparator {
        get {
            return Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator[ 0 ];
        }
    }

    /// <summary>
    /// The shorter overloads fill in MiddleLeft alignment, the default font, size and colour as
    /// needed, and forward to the full overload.
    /// </summary>
    public static TextFloat Create( RectTransform rect, int maxIntegerChars, int fractionalChars ) {
        TextAnchor align = TextAnchor.MiddleLeft;
        Color colour = RectTransformExtensions.DefaultColour;
        return Create( rect, maxIntegerChars, fractionalChars, Fonts.Default, Fonts.DefaultSize, align, colour );
    }

    public static TextFloat Create( RectTransform rect, int maxIntegerChars, int fractionalChars, int fontSize ) {
        TextAnchor align = TextAnchor.MiddleLeft;
        Color colour = RectTransformExtensions.DefaultColour;
        return Create( rect, maxIntegerChars, fractionalChars, Fonts.Default, fontSize, align, colour );
    }

    public static TextFloat Create( RectTransform rect, int maxIntegerChars, int fractionalChars, int fontSize, Color colour ) {
        TextAnchor align = TextAnchor.MiddleLeft;
        return Create( rect, maxIntegerChars, fractionalChars, Fonts.Default, fontSize, align, colour );
    }

    public static TextFloat Create( RectTransform rect, int maxIntegerChars, int fractionalChars, int fontSize, TextAnchor align ) {
        Color colour = RectTransformExtensions.DefaultColour;
        return Create( rect, maxIntegerChars, fractionalChars, Fonts.Default, fontSize, align, colour );
    }

    /// <summary>
    /// MaxIntegerChars and FractionalChars are set here, before Start runs Init, because Init
    /// builds the format string and NumberStrings from them.
    /// </summary>
    public static TextFloat Create( RectTransform rect, int maxIntegerChars, int fractionalChars, Font font, int fontSize, TextAnchor align, Color colour ) {
        TextFloat create = rect.AddComponent< TextFloat >();
        create.MaxIntegerChars = maxIntegerChars;
        create.FractionalChars = fractionalChars;
        create.font = font;
        create.fontSize = fontSize;
        create.alignment = align;
        create.color = colour;
        // Both overflow modes are Overflow so the layout strings are never wrapped or clipped by
        // the rect, keeping each character's quad at the column index PopulateMesh reads.
        create.horizontalOverflow = HorizontalWrapMode.Overflow;
        create.verticalOverflow = VerticalWrapMode.Overflow;
        // Not a raycast target, so it does not intercept pointer events meant for graphics behind
        // it.
        create.raycastTarget = false;

        return create;
    }

    /// <summary>
    /// Init also runs from OnPopulateMesh, whichever happens first; the Initialised flag turns the
    /// second call into a no-op.
    /// </summary>
    protected override void Start() {
        base.Start();
        Init();
    }

    /// <summary>
    /// Font.textureRebuilt is a static event, so the handler must be removed here or the event
    /// keeps a reference to this destroyed component.
    /// </summary>
    protected override void OnDestroy() {
        Font.textureRebuilt -= OnFontTextureRebuilt;
        base.OnDestroy();
    }

    private void Init() {
        if ( Initialised ) {
            return;
        }

        // Sets base Text's private flag through reflection so the base class's own texture-rebuilt
        // handling returns early and only OnFontTextureRebuilt reacts.
        SetBaseDisableFontTextureRebuiltCallback( true );
        Font.textureRebuilt += OnFontTextureRebuilt;

        // Example: FractionalChars 3 gives "F3", so 12.5 formats as "12.500" with a '.' separator.
        Format = ( FractionalChars <= 0 ) ? "F" : string.Format( "F{0}", FractionalChars );

        Chars = new CharArrayBuilder( 16 );

        // NumberStrings[n-1] holds n eights, the separator and FractionalChars eights; with 5 and
        // 3 it runs from "8.888" to "88888.888". preferredWidth measures the entry for the current
        // integer digit count.
        NumberStrings = new string[ MaxIntegerChars ];
        for ( int i = 1; i <= MaxIntegerChars; ++i ) {
            NumberStrings[ i - 1 ] = new String( '8', i ) + DecimalSeparator + new String( '8', FractionalChars );
        }

        if ( font == null ) {
            Warn( "Font is null" );
        }
        else {
            // Requests the digits, separator, prefix and suffix glyphs up front so later layouts
            // are less likely to need new glyphs and rebuild the font texture.
            AddChars( "0123456789" + DecimalSeparator );
            AddChars( PrefixText );
            AddChars( SuffixText );
        }

        Initialised = true;
    }

        /// <summary>
        /// Guards Init so it runs once per object; NonSerialized keeps Unity serialization from
        /// storing it.
        /// </summary>
        [NonSerialized] private bool Initialised;
    
    /// <summary>
    /// Empty strings are skipped, which covers the default empty PrefixText and SuffixText.
    /// </summary>
    private void AddChars( string chars ) {
        if ( chars.Length > 0 ) {
            Info( "Requesting characters {0} in font {1} at size {2}, style {3}", chars.Quote(), font.name.Quote(), fontSize, fontStyle );

            font.RequestCharactersInTexture( chars, fontSize, fontStyle );
        }
    }

    /// <summary>
    /// Number of integer columns laid out; a value with more integer digits has its leading digits
    /// dropped in PopulateMesh and triggers a warning in UpdateChars.
    /// </summary>
    [SerializeField] private int MaxIntegerChars = 5;
    [SerializeField] private int FractionalChars = 3;

    private string Format;
    /// <summary>
    /// Last value given to SetValue; it is reformatted into Chars on every mesh population.
    /// </summary>
    private float Value;
    /// <summary>
    /// Formatted text of Value, rewritten by UpdateChars before each mesh is built.
    /// </summary>
    private CharArrayBuilder Chars;
    private string[] NumberStrings;

    /// <summary>
    /// Indexed by digit 0–9; entry d holds four vertices per column of the string made of d, so the
    /// quad for column c starts at 4c. Null means rebuild; PrefixVerts and SuffixVerts follow the
    /// same rule.
    /// </summary>
    private List< UIVertex >[] NumberVerts;
    private List< UIVertex > PrefixVerts;
    private List< UIVertex > SuffixVerts;

    /// <summary>
    /// True only while OnPopulateMesh runs, so a texture rebuild during it only drops the caches
    /// instead of marking the graphic dirty again.
    /// </summary>
    private bool DisableFontTextureRebuiltCallback;
    private FieldInfo BaseDisableFontTextureRebuiltCallbackField;

    /// <summary>
    /// Scratch quad reused by AddVerts so no array is allocated per quad.
    /// </summary>
    private readonly UIVertex[] m_TempVerts = new UIVertex[ 4 ];
    /// <summary>
    /// Init requests their glyphs only once, and their cached vertices are only rebuilt after an
    /// invalidation such as SetAllDirty.
    /// </summary>
    public string PrefixText = string.Empty, SuffixText = string.Empty;
    private FieldInfo FontDataField;

    /// <summary>
    /// The getter returns null and the setter only logs an error; the displayed number comes solely
    /// from SetValue.
    /// </summary>
    public override string text {
        get {
            return null;
        }
        set {
            Error( "No, we're not a normal UI.Text object - call SetValue() to set the value to display" );
        }
    }

    /// <summary>
    /// Exact float comparison: only a changed value dirties vertices and layout, so passing the
    /// same value every frame causes no rebuild.
    /// </summary>
    public void SetValue( float value ) {
        if ( Value != value ) {
            Value = value;
            SetVerticesDirty();
            SetLayoutDirty();
        }
    }

    /// <summary>
    /// Nulling all three lists makes the next LoopRebuildVerts regenerate them; the generator is
    /// invalidated so its next Populate recomputes.
    /// </summary>
    private void InvalidateVerts() {
        NumberVerts = null;
        PrefixVerts = null;
        SuffixVerts = null;
        cachedTextGenerator.Invalidate();
    }

    /// <summary>
    /// Only this component's font matters. Cached verts are dropped first in every case; the early
    /// returns below only skip the redraw request.
    /// </summary>
    private void OnFontTextureRebuilt( Font font ) {
        if ( font != this.font ) {
            return;
        }

        Info( "Texture for font {0} rebuilt - invalidating verts", font.name.Quote() );
        InvalidateVerts();

        // During OnPopulateMesh its own retry loop in LoopRebuildVerts rebuilds the caches, so
        // nothing more is done here.
        if ( DisableFontTextureRebuiltCallback ) {
            return;
        }

        if ( !IsActive() ) {
            return;
        }

        // Inside a canvas rebuild the geometry is regenerated at once; otherwise the graphic is
        // marked dirty for the next rebuild.
        if ( CanvasUpdateRegistry.IsRebuildingGraphics() || CanvasUpdateRegistry.IsRebuildingLayout() ) {
            UpdateGeometry();
        }
        else {
            SetAllDirty();
        }
    }

    protected override void UpdateGeometry() {
        // This condition actually happens, but we assume that the verts'll magically have rebuilt,
        // since we're also getting OnPopulateMesh calls from somewhere...
        if ( !( CanvasUpdateRegistry.IsRebuildingGraphics() || CanvasUpdateRegistry.IsRebuildingLayout() ) ) {
            LoopRebuildVerts();
        }

        base.UpdateGeometry();
    }

    /// <summary>
    /// Dropping caches here means every full dirty, such as a resize or ChangedLanguage, forces all
    /// cached strings to be laid out again.
    /// </summary>
    public override void SetAllDirty() {
        InvalidateVerts();

        base.SetAllDirty();
    }

    /// <summary>
    /// Returns true at once when all three caches exist; otherwise calls RebuildVerts up to 20
    /// times, because a texture rebuild during Populate can null the caches mid-build. Logs only
    /// when an attempt was made.
    /// </summary>
    private bool LoopRebuildVerts() {
        const int maxAttempts = 20;
        int attempt = 0;
        bool success = ( NumberVerts != null && PrefixVerts != null && SuffixVerts != null );
        while ( !success && attempt < maxAttempts ) {
            ++attempt;
            success = RebuildVerts();
        }

        if ( attempt > 0 ) {
            if ( !success ) {
                Warn( "Failed to rebuild verts after {0} - bailing", attempt.Item( "attempt" ) );
                return false;
            }
            else {
                Info( "Rebuilt verts after {0}", attempt.Item( "attempt" ) );
            }
        }

        return true;
    }

    private bool RebuildVerts() {
        // Allocated before any Populate so that a rebuild callback nulling it during the loop is
        // caught by the null check below.
        NumberVerts = new List< UIVertex >[ 10 ];
        // Layout uses the current rect size, so cached positions hold only for that size;
        // OnRectTransformDimensionsChange invalidates them.
        TextGenerationSettings gen = GetGenerationSettings( rectTransform.rect.size );

        cachedTextGenerator.Populate( PrefixText, gen );
        PrefixVerts = new List< UIVertex >( cachedTextGenerator.verts );

        cachedTextGenerator.Populate( SuffixText, gen );
        SuffixVerts = new List< UIVertex >( cachedTextGenerator.verts );

        // 48 is the character code of '0', so ZeroCode + i is the digit character for i.
        const int ZeroCode = 48;
        for ( int i = 0; i <= 9; ++i ) {
            char code = ( char )( ZeroCode + i );
            // Example with MaxIntegerChars 5, FractionalChars 3 and digit 7: "77777.777". The
            // separator sits at column MaxIntegerChars in all ten strings.
            string str = new string( code, MaxIntegerChars );
            if ( FractionalChars > 0 ) {
                str += DecimalSeparator + new String( code, FractionalChars );
            }
            cachedTextGenerator.Populate( str, gen );

            // OnFontTextureRebuilt may have run inside Populate and nulled the caches; returning
            // false lets LoopRebuildVerts retry.
            if ( NumberVerts == null ) {
                if ( Debug.Enabled( Topic.UI ) ) {
                    Info( "Verts got trashed on digit {0}", i );
                }
                return false;
            }

            // Copies the generator's vertices because the next Populate reuses the same generator.
            List< UIVertex > vs = new List< UIVertex >( cachedTextGenerator.verts );
            NumberVerts[ i ] = vs;
            Info( "{0} = {1}", str.Quote(), vs.Count.Item( "vert" ) );

            // No vertices means the string could not be laid out; all caches are dropped so the
            // next attempt starts from scratch.
            if ( vs.Count == 0 ) {
                Warn( "No verts generated for text {0}", str.Quote() );
                InvalidateVerts();

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Looks the private field up once and caches it; if the field is not found, nothing is set.
    /// The pre-boxed booleans avoid boxing on each call.
    /// </summary>
    private void SetBaseDisableFontTextureRebuiltCallback( bool value ) {
        if ( BaseDisableFontTextureRebuiltCallbackField == null ) {
            Type type = typeof( Text );
            BaseDisableFontTextureRebuiltCallbackField = type.GetField( "m_DisableFontTextureRebuiltCallback", BindingFlags.Default | BindingFlags.Instance | BindingFlags.NonPublic );
        }

        if ( BaseDisableFontTextureRebuiltCallbackField != null ) {
            BaseDisableFontTextureRebuiltCallbackField.SetValue( this, value ? TrueBoxed : FalseBoxed );
        }
    }

    /// <summary>
    /// Reads base Text's private font data to obtain the alignment PopulateMesh needs.
    /// </summary>
    private FontData GetFontData() {
        if ( FontDataField == null ) {
            Type type = typeof( Text );
            FontDataField = type.GetField( "m_FontData", BindingFlags.Default | BindingFlags.Instance | BindingFlags.NonPublic );
        }

        return ( FontData )FontDataField.GetValue( this );
    }

    /// <summary>
    /// Init runs here too in case the mesh is populated before Start.
    /// </summary>
    protected override void OnPopulateMesh( VertexHelper toFill ) {
        Init();

        var profile = FrameTimer.StartCustom( ProfilerId );
        DisableFontTextureRebuiltCallback = true;

        // UpdateChars must run first, because PopulateMesh picks digits from the freshly formatted
        // Chars.
        UpdateChars();
        PopulateMesh( toFill );

        DisableFontTextureRebuiltCallback = false;
        FrameTimer.StopCustom( profile );
    }

    /// <summary>
    /// If the caches cannot be rebuilt, it returns without touching toFill.
    /// </summary>
    private void PopulateMesh( VertexHelper toFill ) {
        if ( !LoopRebuildVerts() ) {
            return;
        }
        
        Rect rect = base.rectTransform.rect;
        FontData fontData = GetFontData();
        Vector2 textAnchorPivot = Text.GetTextAnchorPivot( fontData.alignment );
        Vector2 zero = Vector2.zero;
        // The reference corner follows the alignment pivot: right edge only for right alignments,
        // bottom only for lower ones, else left and top. Its pixel-snapped offset, vector4, is
        // added to every vertex.
        zero.x = ( textAnchorPivot.x != 1f ) ? rect.xMin : rect.xMax;
        zero.y = ( textAnchorPivot.y != 0f ) ? rect.yMax : rect.yMin;
        Vector2 vector4 = this.PixelAdjustPoint( zero ) - zero;
        // Generator output is in pixels; multiplying by 1/pixelsPerUnit converts it to local
        // units.
        float scale = 1.0f / base.pixelsPerUnit;

        // With MaxIntegerChars 5, FractionalChars 3 and Chars "12.500": decimalIndex 2, startDigit
        // 0, startNumberVert 3 (three blank columns), endDigit 9, so columns 3–8 draw characters
        // 0–5. For "1234567.000", decimalIndex 7 gives startDigit 2, dropping "12".
        int decimalIndex = Chars.IndexOf( DecimalSeparator );
        int startDigit = Mathf.Max( decimalIndex - MaxIntegerChars, 0 );
        int startNumberVert = Mathf.Max( MaxIntegerChars - decimalIndex, 0 );
        int endDigit = ( MaxIntegerChars + 1 + FractionalChars );

        if ( NumberVerts.Length == 0 ) {
            throw Debug.Exception( "NumberVerts is empty (Chars = {0})", Chars.ToString().Quote() );
        }

        // The quad of the first drawn column must exist in the digit-0 layout before its position
        // is read below.
        if ( NumberVerts[ 0 ].Count <= startNumberVert * 4 ) {
            throw Debug.Exception( "NumberVerts[0].Count ({0}) <= startNumberVert * 4 ({1}) (Chars = {2})", NumberVerts[ 0 ].Count, startNumberVert * 4, Chars.ToString().Quote() );
        }

        // The drawn span is measured on the digit-0 layout, from vertex 0 of the first drawn quad
        // to vertex 2 of the last quad.
        float startNumberX = NumberVerts[ 0 ][ startNumberVert * 4 + 0 ].position.x;
        float endNumberX = NumberVerts[ 0 ][ endDigit * 4 - 2 ].position.x;
        float fullNumberWidth = ( endNumberX - startNumberX ) * scale;

        // totalWidth of prefix, number and suffix drives every GetOffset call below.
        float prefixWidth = TextWidth( PrefixVerts ) * scale;
        float suffixWidth = TextWidth( SuffixVerts ) * scale;
        float totalWidth = prefixWidth + fullNumberWidth + suffixWidth;

        // Cleared only once the caches are valid; prefix, digits and suffix are then appended in
        // that order.
        toFill.Clear();
        TextAnchor align = fontData.alignment;

        // Prefix
        Vector2 cumulativePosition = vector4 + GetOffset( align, 0.0f, prefixWidth, totalWidth );
        AddVerts( toFill, PrefixVerts, scale, cumulativePosition );

        // Digits
        cumulativePosition = vector4 + GetOffset( align, prefixWidth, fullNumberWidth, totalWidth );
        // The cached layout spans all MaxIntegerChars columns, but only the columns from
        // startNumberVert on are drawn. width spans the skipped blank columns, and subtracting
        // GetOffset(align, width, 0, width) shifts left-aligned digits by width, centred ones by
        // width/2 and right-aligned ones not at all.
        if ( startNumberVert > 0 ) {
            float width = ( startNumberX - NumberVerts[ 0 ][ 0 ].position.x ) * scale;

            // Fine-tune the offset calculation for different alignments by adjusting the offset and width by 
            // the left-most empty-charcter width, so that e.g. centre alignment isn't affected by the prefixed spaces
            cumulativePosition -= GetOffset( align, width, 0.0f, width );
        }

        int charColumn = startDigit;
        // Column i pairs with character charColumn, which is startDigit + (i - startNumberVert).
        for ( int i = startNumberVert; i < endDigit; ++i ) {
            char code = Chars[ charColumn++ ];
            int digit = code.ToDigit();
            // The separator column is copied from the digit-0 string, which has the separator at
            // column MaxIntegerChars like every cached string.
            if ( digit < 0 ) {
                // Decimal point
                digit = 0;
            }

            // Index of this quad's first vertex in toFill, needed to wire the two triangles.
            int vertOffset = toFill.currentVertCount;
            List< UIVertex > verts = NumberVerts[ digit ];
            const int vertsPerText = 4;
            for ( int v = 0; v < vertsPerText; v++ ) {
                // Vertex v of the quad at column i in this digit's layout, so each character keeps
                // its own column position.
                UIVertex temp = verts[ i * vertsPerText + v ];
                temp.position = temp.position * scale;
                temp.position.x += cumulativePosition.x;
                temp.position.y += cumulativePosition.y;

                // Pass verts to the vertex helper
                toFill.AddVert( temp.position, this.color, temp.uv0, temp.uv1, temp.normal, temp.tangent );
            }

            // Triangles 0-1-2 and 2-3-0 together cover the quad.
            toFill.AddTriangle( vertOffset, vertOffset + 1, vertOffset + 2 );
            toFill.AddTriangle( vertOffset + 2, vertOffset + 3, vertOffset );
        }

        // Suffix
        cumulativePosition = vector4 + GetOffset( align, prefixWidth + fullNumberWidth, suffixWidth, totalWidth );
        // The suffix starts after prefix and number, at prefixWidth + fullNumberWidth.
        AddVerts( toFill, SuffixVerts, scale, cumulativePosition );
    }

    /// <summary>
    /// Measures from the first vertex to the second-last vertex of the list; fewer than two
    /// vertices, as for an empty prefix, gives width 0.
    /// </summary>
    private float TextWidth( List< UIVertex > verts ) {
        int vts = verts.Count;
        if ( vts < 2 ) {
            return 0.0f;
        }

        return ( verts[ vts - 2 ].position.x - verts[ 0 ].position.x );
    }

    /// <summary>
    /// Moves a section laid out alone with the same alignment to its place in the combined run.
    /// Example with prefix 10, number 40 and suffix 10 (total 60), centred: offsets -25, 0 and +25
    /// turn three centred sections into [-30,-20], [-20,20] and [20,30]. Right alignment gives -50,
    /// -10 and 0; left gives 0, 10 and 50.
    /// </summary>
    private Vector2 GetOffset( TextAnchor align, float position, float sectionWidth, float totalWidth ) {
        switch( align ) {
            case TextAnchor.UpperLeft:
            case TextAnchor.MiddleLeft:
            case TextAnchor.LowerLeft: {
                return new Vector2( position, 0.0f );
            }
            case TextAnchor.UpperCenter:
            case TextAnchor.MiddleCenter:
            case TextAnchor.LowerCenter: {
                return new Vector2( position + ( sectionWidth - totalWidth ) / 2.0f, 0.0f );
            }
            case TextAnchor.UpperRight:
            case TextAnchor.MiddleRight:
            case TextAnchor.LowerRight: {
                return new Vector2( position + sectionWidth - totalWidth, 0.0f );
            }
        }

        // Any anchor outside the nine cases is placed as if left-aligned.
        return new Vector2( position, 0.0f );
    }

    /// <summary>
    /// Copies quads from a cached layout, scaled and offset, with vertex colour forced to the
    /// component colour. The loop stops four vertices before the end, so the last four vertices of
    /// the list are never emitted.
    /// </summary>
    private void AddVerts( VertexHelper toFill, List< UIVertex > verts, float scale, Vector2 offset ) {
        const int vertsPerText = 4;
        int counter = ( verts.Count - vertsPerText );
        for ( int i = 0; i < counter; ++i ) {
            // i & 3 is the corner within the current quad; the quad is submitted after its fourth
            // corner.
            var v = i & 0x3;
            m_TempVerts[ v ] = verts[ i ];
            m_TempVerts[ v ].position *= scale;
            m_TempVerts[ v ].position.x += offset.x;
            m_TempVerts[ v ].position.y += offset.y;
            m_TempVerts[ v ].color = this.color;
            
            if ( v == 3 ) {
                toFill.AddUIVertexQuad( m_TempVerts );
            }
        }
    }

    /// <summary>
    /// Sums the widths of the prefix, the eights string for the current integer digit count, and
    /// the suffix, then converts pixels to units. Chars "12.500" gives decimalIndex 2 and measures
    /// NumberStrings[1]. Before Init, Chars is null and the number adds nothing. An integer part
    /// longer than MaxIntegerChars measures the last entry.
    /// </summary>
    public override float preferredWidth {
        get {
            TextGenerationSettings gen = GetGenerationSettings( Vector2.zero );
            float width = 0.0f;

            width += cachedTextGeneratorForLayout.GetPreferredWidth( PrefixText, gen );

            int decimalIndex = ( Chars != null ) ? Chars.IndexOf( DecimalSeparator ) : 0;
            if ( decimalIndex > 0 ) {
                int numIndex = Math.Min( decimalIndex, MaxIntegerChars ) - 1;
                width += cachedTextGeneratorForLayout.GetPreferredWidth( NumberStrings[ numIndex ], gen );
            }

            width += cachedTextGeneratorForLayout.GetPreferredWidth( SuffixText, gen );

            return width / base.pixelsPerUnit;
        }
    }

    /// <summary>
    /// Height is the tallest of the prefix, a single "8" and the suffix, laid out at the rect's
    /// width and converted to units.
    /// </summary>
    public override float preferredHeight {
        get {
            TextGenerationSettings gen = GetGenerationSettings( new Vector2( rectTransform.rect.size.x, 0.0f ) );
            float height = cachedTextGeneratorForLayout.GetPreferredHeight( PrefixText, gen );
            height = Mathf.Max( height, cachedTextGeneratorForLayout.GetPreferredHeight( "8", gen ) );
            height = Mathf.Max( height, cachedTextGeneratorForLayout.GetPreferredHeight( SuffixText, gen ) );

            return height / base.pixelsPerUnit;
        }
    }

    /// <summary>
    /// Records the separator position before reformatting. A move means the integer digit count
    /// changed, which changes preferredWidth, so layout is dirtied only then.
    /// </summary>
    private void UpdateChars() {
        int previousDecimal = Chars.IndexOf( DecimalSeparator );
        Chars.Clear();
        Chars.Append( Value, Format );
        int decimalIndex = Chars.IndexOf( DecimalSeparator );
        // Example: MaxIntegerChars 5 and value 123456.7 put the separator at index 6, which warns,
        // and PopulateMesh then drops the leading digit.
        if ( decimalIndex > MaxIntegerChars ) {
            Warn( "Overflowed MaxIntegerChars of {0}: {1}", MaxIntegerChars, Chars.ToString() );
        }

        if ( decimalIndex != previousDecimal ) {
            SetLayoutDirty();
        }
    }

    private void ChangedLanguage() {
        // Equivalent to changing font to me
        SetAllDirty();
    }

    /// <summary>
    /// Rect size feeds the generation settings, so every cached layout is stale after a resize.
    /// </summary>
    protected override void OnRectTransformDimensionsChange() {
        SetAllDirty();
    }

    /// <summary>
    /// Info does nothing; only Warn and Error reach the log, under the UI topic, prefixed by
    /// MakeString with the object's hierarchy path.
    /// </summary>
    private void Info( string format, params object[] args ) {
    }

    private void Warn( string format, params object[] args ) {
        Debug.LogWarning( Topic.UI, this, MakeString( format, args ) );
    }

    private void Error( string format, params object[] args ) {
        Debug.LogError( Topic.UI, this, MakeString( format, args ) );
    }

    private string MakeString( string format, params object[] args ) {
        return "{0}:\n  {1}".Args( gameObject.Path(), format.Args( args ) );
    }

    private const int ZeroCode = 48;
    private const Topic LogTopic = Topic.UI;

    private static Int32 ProfilerId = -1;
    private static System.Object TrueBoxed = true, FalseBoxed = false;
}
