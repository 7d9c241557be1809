/*
 * Builds one SketchData per tube in tubeData.Tubes, in that order, by locating each tube's path
 * sketch with FindTubePathSketchFromPartModel and reading it with GetSketchData. In an assembly
 * each tube is resolved to a component by file name; otherwise the active part is used directly. A
 * failed sketch lookup, failed extraction, exception or empty result makes the whole call return
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace DalleTra {

	partial class CreateDrawing {
		public static List<SketchData> GetSketchDataFromModel(SldWorks swApp, ModelDoc2 activeModel, dynamic tubeData, bool outputAssembly) {
			List<SketchData> sketches = new List<SketchData>();

			try {
				for (int i = 0; i < tubeData.Tubes.Count; i++) {
					Log.Logger.Information($"Getting sketch data from tube #{i + 1}...");

					// We're working in an assembly, loop through the components and set it to the tube model
					if (activeModel.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY) {
						AssemblyDoc assembly = (AssemblyDoc)activeModel;

						foreach (Component2 component in (object[])assembly.GetComponents(true)) {
							// Matching ignores case and extension; only the first match is used,
							// and a tube with no matching component is skipped silently.
							if (string.Equals(tubeData.Tubes[i].TubeName, Path.GetFileNameWithoutExtension(component.GetPathName()), StringComparison.OrdinalIgnoreCase)) {
								ModelDoc2 swModelDoc = (ModelDoc2)component.GetModelDoc2();

								// A component whose model document isn't available skips that tube
								// instead of failing the call.
								if (swModelDoc == null)
									break;

								Feature tubePath = FindTubePathSketchFromPartModel(swApp, swModelDoc, tubeData.Tubes[i].TubeName, outputAssembly);

								if (tubePath == null)
									return null;

								SketchData sketch = GetSketchData(swApp, component, swModelDoc, tubePath, tubeData.Tubes[i].Entities, tubeData.Tubes[i].TubeName, tubeData.Tubes[i].UnitSystem, outputAssembly);

								if (sketch == null)
									return null;

								sketches.Add(sketch);

								break;
							}
						}
					}
					else {
						Feature tubePath = FindTubePathSketchFromPartModel(swApp, activeModel, tubeData.Tubes[i].TubeName, outputAssembly);

						if (tubePath == null)
							return null;

						// A null component marks that the sketch belongs to the active part
						// itself.
						SketchData sketch = GetSketchData(swApp, null, activeModel, tubePath, tubeData.Tubes[i].Entities, tubeData.Tubes[i].TubeName, tubeData.Tubes[i].UnitSystem, outputAssembly);

						if (sketch == null)
							return null;

						sketches.Add(sketch);
					}
				}

				// An assembly where no tube name matched also ends here as null.
				if (sketches.Count == 0)
					return null;

				return sketches;
			}
			catch (Exception ex) {
				Log.Logger.Error($"Unhandled exception. {ex.Message}");
				Log.Logger.Debug($"{ex.Message} {ex.StackTrace}");
				return null;
			}
		}

	}
}
