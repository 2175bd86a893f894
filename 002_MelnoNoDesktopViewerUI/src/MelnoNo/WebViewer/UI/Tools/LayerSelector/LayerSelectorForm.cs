/*
 * Lets the user choose what the loaded city model renders, through check boxes in three trees on
 * tabs. The choices cover terrain, buildings, geometry variants and their object types, terrain
 * texture variants, textures, materials, point cloud, panoramas, static and user overlays, and
 * vector feature layers. _tvVariants merges geometry and terrain texture variants that share a
 * name into radio choices. _tvExpert holds the full hierarchy. _tvGroups holds user-made groups of
 * cloned nodes, saved through LayerSelectorSettings. Every tree's AfterCheck goes to
 * OnAfterNodeCheck, which applies the node's LayerFunction tag to the model or a service and
 * raises a tool interop event; VisibilityChanged mirrors the same events from other tools back
 * into the check boxes. Trees are rebuilt on model load, when point cloud or panorama data arrive,
 * and when overlays or features change, with expanded and checked states saved before and restored
 * after, keyed by node text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopRuntime.Services.Feature;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.DesktopViewer.UI.Tools;
using MelnoNo.DesktopViewer.Properties;
using CityViewer.XML.Settings;
using CityViewer.XML.Tools;
using log4net;
using Shared.CCF3;
using Shared.Classes;
using Shared.UI.Forms;

namespace MelnoNo.WebViewer.UI.Tools.LayerSelector
{
	/// <summary>
	/// A tool window that reads and writes the viewer model and the shared ViewerSettings
	/// singleton. It also keeps its own LayerSelectorSettings for tab choice, tree states and
	/// groups.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	internal class LayerSelectorForm : TemplateToolWindow
	{
		/// <summary>
		/// Stored as value1 of a node's IntelligentTreeNodeTag to say which model or service
		/// setting its check box drives. The numeric values are saved as GroupNodeInfo.Fkt and cast
		/// back in GetTag, so renumbering a member remaps saved groups. NoFunction matches the Fkt
		/// value -1 written for untagged nodes.
		/// </summary>
		public enum LayerFunction
		{
			NoFunction = -1,
			ObjectTextures = 0,
			ObjectMaterials = 1,
			TerrainTextures = 2,
			TerrainTextureVariant = 3,
			GeometryVariant = 4,
			Type = 5,
			Terrain = 6,
			SimpleVariant = 7,
			Buildings = 8,
			OverlayStatic = 9,
			OverlayUser = 10,
			Pointcloud = 11,
			Panorama = 12,
			VectorLayer =13
		}

		/// <summary>
		/// Status strip label whose lock image and tooltip show whether a DisplayFilterService
		/// could be activated for the model.
		/// </summary>
		private ToolStripLabel _tslFilter;
		/// <summary>
		/// Persisted settings of this tool. Its four tree-state dictionaries are the same objects
		/// as the four _dic fields whenever the setter or SaveExpandedState has just assigned them.
		/// </summary>
		private LayerSelectorSettings _settings;
		private ICityViewerControl _ctrlViewerInterface;
		/// <summary>
		/// Null when the model offers no display filter service; object type nodes are then not
		/// built, and the Type case in OnAfterNodeCheck is never reached.
		/// </summary>
		private DisplayFilterService _svcFilter;
		private OverlayService _svcOverlays;
		private FeatureService _svcFeature;
		/// <summary>
		/// Expert tree nodes that VisibilityChanged updates when another tool raises an interop
		/// event; cleared and refilled by every BuildExpertTree run.
		/// </summary>
		private List<IntelligentTreeNode> _listVisibilityNodes;
		/// <summary>
		/// While false, OnAfterNodeCheck still applies a check change to the model but raises no
		/// interop event, so a change mirrored from another tool is not echoed back to it.
		/// </summary>
		private bool _bFireModelVisibilityOnCheckedChange;
		/// <summary>
		/// Expanded state of expert tree nodes keyed by node text; null means there is nothing to
		/// restore, and InitializeUi then expands the whole expert tree.
		/// </summary>
		private Dictionary<string, bool> _dicTreeViewStateExpert;
		private Dictionary<string, bool> _dicTreeViewStateGroup;
		/// <summary>
		/// Checked state keyed by node text, kept only for overlay and vector layer nodes (see
		/// CheckedStatusRecursively).
		/// </summary>
		private Dictionary<string, bool> _dicTreeViewCheckedExpert;
		private Dictionary<string, bool> _dicTreeViewCheckedGroup;
		/// <summary>
		/// Non-null only while a delayed overlay rebuild is pending; it is disposed and cleared on
		/// its single tick.
		/// </summary>
		private Timer _timerOverlayUpdated;
		/// <summary>
		/// Time of the last overlay-driven rebuild; starts at DateTime.MinValue, so the first
		/// update always rebuilds at once.
		/// </summary>
		private DateTime _OverlayLastUpdated;
		/// <summary>
		/// While false, OnAfterNodeCheck returns at once and applies nothing.
		/// </summary>
		private bool _bCheckNodeChildrenAfter;
		/// <summary>
		/// Scroll anchors recorded by SaveExpandedState. After a rebuild they refer to discarded
		/// nodes, so the restore finds their replacements by text and function.
		/// </summary>
		private IntelligentTreeNode _savedExpertTopNode;
		private IntelligentTreeNode _savedGroupsTopNode;

		private IContainer components;
		private IntelligentTreeView _tvVariants;
		private ContextMenuStrip _cmLayer;
		private ToolStripMenuItem _menuGroup;
		private ToolStripMenuItem newGroupToolStripMenuItem;
		private ToolStripMenuItem _menuRemove;
		private TabControl _tabControl;
		private TabPage _tabVariants;
		private TabPage _tabGroups;
		private IntelligentTreeView _tvGroups;
		private TabPage _tabExpert;
		private IntelligentTreeView _tvExpert;

		/// <summary>
		/// The getter snapshots the live UI into _settings before returning it, but only once the
		/// window handle exists; before that the stored values are returned unchanged.
		/// </summary>
		protected internal override ToolSettings Settings
		{
			get
			{
				if (IsHandleCreated)
				{
					// Passing true gives the returned settings fresh dictionaries, so they hold
					// exactly the nodes present now.
					SaveExpandedState(true);
					_settings.ShowExpertOptions = _tabControl.SelectedTab == _tabExpert;
					_settings.ShowGroupOptions = _tabControl.SelectedTab == _tabGroups;
					_settings.ShowVariantOptions = _tabControl.SelectedTab == _tabVariants;
					// Groups are turned back into GroupNodeInfo trees so they can be serialized
					// with the rest of the settings.
					List<GroupNodeInfo> list = new List<GroupNodeInfo>();
					foreach (var n in _GroupNodes)
					{
						list.Add(n.GetInfo());
					}
					_settings.Groups = list;
				}
				return _settings;
			}
			set
			{
				// The value must be a LayerSelectorSettings, because the next lines dereference
				// the cast result directly.
				_settings = value as LayerSelectorSettings;
				_dicTreeViewStateExpert = _settings.TreeState;
				_dicTreeViewStateGroup = _settings.TreeStateGroup;
				_dicTreeViewCheckedExpert = _settings.TreeStateChecked;
				_dicTreeViewCheckedGroup = _settings.TreeStateGroupChecked;

				// Emptied so the next BuildGroupTree rebuilds from the new settings' Groups
				// instead of copying the current nodes over them.
				_GroupNodes.Clear();

				SetCheckDirtyingSettings(_settings);
			}
		}
		/// <summary>
		/// Top-level group nodes; the same objects are the root nodes of _tvGroups, and removing a
		/// group takes it out of both.
		/// </summary>
		private readonly List<SerializingTreeNode> _GroupNodes = new List<SerializingTreeNode>();

		/// <summary>
		/// The viewer control is passed to the base as CityViewerControl and kept in full as an
		/// ICityViewerControl by Initialize.
		/// </summary>
		public LayerSelectorForm(ICityViewerControl ctrlViewer)
			: base(ctrlViewer as CityViewerControl, TemplateToolWindow.ToolCategory.Hidden, null, null)
		{
			Initialize(ctrlViewer);
			// _tslFilter is created inside Initialize, so it can only be inserted into the status
			// strip afterwards.
			_stripStatus.Items.Insert(0, _tslFilter);
		}

		/// <summary>
		/// InitializeComponent must run first, because the three tree views it creates receive the
		/// image list below.
		/// </summary>
		private void Initialize(ICityViewerControl ctrlViewer)
		{
			InitializeComponent();
			_ctrlViewerInterface = ctrlViewer;

			// All seven interop keys go to VisibilityChanged, which tells them apart by the key
			// string it receives.
			_ctrlViewerInterface.ToolInteropEvents["Model.RenderTerrain"] += VisibilityChanged;
			_ctrlViewerInterface.ToolInteropEvents["Model.RenderHouses"] += VisibilityChanged;
			_ctrlViewerInterface.ToolInteropEvents["PointcloudService.RenderPointCloud"] += VisibilityChanged;
			_ctrlViewerInterface.ToolInteropEvents["PanoramaService.RenderPlaceMarks"] += VisibilityChanged;
			_ctrlViewerInterface.ToolInteropEvents["FeatureService.LayerVisible"] += VisibilityChanged;
			_ctrlViewerInterface.ToolInteropEvents["Overlay.Static"] += VisibilityChanged;
			_ctrlViewerInterface.ToolInteropEvents["Overlay.User"] += VisibilityChanged;

			// Default settings named after this type; they are replaced when the host assigns
			// Settings.
			_settings = new LayerSelectorSettings(GetType().FullName);
			_listVisibilityNodes = new List<IntelligentTreeNode>();
			_bFireModelVisibilityOnCheckedChange = true;
			_bCheckNodeChildrenAfter = true;

			// Nodes built later pass these positions as image indices: 0 geometry, 1 textures, 2
			// object textures, 3 terrain textures, 4 materials, 5 object types, 6 overlays and
			// vector data, 7 to 9 point cloud and panorama. Reordering the Add calls changes those
			// icons.
			ImageList imgList = new ImageList();
			imgList.Images.Add(Resources.imgObjects16);//0
			imgList.Images.Add(Resources.imgTextures16);//1
			imgList.Images.Add(Resources.imgTexture16);//2
			imgList.Images.Add(Resources.imgMap16);//3
			imgList.Images.Add(Resources.imgMaterial16);//4
			imgList.Images.Add(Resources.imgBranch16);//5
			imgList.Images.Add(Resources.imgCubes16);//6
			imgList.Images.Add(Resources.imgPointsGlobe16);//7
			imgList.Images.Add(Resources.imgPoints16);//8
			imgList.Images.Add(Resources.imgGlobe16);//9
			// One image list is shared by all three trees, so nodes cloned from the expert tree
			// into groups keep their icons.
			_tvVariants.ImageList = imgList;
			_tvGroups.ImageList = imgList;
			_tvExpert.ImageList = imgList;

			_tslFilter = new ToolStripLabel(Resources.strLabelDisplayFilter,Resources.imgLock16);

			// When the model is already loaded at construction, the load handling runs at once,
			// syncing settings and activating services as a load event would.
			if ((_ctrlViewerInterface.Runtime != null) && 
				_ctrlViewerInterface.Runtime.IsModelLoaded)
			{
				OnModelLoaded(this, new EventArgs<CityModel>(_ctrlViewerInterface.Runtime.Model));
			}
		}

		/// <summary>
		/// Selects the saved tab, subscribes to overlay and feature updates, builds all trees and
		/// restores the saved expanded state; the tabs stay disabled while no model is loaded.
		/// </summary>
		protected override void InitializeUi()
		{
			base.InitializeUi();
			try
			{
				// The expert tab wins over groups, groups over variants; when no flag is set the
				// designer's selected tab stays.
				if (_settings.ShowExpertOptions)
				{
					_tabControl.SelectedTab = _tabExpert;
				}
				else if (_settings.ShowGroupOptions)
				{
					_tabControl.SelectedTab = _tabGroups;
				}
				else if (_settings.ShowVariantOptions)
				{
					_tabControl.SelectedTab = _tabVariants;
				}
				if (_ctrlViewerInterface.Runtime.IsModelLoaded)
				{
					Enabled = _tabControl.Enabled = true;
					if (_svcOverlays != null)
					{
						_svcOverlays.UserOverlaysUpdated += OnOverlaysUpdated;
						_svcOverlays.StaticOverlayUpdated += OnOverlaysUpdated;
					}
					if (_svcFeature != null)
					{
						_svcFeature.FeatureLayerCreated += OnFeaturesUpdated;
						_svcFeature.FeatureLayerRemoved += OnFeaturesRemoved;
					}
					// With a single geometry variant and at most one terrain texture variant the
					// variants tab has little or nothing to list. For example,
					// GeometryVariantCount 1 leaves BuildSimpleTree's loop from 1 empty, so the
					// expert tab is forced.
					if ((_ctrlViewerInterface.Runtime.Model.GeometryVariantCount <= 1) &&
						(_ctrlViewerInterface.Runtime.Model.TerrainTextureVariantCount <= 1))
					{
						_tabControl.SelectedTab = _tabExpert;
					}
					BuildTrees();
					// With no saved state everything in the expert tree is opened; otherwise the
					// saved state is applied and the expanded dictionaries are dropped afterwards.
					if ((_dicTreeViewStateExpert == null) || (_dicTreeViewStateExpert.Count == 0))
					{
						_tvExpert.ExpandAll();
					}
					else
					{
						RestoreExpanedAndCheckedState(true, false);
					}
					// An open lock means the display filter service is present, so object type
					// filtering is available.
					_tslFilter.Image = (_svcFilter != null) ? Resources.imgLockOpen16 : Resources.imgLock16;
					_tslFilter.ToolTipText = (_svcFilter != null) ? Resources.strFeatureUnlocked : Resources.strFeatureLocked;
				}
			}
			catch (Exception ex)
			{
				// Any failure while building the UI is logged and shown in a message box instead
				// of escaping the base class call.
				ILog logger = LogManager.GetLogger(GetType());
				logger.Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
			}
		}

		/// <summary>
		/// Drops the saved tree states, empties all three trees and disables the tabs; the base
		/// reset runs even when clearing fails.
		/// </summary>
		protected override void ResetUi()
		{
			try
			{
				// With these null, the next InitializeUi expands the whole expert tree instead of
				// restoring an old layout.
				_dicTreeViewStateExpert = null;
				_dicTreeViewStateGroup = null;
				_dicTreeViewCheckedExpert = null;
				_dicTreeViewCheckedGroup = null;
				_tvVariants.Nodes.Clear();
				_tvGroups.Nodes.Clear();
				_tvExpert.Nodes.Clear();
				_tabControl.Enabled = false;
				_tslFilter.Image = Resources.imgLock16;
				_tslFilter.ToolTipText = null;
			}
			catch (Exception ex)
			{
				ILog logger = LogManager.GetLogger(GetType());
				logger.Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
			}
			finally
			{
				base.ResetUi();
			}
		}

		/// <summary>
		/// Syncs the shared ViewerSettings with the new model, then activates the services the
		/// trees need. For a non-default project the saved settings are pushed into the model; for
		/// the default project the model's current state is copied into the settings instead.
		/// </summary>
		protected override void OnModelLoaded(object sender, EventArgs<CityModel> e)
		{
			try
			{
				ViewerSettings settings = ViewerSettings.GetInstance();
				if (!Project.IsDefault)
				{
					_ctrlViewer.Runtime.Model.RenderHouses = settings.RenderHouses;
					_ctrlViewer.Runtime.Model.RenderTerrain = settings.RenderTerrain;
					// Raised with this form as sender, so other tools update while this form's own
					// VisibilityChanged ignores the event.
					_ctrlViewer.ToolInteropEvents.TryInvoke("Model.RenderHouses", this);
					_ctrlViewer.ToolInteropEvents.TryInvoke("Model.RenderTerrain", this);
					_ctrlViewer.Runtime.Model.ShowModelMaterials = settings.ShowMaterials;
					_ctrlViewer.Runtime.Model.ShowOverlayMaterials = settings.ShowMaterials;
					_ctrlViewer.Runtime.Model.ShowModelTextures = settings.ShowTextures;
					_ctrlViewer.Runtime.Model.ShowOverlayTextures = settings.ShowTextures;
				}
				else
				{
					settings.RenderHouses = _ctrlViewer.Runtime.Model.RenderHouses;
					settings.RenderTerrain = _ctrlViewer.Runtime.Model.RenderTerrain;
					// The single materials setting is true only when both model and overlay
					// materials are shown; textures below follow the same rule.
					settings.ShowMaterials = _ctrlViewer.Runtime.Model.ShowModelMaterials && _ctrlViewer.Runtime.Model.ShowOverlayMaterials;
					settings.ShowTextures = _ctrlViewer.Runtime.Model.ShowModelTextures && _ctrlViewer.Runtime.Model.ShowOverlayTextures;
				}

				// Services whose data are not loaded yet get a ready handler, which rebuilds the
				// trees once the point cloud or panoramas arrive.
				PointcloudService svcPointcloud = _ctrlViewer.Runtime.Model.ServiceManager.TryActivateService<PointcloudService>();
				if ((svcPointcloud != null) && !svcPointcloud.IsPointcloudLoaded)
				{
					svcPointcloud.PointcloudReady += PointcloudOrPanoramaReady;
				}
				PanoramaService svcPanorama = _ctrlViewer.Runtime.Model.ServiceManager.TryActivateService<PanoramaService>();
				if ((svcPanorama != null) && !svcPanorama.ArePanoramaPicturesLoaded)
				{
					svcPanorama.PanoramaReady += PointcloudOrPanoramaReady;
				}

				// A saved terrain texture number beyond the model's variant count falls back to 1.
				// For example, a saved 3 with a TerrainTextureVariantCount of 2 becomes 1.
				if (settings.RenderTerrainTextures > _ctrlViewer.Runtime.Model.TerrainTextureVariantCount)
				{
					settings.RenderTerrainTextures = 1;
				}
				// 0 means no terrain texture, and variant nodes use index + 1. The default project
				// only picks 1 or 0 from whether a texture was on; other projects select the saved
				// number directly.
				_ctrlViewer.Runtime.Model.SelectTerrainTextureVariant(Project.IsDefault
					? ((settings.RenderTerrainTextures > 0) ? 1 : 0)
					: settings.RenderTerrainTextures);

				// Saved geometry variant flags are applied only when their count matches the
				// model. For example, 3 saved flags with 4 model variants rebuild the settings
				// array from the model's current enabled flags instead.
				bool bResetVariants = true;
				if (!Project.IsDefault && (_ctrlViewer.Runtime.Model.GeometryVariantCount == settings.GeometryVariants.Length))
				{
					bResetVariants = false;
					for (int i = 0; i < settings.GeometryVariants.Length; i++)
					{
						_ctrlViewer.Runtime.Model.EnableGeometryVariant(i, settings.GeometryVariants[i]);
					}
				}
				if (bResetVariants)
				{
					settings.GeometryVariants = new bool[_ctrlViewer.Runtime.Model.GeometryVariantCount];
					for (int i = 0; i < settings.GeometryVariants.Length; i++)
					{
						settings.GeometryVariants[i] = _ctrlViewer.Runtime.Model.IsVariantEnabled(i);
					}
				}

				// Any of these can be null when the model lacks that service; every later user
				// checks for null.
				_svcFilter = e.Value.ServiceManager.TryActivateService<DisplayFilterService>();
				_svcOverlays = e.Value.ServiceManager.TryActivateService<OverlayService>();
				_svcFeature = e.Value.ServiceManager.TryActivateService<FeatureService>();
			}
			catch (Exception ex)
			{
				// Stops in the debugger when one is attached, then logs and reports the error as
				// the other handlers do.
				if (Debugger.IsAttached)
				{
					Debugger.Break();
				}
				ILog logger = LogManager.GetLogger(GetType());
				logger.Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex);
			}
			finally
			{
				// The base class load handling always runs, even after a failure above.
				base.OnModelLoaded(sender, e);
			}
		}

		/// <summary>
		/// One-shot handler for both the point cloud and the panorama service: it unsubscribes from
		/// whichever service raised it and, on success, rebuilds the expert and group trees while
		/// keeping their layout.
		/// </summary>
		private void PointcloudOrPanoramaReady(object sender, EventArgs<bool> eventArgs)
		{
			PanoramaService svcPanorama = sender as PanoramaService;
			if (svcPanorama != null)
			{
				svcPanorama.PanoramaReady -= PointcloudOrPanoramaReady;
			}
			PointcloudService svcPointcloud = sender as PointcloudService;
			if (svcPointcloud != null)
			{
				svcPointcloud.PointcloudReady -= PointcloudOrPanoramaReady;
			}
			if (eventArgs.Value)
			{
				if (InvokeRequired)
				{
					// Re-entered on the UI thread with a null sender, so neither cast matches and
					// nothing is unsubscribed a second time.
					BeginInvoke(new FuncIn<object, EventArgs<bool>>(PointcloudOrPanoramaReady), null, eventArgs);
					return;
				}
				// False keeps the existing dictionaries and adds the current layout to them, so
				// saved entries for nodes not built yet survive.
				SaveExpandedState(false);
				BuildExpertTree();
				BuildGroupTree();
				RestoreExpanedAndCheckedState(true, false);
			}
		}

		/// <summary>
		/// Group nodes and the overlay and filter services belong to the closed model, so they are
		/// dropped here.
		/// </summary>
		protected override void OnModelClosed(object sender, System.EventArgs e)
		{
			base.OnModelClosed(sender, e);
			_GroupNodes.Clear();
			_svcFilter = null;
			_svcOverlays = null;
		}

		/// <summary>
		/// Mirrors a visibility change raised by another tool onto the matching tracked check box.
		/// Events raised by this form, and events arriving while the model closes, are ignored.
		/// Each check box is set with _bFireModelVisibilityOnCheckedChange false, so
		/// OnAfterNodeCheck applies the state but raises no event back.
		/// </summary>
		private void VisibilityChanged(object sender, string key, object o)
		{
			if ((sender == this) || _ctrlViewerInterface.Runtime.IsModelClosing)
			{
				return;
			}

			foreach (var i in _listVisibilityNodes)
			{
				LayerSelectorForm.IntelligentTreeNodeTag t = i.Tag as LayerSelectorForm.IntelligentTreeNodeTag;
				// For example, key "Model.RenderTerrain" reaching the terrain node sets its check
				// box to the model's RenderTerrain.
				if ((t != null) && (t.value1 == LayerFunction.Terrain) && (key == "Model.RenderTerrain"))
				{
					_bFireModelVisibilityOnCheckedChange = false;
					i.Checked = _ctrlViewerInterface.Runtime.Model.RenderTerrain;
					_bFireModelVisibilityOnCheckedChange = true;
				}
				if ((t != null) && (t.value1 == LayerFunction.Buildings) && (key == "Model.RenderHouses"))
				{
					_bFireModelVisibilityOnCheckedChange = false;
					i.Checked = _ctrlViewerInterface.Runtime.Model.RenderHouses;
					_bFireModelVisibilityOnCheckedChange = true;
				}
				if ((t != null) && (t.value1 == LayerFunction.Pointcloud) && (key == "PointcloudService.RenderPointCloud"))
				{
					_bFireModelVisibilityOnCheckedChange = false;
					PointcloudService svc = _ctrlViewerInterface.Runtime.Model.ServiceManager.TryActivateService<PointcloudService>();
					if (svc!=null)
					{
						i.Checked = svc.RenderPointCloud;
					}
					_bFireModelVisibilityOnCheckedChange = true;
				}
				if ((t != null) && (t.value1 == LayerFunction.Panorama) && (key == "PanoramaService.RenderPlaceMarks"))
				{
					_bFireModelVisibilityOnCheckedChange = false;
					PanoramaService svc = _ctrlViewerInterface.Runtime.Model.ServiceManager.TryActivateService<PanoramaService>();
					if (svc != null)
					{
						i.Checked = svc.RenderPlaceMarks;
					}
					_bFireModelVisibilityOnCheckedChange = true;
				}
				if ((t != null) && (t.value1 == LayerFunction.OverlayStatic) && (key == "Overlay.Static"))
				{
					_bFireModelVisibilityOnCheckedChange = false;
					_bFireModelVisibilityOnCheckedChange = true;
				}
				// The payload for this key is a pair of the overlay prototype and its new
				// visibility; only the child node whose prototype matches is updated.
				if ((t != null) && (t.value1 == LayerFunction.OverlayUser) && (key == "Overlay.User"))
				{
					_bFireModelVisibilityOnCheckedChange = false;
					Pair<OverlayPrototype, bool> src = (Pair<OverlayPrototype, bool>)o;
					foreach (IntelligentTreeNode n in i.Nodes)
					{
						t = (LayerSelectorForm.IntelligentTreeNodeTag)n.Tag;
						// A tag that holds only a prototype name is resolved here by matching
						// against the service's overlays, and the result is stored in the tag for
						// later calls.
						if ((t.value2 == null) && (t.Value2String != null))
						{
							foreach (var kvp in _svcOverlays.Overlays)
							{
								if (kvp.Key.Name == t.Value2String)
								{
									t.value2 = kvp.Key;
									break;
								}
							}
						}
						if ((t.value2 != null) && (((OverlayPrototype)t.value2) == src.value1))
						{
							// Turning off _bCheckNodeChildrenAfter makes OnAfterNodeCheck skip
							// this change entirely, because the overlays already have the
							// visibility being shown.
							_bCheckNodeChildrenAfter = false;
							n.Checked = src.value2;
							_bCheckNodeChildrenAfter = true;
						}
					}
					_bFireModelVisibilityOnCheckedChange = true;
				}
				// The tag's Triple carries the feature layer index as its third value, and the
				// check box reads that layer's current visibility from the service.
				if ((t != null) && (t.value1 == LayerFunction.VectorLayer) && (key == "FeatureService.LayerVisible"))
				{
					_bFireModelVisibilityOnCheckedChange = false;
					if ((_svcFeature != null) && (t.value2 != null))
					{
						Triple<string, bool, int> src = (Triple<string, bool, int>)t.value2;
						i.Checked = _svcFeature.IsFeatureLayerVisible(src.value3);
					}
					_bFireModelVisibilityOnCheckedChange = true;
				}
			}
		}

		/// <summary>
		/// Adds one check node per object type of the filter's variant at iVariant, checked when a
		/// type rendering filter is set for it, and recurses into sub types. It indexes
		/// VariantTypes directly with iVariant.
		/// </summary>
		private void AddTypesToVariantNode(IntelligentTreeNode nodeVariant, int iVariant)
		{
			if (_svcFilter != null && _svcFilter.VariantCount > 0)
			{
				foreach (ObjType objectType in _svcFilter.VariantTypes[iVariant].ObjTypes)
				{
					var tagType = new IntelligentTreeNodeTag(LayerFunction.Type, objectType);
					new ObjectType((objectType.typebits));

					IntelligentTreeNode nodeType = new IntelligentTreeNode(objectType.name,5, 5,
                        IntelligentTreeNode.NodeType.CheckNode, tagType, _svcFilter.IsTypeRenderingFilterSet(iVariant, objectType.name));
					nodeVariant.Nodes.Add(nodeType);

					AddTypeChildTypes(nodeType, objectType, iVariant);
				}
			}
		}

		/// <summary>
		/// Recursively adds sub type nodes; each is checked by the filter state queried with its
		/// immediate parent type name and its own name.
		/// </summary>
		private void AddTypeChildTypes(IntelligentTreeNode nodeType, ObjType type, int iVariant)
		{
			if ((_svcFilter != null) && (type != null) && (type.SubTypes != null))
			{
				foreach (Shared.CCF3.ObjType subTytype in type.SubTypes)
				{
					var tagSubType = new IntelligentTreeNodeTag(LayerFunction.Type, subTytype);
					IntelligentTreeNode nodeSubType = new IntelligentTreeNode(subTytype.name,5, 5,
                        IntelligentTreeNode.NodeType.CheckNode, tagSubType, _svcFilter.IsTypeRenderingFilterSet(iVariant, type.name, subTytype.name));
					nodeType.Nodes.Add(nodeSubType);

					AddTypeChildTypes(nodeSubType, subTytype, iVariant);
				}
			}
		}

		/// <summary>
		/// Builds the variants tab as one radio list that merges geometry and terrain texture
		/// variants of the same name. Each tag holds a Pair&lt;int&gt; of the geometry variant
		/// index and the terrain texture number (index + 1), with -1 for a part the entry lacks.
		/// </summary>
		private void BuildSimpleTree()
		{
			if (!_ctrlViewerInterface.Runtime.IsModelLoaded)
			{
				return;
			}

			CityModel model = _ctrlViewerInterface.Runtime.Model;

			IntelligentTreeView tvSimple = _tvVariants;
			tvSimple.BeginUpdate();

			tvSimple.Nodes.Clear();
			if (model.IsCcf3)
			{
				IDictionary<string, IntelligentTreeNodeTag> dic = new Dictionary<string, IntelligentTreeNodeTag>();

				// Geometry variant 0 is never listed; the SimpleVariant case of OnAfterNodeCheck
				// keeps it enabled instead.
				for (int i = 1; i < model.GeometryVariantCount; i++)
				{
					string strVariantName = model.GetGeometryVariantName(i);
					Pair<int> v = new Pair<int>(i, -1);
					LayerSelectorForm.IntelligentTreeNodeTag tag;
					tag = new LayerSelectorForm.IntelligentTreeNodeTag(LayerFunction.SimpleVariant, v);
					// Dictionary.Add throws on a duplicate key, so two geometry variants with the
					// same name end the build in an exception.
					dic.Add(strVariantName, tag);
				}

				for (int i = 0; i < model.TerrainTextureVariantCount; i++)
				{
					string strVariantName = model.GetTerrainTextureVariantName(i);
					// Example: geometry variant 1 "A", terrain textures "COMMON", "A", "B" give
					// "A" with (1, 2) and "B" with (-1, 3), while "COMMON" is skipped. A terrain
					// name already used by a geometry variant is merged before that COMMON check.
					if (dic.ContainsKey(strVariantName))
					{
						var tagExisting = dic[strVariantName];
						((Pair<int>)(tagExisting.value2)).value2 = i + 1;
						continue;
					}
					if (strVariantName == "COMMON")
					{
						continue;
					}
					Pair<int> v = new Pair<int>(-1, i + 1);
					LayerSelectorForm.IntelligentTreeNodeTag tag;
					tag = new LayerSelectorForm.IntelligentTreeNodeTag(LayerFunction.SimpleVariant, v);
					dic.Add(strVariantName, tag);
				}
				// Each entry is paired with its terrain texture number, -1 for geometry-only
				// entries, for the Sort that follows.
				var result = new List<TaggedObject<int, KeyValuePair<string, IntelligentTreeNodeTag>>>(dic.Count);
				foreach (KeyValuePair<string, IntelligentTreeNodeTag> k in dic)
				{
					result.Add(new TaggedObject<int, KeyValuePair<string, IntelligentTreeNodeTag>>(((Pair<int>)k.Value.value2).value2, k));
				}
				result.Sort();
				IntelligentTreeNode ntVariants = new IntelligentTreeNode(Resources.strLayerVariants,0, 0,
                    IntelligentTreeNode.NodeType.FolderNode, null, model.IsAnyVariantEnabled);
				tvSimple.Nodes.Add(ntVariants);
				foreach (var r in result)
				{
					KeyValuePair<string, IntelligentTreeNodeTag> o = r.Tag;
					string strVariantName = o.Key;
					LayerSelectorForm.IntelligentTreeNodeTag tag = o.Value;
					bool bChecked = false;
					Pair<int> varTag = (Pair<int>)(o.Value.value2);
					// An entry is checked only when its geometry part is enabled (or absent) and
					// its terrain part is the selected texture (or absent). For example, (1, 2) is
					// checked when variant 1 is enabled and SelectedTerrainTextureVariant is 2.
					bool bChecked1 = (varTag.value1 < 0) || model.IsVariantEnabled(varTag.value1);
					bChecked = (varTag.value2 < 0) || (model.SelectedTerrainTextureVariant == varTag.value2);
					bool bTagChecked = bChecked1 && bChecked;
					IntelligentTreeNode nt = new IntelligentTreeNode(strVariantName,0, 0,
                        IntelligentTreeNode.NodeType.RadioNode, tag, bTagChecked);
					// The node is not in a tree yet, so no AfterCheck has fired for it; calling
					// the handler directly pushes the entry's state into the model and the
					// settings.
					OnAfterNodeCheck(this, new TreeViewEventArgs(nt));
					ntVariants.Nodes.Add(nt);
				}
			}
			tvSimple.EndUpdate();
			tvSimple.ExpandAll();
		}

		/// <summary>
		/// The expert tree must be built first, because BuildGroupTree resolves each group member
		/// by looking it up in _tvExpert.
		/// </summary>
		private void BuildTrees()
		{
			BuildExpertTree();
			BuildGroupTree();
			BuildSimpleTree();
		}

		/// <summary>
		/// Clears and rebuilds the expert tree and the visibility node list from the model and its
		/// services. It builds, in order, the geometry section, point cloud and panorama, overlays,
		/// vector data, and textures and materials.
		/// </summary>
		private void BuildExpertTree()
		{
			if (!_ctrlViewerInterface.Runtime.IsModelLoaded)
			{
				return;
			}

			CityModel model = _ctrlViewerInterface.Runtime.Model;

			_tvExpert.BeginUpdate();

			_tvExpert.Nodes.Clear();
			_listVisibilityNodes.Clear();
			if (model.IsCcf3)
			{
				//Lod 0
				IntelligentTreeNode tnGeometry = new IntelligentTreeNode(Resources.strLayerGeometry,0, 0,
                    IntelligentTreeNode.NodeType.CheckNode, null, model.IsAnyVariantEnabled);
				_tvExpert.Nodes.Add(tnGeometry);

				// Terrain and buildings nodes are tracked so external RenderTerrain and
				// RenderHouses changes update them.
				var tagTerrain = new IntelligentTreeNodeTag(LayerFunction.Terrain, null);
				IntelligentTreeNode ntTerrain = new IntelligentTreeNode(Resources.strLayerTerrain,0, 0,
                    IntelligentTreeNode.NodeType.CheckNode, tagTerrain, _ctrlViewerInterface.Runtime.Model.RenderTerrain);
				_listVisibilityNodes.Add(ntTerrain);
				tnGeometry.Nodes.Add(ntTerrain);

				var tagLod1 = new IntelligentTreeNodeTag(LayerFunction.Buildings, null);
				var ntLod1 = new IntelligentTreeNode(Resources.strLayerBuildings,0, 0,
                    IntelligentTreeNode.NodeType.CheckNode, tagLod1, _ctrlViewerInterface.Runtime.Model.RenderHouses);
				_listVisibilityNodes.Add(ntLod1);
				tnGeometry.Nodes.Add(ntLod1);

				//Lod1
				if ((model.GeometryVariantCount > 1) || ((_svcFilter != null) && _svcFilter.VariantCount > 0))
				{
					// This folder node carries the Buildings tag, so checking or unchecking it
					// reaches the RenderHouses case of OnAfterNodeCheck.
					var ntVariants = new IntelligentTreeNode(Resources.strLayerVariants,0, 0,
                        IntelligentTreeNode.NodeType.CheckNode, tagLod1, true);
					tnGeometry.Nodes.Add(ntVariants);

					//Variants der Häuser
					for (int i = 0; i < model.GeometryVariantCount; i++)
					{
						LayerSelectorForm.IntelligentTreeNodeTag tagVariant = new LayerSelectorForm.IntelligentTreeNodeTag(LayerFunction.GeometryVariant, i);

						string name;
						// The COMMON variant is left out when it is empty and otherwise shown
						// under a localized name.
						if (model.GetGeometryVariantName(i) == "COMMON")
						{
							if (model.GeometryVariantCommonIsEmpty)
							{
								continue;
							}
							name = Resources.strLayerCommonVariant;
						}
						else
						{
							name = model.GetGeometryVariantName(i);
						}
						IntelligentTreeNode nodeVariant = new IntelligentTreeNode(name, 0, 0,
                            IntelligentTreeNode.NodeType.CheckNode, tagVariant, model.IsVariantEnabled(i));
						ntVariants.Nodes.Add(nodeVariant);

						//Types
						AddTypesToVariantNode(nodeVariant, i);
					}
				}
			}
                        // Services whose data are not loaded yet are treated as absent here;
                        // PointcloudOrPanoramaReady triggers a rebuild once they load.
                        PointcloudService svcPointcloud = _ctrlViewerInterface.Runtime.Model.ServiceManager.TryActivateService<PointcloudService>();
			PanoramaService svcPanorama = _ctrlViewerInterface.Runtime.Model.ServiceManager.TryActivateService<PanoramaService>();
			if ((svcPointcloud != null) && !svcPointcloud.IsPointcloudLoaded)
			{
				svcPointcloud = null;
			}
			if ((svcPanorama != null) && !svcPanorama.ArePanoramaPicturesLoaded)
			{
				svcPanorama = null;
			}
			if ((svcPointcloud!=null) || (svcPanorama!=null))
			{
				IntelligentTreeNode ntPC = new IntelligentTreeNode(Resources.strLayerPointcloud + " & " + Resources.strLayerPanorama,
					7, 7, IntelligentTreeNode.NodeType.CheckNode, null, true);
				_tvExpert.Nodes.Add(ntPC);
				if (svcPointcloud!=null)
				{
					LayerSelectorForm.IntelligentTreeNodeTag tag = new LayerSelectorForm.IntelligentTreeNodeTag(LayerFunction.Pointcloud, null);
					IntelligentTreeNode ntChild = new IntelligentTreeNode(Resources.strLayerPointcloud, 8, 8,
                        IntelligentTreeNode.NodeType.CheckNode, tag, svcPointcloud.RenderPointCloud);
					_listVisibilityNodes.Add(ntChild);
					ntPC.Nodes.Add(ntChild);
				}
				if (svcPanorama != null)
				{
					LayerSelectorForm.IntelligentTreeNodeTag tag = new LayerSelectorForm.IntelligentTreeNodeTag(LayerFunction.Panorama, null);
					IntelligentTreeNode ntChild = new IntelligentTreeNode(Resources.strLayerPanorama, 9, 9,
                        IntelligentTreeNode.NodeType.CheckNode, tag, svcPanorama.RenderPlaceMarks);
					_listVisibilityNodes.Add(ntChild);
					ntPC.Nodes.Add(ntChild);
				}
			}

			//Overlays
			if (_svcOverlays != null)
			{
				// Static overlay prototypes are sorted by name with NaturalComparer before their
				// nodes are created.
				ReadOnlyDictionary<OverlayPrototype, IList<Overlay>> overlays = _svcOverlays.Overlays;
				IList<OverlayService.StaticPrototype> staticOverlays = _svcOverlays.StaticOverlays;
				List<TaggedObject<string, OverlayService.StaticPrototype>> tos = new List<TaggedObject<string, OverlayService.StaticPrototype>>(staticOverlays.Count);
				foreach (OverlayService.StaticPrototype p in staticOverlays)
				{
					tos.Add(new TaggedObject<string, OverlayService.StaticPrototype>(p.Name, p));
				}
				tos.Sort(new NaturalComparer<TaggedObject<string, OverlayService.StaticPrototype>>());
				staticOverlays = new List<OverlayService.StaticPrototype>(tos.Count);
				foreach (var t in tos)
				{
					staticOverlays.Add(t.Tag);
				}

				IntelligentTreeNode ntRoot = null;
				// The shared overlays root exists only when there are static or user overlays, and
				// the two blocks below run only under the same conditions, so ntRoot is set
				// whenever they add to it.
				if ((overlays.Count > 0) || (staticOverlays.Count > 0))
				{
					ntRoot = new IntelligentTreeNode(Resources.strLayerOverlays, 
                        6, 6, IntelligentTreeNode.NodeType.CheckNode, null, true);
					_tvExpert.Nodes.Add(ntRoot);
				}
				if (staticOverlays.Count > 0)
				{
					LayerSelectorForm.IntelligentTreeNodeTag tag = new LayerSelectorForm.IntelligentTreeNodeTag(LayerFunction.OverlayStatic, null);
					IntelligentTreeNode ntParent = new IntelligentTreeNode(Resources.strLayerOverlaysStatic, 6, 6,
                        IntelligentTreeNode.NodeType.CheckNode, tag, true);
					_listVisibilityNodes.Add(ntParent);
					ntRoot.Nodes.Add(ntParent);

					foreach (var proto in staticOverlays)
					{
						tag = new LayerSelectorForm.IntelligentTreeNodeTag(LayerFunction.OverlayStatic, proto);
						IntelligentTreeNode ntChild = new IntelligentTreeNode(proto.Name, 6, 6,
                            IntelligentTreeNode.NodeType.CheckNode, tag, proto.Visible);
						ntParent.Nodes.Add(ntChild);
					}
				}
				if (overlays.Count > 0)
				{
					LayerSelectorForm.IntelligentTreeNodeTag tag = new LayerSelectorForm.IntelligentTreeNodeTag(LayerFunction.OverlayUser, null);
					IntelligentTreeNode ntParent = new IntelligentTreeNode(Resources.strLayerOverlaysUser, 6, 6,
                        IntelligentTreeNode.NodeType.CheckNode, tag, true);
					_listVisibilityNodes.Add(ntParent);
					ntRoot.Nodes.Add(ntParent);

					foreach (var kvp in overlays)
					{
						OverlayPrototype proto = kvp.Key;
						// Renaming a prototype renames its node through
						// OnUserPrototypeOnNameChanged.
						proto.NameChanged += OnUserPrototypeOnNameChanged;
						proto.Disposed += OnUserPrototypeOnDisposed;
						IList<Overlay> overlist = kvp.Value;
						// A user overlay node is checked when any overlay of its prototype is
						// visible. For example, three overlays with one visible give a checked
						// node.
						bool bChecked = false;
						foreach (Overlay p in overlist)
						{
							if (p.Visible)
							{
								bChecked = true;
								break;
							}
						}
						tag = new LayerSelectorForm.IntelligentTreeNodeTag(LayerFunction.OverlayUser, proto);
						IntelligentTreeNode ntChild = new IntelligentTreeNode(proto.Name,6,6,
                            IntelligentTreeNode.NodeType.CheckNode, tag, bChecked);
						ntParent.Nodes.Add(ntChild);
					}
				}
				// The root is opened and its children closed. Default states are recorded only for
				// nodes that have no saved entry, so the restore after a rebuild keeps an existing
				// layout and otherwise shows the root open and its children closed.
				if (ntRoot != null)
				{
					ntRoot.ExpandAll();
					if (_dicTreeViewStateExpert != null && !_dicTreeViewStateExpert.ContainsKey(ntRoot.Text))
					{
						_dicTreeViewStateExpert[ntRoot.Text] = true;
					}
					foreach (TreeNode n in ntRoot.Nodes)
					{
						n.Collapse(true);
						if (_dicTreeViewStateExpert != null && !_dicTreeViewStateExpert.ContainsKey(n.Text))
						{
							_dicTreeViewStateExpert[n.Text] = false;
						}
					}
				}
			}

			//Vektordaten
			if ((_svcFeature != null))
			{
				// Each vector layer becomes a Triple of name, visibility and index;
				// OnAfterNodeCheck later uses the index to switch that layer.
				int cLayers = _svcFeature.GetFeatureLayerCount();
				List<Triple<string, bool, int>> sources = new List<Triple<string, bool, int>>();
				for (int i = 0; i < cLayers; i++)
				{
					sources.Add(new Triple<string, bool,int>(_svcFeature.GetFeatureLayerName(i),
						_svcFeature.IsFeatureLayerVisible(i), i));
				}
				if (sources.Count > 0)
				{
					IntelligentTreeNode ntSource = new IntelligentTreeNode(Resources.strLayerVectordata, 6, 6,
                        IntelligentTreeNode.NodeType.CheckNode, null, true);
					// This parent has no tag, so VisibilityChanged passes over it and only its
					// tagged children are updated.
					_listVisibilityNodes.Add(ntSource);
					_tvExpert.Nodes.Add(ntSource);

					foreach (var proto in sources)
					{
						var tag = new LayerSelectorForm.IntelligentTreeNodeTag(LayerFunction.VectorLayer, proto);
						IntelligentTreeNode ntChild = new IntelligentTreeNode(proto.value1, 6, 6,
                            IntelligentTreeNode.NodeType.CheckNode, tag, proto.value2);
						ntSource.Nodes.Add(ntChild);

						_listVisibilityNodes.Add(ntChild);
					}
					if (ntSource != null)
					{
						ntSource.ExpandAll();
						if (_dicTreeViewStateExpert != null && !_dicTreeViewStateExpert.ContainsKey(ntSource.Text))
						{
							_dicTreeViewStateExpert[ntSource.Text] = true;
						}
						foreach (TreeNode n in ntSource.Nodes)
						{
							n.Collapse(true);
							if (_dicTreeViewStateExpert != null && !_dicTreeViewStateExpert.ContainsKey(n.Text))
							{
								_dicTreeViewStateExpert[n.Text] = false;
							}
						}
					}
				}
			}

			//Texturen
			if (model.IsCcf3)
			{
				// The texture folder is checked when any texture or material display is on, or a
				// terrain texture variant is selected.
				bool bTextures = ((model.ShowModelTextures || model.ShowModelMaterials) || 
					((model.TerrainTextureVariantCount > 0) && (model.SelectedTerrainTextureVariant > 0))) 
					|| (model.ShowOverlayTextures || model.ShowOverlayMaterials);
				if (model.HasTextures)
				{
					//Texturen
					IntelligentTreeNode ntTextures = new IntelligentTreeNode(Resources.strLayerTextures,1, 1,
                        IntelligentTreeNode.NodeType.CheckNode, null, bTextures);
					_tvExpert.Nodes.Add(ntTextures);

					//Texturen an Objekten
					if (model.HasObjectTextures || model.HasOverlayTextures)
					{
						var tag = new IntelligentTreeNodeTag(LayerFunction.ObjectTextures, null);
						ntTextures.Nodes.Add(
							new IntelligentTreeNode(Resources.strLayerObjectTextures,2, 2,
                            IntelligentTreeNode.NodeType.CheckNode, tag,model.ShowModelTextures || model.ShowOverlayTextures));
					}
					//Terrain-Textures
					if (model.HasTerrainTextures)
					{
						// Terrain texture number 0 means none, so this node is checked whenever
						// any variant is selected.
						bTextures = (model.SelectedTerrainTextureVariant != 0);
						var tag = new IntelligentTreeNodeTag(LayerFunction.TerrainTextures, null);
						IntelligentTreeNode ntTerrain = new IntelligentTreeNode(Resources.strLayerTerrainTextures, 3, 3,
                            IntelligentTreeNode.NodeType.CheckNode, tag, bTextures);
						ntTextures.Nodes.Add(ntTerrain);

						// Radio children carry index + 1. For example, the first variant carries
						// 1, and checking it calls SelectTerrainTextureVariant(1).
						for (int i = 0; i < model.TerrainTextureVariantCount; i++)
						{
							bTextures = (model.SelectedTerrainTextureVariant == (i + 1));
							var tagChild = new IntelligentTreeNodeTag(LayerFunction.TerrainTextureVariant, (i + 1));

							string name = model.GetTerrainTextureVariantName(i);
							if (name == "COMMON")
							{
								name = Resources.strLayerTextures;
							}
							IntelligentTreeNode ntChild = new IntelligentTreeNode(name,3, 3,
                                IntelligentTreeNode.NodeType.RadioNode, tagChild, bTextures);
							ntTerrain.Nodes.Add(ntChild);
						}
					}
				}
				//Materials
				if (model.HasMaterials)
				{
					var tag = new IntelligentTreeNodeTag(LayerFunction.ObjectMaterials, null);
					_tvExpert.Nodes.Add(
						new IntelligentTreeNode(Resources.strLayerObjectMaterials,4, 4,
                        IntelligentTreeNode.NodeType.CheckNode, tag, model.ShowModelMaterials || model.ShowOverlayMaterials));
				}
			}
			else
			{
				// Models that are not CCF3 get a single textures node that switches object
				// textures.
				var tag = new IntelligentTreeNodeTag(LayerFunction.ObjectTextures, null);
				IntelligentTreeNode ntTextures = new IntelligentTreeNode(Resources.strLayerTextures,1, 1,
                    IntelligentTreeNode.NodeType.CheckNode, tag, model.ShowModelTextures || model.ShowModelTextures);
				_tvExpert.Nodes.Add(ntTextures);
			}
			_tvExpert.EndUpdate();
		}

		private void ObTabSelecting(object sender, TabControlCancelEventArgs e)
		{
		}

		private void ObTabSelectedIndexChanged(object sender, System.EventArgs e)
		{

			if(_tabControl.SelectedTab != _tabExpert && _tabControl.SelectedTab != _tabVariants)
			{
				TabPage page = _tabControl.SelectedTab;
				TabPage page2 = _tabGroups;
			}
		}

		/// <summary>
		/// Searches every root of the given tree depth first and returns the first node whose text
		/// and function match; with duplicate names the earliest node in tree order wins.
		/// </summary>
		private IntelligentTreeNode FindNode(IntelligentTreeView tvVariants, string name, LayerFunction function)
		{
			foreach (var o in tvVariants.Nodes)
			{
				IntelligentTreeNode n = FindNodeRecursively(name, function, (IntelligentTreeNode)o);
				if (n != null)
				{
					return n;
				}
			}
			return null;
		}
		private IntelligentTreeNode FindNodeRecursively(string name, LayerFunction function, IntelligentTreeNode tn)
		{
			// A tagged node matches only by its function, and an untagged node matches only when
			// NoFunction is asked for.
			if (tn.Text == name)
			{
				if (tn.Tag != null)
				{
					var tag = tn.Tag as LayerSelectorForm.IntelligentTreeNodeTag;
					if ((tag != null) && (tag.value1 == function))
					{
						return tn;
					}
				}
				else if (function == LayerFunction.NoFunction)
				{
					return tn;
				}
			}
			foreach (var o in tn.Nodes)
			{
				IntelligentTreeNode tChild = (IntelligentTreeNode)o;
				IntelligentTreeNode n = FindNodeRecursively(name, function, tChild);
				if (n != null)
				{
					return n;
				}
			}
			return null;
		}

		/// <summary>
		/// Tells by reference whether n is root or lies anywhere below it.
		/// </summary>
		private bool FindNodeRecursively(IntelligentTreeNode root, IntelligentTreeNode n)
		{
			if (root == n)
			{
				return true;
			}
			foreach (var c in root.Nodes)
			{
				var t = c as IntelligentTreeNode;
				if (t != null)
				{
					if (FindNodeRecursively(t, n))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Removes n wherever it occurs below root, but returns true only when n was a direct child
		/// of root; removals found by the recursion are not reported.
		/// </summary>
		private bool RemoveNodeRecursively(IntelligentTreeNode root, IntelligentTreeNode n)
		{
			bool b = false;
			foreach (TreeNode c in root.Nodes)
			{
				if (c == n)
				{
					root.Nodes.Remove(c);
					b = true;
					break;
				}
			}
			foreach (var c in root.Nodes)
			{
				var t = c as IntelligentTreeNode;
				if (t != null)
				{
					RemoveNodeRecursively(t, n);
				}
			}
			return b;
		}

		/// <summary>
		/// Records the expanded and checked state of the expert and group trees and their scroll
		/// anchors. With true all four dictionaries are replaced and assigned to _settings; with
		/// false a missing dictionary is created, and otherwise the existing ones are updated, so
		/// entries for nodes that are gone stay.
		/// </summary>
		private void SaveExpandedState(bool bCreateNewDictionarys)
        {
            if ((_dicTreeViewStateExpert == null || _settings.TreeState == null) || bCreateNewDictionarys)
            {
                _settings.TreeState = _dicTreeViewStateExpert = new Dictionary<string, bool>();
            }
            foreach (TreeNode nodeRoot in _tvExpert.Nodes)
            {
                ExpanedStatusRecursively((IntelligentTreeNode)nodeRoot, _dicTreeViewStateExpert, true);
            }
            if ((_dicTreeViewStateGroup == null || _settings.TreeStateGroup == null) || bCreateNewDictionarys)
            {
                _settings.TreeStateGroup = _dicTreeViewStateGroup = new Dictionary<string, bool>();
            }
            foreach (TreeNode nodeRoot in _tvGroups.Nodes)
            {
                ExpanedStatusRecursively((IntelligentTreeNode)nodeRoot, _dicTreeViewStateGroup, true);
            }

            if ((_dicTreeViewCheckedExpert == null || _settings.TreeStateChecked == null) || bCreateNewDictionarys)
            {
                _settings.TreeStateChecked = _dicTreeViewCheckedExpert = new Dictionary<string, bool>();
            }
            foreach (TreeNode nodeRoot in _tvExpert.Nodes)
            {
                CheckedStatusRecursively((IntelligentTreeNode)nodeRoot, _dicTreeViewCheckedExpert, true);
            }
            if ((_dicTreeViewCheckedGroup == null || _settings.TreeStateGroupChecked == null) || bCreateNewDictionarys)
            {
                _settings.TreeStateGroupChecked = _dicTreeViewCheckedGroup = new Dictionary<string, bool>();
            }
            foreach (TreeNode nodeRoot in _tvGroups.Nodes)
            {
                CheckedStatusRecursively((IntelligentTreeNode)nodeRoot, _dicTreeViewCheckedGroup, true);
            }

            _savedExpertTopNode = (IntelligentTreeNode)_tvExpert.TopNode;
            _savedGroupsTopNode = (IntelligentTreeNode)_tvGroups.TopNode;
        }

        /// <summary>restores the expanded/checked-states of the iTreeNodes</summary>
        /// <param name="bClearExpandedState">if true, clears the expanded status, so that the treenodes are collapsed</param>
        /// <param name="bClearCheckedState">if true, clears the checked status, so that nothing is checked</param>
        private void RestoreExpanedAndCheckedState(bool bClearExpandedState, bool bClearCheckedState)
        {
            // Restoring a checked state sets Checked, which raises AfterCheck, so OnAfterNodeCheck
            // pushes the saved visibility to the overlays and feature layers.
            if (_dicTreeViewStateExpert != null)
            {
                foreach (TreeNode nodeRoot in _tvExpert.Nodes)
                {
                    ExpanedStatusRecursively((IntelligentTreeNode)nodeRoot, _dicTreeViewStateExpert, false);
                }
            }
            if (_dicTreeViewStateGroup != null)
            {
                foreach (TreeNode nodeRoot in _tvGroups.Nodes)
                {
                    ExpanedStatusRecursively((IntelligentTreeNode)nodeRoot, _dicTreeViewStateGroup, false);
                }
            }

            if (_dicTreeViewCheckedExpert != null)
            {
                foreach (TreeNode nodeRoot in _tvExpert.Nodes)
                {
                    CheckedStatusRecursively((IntelligentTreeNode)nodeRoot, _dicTreeViewCheckedExpert, false);
                }
            }
            if (_dicTreeViewCheckedGroup != null)
            {
                foreach (TreeNode nodeRoot in _tvGroups.Nodes)
                {
                    CheckedStatusRecursively((IntelligentTreeNode)nodeRoot, _dicTreeViewCheckedGroup, false);
                }
            }

            // Cleared expanded dictionaries make the next BuildExpertTree skip its defaults and
            // the next InitializeUi expand everything.
            if (bClearExpandedState)
            {
                _dicTreeViewStateExpert = null;
                _dicTreeViewStateGroup = null;
            }
            if (bClearCheckedState)
            {
                _dicTreeViewCheckedExpert = null;
                _dicTreeViewCheckedGroup = null;
            }

            // The rebuilt tree holds new node objects, so the anchor is found again by text and
            // function.
            if (_savedExpertTopNode != null)
            {
                var tag = _savedExpertTopNode.Tag as LayerSelectorForm.IntelligentTreeNodeTag;
                IntelligentTreeNode n = FindNode(_tvExpert, _savedExpertTopNode.Text, (tag != null) ? tag.value1 : LayerFunction.NoFunction);
                _tvExpert.TopNode = n;
            }

            if (_savedGroupsTopNode != null)
            {
                var tag = _savedGroupsTopNode.Tag as LayerSelectorForm.IntelligentTreeNodeTag;
                IntelligentTreeNode n = FindNode(_tvGroups, _savedGroupsTopNode.Text, (tag != null) ? tag.value1 : LayerFunction.NoFunction);
                _tvGroups.TopNode = n;
            }
        }



        /// <summary>
        /// Walks children before the parent. When saving, only nodes that have children are
        /// recorded; leaves fall into the restore branch even then. Nodes with the same text share
        /// one key, so the last one visited sets the saved value.
        /// </summary>
        private static void ExpanedStatusRecursively(IntelligentTreeNode itn, Dictionary<string, bool> dicStatus, bool SaveOrRestoreState)
        {
            if (itn == null)
            {
                return;
            }
            foreach (var o in itn.Nodes)
            {
                ExpanedStatusRecursively((IntelligentTreeNode)o, dicStatus, SaveOrRestoreState);
            }
            if (SaveOrRestoreState && itn.Nodes.Count > 0)
            {
                dicStatus[itn.Text] = itn.IsExpanded;
            }
            else
            {
                bool bStatus;
                if (dicStatus.TryGetValue(itn.Text, out bStatus))
                {
                    if (bStatus)
                    {
                        itn.Expand();
                    }
                    else
                    {
                        itn.Collapse(true);
                    }
                }
                else
                {
                    // A node with no saved entry is collapsed, so new nodes appear closed unless
                    // BuildExpertTree recorded a default for them.
                    itn.Collapse(true);
                }
            }
        }

        /// <summary>
        /// Only overlay and vector layer nodes are saved and restored; every other check box is
        /// taken from the model when the tree is built.
        /// </summary>
        private static void CheckedStatusRecursively(IntelligentTreeNode itn, Dictionary<string, bool> dicStatus, bool SaveOrRestoreState)
        {
            if (itn == null)
            {
                return;
            }

            foreach (var o in itn.Nodes)
            {
                CheckedStatusRecursively((IntelligentTreeNode)o, dicStatus, SaveOrRestoreState);
            }

            var tag = itn.Tag as LayerSelectorForm.IntelligentTreeNodeTag;
            if (tag == null)
            {
                return;
            }
            switch (tag.value1)
            {
                case LayerFunction.OverlayStatic:
                case LayerFunction.OverlayUser:
                case LayerFunction.VectorLayer:
                    break;
                default:
                    return;
            }
            if (SaveOrRestoreState)
            {
                dicStatus[itn.Text] = itn.Checked;
            }
            else
            {
                bool bStatus;
                if (dicStatus.TryGetValue(itn.Text, out bStatus))
                {
                        // Setting Checked raises AfterCheck, which applies the restored state to
                        // the overlay or feature layer.
                        itn.Checked = bStatus;
                }
            }
        }

        /// <summary>
        /// Shows the layer context menu at the clicked point on a right click; OnContextMenuOpening
        /// decides what it contains or cancels it.
        /// </summary>
        private void OnNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    Point p = ((Control)sender).PointToScreen(new Point(e.X, e.Y));
                    _cmLayer.Show(p.X, p.Y);
                }
            }
            catch (Exception ex)
            {
                ILog logger = LogManager.GetLogger(GetType());
                logger.Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
            }
        }
		/// <summary>
		/// Applies a check change to whatever the node's tag names, keeps ViewerSettings in step
		/// and raises the matching interop event. It handles all three trees, and BuildSimpleTree
		/// also calls it directly. A tag of another type makes the cast throw, and the error is
		/// logged and shown.
		/// </summary>
		private void OnAfterNodeCheck(object sender, TreeViewEventArgs e)
		{
			if (!_bCheckNodeChildrenAfter)
			{
				return;
			}
			try
			{
				if (e.Node is IntelligentTreeNode)
				{
					// ViewerSettings is updated together with the model so OnModelLoaded can
					// restore the choice for the next model.
					ViewerSettings settings = ViewerSettings.GetInstance();
					IntelligentTreeNode n = (IntelligentTreeNode)e.Node;
					if (n.Tag != null)
					{
						var tag = (LayerSelectorForm.IntelligentTreeNodeTag)n.Tag;
						switch (tag.value1)
						{
							case LayerFunction.ObjectTextures:
								_ctrlViewerInterface.Runtime.Model.ShowModelTextures = n.Checked;
								_ctrlViewerInterface.Runtime.Model.ShowOverlayTextures = n.Checked;
								settings.ShowTextures = n.Checked;
								break;
							case LayerFunction.ObjectMaterials:
								_ctrlViewerInterface.Runtime.Model.ShowModelMaterials = n.Checked;
								_ctrlViewerInterface.Runtime.Model.ShowOverlayMaterials = n.Checked;
								settings.ShowMaterials = n.Checked;
								break;
							// Unchecking selects variant 0, meaning no terrain texture; checking
							// changes nothing in the model, and the setting mirrors whatever
							// variant is selected afterwards.
							case LayerFunction.TerrainTextures:
								if (!n.Checked)
								{
									_ctrlViewerInterface.Runtime.Model.SelectTerrainTextureVariant(0);
								}
								settings.RenderTerrainTextures = _ctrlViewerInterface.Runtime.Model.SelectedTerrainTextureVariant;
								break;
							case LayerFunction.TerrainTextureVariant:
								if (n.Checked)
								{
									// value2 is the terrain texture number, index + 1; unchecking
									// a radio node leaves the selection as it is.
									int iVar = (int)tag.value2;
									_ctrlViewerInterface.Runtime.Model.SelectTerrainTextureVariant(iVar);
								}
								settings.RenderTerrainTextures = _ctrlViewerInterface.Runtime.Model.SelectedTerrainTextureVariant;
								break;
							case LayerFunction.GeometryVariant:
								{
			                        int iVariant = (int) tag.value2;
									// The settings array was sized to GeometryVariantCount in
									// OnModelLoaded, so the index matches a model variant.
									settings.GeometryVariants[iVariant] = n.Checked;
									_ctrlViewerInterface.Runtime.Model.EnableGeometryVariant(iVariant, n.Checked);
								}
								break;
							case LayerFunction.SimpleVariant:
								{
									// For example, (1, 2) checked enables variant 1 and selects
									// texture 2, and unchecked disables variant 1 and keeps the
									// texture. Variant 0 is enabled in both cases.
									Pair<int> variants = (Pair<int>)tag.value2;
									if (variants.value1 >= 0)
									{
										settings.GeometryVariants[variants.value1] = n.Checked;
										_ctrlViewerInterface.Runtime.Model.EnableGeometryVariant(variants.value1, n.Checked);
									}
									_ctrlViewerInterface.Runtime.Model.EnableGeometryVariant(0, true);
									if (variants.value2 >= 0 && n.Checked)
									{
										_ctrlViewerInterface.Runtime.Model.SelectTerrainTextureVariant(variants.value2);
									}
									settings.RenderTerrainTextures = _ctrlViewerInterface.Runtime.Model.SelectedTerrainTextureVariant;
                                    // The variants tab changed the model outside the expert tree,
                                    // so the expert check boxes are refreshed from the model.
                                    UpdateAllCheckedStatus(_tvExpert.Nodes);
                                }
								break;
							case LayerFunction.Type:
                                {
                                    var objType = ((ObjType)tag.value2);
                                    // A type without a parent is filtered by its own name; a sub
                                    // type is filtered under its parent's name.
                                    string parentName = (objType.parent != null) ? objType.parent.name : null;
									string objName = objType.name;
									int variant = objType.variant;
									if (String.IsNullOrEmpty(parentName))
									{
										_svcFilter.SetTypeRenderingFilter(variant, objName, n.Checked);
									}
									else
									{
										_svcFilter.SetTypeRenderingFilter(variant, parentName, objName, n.Checked);
									}
								}
								break;
							case LayerFunction.Terrain:
                                // The interop event is raised only for a real change, and only
                                // when the change did not come from VisibilityChanged; the
                                // following cases follow the same rule.
                                bool bChg = (_ctrlViewerInterface.Runtime.Model.RenderTerrain != n.Checked);
								_ctrlViewerInterface.Runtime.Model.RenderTerrain = n.Checked;
							    if (bChg && _bFireModelVisibilityOnCheckedChange)
							    {
                                    _ctrlViewerInterface.ToolInteropEvents.TryInvoke("Model.RenderTerrain", this);
							    }
								break;
							case LayerFunction.Buildings:
                                bChg = (_ctrlViewerInterface.Runtime.Model.RenderHouses != n.Checked);
								_ctrlViewerInterface.Runtime.Model.RenderHouses = n.Checked;
							    if (bChg && _bFireModelVisibilityOnCheckedChange)
							    {
                                    _ctrlViewerInterface.ToolInteropEvents.TryInvoke("Model.RenderHouses", this);
							    }
								break;
							case LayerFunction.Pointcloud:
								{
									PointcloudService svc = _ctrlViewerInterface.Runtime.Model.ServiceManager.TryActivateService<PointcloudService>();
									if (svc != null)
									{
										bChg = (svc.RenderPointCloud != n.Checked);
										svc.RenderPointCloud = n.Checked;
									    if (bChg && _bFireModelVisibilityOnCheckedChange)
									    {
                                            _ctrlViewerInterface.ToolInteropEvents.TryInvoke("PointcloudService.RenderPointCloud", this);
									    }
									}
									break;
								}
							case LayerFunction.Panorama:
								{
									PanoramaService svc = _ctrlViewerInterface.Runtime.Model.ServiceManager.TryActivateService<PanoramaService>();
									if (svc != null)
									{
										bChg = (svc.RenderPlaceMarks != n.Checked);
										svc.RenderPlaceMarks = n.Checked;
									    if (bChg && _bFireModelVisibilityOnCheckedChange)
									    {
                                            _ctrlViewerInterface.ToolInteropEvents.TryInvoke("PanoramaService.RenderPlaceMarks", this);
									    }
									}
									break;
								}
							case LayerFunction.VectorLayer:
								{
									if (_svcFeature != null)
									{
										var tagFeature = (Triple<string, bool, int>)tag.value2;
										if (_svcFeature.IsFeatureLayerVisible(tagFeature.value3) != n.Checked)
										{
											_svcFeature.SetFeatureLayerVisible(tagFeature.value3, n.Checked);
                                            if (_bFireModelVisibilityOnCheckedChange)
                                            {
                                                _ctrlViewerInterface.ToolInteropEvents.TryInvoke("FeatureService.LayerVisible", this, tagFeature.value3);
                                            }
                                        }
									}
								}
								break;
							case LayerFunction.OverlayStatic:
								{
									OverlayService.StaticPrototype proto;
									// A tag that holds only a prototype name is resolved once by
									// name against the static overlays, and the match is stored in
									// the tag.
									if ((tag.value2 == null) && (tag.Value2String != null))
									{
										foreach (var p in _svcOverlays.StaticOverlays)
										{
											if (p.Name == tag.Value2String)
											{
												tag.value2 = p;
												break;
											}
										}
									}
									proto = (OverlayService.StaticPrototype)tag.value2;
									if ((proto != null) && (proto.Visible != n.Checked))
									{
										proto.Visible = n.Checked;
                                        if (_bFireModelVisibilityOnCheckedChange)
                                        {
                                            _ctrlViewerInterface.ToolInteropEvents.TryInvoke("Overlay.Static", this);
                                        }
                                    }
								}
								break;
							case LayerFunction.OverlayUser:
								{
									OverlayPrototype proto;
									if ((tag.value2 == null) && (tag.Value2String != null))
									{
										foreach (var p in _svcOverlays.Overlays.Keys)
										{
											if (p.Name == tag.Value2String)
											{
												tag.value2 = p;
												break;
											}
										}
									}
									proto = (OverlayPrototype)tag.value2;
									if (proto != null)
									{
										// Every overlay of the prototype takes the new visibility,
										// and the event is raised when at least one of them
										// actually changed.
										_svcOverlays.Overlays.TryGetValue(proto, out var o);
										bool bValueChg = false;
										if (o != null)
										{
											foreach (var p in o)
											{
												bValueChg |= (p.Visible != n.Checked);
												p.Visible = n.Checked;
											}
										}
                                        if (bValueChg && _bFireModelVisibilityOnCheckedChange)
                                        {
                                            _ctrlViewerInterface.ToolInteropEvents.TryInvoke("Overlay.User", this);
                                        }
                                    }
								}
								break;
						}
						// A redraw is requested after any tagged node is handled, whether or not
						// something changed.
						_ctrlViewerInterface.StartDelayedRenderTimer();
					}
				}
			}
			catch (Exception ex)
			{
				ILog logger = LogManager.GetLogger(GetType());
				logger.Error(ex.Message, ex);
				TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
			}
		}

        /// <summary>
        /// Recursively refreshes geometry variant, static overlay and terrain texture variant check
        /// boxes from their sources; nodes without a tag payload are skipped. Checked is assigned
        /// only when it differs, because every assignment raises AfterCheck and applies the value
        /// again.
        /// </summary>
        private void UpdateAllCheckedStatus(TreeNodeCollection nodes)
        {
            foreach (var o in nodes)
            {
                IntelligentTreeNode n = (IntelligentTreeNode)o;
                var tag = (LayerSelectorForm.IntelligentTreeNodeTag)n.Tag;
                if (tag != null && tag.value2 != null)
                {
                    bool bChecked = n.Checked;
                    switch (tag.value1)
                    {
                        case LayerFunction.GeometryVariant:
                            int iVariant = (int)tag.value2;
                            bChecked = _ctrlViewerInterface.Runtime.Model.IsVariantEnabled(iVariant);
                            break;
						case LayerFunction.OverlayStatic:
                            bChecked = ((OverlayService.StaticPrototype)tag.value2).Visible;
							break;
                        case LayerFunction.TerrainTextureVariant:
                            int iTextureVariant = (int)tag.value2;
                            bChecked = _ctrlViewerInterface.Runtime.Model.SelectedTerrainTextureVariant == iTextureVariant;
                            break;
                    }

                    if (n.Checked != bChecked)
                    {
                        n.Checked = bChecked;
                    }
                }
                UpdateAllCheckedStatus(n.Nodes);
            }
        }
		/// <summary>
		/// Feature layer events reuse the overlay rebuild with this form as sender, so the same
		/// throttling applies.
		/// </summary>
		private void OnFeaturesRemoved(string strLayer)
		{
			OnOverlaysUpdated(this, System.EventArgs.Empty);
		}

		private void OnFeaturesUpdated(string strLayer, string strSource, int iId)
		{
			OnOverlaysUpdated(this, System.EventArgs.Empty);
		}

		/// <summary>
		/// Rebuilds the expert and group trees after overlays or features change, throttled to one
		/// rebuild every 3000 ms. For example, after a rebuild at 0 s, an update at 1 s starts the
		/// timer, and one at 2 s finds it pending and returns. The timer's tick at about 4 s
		/// rebuilds, because a Timer sender skips the check.
		/// </summary>
		private void OnOverlaysUpdated(object sender, System.EventArgs eventArgs)
		{
			if (_ctrlViewerInterface.Runtime == null || _ctrlViewerInterface.Runtime.IsModelClosing ||
				!_ctrlViewerInterface.Runtime.IsModelLoaded)
			{
				return;
			}
			// Updates can come from other threads, so the call is repeated on the UI thread.
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler(OnOverlaysUpdated), sender, eventArgs);
				return;
			}

			//Stark updatende Aufrufe verzögern
			DateTime dtNow = DateTime.Now;
			if (!(sender is Timer) && ((dtNow - _OverlayLastUpdated).TotalMilliseconds < 3000))
			{
				if (_timerOverlayUpdated == null)
				{
					_timerOverlayUpdated = new Timer();
					_timerOverlayUpdated.Tick += OnTimerOverlayUpdatedTick;
					_timerOverlayUpdated.Interval = 3000;
					_timerOverlayUpdated.Start();
				}
				return;
			}

			// The tree's scroll position is read before the rebuild and written back after it, so
			// the view does not jump.
			int pos = Native.GetScrollPos(_tvExpert.Handle, 0);
			_OverlayLastUpdated = dtNow;

			// Redraw stays off across save, build and restore; the BeginUpdate and EndUpdate calls
			// inside BuildExpertTree nest within this pair.
			_tvExpert.BeginUpdate();
			_tvGroups.BeginUpdate();
			SaveExpandedState(false);
			BuildExpertTree();
			BuildGroupTree();
			RestoreExpanedAndCheckedState(true, false);
			Native.SetScrollPos(_tvExpert.Handle, 0, pos, true);
			_tvExpert.EndUpdate();
			_tvGroups.EndUpdate();
		}
		/// <summary>
		/// One-shot tick: the timer is disposed and the field cleared so a later burst can start a
		/// new one, then the rebuild runs with the timer as sender.
		/// </summary>
		private void OnTimerOverlayUpdatedTick(object sender, System.EventArgs eventArgs)
		{
			Timer t = (Timer)sender;
			t.Dispose();
			t.Tick -= OnTimerOverlayUpdatedTick;
			_timerOverlayUpdated = null;
			OnOverlaysUpdated(t, eventArgs);
		}

		/// <summary>
		/// Renames the user overlay node from the old name to the new one in the event pair; this
		/// happens only while the expert tab is selected.
		/// </summary>
		private void OnUserPrototypeOnNameChanged(object sender, EventArgs<Pair<string>> eventArgs)
		{
			if (_tabControl.SelectedTab != _tabExpert)
			{
				return;
			}
			OverlayPrototype proto = (OverlayPrototype)sender;
			IntelligentTreeNode n = FindNode(_tvExpert, eventArgs.Value.value1, LayerFunction.OverlayUser);
			if (n != null)
			{
				n.Text = eventArgs.Value.value2;
			}
		}

		private void OnUserPrototypeOnDisposed(object sender, System.EventArgs eventArgs)
		{
		}

		/// <summary>
		/// Turns the children of a restored group node into live members. A child that matches an
		/// expert node by text and function is replaced by a clone of that node, with its current
		/// check state and subtree. A child without a match is kept as a subgroup, and its children
		/// are resolved the same way.
		/// </summary>
		private System.Collections.Generic.List<TreeNode> BuildList(SerializingTreeNode node)
		{
			System.Collections.Generic.List<TreeNode> nodes = new System.Collections.Generic.List<TreeNode>();
			foreach (var c in node.Nodes)
			{
				IntelligentTreeNode n = (IntelligentTreeNode)c;
				var tag = (LayerSelectorForm.IntelligentTreeNodeTag)n.Tag;
				IntelligentTreeNode nFound = FindNode(_tvExpert, n.Text, (tag != null) ? tag.value1 : LayerFunction.NoFunction);
				if (nFound != null)
				{
					nodes.Add((TreeNode)nFound.Clone());
				}
				else
				{
					var child = BuildList((SerializingTreeNode)c);
					n.Nodes.Clear();
					n.Nodes.AddRange(child.ToArray());
					nodes.Add(n);
				}
			}
			SynchronizeTrees(node.Nodes, nodes);
			return nodes;
		}

		/// <summary>
		/// Rebuilds the group tab from the saved GroupNodeInfo trees, resolving members against the
		/// current expert tree, and replaces the group tree's roots with the result.
		/// </summary>
		private void BuildGroupTree()
		{
			if (!_ctrlViewerInterface.Runtime.IsModelLoaded)
			{
				return;
			}

			// Groups are rebuilt from _settings.Groups; groups held in _GroupNodes are first
			// copied into it, so groups added since the last settings save are kept.
			if (_GroupNodes.Count > 0)
			{
				List<GroupNodeInfo> infos = new List<GroupNodeInfo>();
				foreach (var g in _GroupNodes)
				{
					infos.Add(g.GetInfo());
				}
				_settings.Groups = infos;
			}
			_GroupNodes.Clear();
			// With no saved groups the group tab ends up empty.
			if (_settings.Groups != null)
			{
				foreach (GroupNodeInfo i in _settings.Groups)
				{
					var iNode = new SerializingTreeNode(i);
					var list = BuildList(iNode);
					iNode.Nodes.Clear();
					foreach (var n in list)
					{
						if (n != null)
						{
							iNode.Nodes.Add(n);
						}
					}
					_GroupNodes.Add(iNode);
				}
			}
			_tvGroups.Nodes.Clear();
			foreach (var m in _GroupNodes)
			{
				_tvGroups.Nodes.Add(m);
			}

			SetGroupsTabVisibility();
		}

		/// <summary>
		/// Drops from treeB every node that is not also, by reference, in treeA. treeB itself
		/// shrinks only when it is a TreeNodeCollection; otherwise only the local copy does. When
		/// both levels then hold the same number of nodes, the pairs at equal positions are
		/// compared recursively.
		/// </summary>
		private void SynchronizeTrees(IEnumerable treeA, IEnumerable treeB)
		{
			System.Collections.Generic.List<IntelligentTreeNode> listA = new System.Collections.Generic.List<IntelligentTreeNode>();
			if (treeA != null)
			{
				foreach (object o in treeA)
				{
					listA.Add((IntelligentTreeNode)o);
				}
			}
			System.Collections.Generic.List<IntelligentTreeNode> listB = new System.Collections.Generic.List<IntelligentTreeNode>();
			if (treeB != null)
			{
				foreach (object o in treeB)
				{
					listB.Add((IntelligentTreeNode)o);
				}
			}
			for (int i = 0; i < listB.Count; i++)
			{
				IntelligentTreeNode n = listB[i];
				if (n != null && !listA.Contains(n))
				{
					// Stepping the index back keeps the next node from being skipped after the
					// removal.
					listB.RemoveAt(i--);
					TreeNodeCollection nodes = treeB as TreeNodeCollection;
					if (nodes != null)
					{
						nodes.Remove(n);
					}
				}
			}
			if (listA.Count == listB.Count)
			{
				for (int i = 0; i < listA.Count; i++)
				{
					SynchronizeTrees((listA[i] != null) ? listA[i].Nodes : null, (listB[i] != null) ? listB[i].Nodes : null);
				}
			}
		}

		/// <summary>
		/// Adds the selected nodes of the current tab's tree to a group. The "new group" item has
		/// no Tag and asks for a name, creating a group checked like the selected node; group items
		/// built in OnContextMenuOpening carry their group in Tag.
		/// </summary>
		private void OnLayerContextMenuAddGroupClick(object sender, System.EventArgs e)
		{
			IntelligentTreeView tree;
			if (_tabControl.SelectedTab == _tabExpert)
			{
				tree = _tvExpert;
			}
			else if (_tabControl.SelectedTab == _tabGroups)
			{
				tree = _tvGroups;
			}
			else if (_tabControl.SelectedTab == _tabVariants)
			{
				tree = _tvVariants;
			}
			else
			{
				return;
			}
			if (tree != null)
			{
				ToolStripDropDownItem i = sender as ToolStripDropDownItem;
				if (i != null)
				{
					SerializingTreeNode group;
					IntelligentTreeNode source = tree.SelectedNode as IntelligentTreeNode;
					if (i.Tag == null)
					{
						TextboxInputForm t = new TextboxInputForm("", Resources.strEnterGroupName, _cmLayer);
						// A cancelled dialog or an empty name aborts before any group is created.
						if ((t.ShowDialog() != DialogResult.OK) || (string.IsNullOrEmpty(t.InputText)))
						{
							return;
						}
						group = new SerializingTreeNode(t.InputText, 0, 0, 
							IntelligentTreeNode.NodeType.CheckNode, null, (source!=null)?source.Checked:false);
						_GroupNodes.Add(group);
						_tvGroups.Nodes.Add(group);
					}
					else
					{
						group = (SerializingTreeNode)i.Tag;
					}
					if (source != null)
					{
						// Every selected node is cloned into the group. Because the group tree's
						// AfterCheck also goes to OnAfterNodeCheck, a member with a layer tag
						// drives the same setting as the node it came from.
						foreach (TreeNode j in tree.SelectedNodes)
						{
							TreeNode clone = (TreeNode)j.Clone();
							group.Nodes.Add(clone);
						}
					}
				}
			}
			SetGroupsTabVisibility();
		}

		private void SetGroupsTabVisibility()
		{
		}

		/// <summary>
		/// Removes every selected group tree node from whichever group holds it, and drops it as a
		/// group when it is a top-level one.
		/// </summary>
		private void OnLayerContextMenuRemoveGroupClick(object sender, System.EventArgs e)
		{
			if (sender is ToolStripDropDownItem)
			{
				foreach (IntelligentTreeNode n in _tvGroups.SelectedNodes)
				{
					RemoveGroupSubTree(n);
				}
			}
			SetGroupsTabVisibility();
		}

		private void RemoveGroupSubTree(IntelligentTreeNode toRemove)
		{
			bool bFound = false;
			foreach (var o in _GroupNodes)
			{
				bFound |= RemoveNodeRecursively(o, toRemove);
			}
			foreach (var n in _GroupNodes)
			{
				if (n == toRemove)
				{
					_GroupNodes.Remove(n);
					_tvGroups.Nodes.Remove(n);
					// The loop stops right after removing from _GroupNodes, so the list is never
					// enumerated after it changed.
					break;
				}
			}
		}
		/// <summary>
		/// Cancels the menu on the variants tab or without a selected node. "Remove" is shown only
		/// when the selected node lies inside a group, compared by reference.
		/// </summary>
		private void OnContextMenuOpening(object sender, CancelEventArgs e)
		{
			IntelligentTreeView tree;
			if (_tabControl.SelectedTab == _tabExpert)
			{
				tree = _tvExpert;
			}
			else if (_tabControl.SelectedTab == _tabGroups)
			{
				tree = _tvGroups;
			}
			else
			{
				e.Cancel = true;
				return;
			}
			IntelligentTreeNode n = tree.SelectedNode as IntelligentTreeNode;
			if (n == null)
			{
				e.Cancel = true;
				return;
			}
			bool bFound = false;
			foreach (var o in _GroupNodes)
			{
				if (FindNodeRecursively(o, n))
				{
					bFound = true;
					break;
				}
			}
			_menuRemove.Visible = bFound;

			ToolStripMenuItem item1 = (ToolStripMenuItem)_cmLayer.Items[0];
			// Everything but the last entry, the "new group" item, is removed before the group
			// list is rebuilt.
			while (item1.DropDownItems.Count > 1)
			{
				item1.DropDownItems.RemoveAt(0);
			}
			if (_GroupNodes.Count > 0)
			{
				// Inserting each group at position 0 lists them in reverse order above the
				// separator. For example, groups A and B give B, A, separator, new group.
				item1.DropDownItems.Insert(0, new ToolStripSeparator());
				foreach (var g in _GroupNodes)
				{
					ToolStripMenuItem menuGroup = new ToolStripMenuItem(g.Text, null, OnLayerContextMenuAddGroupClick);
					menuGroup.Tag = g;
					item1.DropDownItems.Insert(0, menuGroup);
				}
			}
		}

		/// <summary>
		/// Disposes the designer components before the base class disposes the rest.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-generated layout. It applies the resources by name and wires AfterCheck and
		/// NodeMouseClick of all three trees, the context menu's opening and item clicks, and the
		/// tab events.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayerSelectorForm));
			this._tvVariants = new System.Windows.Forms.IntelligentTreeView();
			this._cmLayer = new System.Windows.Forms.ContextMenuStrip(this.components);
			this._menuGroup = new System.Windows.Forms.ToolStripMenuItem();
			this.newGroupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._menuRemove = new System.Windows.Forms.ToolStripMenuItem();
			this._tabControl = new System.Windows.Forms.TabControl();
			this._tabVariants = new System.Windows.Forms.TabPage();
			this._tabGroups = new System.Windows.Forms.TabPage();
			this._tvGroups = new System.Windows.Forms.IntelligentTreeView();
			this._tabExpert = new System.Windows.Forms.TabPage();
			this._tvExpert = new System.Windows.Forms.IntelligentTreeView();
			this._pnlContent.SuspendLayout();
			this._cmLayer.SuspendLayout();
			this._tabControl.SuspendLayout();
			this._tabVariants.SuspendLayout();
			this._tabGroups.SuspendLayout();
			this._tabExpert.SuspendLayout();
			this.SuspendLayout();

			resources.ApplyResources(this._lblDescription, "_lblDescription");
			this._hlpProvider.SetHelpKeyword(this._lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblDescription, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDescription.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblDescription, resources.GetString("_lblDescription.HelpString"));
			this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));

			resources.ApplyResources(this._lblTitle, "_lblTitle");
			this._hlpProvider.SetHelpKeyword(this._lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._lblTitle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblTitle.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._lblTitle, resources.GetString("_lblTitle.HelpString"));
			this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));

			resources.ApplyResources(this._hlpProvider, "_hlpProvider");

			resources.ApplyResources(this._pnlContent, "_pnlContent");
			this._pnlContent.Controls.Add(this._tabControl);
			this._hlpProvider.SetHelpKeyword(this._pnlContent, resources.GetString("_pnlContent.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._pnlContent, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlContent.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._pnlContent, resources.GetString("_pnlContent.HelpString"));
			this._hlpProvider.SetShowHelp(this._pnlContent, ((bool)(resources.GetObject("_pnlContent.ShowHelp"))));

			resources.ApplyResources(this._tvVariants, "_tvVariants");
			this._hlpProvider.SetHelpKeyword(this._tvVariants, resources.GetString("_tvVariants.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._tvVariants, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tvVariants.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._tvVariants, resources.GetString("_tvVariants.HelpString"));
			this._tvVariants.Name = "_tvVariants";
			this._hlpProvider.SetShowHelp(this._tvVariants, ((bool)(resources.GetObject("_tvVariants.ShowHelp"))));
			this._tvVariants.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterNodeCheck);
			this._tvVariants.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnNodeMouseClick);

			resources.ApplyResources(this._cmLayer, "_cmLayer");
			this._hlpProvider.SetHelpKeyword(this._cmLayer, resources.GetString("_cmLayer.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._cmLayer, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cmLayer.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._cmLayer, resources.GetString("_cmLayer.HelpString"));
			this._cmLayer.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this._menuGroup,
			this._menuRemove});
			this._cmLayer.Name = "_cmLayer";
			this._hlpProvider.SetShowHelp(this._cmLayer, ((bool)(resources.GetObject("_cmLayer.ShowHelp"))));
			this._cmLayer.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);

			resources.ApplyResources(this._menuGroup, "_menuGroup");
			this._menuGroup.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.newGroupToolStripMenuItem});
			this._menuGroup.Name = "_menuGroup";

			resources.ApplyResources(this.newGroupToolStripMenuItem, "newGroupToolStripMenuItem");
			this.newGroupToolStripMenuItem.Name = "newGroupToolStripMenuItem";
			this.newGroupToolStripMenuItem.Click += new System.EventHandler(this.OnLayerContextMenuAddGroupClick);

			resources.ApplyResources(this._menuRemove, "_menuRemove");
			this._menuRemove.Name = "_menuRemove";
			this._menuRemove.Click += new System.EventHandler(this.OnLayerContextMenuRemoveGroupClick);

			resources.ApplyResources(this._tabControl, "_tabControl");
			this._tabControl.Controls.Add(this._tabVariants);
			this._tabControl.Controls.Add(this._tabGroups);
			this._tabControl.Controls.Add(this._tabExpert);
			this._hlpProvider.SetHelpKeyword(this._tabControl, resources.GetString("_tabControl.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._tabControl, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabControl.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._tabControl, resources.GetString("_tabControl.HelpString"));
			this._tabControl.Name = "_tabControl";
			this._tabControl.SelectedIndex = 0;
			this._tabControl.SelectedIndexChanged += new System.EventHandler(this.ObTabSelectedIndexChanged);
			this._tabControl.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.ObTabSelecting);

			resources.ApplyResources(this._tabVariants, "_tabVariants");
			this._tabVariants.Controls.Add(this._tvVariants);
			this._hlpProvider.SetHelpKeyword(this._tabVariants, resources.GetString("_tabVariants.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._tabVariants, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabVariants.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._tabVariants, resources.GetString("_tabVariants.HelpString"));
			this._tabVariants.Name = "_tabVariants";
			this._tabVariants.UseVisualStyleBackColor = true;

			resources.ApplyResources(this._tabGroups, "_tabGroups");
			this._tabGroups.Controls.Add(this._tvGroups);
			this._hlpProvider.SetHelpKeyword(this._tabGroups, resources.GetString("_tabGroups.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._tabGroups, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabGroups.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._tabGroups, resources.GetString("_tabGroups.HelpString"));
			this._tabGroups.Name = "_tabGroups";
			this._tabGroups.UseVisualStyleBackColor = true;

			resources.ApplyResources(this._tvGroups, "_tvGroups");
			this._hlpProvider.SetHelpKeyword(this._tvGroups, resources.GetString("_tvGroups.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._tvGroups, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tvGroups.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._tvGroups, resources.GetString("_tvGroups.HelpString"));
			this._tvGroups.Name = "_tvGroups";
			this._hlpProvider.SetShowHelp(this._tvGroups, ((bool)(resources.GetObject("_tvGroups.ShowHelp"))));
			this._tvGroups.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterNodeCheck);
			this._tvGroups.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnNodeMouseClick);

			resources.ApplyResources(this._tabExpert, "_tabExpert");
			this._tabExpert.Controls.Add(this._tvExpert);
			this._hlpProvider.SetHelpKeyword(this._tabExpert, resources.GetString("_tabExpert.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._tabExpert, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabExpert.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._tabExpert, resources.GetString("_tabExpert.HelpString"));
			this._tabExpert.Name = "_tabExpert";
			this._tabExpert.UseVisualStyleBackColor = true;

			resources.ApplyResources(this._tvExpert, "_tvExpert");
			this._hlpProvider.SetHelpKeyword(this._tvExpert, resources.GetString("_tvExpert.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this._tvExpert, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tvExpert.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this._tvExpert, resources.GetString("_tvExpert.HelpString"));
			this._tvExpert.Name = "_tvExpert";
			this._hlpProvider.SetShowHelp(this._tvExpert, ((bool)(resources.GetObject("_tvExpert.ShowHelp"))));
			this._tvExpert.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterNodeCheck);
			this._tvExpert.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnNodeMouseClick);

			resources.ApplyResources(this, "$this");
			this.Description = "Auswahl von Daten-Layern";
			this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
			this.Name = "LayerSelectorForm";
			this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.Controls.SetChildIndex(this._pnlContent, 0);
			this._pnlContent.ResumeLayout(false);
			this._cmLayer.ResumeLayout(false);
			this._tabControl.ResumeLayout(false);
			this._tabVariants.ResumeLayout(false);
			this._tabGroups.ResumeLayout(false);
			this._tabExpert.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// A group tree node that converts to and from GroupNodeInfo, so groups and their members
		/// can be stored in the settings.
		/// </summary>
		private class SerializingTreeNode : IntelligentTreeNode
		{
			public SerializingTreeNode(string strText, int iImageIndex, int iSelectedImagedIndex,
				IntelligentTreeNode.NodeType type, object objTag, bool bChecked)
				: base(strText, iImageIndex, iSelectedImagedIndex, type, objTag, bChecked)
			{
			}
			/// <summary>
			/// Rebuilds a node and its whole subtree from saved info, restoring the tag through
			/// GetTag.
			/// </summary>
			public SerializingTreeNode(GroupNodeInfo i)
				: base(i.Name, i.IIdx, i.SIdx, (NodeType)i.Type, GetTag(i), i.Checked)
			{
				foreach (GroupNodeInfo j in i.Children)
				{
					var node = new SerializingTreeNode(j);
					Nodes.Add(node);
				}
			}

			/// <summary>
			/// Clones the node with the same text, images, type, tag and check state, links it to
			/// this node through _parent and _listClones, and clones each child with that child's
			/// own Clone.
			/// </summary>
			public override Object Clone()
			{
				SerializingTreeNode clone = new SerializingTreeNode(Text, ImageIndex, SelectedImageIndex, base.Type,
					base.Tag, Checked);
				clone._parent = this;
				_listClones.Add(clone);
				foreach (TreeNode n in Nodes)
				{
					clone.Nodes.Add((TreeNode)n.Clone());
				}
				return clone;
			}

			public GroupNodeInfo GetInfo()
			{
				return GetInfo(this);
			}
			/// <summary>
			/// Saves the subtree recursively. An untagged node gets Fkt -1; a tag payload is stored
			/// as text plus type name. For example, an int 3 gives Fkt2 "3" and Fkt2Type
			/// "System.Int32".
			/// </summary>
			private static GroupNodeInfo GetInfo(IntelligentTreeNode n)
			{
				GroupNodeInfo i = new GroupNodeInfo();
				i.Name = n.Text;
				i.IIdx = n.ImageIndex;
				i.SIdx = n.SelectedImageIndex;
				i.Type = (int)n.Type;
				if (n.Tag is LayerSelectorForm.IntelligentTreeNodeTag)
				{
					var tag = (LayerSelectorForm.IntelligentTreeNodeTag)n.Tag;
					i.Fkt = (int)tag.value1;
					if (tag.value2 != null)
					{
						i.Fkt2 = tag.value2.ToString();
						i.Fkt2Type = tag.value2.GetType().ToString();
					}
				}
				else
				{
					i.Fkt = -1;
				}
				i.Checked = n.Checked;
				foreach (IntelligentTreeNode c in n.Nodes)
				{
					i.Children.Add(GetInfo(c));
				}
				return i;
			}

			/// <summary>
			/// Reverses GetInfo for the payload types it knows: int through int.Parse,
			/// Pair&lt;int&gt; and Triple through their TryParse. Any other type, including a
			/// static overlay prototype, leaves value2 null.
			/// </summary>
			private static object GetTag(GroupNodeInfo i)
			{
				if (i.Fkt == -1)
				{
					return null;
				}
				var tag = new LayerSelectorForm.IntelligentTreeNodeTag((LayerFunction)i.Fkt, null);
				if (!string.IsNullOrEmpty(i.Fkt2) && !string.IsNullOrEmpty(i.Fkt2Type))
				{
					if (i.Fkt2Type == typeof(int).ToString())
					{
						tag.value2 = int.Parse(i.Fkt2);
					}
					else if (i.Fkt2Type == typeof(OverlayService.StaticPrototype).ToString())
					{
					}
					else if (i.Fkt2Type == typeof(Pair<int>).ToString())
					{
						tag.value2 = Pair<int>.TryParse(i.Fkt2);
					}
					else if (i.Fkt2Type == typeof(Triple<string, bool, int>).ToString())
					{
						tag.value2 = Triple<string, bool, int>.TryParse(i.Fkt2);
					}
				}
				return tag;
			}
		}

		/// <summary>
		/// Tag of every layer node: value1 is the LayerFunction, value2 its payload. The payload is
		/// a variant or texture number, a Pair&lt;int&gt; variant pair, an ObjType, an overlay
		/// prototype or a vector layer Triple.
		/// </summary>
		private class IntelligentTreeNodeTag : Pair<LayerFunction, object>
		{
			/// <summary>
			/// Prototype name for a tag whose value2 is still null; OnAfterNodeCheck and
			/// VisibilityChanged resolve the object from it.
			/// </summary>
			public string Value2String;
			public IntelligentTreeNodeTag(LayerFunction fkt, object obj)
				: base(fkt, obj)
			{
			}
		}
	}
}
