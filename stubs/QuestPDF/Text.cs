// Stand-in for the QuestPDF package, which no registry here serves: text styles, spans and the text
// element, which wraps words at the width, breaks lines at \n, aligns them and splits between lines
// across pages. Fonts and measuring come from SkiaSharp.
using System.Collections.Concurrent;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

public static class TextStyleExtensions
{
    /// <summary>The first family the system has is used, else its default font.</summary>
    public static TextStyle FontFamily(this TextStyle style, params string[] families) => style with { Families = families };
    public static TextStyle FontSize(this TextStyle style, float size) => style with { Size = size };
    public static TextStyle FontColor(this TextStyle style, Color color) => style with { Color = color };
    public static TextStyle Bold(this TextStyle style) => style with { Weight = 700 };
    public static TextStyle SemiBold(this TextStyle style) => style with { Weight = 600 };
    public static TextStyle Italic(this TextStyle style) => style with { Italic = true };
    /// <summary>A factor of the font size.</summary>
    public static TextStyle LineHeight(this TextStyle style, float factor) => style with { LineHeight = factor };
    /// <summary>A fraction of the font size added after each letter.</summary>
    public static TextStyle LetterSpacing(this TextStyle style, float fraction) => style with { LetterSpacing = fraction };

    public static T FontSize<T>(this T span, float size) where T : TextSpanDescriptor => span.Set(span.Style.FontSize(size));
    public static T FontColor<T>(this T span, Color color) where T : TextSpanDescriptor => span.Set(span.Style.FontColor(color));
    public static T Bold<T>(this T span) where T : TextSpanDescriptor => span.Set(span.Style.Bold());
    public static T SemiBold<T>(this T span) where T : TextSpanDescriptor => span.Set(span.Style.SemiBold());
    public static T Italic<T>(this T span) where T : TextSpanDescriptor => span.Set(span.Style.Italic());
    public static T LineHeight<T>(this T span, float factor) where T : TextSpanDescriptor => span.Set(span.Style.LineHeight(factor));
    public static T LetterSpacing<T>(this T span, float fraction) where T : TextSpanDescriptor => span.Set(span.Style.LetterSpacing(fraction));

    private static T Set<T>(this T span, TextStyle style) where T : TextSpanDescriptor
    {
        span.Style = style;
        return span;
    }
}

/// <summary>One span of a text; its text is fixed or, for page numbers, read at layout time.</summary>
public class TextSpanDescriptor
{
    internal TextStyle Style = new();
    internal string Text = string.Empty;
    internal Func<Page, string>? Dynamic;
}

/// <summary>The one span of <c>Text(string)</c>, which can also align its block.</summary>
public sealed class TextBlockDescriptor : TextSpanDescriptor
{
    internal TextBlock Block = null!;

    public TextBlockDescriptor AlignCenter()
    {
        Block.Align = 0.5f;
        return this;
    }
}

public sealed class TextDescriptor
{
    internal readonly TextBlock Block = new();

    public void AlignLeft() => Block.Align = 0;
    public void AlignCenter() => Block.Align = 0.5f;
    public void AlignRight() => Block.Align = 1;
    public void Justify() => Block.Justify = true;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Block.Style = style(Block.Style);

    public TextSpanDescriptor Span(string? text) => Block.Add(new TextSpanDescriptor { Text = text ?? string.Empty });
    public TextSpanDescriptor CurrentPageNumber() => Block.Add(new TextSpanDescriptor { Dynamic = p => p.Number.ToString() });
    public TextSpanDescriptor TotalPages() => Block.Add(new TextSpanDescriptor { Dynamic = p => Math.Max(p.Total, p.Number).ToString() });
}

internal sealed class TextBlock : Element
{
    private static readonly ConcurrentDictionary<(string, int, bool), SKTypeface> Typefaces = new();

    internal readonly List<TextSpanDescriptor> Spans = [];
    internal TextStyle Style = new();
    internal float Align;
    internal bool Justify;
    private int first;
    private (float Width, int Page, int Total, List<TextLine> Lines)? cache;

    internal T Add<T>(T span) where T : TextSpanDescriptor
    {
        Spans.Add(span);
        return span;
    }

    private sealed class TextLine
    {
        internal readonly List<(string Text, SKFont Font, SKColor Color, float Spacing, float X, bool Space)> Runs = [];
        internal float Width, Height, Baseline;
        internal bool Last;
    }

    internal static SKTypeface Typeface(string[]? families, int weight, bool italic) =>
        Typefaces.GetOrAdd((string.Join("|", families ?? []), weight, italic), _ =>
        {
            var style = new SKFontStyle(weight, (int)SKFontStyleWidth.Normal, italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);
            foreach (var family in families ?? [])
                if (SKFontManager.Default.MatchFamily(family, style) is { } found)
                    return found;
            return SKTypeface.FromFamilyName(null, style) ?? SKTypeface.Default;
        });

    private static float Width(string text, SKFont font, float spacing) => font.MeasureText(text) + spacing * text.Length;

    private List<TextLine> Lines(float width)
    {
        var page = Page.Current!;
        if (cache is { } c && c.Width == width && (Spans.All(s => s.Dynamic is null) || (c.Page, c.Total) == (page.Number, page.Total)))
            return c.Lines;

        var fonts = new Dictionary<TextStyle, (SKFont Font, SKColor Color, float Spacing, float Height, float Baseline)>();
        (SKFont Font, SKColor Color, float Spacing, float Height, float Baseline) Resolve(TextStyle s)
        {
            if (fonts.TryGetValue(s, out var f)) return f;
            var style = page.Style.Over(Style).Over(s);
            float size = style.Size ?? 12;
            var font = new SKFont(Typeface(style.Families, style.Weight ?? 400, style.Italic ?? false), size)
                { Subpixel = true, LinearMetrics = true, Hinting = SKFontHinting.None };
            var m = font.Metrics;
            float height = size * (style.LineHeight ?? 1.2f);
            return fonts[s] = (font, (style.Color ?? Color.FromRGB(0, 0, 0)).Sk, size * (style.LetterSpacing ?? 0),
                height, (height - (m.Descent - m.Ascent)) / 2 - m.Ascent);
        }

        float Measure(string text, TextStyle s) => Width(text, Resolve(s).Font, Resolve(s).Spacing);

        var lines = new List<TextLine>();
        var line = new TextLine();
        var spaces = new List<(string, TextStyle)>();
        void Put(TextLine l, string text, TextStyle s, bool space)
        {
            var f = Resolve(s);
            l.Runs.Add((text, f.Font, f.Color, f.Spacing, l.Width, space));
            l.Width += Measure(text, s);
            l.Height = Math.Max(l.Height, f.Height);
            l.Baseline = Math.Max(l.Baseline, f.Baseline);
        }
        void End(bool last, TextStyle s)
        {
            if (line.Runs.Count == 0)
            {
                var f = Resolve(s);
                (line.Height, line.Baseline) = (f.Height, f.Baseline);
            }
            line.Last = last;
            lines.Add(line);
            line = new TextLine();
            spaces.Clear();
        }
        void Word(List<(string Text, TextStyle Style)> parts)
        {
            if (parts.Count == 0) return;
            float w = parts.Sum(p => Measure(p.Text, p.Style));
            float gap = spaces.Sum(p => Measure(p.Item1, p.Item2));
            if (line.Runs.Count > 0 && line.Width + gap + w > width + Page.Epsilon)
                End(false, parts[0].Style);
            foreach (var (text, s) in spaces) Put(line, text, s, true);
            spaces.Clear();
            foreach (var (text, s) in parts)
            {
                int start = 0;
                // A word longer than the whole line is broken between letters.
                for (int i = 2; line.Width + Measure(text[start..], s) > width + Page.Epsilon && i <= text.Length; i++)
                    if (line.Width + Measure(text[start..i], s) > width + Page.Epsilon)
                    {
                        Put(line, text[start..(i - 1)], s, false);
                        End(false, s);
                        start = i - 1;
                        i = start + 1;
                    }
                Put(line, text[start..], s, false);
            }
            parts.Clear();
        }

        var word = new List<(string Text, TextStyle Style)>();
        foreach (var span in Spans)
        {
            var text = span.Dynamic?.Invoke(page) ?? span.Text;
            int start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i < text.Length && text[i] is not (' ' or '\n')) continue;
                if (i > start) word.Add((text[start..i], span.Style));
                start = i + 1;
                if (i == text.Length) break;
                Word(word);
                if (text[i] == '\n') End(true, span.Style);
                else if (line.Runs.Count > 0) spaces.Add((" ", span.Style));
            }
        }
        Word(word);
        if (line.Runs.Count > 0) End(true, Spans[^1].Style);
        cache = (width, page.Number, page.Total, lines);
        return lines;
    }

    private (int Count, float Height, float Width) Fitting(List<TextLine> lines, float height)
    {
        int count = 0;
        float used = 0, widest = 0;
        for (int i = first; i < lines.Count && used + lines[i].Height <= height + Page.Epsilon; i++, count++)
        {
            used += lines[i].Height;
            widest = Math.Max(widest, lines[i].Width);
        }
        return (count, used, widest);
    }

    internal override Space Measure(float width, float height)
    {
        var lines = Lines(width);
        var (count, used, widest) = Fitting(lines, height);
        if (first + count == lines.Count) return new(Fit.Full, widest, used);
        return count == 0 ? Space.Wrap : new(Fit.Partial, widest, used);
    }

    internal override void Draw(float x, float y, float width, float height)
    {
        var lines = Lines(width);
        var (count, _, _) = Fitting(lines, height);
        foreach (var line in lines.Skip(first).Take(count))
        {
            int gaps = line.Runs.Count(r => r.Space);
            float extra = Justify && !line.Last && gaps > 0 ? (width - line.Width) / gaps : 0;
            float left = x + (Justify ? 0 : (width - line.Width) * Align), shift = 0;
            foreach (var run in line.Runs)
            {
                using var paint = new SKPaint { Color = run.Color, IsAntialias = true };
                float runX = left + run.X + shift;
                if (run.Spacing == 0)
                    Canvas.DrawText(run.Text, runX, y + line.Baseline, SKTextAlign.Left, run.Font, paint);
                else
                    foreach (var letter in run.Text.Select(ch => ch.ToString()))
                    {
                        Canvas.DrawText(letter, runX, y + line.Baseline, SKTextAlign.Left, run.Font, paint);
                        runX += Width(letter, run.Font, run.Spacing);
                    }
                if (run.Space) shift += extra;
            }
            y += line.Height;
        }
        first = first + count == lines.Count ? 0 : first + count;
    }
}
