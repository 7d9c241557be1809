using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DalleTra
{
    internal partial class CreateDrawing
    {
        /// <summary>
        /// Sets the current sheet to the paper named by SheetSize, the DrawingScale (as in 1:5) and
        /// the sheet format SheetSize + " - landscape.slddrt", or DrawingTemplateFilename where the
        /// file gives one. Returns false, after logging the reason, where a value can't be read or
        /// the sheet can't be set up.
        /// </summary>
        private static bool ChangeDrawingSheetAndScale(SldWorks swApp, ModelDoc2 drawing, dynamic tubeData)
        {
            try
            {
                Log.Logger.Information("Setting up drawing sheet and scale...");

                string sheetSize = tubeData.SheetSize;
                string drawingScale = tubeData.DrawingScale;
                if (string.IsNullOrEmpty(sheetSize) || string.IsNullOrEmpty(drawingScale))
                {
                    Log.Logger.Warning("ERROR: Sheet size or drawing scale not specified.");
                    return false;
                }

                string[] scaleParts = drawingScale.Split(Constants.ScaleSeparator);
                if (scaleParts.Length != 2 ||
                    !double.TryParse(scaleParts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double scaleNumerator) ||
                    !double.TryParse(scaleParts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double scaleDenominator) ||
                    scaleNumerator <= 0 || scaleDenominator <= 0)
                {
                    Log.Logger.Warning("ERROR: Failed to read drawing scale '" + drawingScale + "'.");
                    return false;
                }

                // The paper is found by its name in the paper size enum, e.g. A3 as swDwgPaperA3size.
                if (!Enum.TryParse("swDwgPaper" + sheetSize + "size", true, out swDwgPaperSizes_e paperSize))
                {
                    Log.Logger.Warning("ERROR: Unknown sheet size '" + sheetSize + "'.");
                    return false;
                }

                string templateFileName = tubeData.DrawingTemplateFilename;
                if (string.IsNullOrEmpty(templateFileName))
                {
                    templateFileName = sheetSize + Constants.SheetSizeExtension;
                }

                DrawingDoc swDraw = (DrawingDoc)drawing;
                Sheet currSheet = (Sheet)swDraw.GetCurrentSheet();
                if (!swDraw.SetupSheet5(currSheet.GetName(), (int)paperSize, (int)swDwgTemplates_e.swDwgTemplateCustom,
                        scaleNumerator, scaleDenominator, false, templateFileName, 0, 0, Constants.PropertyViewName, true))
                {
                    Log.Logger.Warning("ERROR: Failed to set up sheet '" + sheetSize + "' at scale " + drawingScale + ".");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Creates the model's view in the given orientation, above the front view for Top and to
        /// its right for Side. CreateDrawingViews names and repositions it afterwards. Returns null
        /// where the view can't be made.
        /// </summary>
        private static View CreateProjectedView(SldWorks swApp, ModelDoc2 model, ModelDoc2 drawing, View frontView,
            string orientation, ViewType_e viewType, double sheetWidth, double sheetHeight)
        {
            try
            {
                double[] frontPosition = (double[])frontView.Position;
                double[] frontOutline = frontView.GetOutline();
                double x = frontPosition[0];
                double y = frontPosition[1];

                if (viewType == ViewType_e.Top)
                {
                    y = frontOutline[3] + Constants.DefaultViewGap;
                }
                else if (viewType == ViewType_e.Side)
                {
                    x = frontOutline[2] + Constants.DefaultViewGap;
                }

                View view = ((DrawingDoc)drawing).CreateDrawViewFromModelView3(model.GetPathName(), orientation, x, y, 0);
                if (view == null)
                {
                    Log.Logger.Warning("ERROR: Failed to create view '" + orientation + "'.");
                    return null;
                }
                return view;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Places a table at (x, y) with a header row of the column names and one row per entity;
        /// a column named after a value of the entity (X, Y, Z, BendRadius, BalloonLabel) shows it.
        /// </summary>
        private static bool CreateCoordinateTable(SldWorks swApp, ModelDoc2 drawing, TubeEntity[] entities, string tubeName,
            List<string> columns, double y, double x, int linearDecimals, string linearFormat)
        {
            try
            {
                var rows = new List<string[]>();
                foreach (TubeEntity entity in entities)
                {
                    rows.Add(columns.ConvertAll(column => GetCoordinateTableValue(entity, column, linearFormat)).ToArray());
                }

                return InsertTable(drawing, Constants.CoordinateTableName + tubeName, columns, rows, y, x);
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return false;
            }
        }

        private static string GetCoordinateTableValue(TubeEntity entity, string column, string linearFormat)
        {
            switch (column)
            {
                case "X":
                    return string.Format(linearFormat, entity.Position.X);
                case "Y":
                    return string.Format(linearFormat, entity.Position.Y);
                case "Z":
                    return string.Format(linearFormat, entity.Position.Z);
                case Constants.BendRadius:
                    return string.Format(linearFormat, entity.BendRadius);
                case "BalloonLabel":
                    return entity.BalloonLabel;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Places the bender data table at (x, y): a header row of the column names, one row per
        /// LRARad (L and BendRadius in the linear format, R and A in the angular one), and a last
        /// row for the final straight with LL in the L column.
        /// </summary>
        private static bool CreateLRATable(SldWorks swApp, ModelDoc2 drawing, BenderData benderData, string tubeName,
            List<string> columns, double y, double x, int angularDecimals, string angularFormat, string linearFormat)
        {
            try
            {
                if (benderData?.LRARad == null)
                {
                    Log.Logger.Warning("ERROR: No bender data for tube '" + tubeName + "'.");
                    return false;
                }

                var rows = new List<string[]>();
                foreach (LRARad lra in benderData.LRARad)
                {
                    rows.Add(columns.ConvertAll(column => GetLRATableValue(lra, column, angularFormat, linearFormat)).ToArray());
                }

                // The final straight after the last bend has only its length.
                rows.Add(columns.ConvertAll(column => column == Constants.L
                    ? (double.TryParse(benderData.LL, NumberStyles.Float, CultureInfo.InvariantCulture, out double ll) ? string.Format(linearFormat, ll) : benderData.LL)
                    : string.Empty).ToArray());

                return InsertTable(drawing, Constants.LRATableName + tubeName, columns, rows, y, x);
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Unhandled exception. " + ex.Message);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                return false;
            }
        }

        private static string GetLRATableValue(LRARad lra, string column, string angularFormat, string linearFormat)
        {
            switch (column)
            {
                case Constants.L:
                    return string.Format(linearFormat, lra.L);
                case "R":
                    return string.Format(angularFormat, lra.R);
                case "A":
                    return string.Format(angularFormat, lra.A);
                case Constants.BendRadius:
                    return string.Format(linearFormat, lra.BendRadius);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Inserts a titled table with a header row and the given rows, columns ColumnWidth wide
        /// and rows RowHeight high.
        /// </summary>
        private static bool InsertTable(ModelDoc2 drawing, string title, List<string> columns, List<string[]> rows, double y, double x)
        {
            TableAnnotation table = ((DrawingDoc)drawing).InsertTableAnnotation2(false, x, y,
                (int)swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_TopLeft, string.Empty, rows.Count + 1, columns.Count);
            if (table == null)
            {
                Log.Logger.Warning("ERROR: Failed to create table '" + title + "'.");
                return false;
            }

            table.Title = title;
            for (int column = 0; column < columns.Count; column++)
            {
                table.SetColumnWidth(column, Constants.ColumnWidth, 0);
                table.set_Text(0, column, columns[column]);
                for (int row = 0; row < rows.Count; row++)
                {
                    table.set_Text(row + 1, column, rows[row][column]);
                }
            }
            for (int row = 0; row <= rows.Count; row++)
            {
                table.SetRowHeight(row, Constants.RowHeight, 0);
            }
            return true;
        }
    }
}
