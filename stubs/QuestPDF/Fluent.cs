// Stand-in for the QuestPDF package, which no registry here serves: the fluent descriptors and
// container extensions that ALMERO.Belge calls, each building the layout element it names.
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public interface ITableCellContainer : IContainer { }

public sealed class ColumnDescriptor
{
    internal readonly Column Column = new();

    public IContainer Item()
    {
        var item = new Container();
        Column.Items.Add(item);
        return item;
    }
}

public sealed class RowDescriptor
{
    internal readonly Row Row = new();

    public void Spacing(float value, Unit unit = Unit.Point) => Row.Spacing = value.Pt(unit);
    public IContainer RelativeItem(float size = 1) => Add(false, size);
    public IContainer ConstantItem(float size, Unit unit = Unit.Point) => Add(true, size.Pt(unit));

    private Container Add(bool constant, float size)
    {
        var item = new Container();
        Row.Items.Add((constant, size, item));
        return item;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    internal readonly List<float> Columns = [];

    public void RelativeColumn(float size = 1) => Columns.Add(size);
}

public class TableCellDescriptor
{
    internal readonly List<Cell> Cells = [];

    public ITableCellContainer Cell()
    {
        var cell = new Cell();
        Cells.Add(cell);
        return cell;
    }
}

public sealed class TableDescriptor : TableCellDescriptor
{
    internal readonly Table Table = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler)
    {
        var columns = new TableColumnsDefinitionDescriptor();
        handler(columns);
        Table.Columns.AddRange(columns.Columns);
    }

    public void Header(Action<TableCellDescriptor> handler)
    {
        var header = new TableCellDescriptor();
        handler(header);
        Table.Header.AddRange(header.Cells);
    }
}

public sealed class ImageDescriptor
{
    internal readonly Picture Picture;
    internal ImageDescriptor(Picture picture) => Picture = picture;

    /// <summary>Fits into the box keeping the aspect ratio.</summary>
    public void FitArea() => Picture.FitWidth = false;

    /// <summary>Takes the full width; the height follows the aspect ratio.</summary>
    public void FitWidth() => Picture.FitWidth = true;
}

public sealed class LineDescriptor
{
    internal readonly Line Line;
    internal LineDescriptor(Line line) => Line = line;

    public LineDescriptor LineColor(Color color)
    {
        Line.Color = color;
        return this;
    }
}

public static class ContainerExtensions
{
    /// <summary>
    /// Replaces any child the container already has, while QuestPDF throws when a second child is
    /// assigned to a single-child container.
    /// </summary>
    private static T Set<T>(this IContainer container, T element) where T : Element
    {
        ((Container)container).Child = element;
        return element;
    }

    /// <summary>Background, borders and radius chained one after the other share one box.</summary>
    private static Box Box(IContainer container) =>
        container is Box box && box.Child == Empty.Instance ? box : container.Set(new Box());

    private static IContainer Pad(IContainer container, float left, float top, float right, float bottom) =>
        container.Set(new Inset { Left = left, Top = top, Right = right, Bottom = bottom });

    public static IContainer PaddingTop(this IContainer c, float value, Unit unit = Unit.Point) => Pad(c, 0, value.Pt(unit), 0, 0);
    public static IContainer PaddingBottom(this IContainer c, float value, Unit unit = Unit.Point) => Pad(c, 0, 0, 0, value.Pt(unit));
    public static IContainer PaddingLeft(this IContainer c, float value, Unit unit = Unit.Point) => Pad(c, value.Pt(unit), 0, 0, 0);
    public static IContainer PaddingRight(this IContainer c, float value, Unit unit = Unit.Point) => Pad(c, 0, 0, value.Pt(unit), 0);
    public static IContainer PaddingVertical(this IContainer c, float value, Unit unit = Unit.Point) => Pad(c, 0, value.Pt(unit), 0, value.Pt(unit));
    public static IContainer PaddingHorizontal(this IContainer c, float value, Unit unit = Unit.Point) => Pad(c, value.Pt(unit), 0, value.Pt(unit), 0);

    private static IContainer Style(IContainer c, Action<Box> set)
    {
        var box = Box(c);
        set(box);
        return box;
    }

    public static IContainer Border(this IContainer c, float width, Color color) =>
        Style(c, b => (b.Left, b.Top, b.Right, b.Bottom, b.Stroke) = (width, width, width, width, color));
    public static IContainer BorderTop(this IContainer c, float width, Unit unit = Unit.Point) => Style(c, b => b.Top = width.Pt(unit));
    public static IContainer BorderBottom(this IContainer c, float width, Unit unit = Unit.Point) => Style(c, b => b.Bottom = width.Pt(unit));
    public static IContainer BorderColor(this IContainer c, Color color) => Style(c, b => b.Stroke = color);
    public static IContainer Background(this IContainer c, Color color) => Style(c, b => b.Fill = color);
    public static IContainer CornerRadius(this IContainer c, float radius, Unit unit = Unit.Point) => Style(c, b => b.Radius = radius.Pt(unit));

    public static IContainer AlignLeft(this IContainer c) => c.Set(new Alignment { Horizontal = 0 });
    public static IContainer AlignCenter(this IContainer c) => c.Set(new Alignment { Horizontal = 0.5f });
    public static IContainer AlignRight(this IContainer c) => c.Set(new Alignment { Horizontal = 1 });
    public static IContainer AlignMiddle(this IContainer c) => c.Set(new Alignment { Vertical = 0.5f });

    public static IContainer Width(this IContainer c, float value, Unit unit = Unit.Point) =>
        c.Set(new Constraint { MinWidth = value.Pt(unit), MaxWidth = value.Pt(unit) });
    public static IContainer Height(this IContainer c, float value, Unit unit = Unit.Point) =>
        c.Set(new Constraint { MinHeight = value.Pt(unit), MaxHeight = value.Pt(unit) });
    public static IContainer MinHeight(this IContainer c, float value, Unit unit = Unit.Point) =>
        c.Set(new Constraint { MinHeight = value.Pt(unit) });
    public static IContainer MaxWidth(this IContainer c, float value, Unit unit = Unit.Point) =>
        c.Set(new Constraint { MaxWidth = value.Pt(unit) });

    public static IContainer EnsureSpace(this IContainer c, float minHeight) => c.Set(new EnsureSpace { MinHeight = minHeight });
    public static IContainer PreventPageBreak(this IContainer c) => c.Set(new PreventPageBreak());
    public static void PageBreak(this IContainer c) => c.Set(new PageBreak());
    public static IContainer ShowOnce(this IContainer c) => c.Set(new Once(true));
    public static IContainer SkipOnce(this IContainer c) => c.Set(new Once(false));

    public static ITableCellContainer ColumnSpan(this ITableCellContainer c, uint columns)
    {
        ((Cell)c).Span = Math.Max(1, columns);
        return c;
    }

    public static void Element(this IContainer c, Action<IContainer> handler) => handler(c);

    public static void Column(this IContainer c, Action<ColumnDescriptor> handler)
    {
        var column = new ColumnDescriptor();
        handler(column);
        c.Set(column.Column);
    }

    public static void Row(this IContainer c, Action<RowDescriptor> handler)
    {
        var row = new RowDescriptor();
        handler(row);
        c.Set(row.Row);
    }

    public static void Table(this IContainer c, Action<TableDescriptor> handler)
    {
        var table = new TableDescriptor();
        handler(table);
        table.Table.Cells.AddRange(table.Cells);
        c.Set(table.Table);
    }

    public static void Text(this IContainer c, Action<TextDescriptor> handler)
    {
        var text = new TextDescriptor();
        handler(text);
        c.Set(text.Block);
    }

    public static TextBlockDescriptor Text(this IContainer c, string? text)
    {
        var block = c.Set(new TextBlock());
        return block.Add(new TextBlockDescriptor { Text = text ?? string.Empty, Block = block });
    }

    public static ImageDescriptor Image(this IContainer c, Image image) => new(c.Set(new Picture { Image = image.Sk }));

    /// <summary>Draws the SVG as vectors.</summary>
    public static ImageDescriptor Svg(this IContainer c, string svg) => new(c.Set(new Picture { Vector = Picture.FromSvg(svg) }));

    public static LineDescriptor LineHorizontal(this IContainer c, float thickness, Unit unit = Unit.Point) =>
        new(c.Set(new Line { Thickness = thickness.Pt(unit) }));
}
