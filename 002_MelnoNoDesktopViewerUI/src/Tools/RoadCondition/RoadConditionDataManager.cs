/*
 * Manages a road-condition survey. It caches the attribute rows of a shapefile and creates one
 * viewer overlay per accepted record. It also keeps a Configuration whose streets, sections and
 * parts are stored as per-section XML files under a Streets folder in the working directory. The
 * usual order is LoadConfiguration, then either InitConfiguration (to read existing XML) or
 * LoadShape with bFillConfig (to build the XML from the shape), because LoadShape and its
 * per-record callback read the configured parts. Two index spaces are kept apart: the shape index
 * is the record number in the shapefile, the data index is the position among created overlays,
 * and two arrays translate between them. Save, AutoSave and SaveConditionShape write the state
 * back, using backup folders that allow a rollback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Utils.Xna;


using log4net;

using static MapTools.ShapeLib;

using Microsoft.Xna.Framework.Graphics;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Shared.Classes;
using Shared.ProxyClient;
using Shared.UI.Forms;

using CityViewer.XML.Types;

using Color = Microsoft.Xna.Framework.Graphics.Color;
using KnownColor = System.Drawing.KnownColor;
using SystemIcons = System.Drawing.SystemIcons;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    /// <summary>
    /// Most instance state is built in LoadShape; ClearAll drops the configuration, the cached
    /// rows, the overlays and the overlay dictionary again.
    /// </summary>
    [ComVisible(false)]
    class RoadConditionDataManager
    {
        private static Dictionary<string, string> _dicIgnoreParts;

        /// <summary>
        /// Null until LoadConfiguration is called; ConfigurationLoaded reports this, and most
        /// members dereference it without checking.
        /// </summary>
        private Configuration _Config;

        /// <summary>
        /// For each created overlay (data index), the shapefile record number it came from.
        /// GetShapeOverlayAttribute fills it as a List, then LoadShape replaces it with an array.
        /// </summary>
        private IList<int> _arrDataIdx2ShapeIdx;
        /// <summary>
        /// One entry per shapefile record: its data index, or -1 when the callback rejected the
        /// record. Example: records 0..4 with records 1 and 3 rejected give [0,-1,1,-1,2], while
        /// the reverse array is [0,2,4].
        /// </summary>
        private IList<int> _arrShapeIdx2DataIdx;
        private bool _bCompareWithConfig;
        private bool _bFillConfig;
        /// <summary>
        /// Written by Save_async on the worker thread; Save reads it after the progress dialog has
        /// closed.
        /// </summary>
        private bool _bSaveResult;
        /// <summary>
        /// Next data index handed out by GetShapeOverlayAttribute; LoadShape resets it to 0 before
        /// the overlays are created.
        /// </summary>
        private int _curShapeDataIdx;
        /// <summary>
        /// Cache of the attribute table, indexed [shape index][column]. LoadShape fills it once, so
        /// later lookups do not reopen the shapefile.
        /// </summary>
        private object[][] _dbfValues;
        /// <summary>
        /// Gives each distinct color-column value its palette color; created together with the
        /// palette in GetColorFromStringValue.
        /// </summary>
        private Dictionary<string, Color> _dicColors;
        /// <summary>
        /// Overlay names already handed out; GetNameFromIndex uses it to make each name unique.
        /// </summary>
        private Dictionary<string, int> _dicNameToShapeIdx;
        /// <summary>
        /// Maps each overlay back to its data index, which is its position in _listShapeOverlays.
        /// </summary>
        private Dictionary<IOverlay, int> _dicOverlays;
        /// <summary>
        /// Overlays in data-index order, as returned by CreateMultipleFromShapeFile.
        /// </summary>
        private IList<IOverlay> _listShapeOverlays;
        private ICityViewer _overlayService;
        private float _streetAlpha;
        private SimpleFeatureStyle _streetStyle;

        public RoadConditionDataManager(ICityViewer overlayService)
        {
            SetRuntimeAndModel(overlayService);
        }

        public bool ConfigurationLoaded
        {
            get
            {
                return _Config != null;
            }
        }

        public Configuration Config
        {
            get {
                return _Config;
            }
        }

        /// <summary>
        /// The setter shifts every overlay by the difference to the currently configured height and
        /// then stores the new value, so the value is absolute: going from 2 to 5 raises each
        /// overlay by 3. Before a configuration is loaded, the getter returns 0.
        /// </summary>
        public float StreetHeight
        {
            get
            {
                if(_Config == null)
                    return 0;
                return _Config.ShapeDefaultHeight;
            }
            set
            {
                SetStreetHeight(value, _Config.ShapeDefaultHeight);
                //absolute
                _Config.ShapeDefaultHeight = value;
            }
        }

        /// <summary>
        /// Number of records in the shapefile; ImportedRecordCount counts only the records that
        /// received an overlay.
        /// </summary>
        private int ShapeRecordCount { get; set; }
        public int ImportedRecordCount { get; private set; }

        public int ColumnCount { get; private set; }
        public Pair<string, DBFFieldType>[] ColumNamesAndTypes { get; private set; }
        public string[] ColumNames { get; private set; }

        public float StreetAlpha
        {
            get
            {
                return _streetAlpha;
            }
            set
            {
                // An unchanged value returns early. Otherwise the alpha is written into material 0
                // of every overlay, which requires the overlays that LoadShape creates.
                if(value == _streetAlpha)
                    return;
                _streetAlpha = value;
                
                foreach (var ov in _listShapeOverlays)
                {
                    var om = ov.GetPartMaterial(0);
                    om.Alpha = _streetAlpha;
                    ov.SetPartMaterial(0, om);
                }
            }
        }

        public SimpleFeatureStyle StreetStyle
        {
            get
            {
                return _streetStyle;
            }
            set
            {
                // Same pattern as StreetAlpha: an unchanged value returns early, otherwise the
                // style is pushed to every overlay.
                if (value == _streetStyle)
                    return;
                _streetStyle = value;
                foreach (var ov in _listShapeOverlays)
                {
                    ov.RenderStyle = _streetStyle;
                }
            }
        }

        /// <summary>
        /// Looks up the row by shapefile record number; the cached array itself is returned, so
        /// edits to it change the cache.
        /// </summary>
        public object[] GetDbfRowShapeIdx(int iShapeDataIdx)
        {
            return _dbfValues[iShapeDataIdx];
        }

        /// <summary>
        /// Translates the data index to a record number first; a data index of ImportedRecordCount
        /// or more is out of range.
        /// </summary>
        public object[] GetDbfRowDataIdx(int iDataIdx)
        {
            return _dbfValues[_arrDataIdx2ShapeIdx[iDataIdx]];
        }

        /// <summary>
        /// An out-of-range row or column throws. With a debugger attached, execution stops first
        /// and then the same exception is rethrown.
        /// </summary>
        public object GetDbfValueShapeIdx(int iShapeDataIdx, int iColumn)
        {
            try
            {
                return _dbfValues[iShapeDataIdx][iColumn];
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                throw;
            }
        }

        /// <summary>
        /// Goes through the record-to-data mapping; a record that got no overlay maps to -1, which
        /// is not a valid list index.
        /// </summary>
        public IOverlay GetOverlayShapeIdx(int iShapeDataIdx)
        {
            return _listShapeOverlays[_arrShapeIdx2DataIdx[iShapeDataIdx]];
        }

        /// <summary>
        /// Despite the parameter name, the argument is a data index and is used directly on the
        /// overlay list.
        /// </summary>
        public IOverlay GetOverlayDataIdx(int iShapeDataIdx)
        {
            return _listShapeOverlays[iShapeDataIdx];
        }

        /// <summary>
        /// Returns -1 for an overlay that is not in the dictionary built by LoadShape.
        /// </summary>
        public int GetDataIndexFromOverlay(IOverlay ov)
        {
            int i;
            if (_dicOverlays.TryGetValue(ov, out i))
            {
                return i;
            }

            return -1;
        }

        /// <summary>
        /// Gets the data index from the dictionary, then converts it through the data-to-shape
        /// array; returns -1 if the overlay is unknown.
        /// </summary>
        public int GetShapeIndexFromOverlay(IOverlay ov)
        {
            int i;
            if (_dicOverlays.TryGetValue(ov, out i))
            {
                i = _arrDataIdx2ShapeIdx[i];
                return i;
            }
            return -1;
        }
        /// <summary>
        /// Resolves overlay to data index, then to record number, then to the configured part.
        /// Returns null for an unknown overlay; the dictionary indexer throws if the record has no
        /// configured part.
        /// </summary>
        public StreetPart GetPartFromOverlay(IOverlay ov)
        {
            StreetPart part = null;
            int i;
            if (_dicOverlays.TryGetValue(ov, out i))
            {
                i = _arrDataIdx2ShapeIdx[i];
                part = Config._dicStreetParts[i];
            }
            return part;
        }

        /// <summary>
        /// Only replaces the service reference; later bulk updates and ClearAll call the new
        /// service.
        /// </summary>
        public void SetRuntimeAndModel(ICityViewer overlayService)
        {
            _overlayService = overlayService;
            
        }
        public void ClearAll()
        {
            ClearAll(true);
        }
        /// <summary>
        /// Passing false drops the references without disposing the overlays. Disposal is wrapped
        /// in BeginBulkPositionUpdate/EndBulkPositionUpdate, like the other mass changes in this
        /// class.
        /// </summary>
        public void ClearAll(bool bDisposeOverlays)
        {
            _Config = null;
            _dbfValues = null;
            _dicNameToShapeIdx = null;

            if (_listShapeOverlays != null)
            {
                if (bDisposeOverlays == true)
                {
                    _overlayService.BeginBulkPositionUpdate();

                    foreach (var ov in _listShapeOverlays)
                        ov.Dispose();

                    _overlayService.EndBulkPositionUpdate();
                }
                _listShapeOverlays = null;
            }
            
            _dicOverlays = null;
        }

        /// <summary>
        /// Loading only stores the configuration; the street lists are built by InitConfiguration
        /// or by LoadShape with bFillConfig.
        /// </summary>
        public void LoadConfiguration(string configPath)
        {
            var config = Configuration.Load(configPath);
            //init streetsection lists
            LoadConfiguration(config);
        }
        public void LoadConfiguration(Configuration config)
        {
            _Config = config;
        }

        /// <summary>
        /// Builds the street, section and part collections from the XML files under Streets,
        /// registering each part by its ShapeIndex.
        /// </summary>
        public void InitConfiguration()
        {
            //init configuration in case no config file was found
            var streetsFolder = Path.Combine(_Config.WorkingDirectory, "Streets");
            // When the Streets folder is missing, the user is offered the autosave copy first,
            // then the interrupted-save backup left by Save_async. If neither folder exists or
            // neither prompt is accepted, an exception is thrown.
            if (!Directory.Exists(streetsFolder))
            {
                bool bRestored = false;
                //search for backup folders
                var folderAutosave = Path.Combine(_Config.WorkingDirectory, "Streets_autosave");

                var folderStreets_saving = Path.Combine(_Config.WorkingDirectory, "Streets_saving");
                if (Directory.Exists(folderAutosave))
                {
                    var dlgRes =
                        Shared.UI.Forms.TemplateMessageBox.ShowDialog(null, "Autosave wiederherstellen?", folderAutosave,
                                                                      SystemIcons.Question, MessageBoxButtons.YesNo,
                                                                      null, (string[]) null, true);
                    if (dlgRes == DialogResult.Yes)
                    {
                        Shared.Classes.Tools.MoveDirectory(folderAutosave, streetsFolder, false);
                        bRestored = true;
                    }
                }
                // Asked only when the autosave was not restored, so at most one folder is moved
                // into place.
                if (!bRestored && Directory.Exists(folderStreets_saving))
                {
                    var dlgRes =
                        Shared.UI.Forms.TemplateMessageBox.ShowDialog(null, "Save wiederherstellen?",
                                                                      folderStreets_saving, SystemIcons.Question,
                                                                      MessageBoxButtons.YesNo, null,
                                                                      (string[]) null, true);
                    if (dlgRes == DialogResult.Yes)
                    {
                        Shared.Classes.Tools.MoveDirectory(folderStreets_saving, streetsFolder, false);
                        bRestored = true;
                    }
                }

                if (!bRestored)
                    throw new Exception("Failed to init Configuration");
            }

            // Each subfolder is one street, and each file inside it is one section XML.
            var streets = Directory.GetDirectories(streetsFolder);

            // The initial capacities assume two sections and four parts per street; they are only
            // sizing hints and the collections grow past them.
            _Config._dicStreetSections = new Dictionary<string, Street>(streets.Length);
            _Config._listStreetSections = new List<StreetSection>(streets.Length*2);
            _Config._dicStreetParts = new Dictionary<int, StreetPart>(streets.Length*4);
            foreach (var street in streets)
            {
                // Dots become underscores before the name is taken, so GetFileNameWithoutExtension
                // strips nothing: folder "A.B" yields key "A_B". As a result, folders "A.B" and
                // "A_B" would collide on the Add below.
                var strStreetKey = Path.GetFileNameWithoutExtension(street.Replace('.', '_'));
                var sections = Directory.GetFiles(street);
                var streetobj = new Street(strStreetKey, sections.Length);
                foreach (var strSectionPath in sections)
                {
                    var aSection = StreetSection.Load(strSectionPath);
                    aSection.Parent = streetobj;
                    foreach (var part in aSection.StreetParts)
                    {
                        //fix unmarked+done 
                        if (part.Status == StreetPartWorkingStatus.DONE && part.Condition.ConditionValue == -1.0)
                        {
                            part.Status = StreetPartWorkingStatus.TODO;
                        }
                        // ShapeIndex must be unique across all sections. Add throws
                        // ArgumentException on a duplicate, after a debugger break when a debugger
                        // is attached.
                        if (Debugger.IsAttached && _Config._dicStreetParts.TryGetValue(part.ShapeIndex, out var existingPart))
                            Debugger.Break();
                        _Config._dicStreetParts.Add(part.ShapeIndex, part);
                    }
                    _Config._listStreetSections.Add(aSection);
                    streetobj.Add(aSection);
                }
                if (_Config._dicStreetSections.ContainsKey(strStreetKey))
                    Debugger.Break();
                _Config._dicStreetSections.Add(strStreetKey, streetobj);
            }
        }

        /// <summary>
        /// bCompareWithConfig is only stored. With bFillConfig false, only records already present
        /// in _dicStreetParts get overlays, so that dictionary must be initialized first.
        /// </summary>
        public void LoadShape(bool bCompareWithConfig, bool bFillConfig)
        {
            _bCompareWithConfig = bCompareWithConfig;
            _bFillConfig = bFillConfig;
            try
            {
                // The shapefile is opened here only to cache the full attribute table; the overlay
                // service creates the overlays later from the same path.
                using (var ctx = new ShapeFile(_Config.GetShapePath()))
                {
                    ShapeRecordCount = ctx.RecordCount;
                    ColumnCount = ctx.FieldCount;

                    ColumNamesAndTypes = ctx.GetAllColumns().ToArray();
                    ColumNames = new string[ColumNamesAndTypes.Length];
                    for (int i = 0; i < ColumNames.Length; ++i)
                    {
                        ColumNames[i] = ColumNamesAndTypes[i].value1;
                    }
                    _dbfValues = new object[ShapeRecordCount][];
                    for (int i = 0; i < ShapeRecordCount; ++i)
                    {
                        _dbfValues[i] = new object[ColumnCount];
                    }

                    //cache column
                    for (int x = 0; x < ShapeRecordCount; ++x)
                    {
                        var arrRow = _dbfValues[x];
                        for (int i = 0; i < ColumnCount; ++i)
                        {
                            arrRow[i] = ctx.GetValue(x, i);
                        }
                    }
                }

                var listColumnNames = new List<string>(ColumNames);

                // IndexOf returns -1 for names not found. Only the color, name, street-key and
                // street-name columns are required; several of the others are tested for -1 where
                // this class reads them.
                _Config.ShapeColorColumnIndex = listColumnNames.IndexOf(_Config.ShapeColorColumnName);
                _Config.ShapeNameColumnIndex = listColumnNames.IndexOf(_Config.ShapeNameColumnName);
                _Config.ShapeSectionColumnIndex = listColumnNames.IndexOf(_Config.ShapeSectionColumnName);
                _Config.ShapeConditionIndex = listColumnNames.IndexOf(_Config.ShapeConditionName);
                _Config.ShapeStreetKeyColumnIndex = listColumnNames.IndexOf(_Config.ShapeStreetKeyColumnName);
                _Config.ShapeStreetNameColumnIndex = listColumnNames.IndexOf(_Config.ShapeStreetNameColumnName);
                _Config.ShapeOldConditionColumnIndex = listColumnNames.IndexOf(_Config.ShapeOldConditionColumnName);
                _Config.ShapeRenovatedColumnIndex = listColumnNames.IndexOf(_Config.ShapeRenovatedColumnName);
                _Config.ShapeIgnoreColumnIndex = listColumnNames.IndexOf(_Config.ShapeIgnoreColumnName);
                _Config.ShapeStreetSurfaceTypeIndex = listColumnNames.IndexOf(_Config.ShapeStreetSurfaceTypeName);

                if (_Config.ShapeColorColumnIndex < 0 || _Config.ShapeNameColumnIndex < 0 ||
                    _Config.ShapeStreetKeyColumnIndex < 0 || _Config.ShapeStreetNameColumnIndex < 0)
                {
                    throw new Exception("Column does not exist in shapefile. Please check config.xml and shape column names");
                }

                // These must be fresh before CreateMultipleFromShapeFile runs, because
                // GetShapeOverlayAttribute appends to them for every record.
                _dicNameToShapeIdx = new Dictionary<string, int>(ShapeRecordCount);
                _arrShapeIdx2DataIdx = new List<int>(ShapeRecordCount);
                _arrDataIdx2ShapeIdx = new List<int>(ShapeRecordCount);
                _curShapeDataIdx = 0;

                // GetShapeOverlayAttribute is the per-record callback. The two index lists line up
                // with record numbers only if it is called once per record, in record order.
                _listShapeOverlays = _overlayService.CreateMultipleFromShapeFile(_Config.GetShapePath(),GetShapeOverlayAttribute);

                // Converted to arrays after the callback phase; from here on the IList fields are
                // fixed-size.
                _arrShapeIdx2DataIdx = ((List<int>)_arrShapeIdx2DataIdx).ToArray();
                _arrDataIdx2ShapeIdx = ((List<int>)_arrDataIdx2ShapeIdx).ToArray();
                ImportedRecordCount = _arrDataIdx2ShapeIdx.Count;

                // Rebuilds _dicStreetParts from the imported rows, replacing the parts the
                // callback added, and writes the section XML files.
                if (_bFillConfig)
                {
                    InitConfigWithShape();
                }

                //dictionray is better than array when ~1/3 will be empty
                _dicOverlays = new Dictionary<IOverlay, int>(_listShapeOverlays.Count);
                int c = 0;
                // Each overlay's position is recorded before any height is applied;
                // SetStreetCorrectionOffset recomputes X and Y from it.
                foreach (var ov in _listShapeOverlays)
                {
                    ((OverlayTag)ov.Tag).OriginalPosition = ov.Position;
                    _dicOverlays.Add(ov, c++);
                }


                //apply all settings from Config to shape
                SetStreetHeight(_Config.ShapeDefaultHeight, 0.0f);

                // Links each configured part to its overlay via record number, then data index. A
                // part whose record got no overlay maps to -1 and throws here.
                foreach (var pair in _Config._dicStreetParts)
                {
                    var overlay = _listShapeOverlays[_arrShapeIdx2DataIdx[pair.Key]];
                    overlay.RenderStyle = SimpleFeatureStyle.Polygon;
                    pair.Value.Overlay = overlay;
                }

                // Only the field is reset; the overlay materials are not touched.
                _streetAlpha = 1.0f;

            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                throw;
            }
        }

        /// <summary>
        /// A null cell stays null instead of becoming a string, so the IsNullOrEmpty checks treat
        /// missing cells as empty.
        /// </summary>
        private static string AsString(object o)
        {
            if (o == null)
                return null;
            return o.ToString();
        }

        /// <summary>
        /// Groups the imported rows into street, then section, then record numbers. It then creates
        /// one Street per key and one StreetSection per section, saves each section as
        /// &lt;section&gt;.xml under Streets/&lt;key&gt;, and registers every part by record
        /// number.
        /// </summary>
        private void InitConfigWithShape()
        {
            Dictionary<string, StreetPart> prevParts = null;
            if (_bFillConfig)
            {
                int missingCtr = 0;
                int missingCtr2 = 0;
                //load/fill config data
                var streetsAndSections = new Dictionary<string, Pair<string, Dictionary<string, List<int>>>>();
                int numSections = 0;
                int numWorkparts = 0;

                for (int dataIdx = 0; dataIdx < ImportedRecordCount; ++dataIdx)
                {
                    var dbfData = GetDbfRowDataIdx(dataIdx);

                    string strSection = null;
                    string strStreetKey = AsString(dbfData[_Config.ShapeStreetKeyColumnIndex]);
                    if (string.IsNullOrEmpty(strStreetKey))
                    {
                        // Each row without a street key gets its own numbered key, e.g. "EMPTY
                        // <column>_0", then "EMPTY <column>_1", so such rows never merge.
                        strStreetKey = "EMPTY " + _Config.ShapeStreetKeyColumnName + "_" + missingCtr++;
                    }
                    if (_Config.ShapeSectionColumnIndex >= 0)
                    {
                        strSection = AsString(dbfData[_Config.ShapeSectionColumnIndex]);
                    }
                    else
                    {
                        // Without a section column, the last space-separated token is the section.
                        // Example: key "Main Street 3" gives section "3" and key "Main Street". A
                        // key without spaces becomes its own section name, and the Replace then
                        // leaves the key unchanged.
                        var strings = strStreetKey.Split(' ');
                        strSection = strings[strings.Length - 1];
                        strStreetKey = strStreetKey.Replace(" " + strSection, "");
                    }

                    if (string.IsNullOrEmpty(strSection))
                    {
                        // Empty section values are numbered the same way, using their own counter.
                        strSection = "EMPTY " + _Config.ShapeSectionColumnName + "_" + missingCtr2++;
                    }

                    Pair<string, Dictionary<string, List<int>>> aStreetSection;

                    if (streetsAndSections.TryGetValue(strStreetKey, out aStreetSection) == false)
                    {
                        // When name and key share a column, the key (possibly already stripped of
                        // its section) is reused; an empty name falls back to the key.
                        string strStreetName = AsString(_Config.ShapeStreetNameColumnIndex == _Config.ShapeStreetKeyColumnIndex ? strStreetKey : dbfData[_Config.ShapeStreetNameColumnIndex]);
                        if (string.IsNullOrEmpty(strStreetName))
                            strStreetName = strStreetKey;

                        aStreetSection = new Pair<string, Dictionary<string, List<int>>>(strStreetName,
                            new Dictionary<string, List<int>>());
                        streetsAndSections.Add(strStreetKey, aStreetSection);
                    }

                    List<int> listWorkParts;
                    if (aStreetSection.value2.TryGetValue(strSection, out listWorkParts) == false)
                    {
                        listWorkParts = new List<int>();
                        aStreetSection.value2.Add(strSection, listWorkParts);

                        ++numSections;
                    }

                    // Records are stored by record number, not by data index.
                    listWorkParts.Add(_arrDataIdx2ShapeIdx[dataIdx]);
                    ++numWorkparts;
                }

                //new Config
                _Config._dicStreetSections = new Dictionary<string, Street>(streetsAndSections.Count);
                _Config._listStreetSections = new List<StreetSection>(numSections);
                _Config._dicStreetParts = new Dictionary<int, StreetPart>(numWorkparts);

                var folderStreets = Path.Combine(_Config.WorkingDirectory, "Streets");
                Directory.CreateDirectory(folderStreets);
                foreach (var streetSections in streetsAndSections)
                {
                    // Dots become underscores in both the folder name and the key. If creating the
                    // folder still fails, colons are replaced too; an exception from that retry is
                    // not caught.
                    var strStreetKey = streetSections.Key.Replace('.', '_');
                    var folderStreet = Path.Combine(folderStreets, strStreetKey);
                    try
                    {
                        Directory.CreateDirectory(folderStreet);
                    }
                    catch (Exception)
                    {
                        strStreetKey = strStreetKey.Replace(":", "_");
                        folderStreet = Path.Combine(folderStreets, strStreetKey);
                        Directory.CreateDirectory(folderStreet);
                    }
                    var street = new Street(strStreetKey, streetSections.Value.value2.Count);
                    foreach (var section in streetSections.Value.value2)
                    {
                        var aSection = new StreetSection();
                        aSection.Parent = street;
                        aSection.Section = section.Key;
                        aSection.StreetName = streetSections.Value.value1;
                        aSection.StreetParts = new List<StreetPart>(section.Value.Count);

                        foreach (int shapeIdx in section.Value)
                        {
                            var dbfData = GetDbfRowShapeIdx(shapeIdx);
                            string strName = AsString(dbfData[_Config.ShapeNameColumnIndex]);

                            StreetPart part = new StreetPart();
                            part.ShapeIndex = shapeIdx;
                            part.Parent = aSection;
                            part.Name = strName;
                            part.Condition = new Condition();
                            // The old condition is stored as text; a missing column or a null cell
                            // gives null.
                            object oldconds =  _Config.ShapeOldConditionColumnIndex >= 0 ? dbfData[_Config.ShapeOldConditionColumnIndex]: null;
                            part.Condition.OldConditionValue = oldconds==null? null :oldconds.ToString();
                            if (_Config.ShapeRenovatedColumnIndex != -1)
                            {
                                // Any non-zero value counts as renovated; Convert.ToInt32 throws
                                // for text that is not a number.
                                part.Condition.Renovated = Convert.ToInt32(dbfData[_Config.ShapeRenovatedColumnIndex]) != 0;
                            }
                            StreetPart prevpart;
                            if (prevParts != null && prevParts.TryGetValue(part.Name, out prevpart))
                            {
                                prevpart.ShapeIndex = part.ShapeIndex;
                                if (prevpart.ShapeIndex != part.ShapeIndex)
                                    Debugger.Break();
                                prevpart.Parent = part.Parent;
                                part = prevpart;
                            }
                            aSection.StreetParts.Add(part);
                            _Config._dicStreetParts.Add(part.ShapeIndex, part);
                        }
                        // Each section is written immediately, so a failure midway leaves the
                        // earlier folders on disk.
                        aSection.Save(Path.Combine(folderStreet, aSection.Section + ".xml"));
                        _Config._listStreetSections.Add(aSection);
                        street.Add(aSection);
                    }
                    _Config._dicStreetSections.Add(strStreetKey, street);
                }
            }
        }
       
        /// <summary>
        /// Rotates Streets_autosave to Streets_autosave_previous, writes a timestamp file, and
        /// writes every section from Config.GetSectionSnapshot into a fresh
        /// Streets_autosave/&lt;street&gt;/&lt;section&gt;.xml. The previous copy is deleted on
        /// success. Any failure returns false instead of throwing.
        /// </summary>
        public bool AutoSave()
        {
            bool bOK = false;

            try
            {

                string autosaveFolder = Path.Combine(Config.WorkingDirectory, "Streets_autosave");

                string autosaveFolderPrev = Path.Combine(Config.WorkingDirectory, "Streets_autosave_previous");

                // An older _previous copy is deleted first, because Directory.Move fails when the
                // target already exists.
                if (Directory.Exists(autosaveFolder))
                {
                    if (Directory.Exists(autosaveFolderPrev))
                        Directory.Delete(autosaveFolderPrev, true);
                    Directory.Move(autosaveFolder, autosaveFolderPrev);
                }
                Directory.CreateDirectory(autosaveFolder);
                try
                {
                    var sectionSnapshot = Config.GetSectionSnapshot();
                    DateTime now = DateTime.Now;
                    using (var fs = new FileStream(Path.Combine(autosaveFolder, "autosave_time.txt"),
                        FileMode.Create))
                    {
                        // The writer is flushed but not disposed; the using block on the
                        // FileStream closes the file.
                        var sw = new StreamWriter(fs);
                        sw.WriteLine(now.ToLongDateString() + " " + now.ToLongTimeString());
                        sw.Flush();
                    }
                    foreach (var aSection in sectionSnapshot)
                    {
                        var streetFolder = Path.Combine(autosaveFolder, aSection.Parent.StreetKey);
                        Directory.CreateDirectory(streetFolder);
                        var xmlpath = Path.Combine(streetFolder, aSection.Section + ".xml");
                        aSection.Save(xmlpath);
                    }
                    bOK = true;
                    // A failure to delete the old copy is ignored, since bOK is already true.
                    try
                    {
                        if (Directory.Exists(autosaveFolderPrev))
                            Directory.Delete(autosaveFolderPrev, true);
                    }
                    catch (Exception)
                    {
                    }

                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    // Rollback: the partial autosave is replaced with the previous one. Errors
                    // during the rollback are swallowed and the result stays false.
                    try
                    {
                        if (Directory.Exists(autosaveFolderPrev))
                        {
                            if (Directory.Exists(autosaveFolder))
                                Directory.Delete(autosaveFolder, true);
                            Shared.Classes.Tools.MoveDirectory(autosaveFolderPrev, autosaveFolder, false);
                        }
                    }
                    catch (Exception)
                    {

                        
                    }
                    bOK = false;
                }

            }
            catch (Exception)
            {
                
            }
            return bOK;

        }

        /// <summary>
        /// Writes a copy of the shape whose attribute table holds every source column plus 22
        /// condition columns, filled row by row in record order from the configured parts.
        /// </summary>
        public void SaveConditionShape(string strOutfile)
        {
            using (var ctx = new ShapeFile(_Config.GetShapePath()))
            {
                try
                {
                    var listDataCtx = new List<IList<Triple<Type, string, object>>>(ctx.RecordCount);
                    IList<string> colNames = new List<string>();
                    foreach (var col in ctx.GetAllColumns())
                    {
                        colNames.Add(col.value1);
                    }
                    // Must equal the number of names added below and the number of extra types set
                    // in the type loop; all three are matched by position.
                    int adddataCount = 22;
                    colNames.Add("KOMMENTAR");
                    colNames.Add("SCREENSHOT");
                    colNames.Add("BEARBEITER");
                    colNames.Add("BEARBEITET");
                    colNames.Add("BEARBSTATU");
                    colNames.Add("ZUST_NEU");
                    colNames.Add("TWGEB");
                    colNames.Add("TWRIO");
                    colNames.Add("TWSUB");
                    colNames.Add("ZstKLASS");
                    colNames.Add("KrzKLASS");
                    colNames.Add("ZWAUN");
                    colNames.Add("ZWSPT");
                    colNames.Add("ZWSPT_%");
                    colNames.Add("ZWRIS");
                    colNames.Add("ZWRIS_%");
                    colNames.Add("ZWFLI");
                    colNames.Add("ZWFLI_%");
                    colNames.Add("ZWOBS");
                    colNames.Add("ZWOBS_%");
                    colNames.Add("ZWOBS_ausb");
                    colNames.Add("BELAG_NEU");

                    colNames = ((List<string>) colNames).ToArray();


                    // Each source column takes its type from the first non-null value found in it;
                    // the types of the extra columns are fixed.
                    var colTypes = new Type[colNames.Count];

                    // Rows are scanned only until every column has a type.
                    for (int x = 0; x < _dbfValues.Length; ++x)
                    {
                        var arrRow = _dbfValues[x];
                        int i = 0;
                        for (; i < arrRow.Length; ++i)
                        {
                            if (arrRow[i] != null && colTypes[i] == null)
                            {
                                colTypes[i] = arrRow[i].GetType();
                            }
                        }

                        // Here i equals the source column count, so these lines fill the extra
                        // columns in the same order as the names above.
                        colTypes[i++] = typeof (string);
                        colTypes[i++] = typeof (string);
                        colTypes[i++] = typeof (string);
                        colTypes[i++] = typeof (DateTime);
                        colTypes[i++] = typeof (string);
                        colTypes[i++] = typeof (double);
                        colTypes[i++] = typeof (double);
                        colTypes[i++] = typeof (double);
                        colTypes[i++] = typeof (double);
                        colTypes[i++] = typeof (int);
                        colTypes[i++] = typeof (string);
                        colTypes[i++] = typeof (double);
                        colTypes[i++] = typeof (double);
                        colTypes[i++] = typeof (double);
                        colTypes[i++] = typeof (double);
                        colTypes[i++] = typeof (double);
                        colTypes[i++] = typeof (double);
                        colTypes[i++] = typeof (double);
                        colTypes[i++] = typeof (double);
                        colTypes[i++] = typeof (double);
                        colTypes[i++] = typeof (bool);
                        colTypes[i++] = typeof (string);

                        var allGoodAlready = true;
                        foreach (var t in colTypes)
                        {
                            if (t == null)
                                allGoodAlready = false;
                        }

                        if (allGoodAlready)
                            break;
                    }
                    // A column that is null in every scanned row defaults to string.
                    for (int i = 0; i < colTypes.Length; ++i)
                    {
                        if (colTypes[i] == null)
                            colTypes[i] = typeof (string);
                    }

                    for (int x = 0; x < _dbfValues.Length; ++x)
                    {
                        var arrRow = _dbfValues[x];
                        StreetPart part;
                        object[] arrData = null;
                        // _dicStreetParts is keyed by record number, which matches x. Rows without
                        // a part get 22 nulls.
                        if (_Config._dicStreetParts.TryGetValue(x, out part))
                        {
                            arrData = new object[adddataCount];
                            int iadd = 0;
                            arrData[iadd++] = part.UserComment;
                            // Screenshot names are joined with ';': [a.png, b.png] gives
                            // "a.png;b.png"; no screenshots give null.
                            if (part.ScreenShots != null && part.ScreenShots.Count > 0)
                            {
                                var sb = new StringBuilder();
                                var ctr = 0;
                                foreach (var s in part.ScreenShots)
                                {
                                    if (ctr++ > 0)
                                        sb.Append(';');
                                    sb.Append(s);
                                }
                                arrData[iadd++] = sb.ToString();
                            }
                            else
                            {
                                arrData[iadd++] = null;
                            }
                            arrData[iadd++] = part.LastEditedUser;
                            arrData[iadd++] = part.LastEdited;
                            arrData[iadd++] = part.Status.ToString();
                            // Only MARKED_extern and DONE parts get condition values; for any
                            // other status the last 17 slots stay null.
                            switch (part.Status)
                            {
                                case StreetPartWorkingStatus.MARKED_extern:
                                case StreetPartWorkingStatus.DONE:
                                    arrData[iadd++] = part.Condition.ConditionValue;
                                    // By position, these three values fill TWGEB, TWRIO and TWSUB;
                                    // the calculateTWSUB call takes the TWRIO result as input.
                                    var ZWSPT = AP9Parameter.calculateTWGEB(part.Condition.ZWAUN, part.Condition.ZWSPT_percent);
                                    var ZWRIS = AP9Parameter.calculateTWRIO(part.Condition.ZWRIS, part.Condition.ZWFLI, part.Condition.ZWOBS, part.Condition.ZWOBS_Ausbrueche);
                                    var Twsub = AP9Parameter.calculateTWSUB(part.Condition.ZWAUN, part.Condition.ZWSPT_percent, ZWRIS);
                                    arrData[iadd++] = ZWSPT;
                                    arrData[iadd++] = ZWRIS;
                                    arrData[iadd++] = Twsub;
                                    arrData[iadd++] = AP9Parameter.calculateZustandsklasse(part.Condition.ConditionValue);
                                    arrData[iadd++] = AP9Parameter.calculateKreuzklasse(ZWSPT, ZWRIS);
                                    arrData[iadd++] = part.Condition.ZWAUN;                                
                                    arrData[iadd++] = part.Condition.ZWSPT;
                                    arrData[iadd++] = part.Condition.ZWSPT_percent;
                                    arrData[iadd++] = part.Condition.ZWRIS;
                                    arrData[iadd++] = part.Condition.ZWRIS_percent;
                                    arrData[iadd++] = part.Condition.ZWFLI;
                                    arrData[iadd++] = part.Condition.ZWFLI_percent;
                                    arrData[iadd++] = part.Condition.ZWOBS;
                                    arrData[iadd++] = part.Condition.ZWOBS_percent;
                                    arrData[iadd++] = part.Condition.ZWOBS_Ausbrueche;
                                    arrData[iadd++] = part.CorrectStreetSurface;
                                    break;
                            }                            
                        }
                        if (arrData == null)
                        {
                            arrData = new object[adddataCount];
                        }

                        // Each cell becomes a (type, name, value) triple: the source cells first,
                        // then the extra ones, offset by the source column count.
                        var arrColumn = new List<Triple<Type, string, object>>(arrData.Length + arrRow.Length);
                        for (int i = 0; i < arrRow.Length; ++i)
                        {
                            arrColumn.Add(new Triple<Type, string, object>(colTypes[i], colNames[i], arrRow[i]));
                        }
                        for (int i = 0; i < arrData.Length; ++i)
                        {
                            arrColumn.Add(new Triple<Type, string, object>(colTypes[i + arrRow.Length], colNames[i + arrRow.Length], arrData[i]));
                        }

                        listDataCtx.Add(arrColumn);
                    }

                    ShapeFile.WritePolygonShape(strOutfile, null, true, listDataCtx);

                    //shape-File kopieren
                    var sourceFile = _Config.GetShapePath(); //.shp
                    // The source .shp and .shx then overwrite those at the output path, so the
                    // output geometry is the source's. Only the last four characters of each path
                    // are swapped, so both paths need a four-character extension such as ".shp".
                    File.Copy(sourceFile, strOutfile,true);
                    File.Copy(sourceFile.Substring(0, sourceFile.Length - 4) + ".shx",
                        strOutfile.Substring(0, strOutfile.Length - 4) + ".shx", true);
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs Save_async on a worker thread while a modal ProgressForm blocks the caller.
        /// Save_async closes the form in its finally block, which ends ShowDialog, and only then is
        /// _bSaveResult read.
        /// </summary>
        public bool Save()
        {
            ProgressForm pf = new ProgressForm("Saving", ProgressBarStyle.Continuous, 0, 100, false);
            Thread saveThread = new Thread(Save_async);
            saveThread.Name = "Saving";
            // Reset first, so an exception in the worker leaves the result false.
            _bSaveResult = false;

            saveThread.Start(pf);
            pf.ShowDialog();
            if(_bSaveResult == false)
                TemplateMessageBox.ShowDialog(null,"Save failed", "Save failed", SystemIcons.Error, MessageBoxButtons.OK, null, (string[]) null, true);
            return _bSaveResult;
        }

        /// <summary>
        /// Moves Streets to Streets_saving as a backup, then writes save_time.txt and every section
        /// into a recreated Streets folder. On failure it deletes the new folder and moves the
        /// backup back. The backup is removed in both cases, and Config.Save runs only on success.
        /// </summary>
        public void Save_async(object o)
        {
            ProgressForm pf = (ProgressForm)o;

            try
            {
                string saveFolder = Path.Combine(Config.WorkingDirectory, "Streets");
                string backupFolder = Path.Combine(Config.WorkingDirectory, "Streets_saving");

                if (Directory.Exists(backupFolder))
                    Directory.Delete(backupFolder, true);

                // A Streets_saving folder left behind by an interrupted run is what
                // InitConfiguration offers to restore.
                Shared.Classes.Tools.MoveDirectory(saveFolder, backupFolder, false);

                Directory.CreateDirectory(saveFolder);

                bool saveOk = false;
                try
                {
                    DateTime now = DateTime.Now;
                    using (var fs = new FileStream(Path.Combine(saveFolder, "save_time.txt"), FileMode.Create))
                    {
                        var sw = new StreamWriter(fs);
                        sw.WriteLine(now.ToLongDateString() + " " + now.ToLongTimeString());
                        sw.Flush();
                    }

                    int idx = 0;
                    foreach (var section in Config._listStreetSections)
                    {
                        // Each section writes to its own stored Path.
                        section.Save(section.Path);

                        // Progress runs from 0 to 99 during the loop and is set to 100 at the end;
                        // for example, 4 sections report 0, 24, 49 and 74.
                        int iProgress = (int) (99.0f*(idx++)/Config._listStreetSections.Count);

                        pf.ProgressValue = iProgress;
                    }
                    saveOk = true;
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();

                    if (Directory.Exists(saveFolder))
                        Directory.Delete(saveFolder, true);
                    //rollback
                    Shared.Classes.Tools.MoveDirectory(backupFolder, saveFolder, false);
                    saveOk = false;
                }

                // Reached after success or after a rollback; after a rollback the backup has
                // already been moved back, so this usually finds nothing.
                if (Directory.Exists(backupFolder))
                    Directory.Delete(backupFolder, true);

                pf.ProgressValue = 100;

                if (saveOk)
                    Config.Save();
                _bSaveResult = saveOk;
            }
            finally
            {
                
                // Closing the form ends ShowDialog in Save, even when an exception escapes the try
                // block.
                pf.Close();
            }
        }

        /// <summary>
        /// Moves every overlay along the model Y axis by the difference between the two absolute
        /// heights; going from 2 to 5 adds 3. Equal heights do nothing.
        /// </summary>
        private void SetStreetHeight(float fHightAbsolut, float fOldHightAbsolut)
        {
            float fDiff = fHightAbsolut - fOldHightAbsolut;
            if (fDiff == 0.0f) //optimization
                return; 

            // The finally block ensures EndBulkPositionUpdate runs even if setting a position
            // throws.
            _overlayService.BeginBulkPositionUpdate();

            try
            {
                //relative            
                foreach (var ov in _listShapeOverlays)
                {
                    var vold = ov.Position.Model;                    
                    ov.Position = new Shared.Classes.Location(new SlimMath.Vector3(vold.X, vold.Y + fDiff, vold.Z));
                }
            }
            finally
            {
                _overlayService.EndBulkPositionUpdate();
            }
        }

        /// <summary>
        /// The offset is absolute, not cumulative. Each call starts from the original geo position
        /// saved in LoadShape, adds eastOffset to X and northOffset to Y, and keeps the current Z,
        /// so the height offset is preserved. Calling with (10, 0) twice leaves X 10 past the
        /// original, not 20.
        /// </summary>
        public void SetStreetCorrectionOffset(decimal northOffset, decimal eastOffset)
        {
            // Serializes with any other code that locks the same service object.
            lock (_overlayService)
            {
                _overlayService.BeginBulkPositionUpdate();

                foreach (var ov in _listShapeOverlays)
                {
                    Shared.Interfaces.IVertex ptnew = new GeoVector3(((OverlayTag)ov.Tag).OriginalPosition.Geo);//AbsX AbsY stehtnicht im Shape => zwischenspeichern wir!
                    ptnew.X += eastOffset;
                    ptnew.Y += northOffset;
                    ptnew.Z = ov.Position.Geo.Z;
                    var loc = new Shared.Classes.Location(ptnew);
                    ov.Position = loc;
                }
                _overlayService.EndBulkPositionUpdate();
            }
        }

        private bool GetShapeOverlayAttribute(int iShape, out ShapeCreationParameter param)
        {
            bool bValid = true;
            // Without fill mode, records not in the configuration are rejected before any column
            // is read.
            if (_bFillConfig == false && _Config._dicStreetParts.ContainsKey(iShape) == false)
            {
                param = null;
                bValid = false;
            }
            else
            {
                //is this datarecord valid, is it available?
                if (_Config.ShapeIgnoreColumnIndex != -1)
                {
                    // The record is kept only if this cell converts to a non-zero integer.
                    bValid = Convert.ToInt32(_dbfValues[iShape][_Config.ShapeIgnoreColumnIndex]) != 0;
                }

                //get name of record
                string name = null;
                if (bValid)
                {
                    // GetNameFromIndex always returns true; the call also reserves a unique name.
                    bValid = GetNameFromIndex(iShape, out name);

                    param = new ShapeCreationParameter();
                    param.Style = SimpleFeatureStyle.LineStringPolygon;
                    // A color cell that is not a string yields null, and therefore the orange
                    // fallback.
                    var color = GetColorFromStringValue(_dbfValues[iShape][_Config.ShapeColorColumnIndex] as string);
                    param.FillColor = color;
                    param.BorderColor = Color.Black;
                    param.Name = name;
                    
                    var tag=new OverlayTag(); 
                    tag.Color = ConverterXna.XnaColorToDrawingColor(color);              
                    param.Tag = tag;
                }
                else
                {
                    param = null;
                }
                
                if (bValid && _bFillConfig == true)
                {
                    //new config file: fill it
                    if (_Config._dicStreetParts == null)
                        _Config._dicStreetParts = new Dictionary<int, StreetPart>(this.ShapeRecordCount);
                    StreetPart part = new StreetPart()
                    {
                        Name = name,
                        ShapeIndex = iShape,
                        Status = StreetPartWorkingStatus.TODO,
                    };
                    // Add throws if the same record is offered twice.
                    _Config._dicStreetParts.Add(iShape, part);
                }
                else if (bValid)
                {
                    StreetPart part;
                    if (_Config._dicStreetParts.TryGetValue(iShape, out part) == true)
                    {
                        //no new config was required
                        //load config data
                        if (part.Status == StreetPartWorkingStatus.DONE)
                        {
                            param.FillColor = ConverterXna.DrawingColorToXnaColor(RoadConditionForm.DefaultDoneColor);
                        }
                    }
                }
            }

            // Accepted records get the next data index. Rejected ones get -1 in the record-to-data
            // list and no entry in the data-to-record list.
            if (bValid)
            {
                _arrDataIdx2ShapeIdx.Add(iShape);
                _arrShapeIdx2DataIdx.Add(_curShapeDataIdx);
                ++_curShapeDataIdx;
            }
            else
            {
                _arrShapeIdx2DataIdx.Add(-1);
            }
            return bValid;
        }

        /// <summary>
        /// Palette built once on first use and reused by all later calls.
        /// </summary>
        private Color[] colors;

        private Color GetColorFromStringValue(string str)
        {
            if (colors == null)
            {
                var iter1 = Enum.GetValues(typeof (KnownColor));
                var listColors = new List<Color>(iter1.Length);
                int ctr = 0;
                foreach (KnownColor kc in iter1)
                {
                    // Only KnownColor values at positions 29 through 169, in GetValues order, are
                    // kept; all others are skipped.
                    if(ctr < 29 || ctr > 169)
                    {
                        ++ctr;
                        continue;
                    }
                    ++ctr;
                    var colordr = System.Drawing.Color.FromKnownColor(kc);                    
                    Color colmg = new Color(colordr.R, colordr.G, colordr.B);
                    listColors.Add(colmg);
                }
                // Shuffled via Tools.Shuffle with the constant 42, then left unchanged for the
                // rest of the instance's life.
                Shared.Classes.Tools.Shuffle(listColors,42);
                colors = listColors.ToArray();

                _dicColors = new Dictionary<string, Color>() ;
            }

            if (!string.IsNullOrEmpty(str))
            {
                Color retovr;
                if (_dicColors.TryGetValue(str, out retovr) == true)
                    return retovr; 
                // Colors are handed out in palette order, one per new distinct value, and wrap
                // around: with N palette colors, the (N+1)th distinct value gets colors[0] again.
                // Null or empty strings get orange.
                retovr = colors[_dicColors.Count % colors.Length];
                _dicColors.Add(str, retovr);
                return retovr;               
            }
            return Color.Orange;
        }

        /// <summary>
        /// Takes the name cell (a string, ToString of any other type, or "No_Name_" for null) and
        /// appends _1, _2 and so on until the name is unused, so a third "Main" becomes "Main_2".
        /// Registers the result and always returns true.
        /// </summary>
        private bool GetNameFromIndex(int iShapeIdx, out string name)
        {
            object o = _dbfValues[iShapeIdx][_Config.ShapeNameColumnIndex];
            name = o as string;
            if (name == null && o != null)
                name = o.ToString();
            if (name == null)
                name = "No_Name_";
            int namectr = 1;
            var namebegin = name;
            while (_dicNameToShapeIdx.ContainsKey(name))
            {
                name = namebegin + "_" + namectr;
                ++namectr;
            }
            _dicNameToShapeIdx.Add(name, iShapeIdx);
            return true;
        }

        /// <summary>
        /// Reloads every section XML under Streets, independent of the current configuration, and
        /// matches parts to shapefile records by name. Each matched part's ShapeIndex is set to the
        /// record number, then every loaded section is saved back to its Path. ShapeNameColumnIndex
        /// must already have been resolved by LoadShape.
        /// </summary>
        public void CheckAndRepairShapeIndicesInXMLFiles()
        {
            var streets = Directory.GetDirectories(Path.Combine(_Config.WorkingDirectory,"Streets"));
            var aSections = new List<StreetSection>();
            var aParts = new Dictionary<string, StreetPart>();
         

            foreach (var street in streets)
            {
                var strStreetKey = Path.GetFileNameWithoutExtension(street.Replace('.', '_'));
                var sections = Directory.GetFiles(street);
                var streetobj = new Street(strStreetKey, sections.Length);
                foreach (var strSectionPath in sections)
                {
                    var aSection = StreetSection.Load(strSectionPath);
                    aSection.Parent = streetobj;
                    aSections.Add(aSection);
                    foreach (var part in aSection.StreetParts)
                    {
                        StreetPart tmppart;
                        // Part names must be unique across all sections; Add throws on a
                        // duplicate.
                        if (aParts.TryGetValue(part.Name, out tmppart) && Debugger.IsAttached)
                            Debugger.Break();
                        aParts.Add(part.Name, part);
                    }
                }
            }

            using (var ctx = new ShapeFile(_Config.GetShapePath()))
            {
                for (int x = 0; x < ctx.RecordCount; ++x)
                {
                    var namedata = ctx.GetValue(x, _Config.ShapeNameColumnIndex);
                    // Names are compared as raw cell text (null becomes ""), without the numeric
                    // suffixes GetNameFromIndex adds. Records without a matching part are left
                    // alone.
                    var name = namedata == null ? "" : namedata.ToString();
                    StreetPart part;
                    if (aParts.TryGetValue(name, out part))
                    {
                        if(part.ShapeIndex != x)
                        {
                            part.ShapeIndex = x;
                        }
                    }
                    else if (Debugger.IsAttached)
                        Debugger.Break();
                }
            }

            // Every loaded section is saved, whether or not any of its parts changed.
            foreach (var section in aSections)
            {
                section.Save(section.Path);
            }
        }
    }
}
