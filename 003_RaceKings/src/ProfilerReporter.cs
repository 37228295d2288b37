/*
 * Turns a subclass's list of timing samples into an on-screen bar graph with per-period metric
 * text, and can also dump the newest sample to the console. Each Update asks the subclass to
 * refresh History, queues the newest sample in PendingSamples and, when on-screen reporting is on,
 * wakes a background thread. That thread draws the graph and, once per TimingsPeriod, the timings
 * text into regions of a PixelDrawer. At the end of each frame a coroutine spins until the thread
 * sets RenderFinished, overlays any error, uploads the texture and draws it as a screen quad with
 * GL. Both threads touch History, PendingSamples and the period indices; the wake event and the
 * RenderFinished flag are their only handoff.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// One graph series and its label: the name drawn in the legend, the colour of its legend box, and
/// the colour of its name text.
/// </summary>
public class ProfilerMetric
{
    public string Name;
    public Color GraphColour, LabelColour;

    public ProfilerMetric(string name, Color graphColour, Color labelColour)
    {
        this.Name = name;
        this.GraphColour = graphColour;
        this.LabelColour = labelColour;
    }
}

/// <summary>
/// Settings for the generic reporter. GraphHeight is the fraction of screen height given to the
/// GraphPixelHeight bar rows; the whole texture is scaled by the same factor. GraphX slides the
/// quad from the left edge (0) to the right edge (1), and GraphTop is its top edge as a fraction of
/// screen height.
/// </summary>
public abstract class ProfilerReporter : MonoBehaviour
{
    public bool ReportToConsole = false;
    public bool ReportOnScreen = false;
    public float GraphHeight = 0.2f;
    public float GraphX = 1.0f;
    public float GraphTop = 0.9f;
    [Range(0.0f, 1.0f)]
    public float GraphAlpha = 0.75f;
}

public abstract class ProfilerReporter<TSample, TTime> : ProfilerReporter where TSample : class, IProfilerSample<TTime> where TTime : struct
{
    /// <summary>
    /// The graph region is GraphBottomPixels + GraphPixelHeight + GraphTopPixels rows tall. Period
    /// markers go in the bottom rows, and GraphTopPixels also multiplies CharHeight to give the
    /// title a single text row.
    /// </summary>
    protected const int GraphPixelHeight = 50;
    protected const int GraphTopPixels = 1;
    protected const int GraphBottomPixels = 3;
    protected const float TimingsPeriod = 0.5f;    // 2 Hz

    private const int Margin = 5;
    /// <summary>
    /// Width of the timings region, counted in font characters.
    /// </summary>
    private const int MetricDataChars = 21;

    protected Color TextColour = new Color(1, 1, 1, 0.75f);
    protected Color DisabledColour = new Color(0.67f, 0.67f, 0.67f, 0.75f);
    protected Color TextureBackground = new Color(0, 0, 0, 0.25f);
    protected Color GraphBackground = new Color(0, 0, 0);

    protected List<ProfilerMetric> Metrics;
    protected PixelRegion Timings;
    private int MetricsCount;
    private Material TextureMaterial;
    private PixelDrawer Drawer;
    private PixelRegion Title;
    private PixelRegion Graph;

    /// <summary>
    /// HistoryFrame is the frame of the last history refresh. ConsoleFrame and GraphFrame record
    /// the HistoryFrame last dumped or rendered, so each happens at most once per refresh.
    /// </summary>
    private int HistoryFrame, ConsoleFrame, GraphFrame;
    private TTime MaxDuration, PeriodEnd;
    private bool Started;
    private int LastGraphX;
    private TTime LastGraphTime;
    private List<TSample> PendingSamples;
    /// <summary>
    /// Sample positions counted back from the newest History entry (0 = newest). UpdateTimings
    /// shifts them by one per new sample, and DrawPeriodMarker and UpdateGraph use them to place
    /// period markers; -1 means no period has closed yet.
    /// </summary>
    private int PreviousPeriodStartSample, PeriodStartSample, PeriodEndSample;
    private Coroutine EndOfFrameCoroutine;

    // Render thread

    private bool RenderStarted;
    /// <summary>
    /// Volatile because the render thread writes it while the main thread spins reading it in
    /// WaitForRender.
    /// </summary>
    private volatile bool RenderFinished;
    private Thread RenderThread;
    private AutoResetEvent RenderThreadWake;
    private bool RenderThreadDie;

    // Overrides

    protected abstract bool SupportedPlatform { get; }
    protected abstract int GraphWidth { get; }
    protected abstract List<TSample> History { get; }
    protected abstract string Error { get; }
    protected abstract void Init();
    protected abstract TTime GetMaxDuration();
    protected abstract int GetMetricsCount();
    protected abstract List<ProfilerMetric> GetMetrics();
    protected abstract bool UpdateHistory();
    protected abstract void DumpTimings(TSample sample);
    protected abstract void DrawGraphLine(PixelRegion pixels, TTime columnHeight, TSample sample, int x, int xOffset, int yOffset, bool debug = false);
    protected abstract void DrawGraphMarkers(PixelRegion pixels, TSample timings, int x, int xOffset, int yOffset);
    protected abstract void DrawTimings(List<TSample> samples);

    protected virtual int GetTimerId()
    {
        return -1;
    }

    protected virtual void Awake()
    {
        if (!this.SupportedPlatform)
        {
            return;
        }

        this.GetTimerId();  // Cache timer in main thread
        this.Init();
        // Builds the drawer and its regions before the thread starts, so the first render already
        // has somewhere to draw.
        this.FixTextureSize();

        this.PendingSamples = new List<TSample>();

        this.RenderThreadWake = new AutoResetEvent(false);
        // Awake runs before the first OnEnable, so that OnEnable finds this thread alive and does
        // not start a second one.
        this.RenderThread = new Thread(this.RenderWorker);
        this.RenderThread.Start();
    }

    private void OnEnable()
    {
        if (this.SupportedPlatform)
        {
            // The thread is restarted only after OnDisable has stopped it; a running thread is
            // left alone.
            this.EndOfFrameCoroutine = this.StartCoroutine(this.EndOfFrame());

            if (this.RenderThread != null && !this.RenderThread.IsAlive)
            {
                this.RenderThreadDie = false;
                this.RenderThread = new Thread(this.RenderWorker);
                this.RenderThread.Start();
            }
        }
    }

    private void OnDisable()
    {
        if (this.SupportedPlatform)
        {
            if (this.EndOfFrameCoroutine != null)
            {
                this.StopCoroutine(this.EndOfFrameCoroutine);
                this.EndOfFrameCoroutine = null;
            }
            // The flag is set before the wake, so the worker sees it right after WaitOne and
            // leaves its loop. Join blocks until it has exited.
            this.RenderThreadDie = true;
            this.RenderThreadWake.Set();
            this.RenderThread.Join();
        }
    }

    protected virtual void Update()
    {
        if (!this.SupportedPlatform)
        {
            return;
        }

        if (this.UpdateHistory())
        {
            if (this.History.Count > 0)
            {
                TSample latest = this.History.Last();
                this.PendingSamples.Add(latest);

                // The first sample opens the first timing period, which ends at its End time.
                if (!this.Started)
                {
                    this.PeriodStartSample = -1;
                    this.PeriodEndSample = -1;
                    this.PeriodEnd = latest.End;
                    this.Started = true;
                }
            }

            // Without on-screen reporting the render thread is never woken, so UpdateTimings never
            // clears PendingSamples. Here the oldest samples are dropped while HasElapsed says the
            // newest is TimingsPeriod past the earliest's End, and at least one sample is always
            // kept.
            if (!this.ReportOnScreen)
            {
                while (this.PendingSamples.Count > 1)
                {
                    TSample latest = this.PendingSamples.Last();
                    TSample earliest = this.PendingSamples[0];
                    if (latest.HasElapsed(earliest.End, TimingsPeriod))
                    {
                        this.PendingSamples.RemoveAt(0);
                        continue;
                    }
                    break;
                }
            }

            this.HistoryFrame = Time.frameCount;
        }

        // Dumps only the newest sample, and only once per history refresh, even if Update runs
        // several times in between.
        if (this.ReportToConsole && this.ConsoleFrame < this.HistoryFrame)
        {
            var history = this.History;
            var count = (history == null) ? 0 : history.Count;
            if (count > 0)
            {
                this.DumpTimings(history[count - 1]);
            }
            this.ConsoleFrame = this.HistoryFrame;
        }

        if (this.ReportOnScreen)
		{
            // Rebuilds the drawer here if the subclass now reports more metrics than the texture
            // was laid out for.
            this.FixTextureSize();

            if (this.RenderThread.IsAlive)
            {
                // RenderStarted tells WaitForRender at end of frame that a pass was requested and
                // must be waited for.
                this.RenderThreadWake.Set();
                this.RenderStarted = true;
            }
            else
            {
                Debug.LogError(Topic.Memory, "{0}: Render thread is dead!", this.GetType().Name);
            }
        }
    }

    private void RenderWorker()
    {
        while (true)
        {
            // AutoResetEvent resets itself, so each Set from Update or OnDisable releases exactly
            // one pass.
            this.RenderThreadWake.WaitOne();
            if (this.RenderThreadDie)
            {
                break;
            }

            try
            {
                this.DoRender();
            }
            finally
            {
                // Set in finally so a failing DoRender still releases the spinning main thread.
                // The exception then ends this thread, which Update and WaitForRender report as
                // dead.
                this.RenderFinished = true;
            }
        }
    }

    protected void TitleLeft(char[] text)
    {
        this.Title.Text(text, 0, 0, this.TextColour, this.TextureBackground);
    }

    protected void TitleRight(char[] text)
    {
        var length = CharArrayBuilder.GetLength(text);
        // Right-aligns the text. A 200-pixel title with CharWidth 4 and a 5-character text starts
        // at x = 200 - 20 = 180.
        var x = this.Title.Width - TinyFont.CharWidth * (length);
        this.Title.Text(text, x, 0, this.TextColour, this.TextureBackground);
    }

    protected int TimingsY(int index)
    {
        // Index 0 goes on the top row. With 3 metrics and CharHeight 6, index 0 is drawn at y 12
        // and index 2 at y 0.
        return (this.Metrics.Count - index - 1) * TinyFont.CharHeight;
    }

    protected void DrawNumber(PixelRegion region, int x, int y, char[] text)
    {
        // Zeros, dots and spaces are greyed until the first other character, and every later
        // character uses TextColour. For "00.50", "00." is drawn in DisabledColour and "50" in
        // TextColour.
        var zero = true;
        for (int i = 0, length = CharArrayBuilder.GetLength(text); i < length; ++i)
        {
            var c = text[i];
            if ((c != '0') && (c != '.') && (c != ' '))
            {
                zero = false;
            }
            var colour = zero ? this.DisabledColour : this.TextColour;

            region.Text(c, x, y, colour, this.TextureBackground);
            x += TinyFont.CharWidth;
        }
    }

    // Render thread

    private void DoRender()
    {
        // Nothing to draw unless History has been refreshed since the last pass.
        if (this.GraphFrame >= this.HistoryFrame)
        {
            return;
        }
        this.GraphFrame = this.HistoryFrame;

        var history = this.History;
        if (history == null)
        {
            return;
        }

        // The whole graph is redrawn only when a timing period has just closed; in between, the
        // graph is left as it is.
        var timingsChanged = this.UpdateTimings();
        if (timingsChanged)
        {
            this.RedrawGraph(this.GetMaxDuration());
        }
    }

    private void WaitForRender()
    {
        // Waits only when Update woke the thread this frame. Otherwise the texture is shown as it
        // stands.
        if (this.RenderStarted)
        {
            if (!this.RenderThread.IsAlive)
            {
                Debug.LogError(Topic.Memory, "{0}: Render thread is dead!", this.GetType().Name);
                return;
            }

            // Spin until render thread is completely done
            var t = 0;
            // A busy-wait on the volatile flag set in RenderWorker's finally block. Both flags are
            // cleared afterwards, so the next frame waits only if Update wakes the thread again.
            while (!this.RenderFinished)
            {
                ++t;
            }

            this.RenderStarted = false;
            this.RenderFinished = false;
        }
    }

    // Main thread

    private void UpdateScreen()
    {
        // GetTimerId returns -1 unless a subclass overrides it; a non-negative id times the
        // drawing with FrameTimer's custom timer.
        var timerId = this.GetTimerId();
        if (timerId >= 0)
        {
            var drawTimer = FrameTimer.StartCustom(timerId);
            this.DoUpdateScreen();
            FrameTimer.StopCustom(drawTimer);
        }
        else
        {
            this.DoUpdateScreen();
        }
    }

    private void DoUpdateScreen()
    {
        this.WaitForRender();

        var error = this.Error;
        if (error != null)
        {
            this.DrawError(error);
        }
        this.DisplayTexture();
    }

    private void FixTextureSize()
    {
        var metricsCount = this.GetMetricsCount();
        // The texture only ever grows. A drop in metric count keeps the current layout, while a
        // rise builds a new drawer and regions, with a warning only when replacing an existing
        // drawer.
        if (metricsCount > this.MetricsCount)
        {
            if (this.Drawer != null)
            {
                Debug.LogWarning(Topic.Memory, "Allocating new texture as we have more metrics ({0} > {1})", metricsCount, this.MetricsCount);
            }
            this.MakePixels();
        }
    }

    private void MakePixels()
    {
        this.Metrics = this.GetMetrics();
        this.MetricsCount = this.Metrics.Count;

        var charSize = TinyFont.CharHeight;
        // Example with CharHeight 6, CharWidth 4, 3 metrics and GraphWidth 100: timingsHeight is
        // 18 and topHeight is 50 + 18 + 15 = 83. The texture is then 110 wide and 83 + 6 + 5 = 94
        // tall.
        var titleHeight = charSize * GraphTopPixels;
        var timingsHeight = charSize * this.MetricsCount;

        var gap = Margin;
        var graphGap = Margin - GraphTopPixels;
        var topHeight = GraphPixelHeight + timingsHeight + 3 * gap;

        var graphX = this.GraphWidth + Margin + Margin;
        var graphY = topHeight + titleHeight + gap;

        this.Drawer = new PixelDrawer(graphX, graphY, this.TextureBackground);
        // Cleared so DisplayTexture builds a new material bound to the new texture.
        this.TextureMaterial = null;

        // Regions are stacked from the top down. In the example, the title sits at y 83, and the
        // 54-row graph sits at 83 - 4 - 54 = 25.
        var y = graphY - Margin - titleHeight;

        this.Title = this.Drawer.GetRegion(Margin, y, this.GraphWidth, titleHeight);
        this.Title.Fill(this.TextureBackground);

        var graphHeight = GraphBottomPixels + GraphPixelHeight + GraphTopPixels;
        y -= graphGap + graphHeight;
        this.Graph = this.Drawer.GetRegion(Margin, y, this.GraphWidth, graphHeight);
        this.Graph.Fill(this.TextureBackground);

        // Timings sits in the bottom-left corner inside the margin, one text row per metric.
        this.Timings = this.Drawer.GetRegion(Margin, Margin, MetricDataChars * TinyFont.CharWidth, timingsHeight);
        this.Timings.Fill(this.TextureBackground);

        this.DrawLabels();
    }

    private void DrawLabels()
    {
        // Each legend box is a square as large as the bigger font dimension.
        var boxSize = Math.Max(TinyFont.CharWidth, TinyFont.CharHeight);
        var span = Margin - GraphBottomPixels;
        // Legend labels go to the right of the timings region, separated by span pixels, and reach
        // to the right edge of the texture.
        var labelsX = Margin + MetricDataChars * TinyFont.CharWidth + span;
        var labelsY = this.Metrics.Count * TinyFont.CharHeight;

        // A temporary region: on Dispose its pixels are flushed into the texture and it is
        // dropped. No registered region covers this area, so the labels are never overwritten.
        using (var labels = this.Drawer.TempRegion(labelsX, Margin, this.Drawer.Width - labelsX, labelsY))
        {
            labels.Fill(this.TextureBackground);
            var textX = boxSize + span;
            var labelY = labelsY;
            // labelY is reduced before each draw, so the first metric lands on the top row,
            // matching TimingsY(0).
            foreach (var metric in this.Metrics)
            {
                labelY -= TinyFont.CharHeight;
                labels.Fill(new IntRect(0, labelY, boxSize, boxSize), metric.GraphColour);
                labels.Text(metric.Name, textX, labelY, metric.LabelColour, this.TextureBackground);
            }
        }
    }

    private void DrawError(string error)
    {
        var errorWidth = this.Drawer.Width - 2 * Margin;
        var errorHeight = this.Drawer.Height - 2 * Margin;

        using (var errorRegion = this.Drawer.TempRegion(Margin, Margin, errorWidth, errorHeight))
        {
            // Wraps the message into rows of charsPerLine characters and breaks early at each
            // newline. A newline that comes right after a full row is skipped, so it does not add
            // an empty row. With charsPerLine 10, "ERROR: abc\ndef" draws "ERROR: abc", then skips
            // the newline, then draws "def".
            var charsPerLine = errorWidth / TinyFont.CharWidth;

            var fullError = string.Format("ERROR: {0}", error);
            var rowY = errorHeight - TinyFont.CharHeight;
            var columnX = 0;
            var totalChars = fullError.Length;
            var lastLineFull = false;
            while (columnX < totalChars)
            {
                var lineChars = Math.Min(charsPerLine, totalChars - columnX);
                var text = fullError.Substring(columnX, lineChars);
                var splitIndex = text.IndexOf('\n');

                if (splitIndex >= 0)
                {
                    if (splitIndex == 0 && lastLineFull)
                    {
                        ++columnX;
                        lastLineFull = false;
                        continue;
                    }

                    // Draw up to newline
                    text = text.Substring(0, splitIndex);
                    columnX += splitIndex + 1;
                    lastLineFull = false;
                }
                else
                {
                    columnX += text.Length;
                    lastLineFull = true;
                }

                // Pad end of line
                text += new string(' ', charsPerLine - text.Length + 1);

                // Each row is padded to charsPerLine + 1 characters, so leftover columns are
                // covered when errorWidth is not a multiple of CharWidth; pixels past the edge are
                // dropped by Set.
                errorRegion.Text(text, 0, rowY, Color.red, Color.black);
                rowY -= TinyFont.CharHeight;
            }

            var blank = new string(' ', charsPerLine + 1);
            // Blanks the rows below the message down to the bottom of the region, so no graph
            // pixels show through under the error.
            while (rowY >= 0)
            {
                errorRegion.Text(blank, 0, rowY, Color.red, Color.black);
                rowY -= TinyFont.CharHeight;
            }
        }
    }

    private void DisplayTexture()
    {
        // Upload texture to GPU
        var texture = this.Drawer.GetTexture();

        if (this.TextureMaterial == null)
        {
            // Created once per texture, using the shader named FlatTexture.
            this.TextureMaterial = new Material(Shader.Find("FlatTexture"));
            this.TextureMaterial.mainTexture = texture;
        }

        this.TextureMaterial.SetPass(0);

        // Example: with Screen.height 1000 and GraphHeight 0.2, the 50 bar rows span 200 screen
        // pixels, so resScale is 4. A 110x94 texture then becomes a 440x376 quad.
        var screenHeight = Screen.height * this.GraphHeight;
        var resScale = screenHeight / GraphPixelHeight;
        var quadHeight = resScale * this.Drawer.Height;
        var quadWidth = quadHeight * ((float)this.Drawer.Width / this.Drawer.Height);
        // LoadPixelMatrix puts (0,0) at the bottom-left of the screen, so quadY is the top edge
        // and the quad extends downward by quadHeight.
        var quadX = (int)((Screen.width - quadWidth) * this.GraphX);
        var quadY = (int)(Screen.height * this.GraphTop);

        GL.PushMatrix();
        GL.LoadPixelMatrix();
        GL.Begin(GL.QUADS);
        GL.Color(new Color(1, 1, 1, this.GraphAlpha));
        GL.TexCoord2(0, 0); GL.Vertex3(quadX, quadY - quadHeight, 0);
        GL.TexCoord2(0, 1); GL.Vertex3(quadX, quadY, 0);
        GL.TexCoord2(1, 1); GL.Vertex3(quadX + quadWidth, quadY, 0);
        GL.TexCoord2(1, 0); GL.Vertex3(quadX + quadWidth, quadY - quadHeight, 0);
        GL.End();
        GL.PopMatrix();
    }

    /// <summary>
    /// Graph column x shows History[x]. The whole graph is redrawn when the previous sample's End
    /// no longer matches the last one drawn, or when a period closed and the max duration changed.
    /// Otherwise, once the right edge has been reached, the graph scrolls one column left, the
    /// period markers are repainted, and only the newest column is drawn.
    /// </summary>
    private void UpdateGraph(bool periodChanged)
    {
        var historyCount = this.History.Count;

        // Redraw entire bar if end time changes
        if (historyCount > 1)
        {
            TSample previous = this.History[historyCount - 2];
            TTime end = previous.End;
            if (!end.Equals(this.LastGraphTime))
            {
                this.RedrawGraph(this.GetMaxDuration());
                return;
            }
        }

        // Redraw entire bar if max duration changes
        if (periodChanged)
        {
            TTime maxDuration = this.GetMaxDuration();
            if (!maxDuration.Equals(this.MaxDuration))
            {
                this.RedrawGraph(maxDuration);
                return;
            }
        }

        // Shift graph one column to the left
        if (this.LastGraphX >= this.GraphWidth - 1)
        {
            // Shifts every graph row, marker rows included, one column left, leaving the last
            // column free for the new sample.
            this.Graph.Copy(1, 0, GraphWidth - 1, GraphBottomPixels + GraphPixelHeight + GraphTopPixels, 0, 0);
        }

        // Shift markers one column to the left
        if (periodChanged)
        {
            // A sample index counted back from the newest becomes column historyCount - index - 1.
            // With 100 samples, index 0 is column 99 and index 5 is column 94.
            for (int sampleIndex = this.PreviousPeriodStartSample; sampleIndex >= this.PeriodStartSample; --sampleIndex)
            {
                var graphX = historyCount - sampleIndex - 1;
                if (graphX >= 0)
                {
                    this.DrawGraphMarkers(this.Graph, this.History[graphX], graphX, 0, GraphBottomPixels);
                }
            }
            for (int sampleIndex = this.PeriodStartSample; sampleIndex > this.PeriodEndSample; --sampleIndex)
            {
                var graphX = historyCount - sampleIndex - 1;
                if (graphX >= 0)
                {
                    this.DrawPeriodMarker(graphX);
                }
            }
        }

        // Draw next column at x == LastGraphX + 1, max GraphWidth - 1
        if (historyCount > 0)
        {
            // The newest sample always goes in the last history column.
            var x = historyCount - 1;

            var sample = this.History[x];
            this.DrawGraphLine(this.Graph, this.MaxDuration, sample, x, 0, GraphBottomPixels);
            this.DrawGraphMarkers(this.Graph, sample, x, 0, GraphBottomPixels);
            this.DrawPeriodMarker(x);
            this.LastGraphX = x;
            this.LastGraphTime = sample.End;
        }
    }

    private void RedrawGraph(TTime maxDuration)
    {
        this.MaxDuration = maxDuration;
        // Columns past the end of History have their bar rows cleared to GraphBackground; their
        // marker rows are left as they are.
        for (int graphX = 0; graphX < this.GraphWidth; ++graphX)
        {
            if (graphX >= this.History.Count)
            {
                this.Graph.Fill(new IntRect(graphX, GraphBottomPixels, 1, GraphPixelHeight), this.GraphBackground);
                continue;
            }

            var sample = this.History[graphX];
            this.DrawGraphLine(this.Graph, this.MaxDuration, sample, graphX, 0, GraphBottomPixels);
            this.DrawGraphMarkers(this.Graph, sample, graphX, 0, GraphBottomPixels);
            this.DrawPeriodMarker(graphX);
            this.LastGraphX = graphX;
            this.LastGraphTime = sample.End;
        }
    }

    // Returns true if it's also time to redraw metrics
    private bool UpdateTimings()
    {
        // When a period has elapsed, all pending samples are drawn as timings, and the new
        // period's marker range spans those samples. For example, 30 pending samples give
        // PeriodStartSample 29 and PeriodEndSample 0. On later frames each index moves up by one
        // as new samples arrive, giving 30 and 1 on the next frame.
        var history = this.History;
        var count = history.Count;
        if (count <= 0)
        {
            return false;
        }

        var latest = this.History.Last();
        var periodElapsed = latest.HasElapsed(this.PeriodEnd, TimingsPeriod);
        if (periodElapsed)
        {
            this.DrawTimings(this.PendingSamples);

            // Plus one because the newest sample has already pushed the old start one position
            // further back; UpdateGraph uses it to repaint the markers of the period that just
            // ended.
            this.PreviousPeriodStartSample = this.PeriodStartSample + 1;
            this.PeriodStartSample = this.PendingSamples.Count - 1;
            this.PeriodEndSample = 0;
            this.PeriodEnd = latest.End;
            this.PendingSamples.Clear();
        }
        else if (this.PeriodStartSample >= 0)
        {
            ++this.PreviousPeriodStartSample;
            ++this.PeriodStartSample;
            ++this.PeriodEndSample;
        }

        return periodElapsed;
    }

    // Defines which period the graph bar is in

    private void DrawPeriodMarker(int x)
    {
        // Markers go in rows 2, 1 and 0 below the bars. The sample that ended the period gets a
        // three-pixel tick in TextColour, and the other samples of the current period get a single
        // dot in DisabledColour.
        var y = Margin - GraphBottomPixels;
        var sampleIndex = this.History.Count - x - 1;
        if (sampleIndex == this.PeriodEndSample)
        {
            this.Graph.Blend(x, y, this.TextColour);
            this.Graph.Blend(x, y - 1, this.TextColour);
            this.Graph.Blend(x, y - 2, this.TextColour);
        }
        else if (sampleIndex <= this.PeriodStartSample && sampleIndex >= this.PeriodEndSample)
        {
            this.Graph.Blend(x, y, this.DisabledColour);
        }
    }

    private IEnumerator EndOfFrame()
    {
        // Created once and yielded on every loop.
        var endOfFrame = new WaitForEndOfFrame();
        while (true)
        {
            yield return endOfFrame;

            // WaitForEndOfFrame resumes after the frame's cameras and GUI have rendered, so the GL
            // quad is drawn on top of them.
            if (this.ReportOnScreen)
            {
                this.UpdateScreen();
                this.ReportTextureTimings();
            }
        }
    }

    private void ReportTextureTimings()
    {
        // The drawer's Last* statistics are cleared only after a GetTexture that actually updated
        // pixels.
        var updated = this.Drawer.LastUpdatedPixels;
        if (updated <= 0)
        {
            return;
        }

        this.Drawer.Reset();
    }
}
