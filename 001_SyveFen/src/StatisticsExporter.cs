/*
 * Builds an Excel XML workbook in memory and returns it as a string. The workbook has three
 * worksheets: summary statistics, the closed-trade journal, and individual executions. Styles are
 * registered on the workbook first, and each sheet-building method then receives the header and
 * data styles and refers to them by ID. Every sheet writes a header row of resource strings at row
 * 0, then one row per record from the statistics manager.
 */
using OBVENO.DataFeedsCore.Statistics;
using SyveFen.Properties;
using Calabonga.Xml.Exports;
using System;

internal static class StatisticsExporter
{
    public static string ExportToXml(DbStatisticsManager db)
    {
        // These are document properties written into the XML; they do not change how cells are
        // laid out.
        var workbook = new Workbook();
        workbook.Properties.Author = "OBVENO";
        workbook.Properties.Created = DateTime.Today;
        workbook.Properties.LastAutor = "OBVENO";
        workbook.Properties.Version = "Microsoft Excel 11.0";


        // Thin gray continuous lines on all four sides, used only by the data-cell style below.
        var borders = new System.Collections.Generic.List<Border>
                          {
                              new Border {Color = "#808080", LineStyle = LineStyle.Continuous, Position = Position.Bottom, Weight = Weight.Thin},
                              new Border {Color = "#808080", LineStyle = LineStyle.Continuous, Position = Position.Left, Weight = Weight.Thin},
                              new Border {Color = "#808080", LineStyle = LineStyle.Continuous, Position = Position.Right, Weight = Weight.Thin},
                              new Border {Color = "#808080", LineStyle = LineStyle.Continuous, Position = Position.Top, Weight = Weight.Thin},
                          };

        var header = new Style("Header")
        {
            Font = new Font { Bold = true, Size = 14, Color = "#000000" }
        };
        workbook.AddStyle(header);


        // Bold, centered, gray-filled header style passed to every sheet as header2 for its first
        // row.
        var stats = new Style("Header2")
        {
            Font = new Font { Bold = true, Size = 11, Color = "#000000" },
            Alignment = new Alignment { Horizontal = Horizontal.Center },
            Interior = new Interior { Color = "#808080", Pattern = Pattern.Solid },
        };
        workbook.AddStyle(stats);


        // Data-cell style at 10 pt with the four borders above, passed to every sheet as style1.
        var stets = new Style("Style1") { Font = new Font { Size = 10, Color = "#000000" }, Borders = new System.Collections.ObjectModel.Collection<Border>(borders) };
        workbook.AddStyle(stets);

        // Each call adds one worksheet, so this call order is the order in which the sheets are
        // added.
        StatisticsWorkbook(db, workbook, stats, stets);
        JournalWorkbook(db, workbook, stats, stets);
        ExecutionsWorkbook(db, workbook, stats, stets);

        // Returns the XML text only; the caller decides where it is stored.
        return workbook.ExportToXML();
    }

    /// <summary>
    /// Row 0 holds the four column titles and each statistic follows on its own row. An empty
    /// Statistics collection leaves a sheet with only the header. The fourth AddCell argument is 0
    /// in every call in this class.
    /// </summary>
    private static void StatisticsWorkbook(DbStatisticsManager db, Workbook workbook, Style header2, Style style1)
    {
        var statsheets = new Worksheet(Resources.Statistics);
        var index = 0;
        statsheets.AddCell(index, 0, Resources.StatisticsParameter, 0, header2.ID);
        statsheets.AddCell(index, 1, Resources.StatisticsTotal, 0, header2.ID);
        statsheets.AddCell(index, 2, Resources.StatisticsLong, 0, header2.ID);
        statsheets.AddCell(index, 3, Resources.StatisticsShort, 0, header2.ID);
        index++;

        foreach (var statistic in db.Statistics)
        {
            statsheets.AddCell(index, 0, statistic.Name, 0, style1.ID);
            statsheets.AddCell(index, 1, statistic.Total, 0, style1.ID);
            statsheets.AddCell(index, 2, statistic.Long, 0, style1.ID);
            statsheets.AddCell(index, 3, statistic.Short, 0, style1.ID);
            index++;
        }

        workbook.AddWorksheet(statsheets);
    }

    /// <summary>
    /// Writes one row per closed trade from HistoryMyTrades across 12 columns, with the same header
    /// and row layout as the statistics sheet.
    /// </summary>
    private static void JournalWorkbook(DbStatisticsManager db, Workbook workbook, Style header2, Style style1)
    {
        var statsheets = new Worksheet(Resources.Journal);
        var index = 0;
        statsheets.AddCell(index, 0, Resources.Account, 0, header2.ID);
        statsheets.AddCell(index, 1, Resources.Instrument, 0, header2.ID);
        statsheets.AddCell(index, 2, Resources.OpenTime, 0, header2.ID);
        statsheets.AddCell(index, 3, Resources.OpenPrice, 0, header2.ID);
        statsheets.AddCell(index, 4, Resources.OpenVolume, 0, header2.ID);
        statsheets.AddCell(index, 5, Resources.CloseTime, 0, header2.ID);
        statsheets.AddCell(index, 6, Resources.ClosePrice, 0, header2.ID);
        statsheets.AddCell(index, 7, Resources.CloseVolume, 0, header2.ID);
        statsheets.AddCell(index, 8, Resources.PricePnL, 0, header2.ID);
        statsheets.AddCell(index, 9, Resources.TicksPnL, 0, header2.ID);
        statsheets.AddCell(index, 10, Resources.PnL, 0, header2.ID);
        statsheets.AddCell(index, 11, Resources.Comment, 0, header2.ID);
        index++;

        foreach (var trade in db.HistoryMyTrades)
        {
            statsheets.AddCell(index, 0, trade.AccountID, 0, style1.ID);
            statsheets.AddCell(index, 1, trade.SecurityId, 0, style1.ID);
            // Times are written as formatted text such as 05.03.2021 14:07:09, so the cell holds a
            // string, not a date value.
            statsheets.AddCell(index, 2, trade.OpenTime.ToString("dd.MM.yyyy HH:mm:ss"), 0, style1.ID);
            statsheets.AddCell(index, 3, trade.OpenPrice, 0, style1.ID);
            statsheets.AddCell(index, 4, trade.OpenVolume, 0, style1.ID);
            statsheets.AddCell(index, 5, trade.CloseTime.ToString("dd.MM.yyyy HH:mm:ss"), 0, style1.ID);
            statsheets.AddCell(index, 6, trade.ClosePrice, 0, style1.ID);
            statsheets.AddCell(index, 7, trade.CloseVolume, 0, style1.ID);
            statsheets.AddCell(index, 8, trade.PricePnL, 0, style1.ID);
            statsheets.AddCell(index, 9, trade.TicksPnL, 0, style1.ID);
            statsheets.AddCell(index, 10, trade.PnL, 0, style1.ID);
            // A null comment becomes an empty string so every row fills all 12 columns.
            statsheets.AddCell(index, 11, trade.Comment ?? string.Empty, 0, style1.ID);
            index++;
        }

        workbook.AddWorksheet(statsheets);
    }

    /// <summary>
    /// Writes one row per execution from MyTrades across 9 columns, with the time formatted as text
    /// as in the journal.
    /// </summary>
    private static void ExecutionsWorkbook(DbStatisticsManager db, Workbook workbook, Style header2, Style style1)
    {
        var statsheets = new Worksheet(Resources.Executions);
        var index = 0;
        statsheets.AddCell(index, 0, Resources.Account, 0, header2.ID);
        statsheets.AddCell(index, 1, Resources.Instrument, 0, header2.ID);
        statsheets.AddCell(index, 2, Resources.Time, 0, header2.ID);
        statsheets.AddCell(index, 3, Resources.ExchangeID, 0, header2.ID);
        statsheets.AddCell(index, 4, Resources.Direction, 0, header2.ID);
        statsheets.AddCell(index, 5, Resources.Price, 0, header2.ID);
        statsheets.AddCell(index, 6, Resources.Volume, 0, header2.ID);
        statsheets.AddCell(index, 7, Resources.Route, 0, header2.ID);
        statsheets.AddCell(index, 8, Resources.Comission, 0, header2.ID);
        index++;

        foreach (var trade in db.MyTrades)
        {
            statsheets.AddCell(index, 0, trade.AccountID, 0, style1.ID);
            statsheets.AddCell(index, 1, trade.SecurityId, 0, style1.ID);
            statsheets.AddCell(index, 2, trade.Time.ToString("dd.MM.yyyy HH:mm:ss"), 0, style1.ID);
            statsheets.AddCell(index, 3, trade.Id, 0, style1.ID);
            statsheets.AddCell(index, 4, trade.OrderDirection, 0, style1.ID);
            statsheets.AddCell(index, 5, trade.Price, 0, style1.ID);
            statsheets.AddCell(index, 6, trade.Volume, 0, style1.ID);
            // A null route becomes an empty string, the same as the journal comment.
            statsheets.AddCell(index, 7, trade.Route ?? string.Empty, 0, style1.ID);
            statsheets.AddCell(index, 8, trade.Commission, 0, style1.ID);
            index++;
        }

        workbook.AddWorksheet(statsheets);
    }
}
