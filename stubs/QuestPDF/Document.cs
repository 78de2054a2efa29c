// Stand-in for the QuestPDF package, which no registry here serves: documents, pages and their
// output. Pages are laid out twice, first to count them for TotalPages, then to draw; SkiaSharp
// writes the PDF and encodes the PNGs.
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

public sealed class PageDescriptor
{
    internal PageSize PageSize = PageSizes.A4;
    internal bool Continuous;
    internal float Left, Top, Right, Bottom;
    internal Color Color = Colors.White;
    internal TextStyle Style = new();
    internal readonly Container Back = new(), Head = new(), Body = new(), Foot = new();

    public void Size(PageSize size) => (PageSize, Continuous) = (size, false);

    /// <summary>One page of this width, as tall as its content.</summary>
    public void ContinuousSize(float width, Unit unit = Unit.Point) => (PageSize, Continuous) = (new(width.Pt(unit), 0), true);

    public void MarginHorizontal(float value, Unit unit = Unit.Point) => Left = Right = value.Pt(unit);
    public void MarginVertical(float value, Unit unit = Unit.Point) => Top = Bottom = value.Pt(unit);
    public void MarginTop(float value, Unit unit = Unit.Point) => Top = value.Pt(unit);
    public void MarginBottom(float value, Unit unit = Unit.Point) => Bottom = value.Pt(unit);
    public void PageColor(Color color) => Color = color;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Style = style(Style);

    public IContainer Background() => Back;
    public IContainer Header() => Head;
    public IContainer Content() => Body;
    public IContainer Footer() => Foot;
}

public sealed class Document : IDocument, IDocumentContainer
{
    private readonly Action<IDocumentContainer> compose;
    private readonly List<PageDescriptor> pages = [];
    internal DocumentMetadata Metadata { get; private set; } = new();

    private Document(Action<IDocumentContainer> compose) => this.compose = compose;

    public static Document Create(Action<IDocumentContainer> handler) => new(handler);

    public Document WithMetadata(DocumentMetadata metadata)
    {
        Metadata = metadata;
        return this;
    }

    void IDocumentContainer.Page(Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        pages.Add(page);
    }

    /// <summary>Lays out and draws every page on the canvas <paramref name="begin"/> gives for its size; returns the page count.</summary>
    internal int Render(int total, Func<float, float, SKCanvas> begin, Action end)
    {
        if (Settings.License is null)
            throw new InvalidOperationException("Settings.License must be set before a document is generated.");
        // The tree is built anew for each pass, so no element carries state from the counting pass.
        pages.Clear();
        compose(this);
        int number = 0;
        foreach (var p in pages)
        {
            float width = p.PageSize.Width, inner = width - p.Left - p.Right;
            Fit fit;
            do
            {
                var page = Page.Current = new Page { Number = ++number, Total = total, Style = p.Style };
                float height = p.Continuous ? 1_000_000f : p.PageSize.Height;
                float room = height - p.Top - p.Bottom;
                var head = p.Head.Measure(inner, room);
                var foot = p.Foot.Measure(inner, room - head.Height);
                page.FreshHeight = room - head.Height - foot.Height;
                var body = p.Body.Measure(inner, page.FreshHeight);
                // Content that moves on whole would move forever: on an empty page it splits instead.
                if (body.Fit == Fit.Wrap)
                {
                    page.Forced = true;
                    body = p.Body.Measure(inner, page.FreshHeight);
                }
                if (head.Fit != Fit.Full || foot.Fit != Fit.Full || body.Fit == Fit.Wrap)
                    throw new InvalidOperationException($"The content of page {number} does not fit on an empty page.");
                if (p.Continuous)
                {
                    height = p.Top + head.Height + body.Height + foot.Height + p.Bottom;
                    page.FreshHeight = body.Height;
                }
                page.Canvas = begin(width, height);
                page.Canvas.Clear(p.Color.Sk);
                p.Back.Draw(0, 0, width, height);
                p.Head.Draw(p.Left, p.Top, inner, head.Height);
                p.Body.Draw(p.Left, p.Top + head.Height, inner, page.FreshHeight);
                p.Foot.Draw(p.Left, height - p.Bottom - foot.Height, inner, foot.Height);
                end();
                fit = body.Fit;
            }
            while (fit == Fit.Partial);
        }
        Page.Current = null;
        return number;
    }

    /// <summary>The counting pass: lays every page out on a canvas that draws nothing.</summary>
    internal int Count()
    {
        SKCanvas? canvas = null;
        return Render(0, (w, h) => canvas = new SKNoDrawCanvas((int)w + 1, (int)h + 1), () => canvas?.Dispose());
    }
}

public static class GenerateExtensions
{
    public static byte[] GeneratePdf(this IDocument document)
    {
        var d = (Document)document;
        int total = d.Count();
        var m = d.Metadata;
        using var stream = new MemoryStream();
        using (var pdf = SKDocument.CreatePdf(stream, new SKDocumentPdfMetadata
        {
            Title = m.Title, Author = m.Author, Subject = m.Subject, Creator = m.Creator, Producer = m.Producer,
            Creation = m.CreationDate.DateTime, Modified = m.ModifiedDate.DateTime,
        }))
        {
            d.Render(total, (w, h) => pdf.BeginPage(w, h), pdf.EndPage);
            pdf.Close();
        }
        return stream.ToArray();
    }

    /// <summary>One PNG a page at <see cref="ImageGenerationSettings.RasterDpi"/>.</summary>
    public static IEnumerable<byte[]> GenerateImages(this IDocument document, ImageGenerationSettings settings)
    {
        var d = (Document)document;
        int total = d.Count();
        float scale = settings.RasterDpi / 72f;
        var images = new List<byte[]>();
        SKSurface? surface = null;
        d.Render(total, (w, h) =>
        {
            surface = SKSurface.Create(new SKImageInfo((int)Math.Round(w * scale), (int)Math.Round(h * scale)));
            surface.Canvas.Scale(scale);
            return surface.Canvas;
        }, () =>
        {
            using var image = surface!.Snapshot();
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            images.Add(data.ToArray());
            surface.Dispose();
        });
        return images;
    }

    /// <summary>Writes each page's PNG to the path the function gives for its zero-based index.</summary>
    public static void GenerateImages(this IDocument document, Func<int, string> path, ImageGenerationSettings settings)
    {
        int index = 0;
        foreach (var image in document.GenerateImages(settings))
            File.WriteAllBytes(path(index++), image);
    }
}
