/*
 * Reads the table settings from the tube data and then places a coordinate table and an LRA table
 * for each tube on the drawing, logging progress with Serilog. A table is turned on when its
 * TableType_e name appears in the Tables text. Its column names come from splitting the matching
 * content string on Constants.ValueSeparator. The linear and angular decimal counts fall back to
 * defaults when they are missing or invalid. Tables are placed tube by tube: an LRA table starts
 * to the left of a coordinate table that was drawn for the same tube, and each later tube moves
 * 0.150 further along Y. Any exception ends the call with false.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace DalleTra
{
    internal partial class CreateDrawing
    {
        /// <summary>
        /// Creates tables for all tubes in the drawing.
        /// </summary>
        private static bool CreateTables(SldWorks swApp, ModelDoc2 activeModel, ModelDoc2 drawModel, dynamic tubeData)
        {
            int nDecimalPlacesLinear;
            int nDecimalPlacesAngular;

            double startingY = 0;

            bool bCoordinateTable = false;
            bool bLraTable = false;


            try
            {
                // Get the options for the coordinate table
                if (tubeData.Tables.IndexOf(
                        Enum.GetName(typeof(TableType_e), (int)TableType_e.BOTH),
                        StringComparison.OrdinalIgnoreCase) != -1)
                {
                    // The test is a case-insensitive substring search on the Tables text, so a
                    // value such as "both;lra" turns on both flags.
                    bCoordinateTable = true;
                }

                string sCoordinateTableContent =
                        tubeData.CoordinateTableContent;

                // A table that is asked for but has no content stops the call before anything is
                // drawn. Empty content for a table that is not asked for is accepted and leaves
                // its column list null through the ?. below.
                if (bCoordinateTable && string.IsNullOrEmpty(sCoordinateTableContent))
                {
                    Log.Logger.Warning("ERROR: Failed to get coordinate table contents.");
                    return false;
                }

                List<string> tableParameterNamesCoordinates =
                        sCoordinateTableContent?.Split(Constants.ValueSeparator).ToList();

                // Get the options for the LRA table
                if (tubeData.Tables.IndexOf(
                        Enum.GetName(typeof(TableType_e), (int)TableType_e.LRA),
                        StringComparison.OrdinalIgnoreCase) != -1)
                {
                    bLraTable = true;
                }

                string sLraTableContent = tubeData.LRATableContent;
                if (bLraTable && string.IsNullOrEmpty(sLraTableContent))
                {
                    Log.Logger.Warning("ERROR: Failed to get LRA table contents.");
                    return false;
                }

                List<string> tableParameterNamesLra =
                        sLraTableContent?.Split(Constants.ValueSeparator).ToList();

                // Get the decimal places for the tables
                if (!int.TryParse(tubeData.TableDecimalPlacesLinear,
                            out nDecimalPlacesLinear) ||
                        nDecimalPlacesLinear < 1)
                {
                    // Text that is not a whole number, and any value below 1, both give the
                    // default. For example "3" keeps 3 places, while "0" or "abc" gives
                    // Constants.DefaultLinearDecimalPlaces.
                    nDecimalPlacesLinear = Constants.DefaultLinearDecimalPlaces;
                }
                string stringFormatLinear =
                        CreateStringFormat(nDecimalPlacesLinear);

                if (!int.TryParse(tubeData.TableDecimalPlacesAngular,
                            out nDecimalPlacesAngular) ||
                        nDecimalPlacesAngular < 1)
                {
                    nDecimalPlacesAngular = Constants.DefaultAngularDecimalPlace;
                }
                string stringFormatAngular =
                    CreateStringFormat(nDecimalPlacesAngular);

                for (int i = 0; i < tubeData.Tubes.Count; i++)
                {
                    // Each tube's tables start from the same X. posX moves only after a coordinate
                    // table succeeds, so without one the LRA table takes its place.
                    double posX = -0.010;

                    if (bCoordinateTable)
                    {
                        Log.Logger.Information(string.Format("Creating coordinate table for tube #{0}...", i + 1));

                        if (CreateCoordinateTable(
                                swApp, drawModel, tubeData.Tubes[i].Entities, tubeData.Tubes[i].TubeName,
                                tableParameterNamesCoordinates, startingY, posX,
                                nDecimalPlacesLinear, stringFormatLinear))
                        {
                            // For a tube with 10 entities, posX moves left by (10 + 5) ×
                            // RowHeight. A coordinate table that returns false leaves posX where
                            // it was.
                            posX -= (tubeData.Tubes[i].Entities.Length + 5) * Constants.RowHeight;
                        }
                    }

                    if (bLraTable)
                    {
                        Log.Logger.Information(string.Format("Creating LRA table for tube #{0}...", i + 1));

                        CreateLRATable(
                                swApp, drawModel,
                                tubeData.Tubes[i].BenderData, tubeData.Tubes[i].TubeName,
                                tableParameterNamesLra, startingY, posX,
                                nDecimalPlacesAngular, stringFormatAngular,
                                stringFormatLinear);
                    }

                    // Tube 1 is placed at Y 0, tube 2 at 0.150 and tube 3 at 0.300.
                    startingY = startingY + 0.150;
                }

                // The results of the table calls do not change this value; they only decide where
                // the next table goes.
                return true;

            }
            catch (Exception ex)
            {
                Log.Logger.Information("Unhandled exception.", ex);
                Log.Logger.Debug(ex.Message + " " + ex.StackTrace);
                // An exception from any tube, including one partway through the loop, ends the
                // call with false.
                return false;
            }
        }
    }
}
