// Stand-in for the QuestPDF package, which no registry here serves: the layout elements behind the
// fluent calls. Each element measures itself in the space offered (fits whole, fits in part and goes
// on on the next page, or does not fit) and draws what fits, remembering where it stopped.
using QuestPDF.Infrastructure;
using SkiaSharp;
using Svg.Skia;

namespace QuestPDF.Fluent;

internal enum Fit { Wrap, Partial, Full }

internal readonly record struct Space(Fit Fit, float Width, float Height)
{
    internal static readonly Space Wrap = new(Fit.Wrap, 0, 0);
}

/// <summary>What the page being laid out knows; one per thread, so documents can be made in parallel.</summary>
internal sealed class Page
{
    [ThreadStatic] internal static Page? Current;
    internal const float Epsilon = 0.01f;

    internal SKCanvas Canvas = null!;
    internal int Number;
    internal int Total;
    internal float FreshHeight;
    /// <summary>Set when the content did not fit on this empty page: then nothing may move on to the next one.</summary>
    internal bool Forced;
    internal TextStyle Style = new();
}

internal abstract class Element
{
    internal abstract Space Measure(float width, float height);
    internal abstract void Draw(float x, float y, float width, float height);
    protected static SKCanvas Canvas => Page.Current!.Canvas;
}

internal sealed class Empty : Element
{
    internal static readonly Empty Instance = new();
    internal override Space Measure(float width, float height) => new(Fit.Full, 0, 0);
    internal override void Draw(float x, float y, float width, float height) { }
}

/// <summary>Holds one child; every wrapping element is one, so the fluent chain can go on from it.</summary>
internal class Container : Element, IContainer
{
    internal Element Child = Empty.Instance;
    internal override Space Measure(float width, float height) => Child.Measure(width, height);
    internal override void Draw(float x, float y, float width, float height) => Child.Draw(x, y, width, height);
}

/// <summary>Insets the child; padding and borders both take their room from the child.</summary>
internal class Inset : Container
{
    internal float Left, Top, Right, Bottom;

    internal override Space Measure(float width, float height)
    {
        if (width < Left + Right - Page.Epsilon || height < Top + Bottom - Page.Epsilon) return Space.Wrap;
        var r = Child.Measure(Math.Max(0, width - Left - Right), Math.Max(0, height - Top - Bottom));
        return r.Fit == Fit.Wrap ? r : r with { Width = r.Width + Left + Right, Height = r.Height + Top + Bottom };
    }

    internal override void Draw(float x, float y, float width, float height) =>
        Child.Draw(x + Left, y + Top, Math.Max(0, width - Left - Right), Math.Max(0, height - Top - Bottom));
}

/// <summary>Background, borders and corner radius, which round both.</summary>
internal sealed class Box : Inset
{
    internal Color? Fill;
    internal Color Stroke = Color.FromRGB(0, 0, 0);
    internal float Radius;

    internal override void Draw(float x, float y, float width, float height)
    {
        var rect = SKRect.Create(x, y, width, height);
        using var paint = new SKPaint { IsAntialias = true, Color = Stroke.Sk };
        if (Fill is { } fill)
        {
            using var fillPaint = new SKPaint { IsAntialias = true, Color = fill.Sk };
            Canvas.DrawRoundRect(rect, Radius, Radius, fillPaint);
        }
        if (Left == Top && Top == Right && Right == Bottom && Left > 0)
        {
            paint.Style = SKPaintStyle.Stroke;
            paint.StrokeWidth = Left;
            rect.Inflate(-Left / 2, -Left / 2);
            Canvas.DrawRoundRect(rect, Radius, Radius, paint);
        }
        else
        {
            if (Top > 0) Canvas.DrawRect(x, y, width, Top, paint);
            if (Bottom > 0) Canvas.DrawRect(x, y + height - Bottom, width, Bottom, paint);
            if (Left > 0) Canvas.DrawRect(x, y, Left, height, paint);
            if (Right > 0) Canvas.DrawRect(x + width - Right, y, Right, height, paint);
        }
        base.Draw(x, y, width, height);
    }
}

/// <summary>Gives the child its own size on the aligned axis and places it there (0 start, 0.5 centre, 1 end).</summary>
internal sealed class Alignment : Container
{
    internal float? Horizontal, Vertical;

    internal override void Draw(float x, float y, float width, float height)
    {
        var r = Child.Measure(width, height);
        if (r.Fit == Fit.Wrap) return;
        float w = Horizontal is null ? width : r.Width, h = Vertical is null ? height : r.Height;
        Child.Draw(x + (width - w) * (Horizontal ?? 0), y + (height - h) * (Vertical ?? 0), w, h);
    }
}

/// <summary>Width, Height, MinHeight and MaxWidth.</summary>
internal sealed class Constraint : Container
{
    internal float MinWidth, MaxWidth = float.PositiveInfinity, MinHeight, MaxHeight = float.PositiveInfinity;

    internal override Space Measure(float width, float height)
    {
        if (width < MinWidth - Page.Epsilon || height < MinHeight - Page.Epsilon) return Space.Wrap;
        var r = Child.Measure(Math.Min(width, MaxWidth), Math.Min(height, MaxHeight));
        return r.Fit == Fit.Wrap ? r
            : r with { Width = Math.Clamp(r.Width, MinWidth, MaxWidth), Height = Math.Clamp(r.Height, MinHeight, MaxHeight) };
    }

    internal override void Draw(float x, float y, float width, float height) =>
        Child.Draw(x, y, Math.Min(width, MaxWidth), Math.Min(height, MaxHeight));
}

/// <summary>Items top to bottom; what does not fit goes on on the next page.</summary>
internal sealed class Column : Element
{
    internal readonly List<Container> Items = [];
    private int first;

    internal override Space Measure(float width, float height)
    {
        float used = 0, widest = 0;
        for (int i = first; i < Items.Count; i++)
        {
            var r = Items[i].Measure(width, height - used);
            if (r.Fit == Fit.Wrap) return i == first ? Space.Wrap : new(Fit.Partial, widest, used);
            widest = Math.Max(widest, r.Width);
            used += r.Height;
            if (r.Fit == Fit.Partial) return new(Fit.Partial, widest, used);
        }
        return new(Fit.Full, widest, used);
    }

    internal override void Draw(float x, float y, float width, float height)
    {
        float used = 0;
        for (int i = first; i < Items.Count; i++)
        {
            var r = Items[i].Measure(width, height - used);
            if (r.Fit == Fit.Wrap) { first = i; return; }
            Items[i].Draw(x, y + used, width, r.Fit == Fit.Full ? r.Height : height - used);
            if (r.Fit == Fit.Partial) { first = i; return; }
            used += r.Height;
        }
        first = 0;
    }
}

/// <summary>Items side by side, each given the row's full height; a row does not split.</summary>
internal sealed class Row : Element
{
    internal readonly List<(bool Constant, float Size, Container Item)> Items = [];
    internal float Spacing;

    private float[]? Widths(float width)
    {
        float rest = width - Spacing * Math.Max(0, Items.Count - 1) - Items.Where(i => i.Constant).Sum(i => i.Size);
        float weights = Items.Where(i => !i.Constant).Sum(i => i.Size);
        if (rest < -Page.Epsilon) return null;
        return Items.Select(i => i.Constant ? i.Size : weights > 0 ? Math.Max(0, rest) * i.Size / weights : 0).ToArray();
    }

    internal override Space Measure(float width, float height)
    {
        var widths = Widths(width);
        if (widths is null) return Space.Wrap;
        float tallest = 0;
        for (int i = 0; i < Items.Count; i++)
        {
            var r = Items[i].Item.Measure(widths[i], height);
            if (r.Fit != Fit.Full) return Space.Wrap;
            tallest = Math.Max(tallest, r.Height);
        }
        bool relative = Items.Any(i => !i.Constant);
        return new(Fit.Full, relative ? width : widths.Sum() + Spacing * Math.Max(0, Items.Count - 1), tallest);
    }

    internal override void Draw(float x, float y, float width, float height)
    {
        var widths = Widths(width);
        if (widths is null) return;
        for (int i = 0; i < Items.Count; i++)
        {
            Items[i].Item.Draw(x, y, widths[i], height);
            x += widths[i] + Spacing;
        }
    }
}

internal sealed class Cell : Container, ITableCellContainer
{
    internal uint Span = 1;
}

/// <summary>Cells fill rows left to right; the header repeats on every page; the table splits between rows.</summary>
internal sealed class Table : Element
{
    internal readonly List<float> Columns = [];
    internal readonly List<Cell> Header = [], Cells = [];
    private List<List<(Cell Cell, int Column)>>? headerRows, rows;
    private int first;

    private List<List<(Cell, int)>> Rows(List<Cell> cells)
    {
        var result = new List<List<(Cell, int)>>();
        var row = new List<(Cell, int)>();
        int column = 0;
        foreach (var cell in cells)
        {
            if (column + cell.Span > Columns.Count && row.Count > 0) { result.Add(row); row = []; column = 0; }
            row.Add((cell, column));
            column += (int)cell.Span;
            if (column >= Columns.Count) { result.Add(row); row = []; column = 0; }
        }
        if (row.Count > 0) result.Add(row);
        return result;
    }

    private (float X, float Width) Place(float width, int column, uint span)
    {
        float total = Columns.Sum(), x = Columns.Take(column).Sum() * width / total;
        return (x, Columns.Skip(column).Take((int)span).Sum() * width / total);
    }

    /// <summary>The row's height: its tallest cell; null when a cell does not fit whole.</summary>
    private float? Height(List<(Cell Cell, int Column)> row, float width, float height)
    {
        float tallest = 0;
        foreach (var (cell, column) in row)
        {
            var r = cell.Measure(Place(width, column, cell.Span).Width, height);
            if (r.Fit != Fit.Full) return null;
            tallest = Math.Max(tallest, r.Height);
        }
        return tallest;
    }

    /// <summary>Lays the page's rows out; draws them when asked. Returns the fit and the rows taken.</summary>
    private (Space Space, int Taken) Layout(float x, float y, float width, float height, bool draw)
    {
        headerRows ??= Rows(Header);
        rows ??= Rows(Cells);
        float used = 0;
        int taken = 0;
        foreach (var (row, body) in headerRows.Select(r => (r, false)).Concat(rows.Skip(first).Select(r => (r, true))))
        {
            var h = Height(row, width, height - used);
            if (h is null)
            {
                if (!body) return (Space.Wrap, 0);
                break;
            }
            if (draw)
                foreach (var (cell, column) in row)
                {
                    var (cx, cw) = Place(width, column, cell.Span);
                    cell.Draw(x + cx, y + used, cw, h.Value);
                }
            used += h.Value;
            if (body) taken++;
        }
        if (first + taken == rows.Count) return (new(Fit.Full, width, used), taken);
        return (taken == 0 ? Space.Wrap : new(Fit.Partial, width, used), taken);
    }

    internal override Space Measure(float width, float height) => Layout(0, 0, width, height, false).Space;

    internal override void Draw(float x, float y, float width, float height)
    {
        var (space, taken) = Layout(x, y, width, height, true);
        first = space.Fit == Fit.Full ? 0 : first + taken;
    }
}

/// <summary>An image or SVG scaled into its box keeping its aspect ratio (FitArea), or to the width (FitWidth).</summary>
internal sealed class Picture : Element
{
    internal SKImage? Image;
    internal SKPicture? Vector;
    internal bool FitWidth;
    private SKRect Bounds => Image is { } i ? SKRect.Create(i.Width, i.Height) : Vector?.CullRect ?? SKRect.Empty;

    private SKSize Scaled(float width, float height)
    {
        var b = Bounds;
        if (b.Width <= 0 || b.Height <= 0) return SKSize.Empty;
        float scale = FitWidth ? width / b.Width : Math.Min(width / b.Width, height / b.Height);
        return new(b.Width * scale, b.Height * scale);
    }

    internal override Space Measure(float width, float height)
    {
        var size = Scaled(width, height);
        return size.Height > height + Page.Epsilon ? Space.Wrap : new(Fit.Full, size.Width, size.Height);
    }

    internal override void Draw(float x, float y, float width, float height)
    {
        var size = Scaled(width, height);
        var target = SKRect.Create(x + (width - size.Width) / 2, y + (FitWidth ? 0 : (height - size.Height) / 2), size.Width, size.Height);
        if (Image is { } image)
            Canvas.DrawImage(image, target, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
        else if (Vector is { } vector && size.Width > 0)
        {
            var b = Bounds;
            Canvas.Save();
            Canvas.Translate(target.Left, target.Top);
            Canvas.Scale(size.Width / b.Width, size.Height / b.Height);
            Canvas.Translate(-b.Left, -b.Top);
            Canvas.DrawPicture(vector);
            Canvas.Restore();
        }
    }

    internal static SKPicture? FromSvg(string svg) => new SKSvg().FromSvg(svg);
}

internal sealed class Line : Element
{
    internal float Thickness;
    internal Color Color = Color.FromRGB(0, 0, 0);

    internal override Space Measure(float width, float height) =>
        height < Thickness - Page.Epsilon ? Space.Wrap : new(Fit.Full, width, Thickness);

    internal override void Draw(float x, float y, float width, float height)
    {
        using var paint = new SKPaint { Color = Color.Sk };
        Canvas.DrawRect(x, y, width, Thickness, paint);
    }
}

/// <summary>Ends the page where it stands; what follows starts on the next one.</summary>
internal sealed class PageBreak : Element
{
    private bool broken;
    internal override Space Measure(float width, float height) => new(broken ? Fit.Full : Fit.Partial, 0, 0);
    internal override void Draw(float x, float y, float width, float height) => broken = !broken;
}

/// <summary>Content that would split with less than the given height left starts on the next page.</summary>
internal sealed class EnsureSpace : Container
{
    internal float MinHeight;

    internal override Space Measure(float width, float height)
    {
        var r = Child.Measure(width, height);
        return r.Fit == Fit.Partial && height < MinHeight && !Page.Current!.Forced ? Space.Wrap : r;
    }
}

/// <summary>Content that does not fit here but fits on a fresh page moves there whole.</summary>
internal sealed class PreventPageBreak : Container
{
    internal override Space Measure(float width, float height)
    {
        var r = Child.Measure(width, height);
        float fresh = Page.Current!.FreshHeight;
        if (r.Fit != Fit.Full && !Page.Current.Forced && height < fresh - Page.Epsilon && Child.Measure(width, fresh).Fit == Fit.Full)
            return Space.Wrap;
        return r;
    }
}

/// <summary>Draws the child the first time only (ShowOnce), or every time but the first (SkipOnce).</summary>
internal sealed class Once(bool show) : Container
{
    private bool done;
    private bool Hidden => show == done;

    internal override Space Measure(float width, float height) => Hidden ? new(Fit.Full, 0, 0) : Child.Measure(width, height);

    internal override void Draw(float x, float y, float width, float height)
    {
        if (!show && !done) { done = true; return; }
        if (Hidden) return;
        var r = Child.Measure(width, height);
        Child.Draw(x, y, width, height);
        if (r.Fit == Fit.Full) done = true;
    }
}
