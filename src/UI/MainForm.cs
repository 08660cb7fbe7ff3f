/*
 * Hosts the model documents as MDI children and routes every ribbon button, menu item and keyboard
 * shortcut to a command named by a string id. The constructor builds runtime state in a fixed
 * order: tool shortcut keys from ToolDefs, the registered command set, the shortcut table, menu
 * icons, ribbon groups with a flat list of every ribbon button, then the support-type combo and
 * the document tab events. Buttons ask IsCommandEnabled and IsCommandChecked by id and call
 * ExecuteCommand, which runs an id only if it is registered and CommandEnabled allows it. Display,
 * snap and pick flags are fields of this form, so one set of flags serves whichever document is
 * active, and button states are refreshed from the Application.Idle handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Licensing;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Tools;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.View;

namespace SOLLAVIK.Frame3D.UI
{
    public partial class MainForm : Form, IRibbonCommandHost
    {
        // =================================================================
        // MDI helpers
        // =================================================================
        private DocumentForm ActiveDoc => ActiveMdiChild as DocumentForm;
        /// <summary>
        /// Null when no MDI child is active or when the active child is not a DocumentForm, so
        /// every caller has to handle a null canvas before drawing or picking.
        /// </summary>
        private DrawingCanvas Canvas => ActiveDoc?.Canvas;
        /// <summary>
        /// Keeps only DocumentForm children, in MdiChildren order, and skips any other kind of MDI
        /// child. Each read builds a new list, so adding to or removing from the result leaves the
        /// open windows unchanged, and two reads never share one list.
        /// </summary>
        private List<DocumentForm> Docs
        {
            get { var l = new List<DocumentForm>(); foreach (Form f in MdiChildren) if (f is DocumentForm d) l.Add(d); return l; }
        }

        // =================================================================
        // Ribbon command table. A button or menu item whose ExecuteCommand id is not listed here
        // is never disabled.
        // =================================================================
        private readonly HashSet<string> _commands = new HashSet<string>();
        /// <summary>
        /// Every RibbonButton found anywhere under the form, in depth-first order.
        /// CollectRibbonButtons fills it once in the constructor, after InitRibbonGroups, and
        /// nothing here clears it, so a second walk would add each button again.
        /// </summary>
        private readonly List<RibbonButton> _ribbonButtons = new List<RibbonButton>();
        /// <summary>
        /// One list of groups per ribbon tab page, keyed by the page that holds them.
        /// </summary>
        private readonly Dictionary<TabPage, List<RibbonGroup>> _ribbonGroups = new Dictionary<TabPage, List<RibbonGroup>>();

        // Tool-activating keyboard shortcuts and their tool ids, built from ToolDefs
        private readonly Dictionary<Keys, string> _toolKeys = new Dictionary<Keys, string>();

        // Snap/display flags live here, not in the canvas
        private bool _showGrid = true;
        /// <summary>
        /// All five snap modes start switched on, so a new session snaps to grid points, nodes,
        /// grid lines, midpoints and members until the user turns them off.
        /// </summary>
        private bool _snapGrid = true;
        private bool _snapNode = true;
        private bool _showGridLines = true;
        private bool _snapGridLines = true;
        private bool _snapMid = true;
        private bool _snapMembers = true;
        /// <summary>
        /// Numeric result labels start hidden, while the undeformed outline, averaging at shell
        /// nodes and hiding of rigid zones all start on.
        /// </summary>
        private bool _showResultValues = false;
        private bool _showUndeformed = true;
        private bool _averageAtShellNodes = true;
        private bool _hideRigidZones = true;
        /// <summary>
        /// Raised only while code writes supportCombo.SelectedIndex, both in the constructor and in
        /// the SupportChanged handler, and lowered straight after, so a selection made this way can
        /// be told apart from one the user makes.
        /// </summary>
        private bool _syncingSupport;

        // Display options
        private bool _showNodeIds;
        private bool _showMemberIds, _showExtruded, _showSectionNames, _showMaterialNames;
        private bool _showLoads, _showLocalAxes, _showMesh;

        // Object types the pick filter accepts
        private bool _pickNodes, _pickMembers, _pickAreas, _pickLoads;

        // Current tool, grid spacing and progress text
        private string _currentTool = "select";
        /// <summary>
        /// Two separate spacings, one per grid direction, so the grid may be rectangular. Both
        /// start at 1.0.
        /// </summary>
        private double _gridSpacing = 1.0, _gridSpacingY = 1.0;
        private string _propsBefore = "";
        private bool _syncingCombos;
        private int _untitled;
        private string _progressMsg = "";
        private int _lastStaticIndex = -1;
        private readonly List<int> _resultSetMap = new List<int>();
        private readonly List<int> _modeMap = new List<int>();
        private const string TurnedPlaneName = "Turned plane";
        /// <summary>
        /// Static, unlike the other flags, so one value is shared by every MainForm instance and
        /// lasts for the life of the process rather than belonging to one window.
        /// </summary>
        private static bool s_divideRepeat;
        // Slab views for the design display; entry 0 is beams only
        private readonly List<SlabComponent> _areaViews = new List<SlabComponent> { SlabComponent.Ratio };
        // Tooltips for the slab view selector
        private readonly ToolTip _areaViewTip = new ToolTip();
        private readonly ToolTip _areaViewHint = new ToolTip();
        private DrawingCanvas _areaViewsCanvas;
        private object _areaViewsDesign;

        // Model animation timer and frame data
        private System.Windows.Forms.Timer _animTimer;
        private DateTime _animStart;
        private DrawingCanvas _animCanvas;

        /// <summary>
        /// A named constant of 2, so index arithmetic on shell components reads by name rather than
        /// by a bare number.
        /// </summary>
        private const int FirstOtherShellComponent = 2;

        private int _designCheckStampSeen = -1;

        // Design-check run state, shared in the form across documents
        private DesignCheckState _designCheck;
        private DrawingCanvas _designCheckCanvas;
        private object _designCheckDesign, _designCheckLast;
        private bool _designCheckAnalysed;
        private int _designCheckStamp;
        private string _designRunTip, _designBasisLine;
        private bool _analysesListed;
        // Connection detailing editor (modeless window)
        private ConnectionsForm _connEdit;
        private bool _connSelecting;
        // Section properties catalogue (modeless window)
        private SectionEditor _sectionsForm;
        private MemberResultsForm _memberResultsWin;
        private GroupsForm _groupsWin;
        private bool _syncingPlanes;
        /// <summary>
        /// Static like s_divideRepeat, so these alignment choices are remembered across windows for
        /// the whole process.
        /// </summary>
        private static int s_alignChoice;
        private static int s_areaAlign;
        private ContextMenuStrip _ribbonMenu;

        /// <summary>
        /// The filter alternates description and pattern parts, separated by '|', and several
        /// patterns inside one part are joined by ';'. The first pair lists every model extension,
        /// so the open dialog starts by showing all model files.
        /// </summary>
        private const string OpenFilter = "All model files (*.sc3d;*.sc2d;*.fed.json)|*.sc3d;*.sc2d;*.fed.json|"
            + "SOLLAVIK.Frame 3D model (*.sc3d)|*.sc3d|StruCraft 2D model (*.sc2d;*.fed.json)|*.sc2d;*.fed.json|JSON (*.json)|*.json|All files (*.*)|*.*";
        /// <summary>
        /// Holds a single description and pattern pair, so a save dialog using it offers only the
        /// .sc3d format, even though OpenFilter also accepts the 2D and JSON formats.
        /// </summary>
        private const string SaveFilter = "SOLLAVIK.Frame 3D model (*.sc3d)|*.sc3d";

        /// <summary>
        /// Starts as an empty array rather than null, so looping over it needs no null check unless
        /// a caller assigns null.
        /// </summary>
        public string[] StartupFiles { get; set; } = new string[0];

        // =================================================================
        // Designer controls
        // =================================================================
        private System.ComponentModel.IContainer components = null;
        private ContextMenuStrip appMenu;
        private ToolStripMenuItem miNew;
        private ToolStripMenuItem miOpen;
        private ToolStripMenuItem miSave;
        private ToolStripMenuItem miSaveAs;
        private ToolStripMenuItem miClose;
        private ToolStripSeparator sepMenu1;
        private ToolStripMenuItem miExport;
        private ToolStripMenuItem miExportXlsx;
        private ToolStripMenuItem miExportJson;
        private ToolStripMenuItem miImportDxf;
        private ToolStripMenuItem miExportDxf;
        private ToolStripMenuItem miImportSap;
        private ToolStripMenuItem miImportMenu;
        private ToolStripMenuItem miExportMenu;
        private ToolStripSeparator sepExport;
        private ToolStripMenuItem miExportSap;
        private ToolStripMenuItem miImportSaf;
        private ToolStripMenuItem miImportStaad;
        private ToolStripMenuItem miExportSaf;
        private ToolStripSeparator sepMenu2;
        private ToolStripMenuItem miAbout;
        private ToolStripMenuItem miSignOut;
        private ToolStripSeparator sepMenu3;
        private ToolStripMenuItem miExit;
        private RibbonGroup grpResultsSolve;
        private RibbonButton btnResultsRunAnalysis;
        private FlowLayoutPanel quickAccess;
        private FlowLayoutPanel snapBar;
        private RibbonButton snapBarGrid;
        private RibbonButton snapBarAxes;
        private RibbonButton snapBarNodes;
        private RibbonButton snapBarMid;
        private RibbonButton snapBarMember;
        private Panel snapBarSeparator;
        private RibbonButton snapBarViewIso;
        private RibbonButton snapBarViewTop;
        private RibbonButton snapBarViewFront;
        private RibbonButton snapBarViewRight;
        private Panel snapBarSeparator2;
        private RibbonButton snapBarDispGrid;
        private RibbonButton snapBarDispNodeIDs;
        private RibbonButton snapBarDispMemberIDs;
        private RibbonButton snapBarDispExtruded;
        private RibbonButton snapBarDispSections;
        private RibbonButton snapBarDispMaterials;
        private RibbonButton snapBarDispLoads;
        private RibbonButton snapBarDispMesh;
        private RibbonButton snapBarDispLocalAxes;
        private RibbonButton snapBarDispUndeformed;
        private RibbonButton qatNew;
        private RibbonButton qatOpen;
        private RibbonButton qatSave;
        private RibbonButton qatUndo;
        private RibbonButton qatRedo;
        private RibbonButton qatHelp;
        private DocumentTabs docTabs;
        private Splitter splitter;
        private Panel rightPanel;
        private Label selectionLabel;
        private PropertyGrid propertyGrid;
        private RibbonTabControl ribbon;
        private TabPage tabFile;
        private TabPage tabHome;
        private RibbonGroup grpHomeEdit;
        private RibbonButton btnHomeDelete;
        private RibbonButton btnHomeUndo;
        private RibbonButton btnHomeRedo;
        private RibbonGroup grpHomeSelect;
        private RibbonButton btnHomeSelect;
        private RibbonButton btnHomeSelectAll;
        private RibbonGroup grpHomeUnits;
        private Panel pnlUnits;
        private Label lblForceUnit;
        private ComboBox cboForceUnit;
        private Label lblLengthUnit;
        private ComboBox cboLengthUnit;
        private RibbonGroup grpHomeDraw;
        private RibbonButton btnHomeNode;
        private RibbonButton btnHomeLine;
        private RibbonButton btnHomeArc;
        private RibbonButton btnHomeSpline;
        private RibbonGroup grpHomeModify;
        private RibbonButton btnHomeMove;
        private RibbonButton btnHomeCopy;
        private RibbonButton btnHomeRotate;
        private RibbonButton btnHomeDivide;
        private RibbonGroup grpHomeSupportsLoads;
        private RibbonButton btnHomeSupport;
        private RibbonButton btnHomePointLoad;
        private RibbonButton btnHomeDistributedLoad;
        private RibbonGroup grpHomeAnalysis;
        private RibbonButton btnHomeRunAnalysis;
        private RibbonButton btnHomeDefShape;
        private RibbonGroup grpHomeView;
        private RibbonButton btnHomeZoomExtents;
        private TabPage tabViewPage;
        private RibbonGroup grpViewZoom;
        private RibbonButton btnViewZoomExtents;
        private RibbonButton btnViewZoomIn;
        private RibbonButton btnViewZoomOut;
        private RibbonGroup grpView3D;
        private RibbonButton btnViewIso;
        private RibbonButton btnViewOrientation;
        private RibbonButton btnViewTop;
        private RibbonButton btnViewFront;
        private RibbonButton btnViewRight;
        private RibbonButton btnViewWorkPlane;
        private RibbonButton btnViewPerspective;
        private RibbonGroup grpHomeWorkPlane;
        private RibbonButton btnPlaneXY;
        private RibbonButton btnPlaneXZ;
        private RibbonButton btnPlaneYZ;
        private RibbonButton btnPlane3Nodes;
        private RibbonButton btnPlaneOffset;
        private RibbonButton btnPlaneLookAt;
        private RibbonButton btnPlaneManage;
        private ComboBox planeCombo;
        private TabPage tabSelect;
        private RibbonGroup grpDrawDisplay;
        private RibbonButton btnDrawGrid;
        private RibbonButton btnDrawNodeIDs;
        private RibbonButton btnDrawMemberIDs;
        private RibbonButton btnDrawExtruded;
        private RibbonButton btnDrawLocalAxes;
        private TabPage tabDraw;
        private RibbonGroup grpDrawSelect;
        private RibbonButton btnDrawSelectAll;
        private RibbonButton btnDrawSelectBeams;
        private RibbonButton btnDrawSelectShells;
        private RibbonButton btnDrawSelectParX;
        private RibbonButton btnDrawSelectParY;
        private RibbonButton btnDrawSelectParZ;
        private RibbonButton btnDrawSelectParallel;
        private RibbonButton btnDrawPickNodes;
        private RibbonButton btnDrawPickBeams;
        private RibbonButton btnDrawPickShells;
        private RibbonButton btnDrawPickLoads;
        private RibbonGroup grpDrawMembers;
        private RibbonButton btnDrawNode;
        private RibbonButton btnDrawLine;
        private RibbonButton btnDrawArc;
        private RibbonButton btnDrawSpline;
        private RibbonGroup grpDrawMembers2;
        private RibbonButton btnDrawArea;
        private RibbonButton btnDrawPolygonArea;
        private RibbonButton btnDrawOpening;
        private RibbonButton btnDrawTemplates;
        private RibbonGroup grpDrawSnap;
        private RibbonButton btnDrawSnapToGrid;
        private RibbonButton btnDrawSnapGridLines;
        private RibbonButton btnDrawSnapToNodes;
        private RibbonButton btnDrawSnapToMid;
        private RibbonButton btnDrawSnapToMember;
        private RibbonGroup grpDrawGridLines;
        private RibbonGroup grpDrawAxes;
        private Panel pnlGridSpacing;
        private Label lblGridSpacing;
        private TextBox spacingBox;
        private Label lblGridSpacingY;
        private TextBox spacingBoxY;
        private RibbonButton btnDrawShowGrid;
        private RibbonButton btnDrawGridLines;
        private RibbonButton btnDrawShowGridLines;
        private RibbonButton btnViewAnchorGrid;
        private TabPage tabModify;
        private RibbonGroup grpModifyEdit;
        private RibbonButton btnModifyDelete;
        private RibbonButton btnModifyUndo;
        private RibbonButton btnModifyRedo;
        private RibbonButton btnModifySelectAll;
        private RibbonGroup grpModifyTransform;
        private RibbonButton btnModifyMove;
        private RibbonButton btnModifyCopy;
        private RibbonButton btnModifyRotate;
        private RibbonButton btnModifyMirror;
        private RibbonGroup grpModifyMembers;
        private RibbonButton btnModifyDivide;
        private RibbonButton btnModifyFlip;
        private RibbonButton btnModifyConnect;
        private RibbonButton btnModifyDivideShell;
        private RibbonGroup grpModifyNodes;
        private RibbonButton btnModifyMergeNodes;
        private RibbonButton btnModifyRenumber;
        private TabPage tabProperties;
        private RibbonGroup grpAnalysisProperties;
        private RibbonButton btnAnalysisMaterials;
        private RibbonButton btnAnalysisSections;
        private RibbonGroup grpAnalysisAssign;
        private RibbonButton btnAnalysisMemberRelease;
        private RibbonButton btnAnalysisSprings;
        private RibbonGroup grpAnalysisAxes;
        private RibbonButton btnAnalysisShowAxes;
        private RibbonButton btnAnalysisTurnPlus90;
        private RibbonButton btnAnalysisTurnMinus90;
        private RibbonButton btnAnalysisSetAxes;
        private RibbonGroup grpAnalysisShell;
        private RibbonButton btnAnalysisFlipNormal;
        private RibbonGroup grpPropertiesDisplay;
        private RibbonButton btnPropertiesExtruded;
        private RibbonButton btnPropertiesSectionNames;
        private RibbonButton btnPropertiesMaterialNames;
        private TabPage tabLoads;
        private RibbonGroup grpLoadsCase;
        private RibbonButton btnLoadsCases;
        private Panel pnlLoadCase;
        private Label lblLoadCase;
        private ComboBox cboLoadCase;
        private RibbonGroup grpLoadsSupports;
        private RibbonButton btnLoadsSupport;
        private RibbonButton btnLoadsSupportLine;
        private Panel pnlSupportType;
        private Label lblSupportType;
        private ComboBox supportCombo;
        private RibbonButton btnLoadsSprings;
        private RibbonButton btnLoadsFree;
        private RibbonButton btnLoadsDiaphragm;
        private RibbonGroup grpLoadsLoads;
        private RibbonButton btnLoadsPointLoad;
        private RibbonButton btnLoadsDistributedLoad;
        private RibbonButton btnLoadsMemberPointLoad;
        private RibbonButton btnLoadsShellLoad;
        private RibbonButton btnLoadsShow;
        private RibbonGroup grpLoadsGenerate;
        private RibbonButton btnLoadsArea;
        private RibbonButton btnLoadsSnow;
        private RibbonButton btnLoadsWind;
        private TabPage tabAnalysis;
        private RibbonGroup grpAnalysisMesh;
        private RibbonButton btnAnalysisInternalMesh;
        private RibbonButton btnAnalysisShellMesh;
        private RibbonButton btnAnalysisShowMesh;
        private RibbonButton btnAnalysisBeamShell;
        private RibbonGroup grpAnalysisSolve;
        private RibbonButton btnAnalysisRunAnalysis;
        private RibbonButton btnAnalysisPDelta;
        private RibbonButton btnAnalysisModal;
        private RibbonButton btnAnalysisBuckling;
        private RibbonButton btnAnalysisSpectrum;
        private RibbonGroup grpAnalysisModes;
        private Panel pnlAnalysisModes;
        private Label lblAnalysisModes;
        private ComboBox cboAnalysisModes;
        private RibbonGroup grpDesignCode;
        private RibbonButton btnDesignCodes;
        private RibbonGroup grpDesignSlabs;
        private Panel pnlDesignSlabs;
        private Label lblDesignSlabs;
        private ComboBox cboDesignSlabs;
        private RibbonButton btnAnalysisModeShape;
        private RibbonButton btnAnalysisModeAnimate;
        private RibbonButton btnAnalysisOffsets;
        private RibbonButton btnAnalysisShellSections;
        private RibbonButton btnAnalysisElf;
        private TabPage tabResults;
        private RibbonGroup grpResultsUnits;
        private Panel pnlResultsUnits;
        private Label lblResultsForceUnit;
        private ComboBox cboResultsForceUnit;
        private Label lblResultsLengthUnit;
        private ComboBox cboResultsLengthUnit;
        private RibbonGroup grpResultsSet;
        private Panel pnlResultSet;
        private Label lblResultSet;
        private ComboBox cboResultSet;
        private RibbonGroup grpResultsGeneral;
        private RibbonButton btnResultsModelOnly;
        private RibbonButton btnResultsDeformedShape;
        private RibbonButton btnResultsReactions;
        private RibbonGroup grpResultsShow;
        private RibbonButton btnResultsAxialForceN;
        private RibbonButton btnResultsShearForceV;
        private RibbonButton btnResultsBendingMomentM;
        private Panel pnlResultsOther;
        private Label lblResultsOther;
        private ComboBox cboResultsOther;
        private RibbonGroup grpResultsShell;
        private RibbonButton btnResultsShell0;
        private RibbonButton btnResultsShell1;
        private Panel pnlResultsShellOther;
        private Label lblResultsShellOther;
        private ComboBox cboResultsShellOther;
        private RibbonGroup grpResultsScale;
        private RibbonButton btnResultsLarger;
        private RibbonButton btnResultsSmaller;
        private RibbonButton btnResultsAutomatic;
        private RibbonGroup grpResultsReport;
        private RibbonButton btnResultsResultsTable;
        private RibbonButton btnResultsInfluence;
        private TabPage tabDesign;
        private RibbonGroup grpDesignCheck;
        private RibbonButton btnModifyGroups;
        private RibbonButton btnDesignParams;
        private RibbonButton btnDesignRun;
        private RibbonButton btnDesignShow;
        private RibbonButton btnDesignAutoSize;
        private RibbonButton btnDesignService;
        private RibbonButton btnDesignSpans;
        private RibbonButton btnDesignCombos;
        private RibbonGroup grpDesignReport;
        private RibbonButton btnDesignReport;
        private RibbonButton btnDesignMemberSheet;
        private RibbonButton btnDesignBasePlates;
        private RibbonButton btnDesignConnections;
        private RibbonGroup grpDesignPicture;
        private RibbonButton btnDesignSnapCopy;
        private RibbonButton btnDesignSnapSave;
        private TabPage tabView;
        private RibbonGroup grpViewDisplay;
        private RibbonButton btnViewGrid;
        private RibbonButton btnViewNodeIDs;
        private RibbonButton btnViewMemberIDs;
        private RibbonButton btnViewExtruded;
        private RibbonButton btnViewSectionNames;
        private RibbonButton btnViewMaterialNames;
        private RibbonButton btnViewLoads;
        private RibbonButton btnViewMesh;
        private RibbonButton btnViewLocalAxes;
        private RibbonButton btnViewMemberLabels;
        private RibbonGroup grpViewText;
        private RibbonButton btnViewTextLarger;
        private RibbonButton btnViewTextSmaller;
        private RibbonButton btnViewResultValues;
        private RibbonButton btnViewUndeformed;
        private RibbonButton btnViewShellAverage;
        private RibbonButton btnViewRigidZones;
        private RibbonGroup grpViewPicture;
        private RibbonButton btnViewSnapCopy;
        private RibbonButton btnViewSnapSave;
        private RibbonButton btnViewPrintStyle;
        private RibbonGroup grpViewRibbon;
        private RibbonButton btnViewRibbonGroups;
        private TabPage tabWindows;
        private RibbonGroup grpViewWindows;
        private RibbonButton btnViewCascade;
        private RibbonButton btnViewTileHorizontally;
        private RibbonButton btnViewTileVertically;
        private RibbonButton btnViewCloseAll;
        private TabPage tabHelp;
        private RibbonGroup grpViewHelp;
        private RibbonButton btnViewControls;
        private RibbonButton btnViewAbout;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel coordLabel;
        private ToolStripStatusLabel zoomLabel;
        private ToolStripStatusLabel countsLabel;
        private ToolStripStatusLabel promptLabel;
        private ToolStripProgressBar analysisProgress;
        private ToolStripStatusLabel progressText;

        /// <summary>
        /// Runs in two phases: the designer layout first, then the runtime wiring, which is skipped
        /// in design mode. The order of the wiring steps below matters, because later steps use the
        /// controls, tables and lists built by earlier ones.
        /// </summary>
        public MainForm()
        {
            // Must come first, because every later step touches controls it creates, such as
            // appMenu, supportCombo, docTabs and the ribbon tab pages.
            InitializeComponent();
            // Everything from here builds runtime state (canvas, the command table, menus) that the
            // designer cannot host
            if (DesignMode) return;
            // The section tool opens the sections editor through this form
            AssignSectionTool.OpenSectionsForm = EditSections;
            // Title-bar / taskbar icon = this application's own icon
            try
            {
                // Asks Windows for the icon of the running executable. A null result keeps the
                // current icon, and the empty catch keeps it too if the lookup throws, so a
                // missing icon never stops the form from opening.
                var appIcon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                if (appIcon != null) Icon = appIcon;
            } catch { }

            // MdiClient renders in the system colours; match the rest of the UI instead
            foreach (Control c in Controls) if (c is MdiClient) c.BackColor = Color.FromArgb(45, 46, 50);

            // Tools whose key is Keys.None get no shortcut. If two ToolDefs share a key, the later
            // one wins, because the indexer overwrites the earlier entry rather than throwing.
            foreach (ToolDef def in ToolDefs) if (def.Key != Keys.None) _toolKeys[def.Key] = def.Id;
            // Fills the id set that ExecuteCommand, IsCommandEnabled and IsCommandChecked consult.
            // Before it runs, every id counts as unregistered, so every button would report itself
            // enabled.
            RegisterCommands();
            BuildShortcuts();
            // Group names come from the active file
            GroupNameConverter.Source = new GroupNamesSource(ActiveGroupNames);

            // Walks the whole application menu, sub-menus included, before the two sub-menu images
            // below are set. Those two explicit assignments therefore replace anything the walk
            // set on the same items.
            SetMenuIcons(appMenu.Items);
            // The import/export sub-menus show the CAD glyphs
            miImportMenu.Image = Icons.Get("importdxf", 32);
            miExportMenu.Image = Icons.Get("exportdxf", 32);
            LoadViewOrientation();

            // Ribbon groups and the buttons they hold
            InitRibbonGroups();
            // Runs after InitRibbonGroups, so the walk sees the control tree as it stands at that
            // point. Starting from the form itself also picks up the quick-access and snap-bar
            // buttons, not only those on the ribbon tabs.
            CollectRibbonButtons(this);

            // Support type choices
            supportCombo.Items.Clear();
            // Items are added in SupportChoices order, so a combo index and an array index name
            // the same support type. The Other choice gets fixed text, and every other choice gets
            // its name from SupportTypes.Text.
            foreach (SupportType st in SupportChoices) supportCombo.Items.Add(st == SupportType.Custom ? "Other…" : SupportTypes.Text(st));
            _syncingSupport = true;
            // Array.IndexOf returns -1 when the current AssignSettings.Support is not one of
            // SupportChoices, and index -1 leaves the combo with no selection.
            supportCombo.SelectedIndex = Array.IndexOf(SupportChoices, AssignSettings.Support);
            _syncingSupport = false;
            // Copies a support change made by the tool back into the combo under the same guard as
            // above, then refreshes the status. Because the handler is anonymous, it cannot be
            // detached later.
            SupportTool.SupportChanged += delegate { _syncingSupport = true; supportCombo.SelectedIndex = Array.IndexOf(SupportChoices, AssignSettings.Support); _syncingSupport = false; UpdateStatus(); };

            // custom tab strip events
            docTabs.ActivateRequested += ActivateDocument;
            // Clicks on the custom tab strip reach the MDI windows only through these two
            // handlers.
            docTabs.CloseRequested += CloseDocument;

            // Refresh every ribbon/menu button's enabled/checked state on UI thread idle
            Application.Idle += OnIdle;
            // Closing the form detaches the idle handler in MainForm_FormClosed.
            FormClosed += MainForm_FormClosed;
        }

        /// <summary>
        /// Sets menu item icons from their Tag name, recursing into sub-menus.
        /// </summary>
        private static void SetMenuIcons(ToolStripItemCollection items)
        {
            foreach (ToolStripItem it in items)
            {
                // Only items whose Tag is a string listed in Icons.Names get a new 32-pixel image.
                // Items without a tag, or with an unknown name, keep whatever image they already
                // had.
                if (it.Tag is string name && Array.IndexOf(Icons.Names, name) >= 0) it.Image = Icons.Get(name, 32);
                // Recurses into drop-down items to any depth, so nested sub-menus get their icons
                // too.
                if (it is ToolStripMenuItem mi && mi.HasDropDownItems) SetMenuIcons(mi.DropDownItems);
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Application.Idle is a static event, so without this the application would keep the
            // closed form referenced and go on calling OnIdle on a disposed window.
            Application.Idle -= OnIdle;
        }

        private void CollectRibbonButtons(Control root)
        {
            // Visits every child, and then that child's children, so buttons nested inside groups
            // and panels are found at any depth.
            foreach (Control c in root.Controls)
            {
                if (c is RibbonButton b) _ribbonButtons.Add(b);
                CollectRibbonButtons(c);
            }
        }

        // =================================================================
        // IRibbonCommandHost: the ribbon buttons and menus reach the commands through these names.
        // A name without a registered command shows a message instead of faulting
        // =================================================================

        public void ExecuteCommand(string id)
        {
            // There are three outcomes. An unregistered id shows a message box, a registered id
            // that CommandEnabled rejects does nothing at all, and a registered, enabled id
            // reaches RunCommand.
            if (_commands.Contains(id))
            {
                if (CommandEnabled(id)) RunCommand(id);
            }
            else MessageBox.Show(this, "No command named '" + id + "' is registered (MainForm.RegisterCommands).", "SOLLAVIK.Frame 3D");
        }

        /// <summary>
        /// Unregistered ids report themselves enabled, so their buttons stay clickable and a click
        /// reaches the message in ExecuteCommand instead of doing nothing.
        /// </summary>
        public bool IsCommandEnabled(string id) => !_commands.Contains(id) || CommandEnabled(id);
        /// <summary>
        /// Unregistered ids are never checked, and the short-circuit means CommandChecked is only
        /// ever asked about registered ids.
        /// </summary>
        public bool IsCommandChecked(string id) => _commands.Contains(id) && CommandChecked(id);

        /// <summary>
        /// Looks a name up in ResultViewNames and uses the same index in ResultViews, so the two
        /// arrays must stay parallel. For example, a name at index 3 returns ResultViews[3], while
        /// a missing name gives -1, the default ResultView and false.
        /// </summary>
        private static bool FindResultView(string name, out ResultView view)
        {
            int i = Array.IndexOf(ResultViewNames, name);
            view = i >= 0 ? ResultViews[i] : default(ResultView);
            return i >= 0;
        }

        private void SignOut()
        {
            // Email may be null, and in that case the prompt leaves out the address and simply
            // asks "Sign out?".
            string email = LicenseService.Email;
            if (MessageBox.Show(this, (email != null ? "Sign out " + email + "? " : "Sign out? ")
                    + "SOLLAVIK.Frame 3D will close, and the next start will ask for an email and password.",
                    "Sign Out", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) return;
            // Close can be cancelled by the form's closing handlers, for example when a document
            // refuses to close. In that case the form is still visible, so the method returns and
            // the licence stays signed in.
            Close();
            if (Visible) return;
            // Reached only after the window has actually closed, so sign-out never happens while
            // documents are still open.
            LicenseService.SignOut();
        }

        /// <summary>
        /// Fills _commands with every id that buttons, menus and shortcuts may name. An id missing
        /// from the set triggers the message in ExecuteCommand and is always reported as enabled
        /// and unchecked.
        /// </summary>
        private void RegisterCommands()
        {
            // File / view / selection / delete / exit group
            string[] ids =
            {"new", "open", "save", "saveas", "close", "closeall", "export", "exit",
             "signout", "undo", "redo",
             "delete", "selectall", "select.members", "select.areas", "select.parx", "select.pary", "select.parz", "select.parallel",
             "pick.nodes", "pick.members", "pick.areas", "pick.loads",
             "text.larger", "text.smaller",
             "toggle.resultvalues", "toggle.undeformed", "toggle.shellaverage", "toggle.rigidzones",
             "mode.shape", "mode.animate", "divide", "flip", "connect",
             "toggle.pdelta", "modal", "buckling", "spectrum", "elf", "offsets",
             "diaphragm", "influence", "groups", "template",
             "load.area", "load.snow", "load.wind",
             "design.autosize",
             // Data group: import/export
             "importdxf", "exportdxf", "importsap", "exportsap", "importsaf", "importstaad", "exportsaf",
             "exportxlsx", "exportjson", "merge", "renumber",
             // Properties group: materials / sections
             "materials", "sections", "shellsections",
             // Analysis group: run, report, result scale
             "run", "report", "scale.larger", "scale.smaller", "scale.auto",
             // Zoom, grid and snap
             "zoom.extents", "zoom.in", "zoom.out",
             "toggle.grid", "toggle.snapgrid", "toggle.snapnode",
             "gridlines",
             // Load cases, units and the Design tab
             "loadcases", "units", "design.run", "design.params", "design.combos", "design.codes",
             "show.design", "show.service",
             // Design reports, picture snapshot and printing
             "design.report", "design.membersheet", "design.baseplates", "design.connections",
             "snapshot.copy", "snapshot.save",
             "picture.print",
             // Grid, snap and display toggles
             "toggle.gridlines", "toggle.snapgridlines", "toggle.snapmid", "toggle.snapmember",
             "toggle.anchorgrid", "toggle.nodeids", "toggle.memberids", "toggle.defspans",
             "toggle.extruded", "toggle.secnames", "toggle.matnames", "toggle.loads",
             // Window group: MDI arrangement, help
             "window.cascade", "window.tileh", "window.tilev", "help", "about",
             // Springs, views and work planes
             "springs", "view.iso", "view.top", "view.front", "view.right", "view.plane", "view.orientation",
             "toggle.perspective", "toggle.localaxes", "plane.xy", "plane.xz", "plane.yz", "plane.3pt", "plane.offset", "plane.manage",
             // Turn member local axes 90 degrees in the plane
             "axes.plus90", "axes.minus90", "axes.set",
             // Meshing, ribbon groups, member labels, mesh display
             "mesh.members", "ribbon.groups", "labels.member", "mesh.shells", "toggle.mesh",
             // Flip a shell's normal; beam-on-shell meshing
             "area.flip", "beamshell",
             "shell.0", "shell.1", "shell.2", "shell.3", "shell.4", "shell.5", "shell.6", "shell.7", "shell.8", "shell.9"};
            // The set ignores duplicates, so an id listed twice here, or also produced by the
            // prefixed loops below, is stored only once.
            foreach (string id in ids) _commands.Add(id);

            // Tools and result views: their commands carry a prefix
            foreach (ToolDef def in ToolDefs) _commands.Add("tool." + def.Id);
            // A result view named N becomes "show.N". The list above already holds "show.design"
            // and "show.service", so a result view with either name would merge silently into the
            // same command.
            foreach (string n in ResultViewNames) _commands.Add("show." + n);
        }
    }
}
