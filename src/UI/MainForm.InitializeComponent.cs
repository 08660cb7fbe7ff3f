/*
 * Creates and lays out the main window's controls; menu items share one click handler told apart
 * by Tag, while buttons carry CommandId strings.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// SOLLAVIK.Frame 3D — main window: Application Menu (file stack), a ribbon of tab pages with
/// icon groups, a quick-access strip, a snap and display toolbar, document tabs and a property panel.
/// </summary>
public partial class MainForm : Form, IRibbonCommandHost
{
  /// <summary>
  /// Suspends layout on every container before configuring them, then passes the remaining setup to
  /// the Part2–Part5 methods in order.
  /// </summary>
  private void InitializeComponent()
  {
    components = new System.ComponentModel.Container();
    appMenu = new ContextMenuStrip(components);
    miNew = new ToolStripMenuItem();
    miOpen = new ToolStripMenuItem();
    miSave = new ToolStripMenuItem();
    miSaveAs = new ToolStripMenuItem();
    miClose = new ToolStripMenuItem();
    sepMenu1 = new ToolStripSeparator();
    miImportMenu = new ToolStripMenuItem();
    miExportMenu = new ToolStripMenuItem();
    sepExport = new ToolStripSeparator();
    miExport = new ToolStripMenuItem();
    miExportXlsx = new ToolStripMenuItem();
    miExportJson = new ToolStripMenuItem();
    miImportDxf = new ToolStripMenuItem();
    miExportDxf = new ToolStripMenuItem();
    miImportSap = new ToolStripMenuItem();
    miExportSap = new ToolStripMenuItem();
    miImportSaf = new ToolStripMenuItem();
    miImportStaad = new ToolStripMenuItem();
    miExportSaf = new ToolStripMenuItem();
    sepMenu2 = new ToolStripSeparator();
    miAbout = new ToolStripMenuItem();
    miSignOut = new ToolStripMenuItem();
    sepMenu3 = new ToolStripSeparator();
    miExit = new ToolStripMenuItem();
    grpResultsSolve = new RibbonGroup();
    btnResultsRunAnalysis = new RibbonButton();
    quickAccess = new FlowLayoutPanel();
    snapBar = new FlowLayoutPanel();
    snapBarGrid = new RibbonButton();
    snapBarAxes = new RibbonButton();
    snapBarNodes = new RibbonButton();
    snapBarMid = new RibbonButton();
    snapBarMember = new RibbonButton();
    snapBarSeparator = new Panel();
    snapBarViewIso = new RibbonButton();
    snapBarViewTop = new RibbonButton();
    snapBarViewFront = new RibbonButton();
    snapBarViewRight = new RibbonButton();
    snapBarSeparator2 = new Panel();
    snapBarDispGrid = new RibbonButton();
    snapBarDispNodeIDs = new RibbonButton();
    snapBarDispMemberIDs = new RibbonButton();
    snapBarDispExtruded = new RibbonButton();
    snapBarDispSections = new RibbonButton();
    snapBarDispMaterials = new RibbonButton();
    snapBarDispLoads = new RibbonButton();
    snapBarDispMesh = new RibbonButton();
    snapBarDispLocalAxes = new RibbonButton();
    snapBarDispUndeformed = new RibbonButton();
    qatNew = new RibbonButton();
    qatOpen = new RibbonButton();
    qatSave = new RibbonButton();
    qatUndo = new RibbonButton();
    qatRedo = new RibbonButton();
    qatHelp = new RibbonButton();
    docTabs = new DocumentTabs();
    splitter = new Splitter();
    rightPanel = new Panel();
    selectionLabel = new Label();
    propertyGrid = new PropertyGrid();
    ribbon = new RibbonTabControl();
    tabFile = new TabPage();
    tabHome = new TabPage();
    grpHomeEdit = new RibbonGroup();
    btnHomeDelete = new RibbonButton();
    btnHomeUndo = new RibbonButton();
    btnHomeRedo = new RibbonButton();
    grpHomeSelect = new RibbonGroup();
    btnHomeSelect = new RibbonButton();
    btnHomeSelectAll = new RibbonButton();
    grpHomeUnits = new RibbonGroup();
    pnlUnits = new Panel();
    lblForceUnit = new Label();
    cboForceUnit = new ComboBox();
    lblLengthUnit = new Label();
    cboLengthUnit = new ComboBox();
    grpHomeDraw = new RibbonGroup();
    btnHomeNode = new RibbonButton();
    btnHomeLine = new RibbonButton();
    btnHomeArc = new RibbonButton();
    btnHomeSpline = new RibbonButton();
    grpHomeModify = new RibbonGroup();
    btnHomeMove = new RibbonButton();
    btnHomeCopy = new RibbonButton();
    btnHomeRotate = new RibbonButton();
    btnHomeDivide = new RibbonButton();
    grpHomeSupportsLoads = new RibbonGroup();
    btnHomeSupport = new RibbonButton();
    btnHomePointLoad = new RibbonButton();
    btnHomeDistributedLoad = new RibbonButton();
    grpHomeAnalysis = new RibbonGroup();
    btnHomeRunAnalysis = new RibbonButton();
    btnHomeDefShape = new RibbonButton();
    grpHomeView = new RibbonGroup();
    btnHomeZoomExtents = new RibbonButton();
    tabViewPage = new TabPage();
    grpViewZoom = new RibbonGroup();
    btnViewZoomExtents = new RibbonButton();
    btnViewZoomIn = new RibbonButton();
    btnViewZoomOut = new RibbonButton();
    grpView3D = new RibbonGroup();
    btnViewIso = new RibbonButton();
    btnViewOrientation = new RibbonButton();
    btnViewTop = new RibbonButton();
    btnViewFront = new RibbonButton();
    btnViewRight = new RibbonButton();
    btnViewWorkPlane = new RibbonButton();
    btnViewPerspective = new RibbonButton();
    grpHomeWorkPlane = new RibbonGroup();
    btnPlaneXY = new RibbonButton();
    btnPlaneXZ = new RibbonButton();
    btnPlaneYZ = new RibbonButton();
    btnPlane3Nodes = new RibbonButton();
    btnPlaneOffset = new RibbonButton();
    btnPlaneLookAt = new RibbonButton();
    btnPlaneManage = new RibbonButton();
    planeCombo = new ComboBox();
    tabSelect = new TabPage();
    grpDrawDisplay = new RibbonGroup();
    btnDrawGrid = new RibbonButton();
    btnDrawNodeIDs = new RibbonButton();
    btnDrawMemberIDs = new RibbonButton();
    btnDrawExtruded = new RibbonButton();
    btnDrawLocalAxes = new RibbonButton();
    tabDraw = new TabPage();
    grpDrawSelect = new RibbonGroup();
    btnDrawSelectAll = new RibbonButton();
    btnDrawSelectBeams = new RibbonButton();
    btnDrawSelectShells = new RibbonButton();
    btnDrawSelectParX = new RibbonButton();
    btnDrawSelectParY = new RibbonButton();
    btnDrawSelectParZ = new RibbonButton();
    btnDrawSelectParallel = new RibbonButton();
    btnDrawPickNodes = new RibbonButton();
    btnDrawPickBeams = new RibbonButton();
    btnDrawPickShells = new RibbonButton();
    btnDrawPickLoads = new RibbonButton();
    grpDrawMembers = new RibbonGroup();
    btnDrawNode = new RibbonButton();
    btnDrawLine = new RibbonButton();
    btnDrawArc = new RibbonButton();
    btnDrawSpline = new RibbonButton();
    grpDrawMembers2 = new RibbonGroup();
    btnDrawArea = new RibbonButton();
    btnDrawPolygonArea = new RibbonButton();
    btnDrawOpening = new RibbonButton();
    btnDrawTemplates = new RibbonButton();
    // Snap group
    grpDrawSnap = new RibbonGroup();
    btnDrawSnapToGrid = new RibbonButton();
    btnDrawSnapGridLines = new RibbonButton();
    btnDrawSnapToNodes = new RibbonButton();
    btnDrawSnapToMid = new RibbonButton();
    btnDrawSnapToMember = new RibbonButton();
    // Grid lines group
    grpDrawGridLines = new RibbonGroup();
    grpDrawAxes = new RibbonGroup();
    pnlGridSpacing = new Panel();
    lblGridSpacing = new Label();
    spacingBox = new TextBox();
    lblGridSpacingY = new Label();
    spacingBoxY = new TextBox();
    btnDrawShowGrid = new RibbonButton();
    btnDrawGridLines = new RibbonButton();
    btnDrawShowGridLines = new RibbonButton();
    btnViewAnchorGrid = new RibbonButton();
    tabModify = new TabPage();
    grpModifyEdit = new RibbonGroup();
    btnModifyDelete = new RibbonButton();
    btnModifyUndo = new RibbonButton();
    btnModifyRedo = new RibbonButton();
    btnModifySelectAll = new RibbonButton();
    grpModifyTransform = new RibbonGroup();
    btnModifyMove = new RibbonButton();
    btnModifyCopy = new RibbonButton();
    btnModifyRotate = new RibbonButton();
    btnModifyMirror = new RibbonButton();
    grpModifyMembers = new RibbonGroup();
    btnModifyDivide = new RibbonButton();
    btnModifyFlip = new RibbonButton();
    btnModifyConnect = new RibbonButton();
    btnModifyDivideShell = new RibbonButton();
    grpModifyNodes = new RibbonGroup();
    btnModifyMergeNodes = new RibbonButton();
    btnModifyRenumber = new RibbonButton();
    tabProperties = new TabPage();
    // Properties
    grpAnalysisProperties = new RibbonGroup();
    btnAnalysisMaterials = new RibbonButton();
    btnAnalysisSections = new RibbonButton();
    // Assign
    grpAnalysisAssign = new RibbonGroup();
    btnAnalysisMemberRelease = new RibbonButton();
    btnAnalysisShellSections = new RibbonButton();
    btnAnalysisOffsets = new RibbonButton();
    btnAnalysisElf = new RibbonButton();
    btnAnalysisSprings = new RibbonButton();
    // Local Axes
    grpAnalysisAxes = new RibbonGroup();
    btnAnalysisShowAxes = new RibbonButton();
    btnAnalysisTurnPlus90 = new RibbonButton();
    btnAnalysisTurnMinus90 = new RibbonButton();
    btnAnalysisSetAxes = new RibbonButton();
    // Shell Axes
    grpAnalysisShell = new RibbonGroup();
    btnAnalysisFlipNormal = new RibbonButton();
    // Object Display
    grpPropertiesDisplay = new RibbonGroup();
    btnPropertiesExtruded = new RibbonButton();
    btnPropertiesSectionNames = new RibbonButton();
    btnPropertiesMaterialNames = new RibbonButton();
    tabLoads = new TabPage();
    // Load Pattern / Case
    grpLoadsCase = new RibbonGroup();
    btnLoadsCases = new RibbonButton();
    pnlLoadCase = new Panel();
    lblLoadCase = new Label();
    cboLoadCase = new ComboBox();
    // Supports
    grpLoadsSupports = new RibbonGroup();
    btnLoadsSupport = new RibbonButton();
    btnLoadsSupportLine = new RibbonButton();
    pnlSupportType = new Panel();
    lblSupportType = new Label();
    supportCombo = new ComboBox();
    btnLoadsSprings = new RibbonButton();
    btnLoadsFree = new RibbonButton();
    btnLoadsDiaphragm = new RibbonButton();
    // Loads
    grpLoadsLoads = new RibbonGroup();
    btnLoadsPointLoad = new RibbonButton();
    btnLoadsDistributedLoad = new RibbonButton();
    btnLoadsMemberPointLoad = new RibbonButton();
    btnLoadsShellLoad = new RibbonButton();
    btnLoadsShow = new RibbonButton();
    grpLoadsGenerate = new RibbonGroup();
    btnLoadsArea = new RibbonButton();
    btnLoadsSnow = new RibbonButton();
    btnLoadsWind = new RibbonButton();
    tabAnalysis = new TabPage();
    // Mesh
    grpAnalysisMesh = new RibbonGroup();
    btnAnalysisInternalMesh = new RibbonButton();
    btnAnalysisShellMesh = new RibbonButton();
    btnAnalysisShowMesh = new RibbonButton();
    btnAnalysisBeamShell = new RibbonButton();
    // Analyze
    grpAnalysisSolve = new RibbonGroup();
    btnAnalysisRunAnalysis = new RibbonButton();
    btnAnalysisPDelta = new RibbonButton();
    btnAnalysisModal = new RibbonButton();
    btnAnalysisBuckling = new RibbonButton();
    btnAnalysisSpectrum = new RibbonButton();
    // Result Mode
    grpAnalysisModes = new RibbonGroup();
    pnlAnalysisModes = new Panel();
    lblAnalysisModes = new Label();
    cboAnalysisModes = new ComboBox();
    btnAnalysisModeShape = new RibbonButton();
    btnAnalysisModeAnimate = new RibbonButton();
    tabResults = new TabPage();
    grpResultsUnits = new RibbonGroup();
    pnlResultsUnits = new Panel();
    lblResultsForceUnit = new Label();
    cboResultsForceUnit = new ComboBox();
    lblResultsLengthUnit = new Label();
    cboResultsLengthUnit = new ComboBox();
    // Result Cases
    grpResultsSet = new RibbonGroup();
    pnlResultSet = new Panel();
    lblResultSet = new Label();
    cboResultSet = new ComboBox();
    // General
    grpResultsGeneral = new RibbonGroup();
    btnResultsModelOnly = new RibbonButton();
    btnResultsDeformedShape = new RibbonButton();
    btnResultsReactions = new RibbonButton();
    // Axial / Shear / Moment
    grpResultsShow = new RibbonGroup();
    btnResultsAxialForceN = new RibbonButton();
    btnResultsShearForceV = new RibbonButton();
    btnResultsBendingMomentM = new RibbonButton();
    pnlResultsOther = new Panel();
    lblResultsOther = new Label();
    cboResultsOther = new ComboBox();
    // Shell
    grpResultsShell = new RibbonGroup();
    btnResultsShell0 = new RibbonButton();
    btnResultsShell1 = new RibbonButton();
    pnlResultsShellOther = new Panel();
    lblResultsShellOther = new Label();
    cboResultsShellOther = new ComboBox();
    // Scale
    grpResultsScale = new RibbonGroup();
    btnResultsLarger = new RibbonButton();
    btnResultsSmaller = new RibbonButton();
    btnResultsAutomatic = new RibbonButton();
    // Report
    grpResultsReport = new RibbonGroup();
    btnResultsResultsTable = new RibbonButton();
    btnResultsInfluence = new RibbonButton();
    tabDesign = new TabPage();
    // Check Structure
    grpDesignCheck = new RibbonGroup();
    // Design Codes
    grpDesignCode = new RibbonGroup();
    btnDesignCodes = new RibbonButton();
    grpDesignSlabs = new RibbonGroup();
    pnlDesignSlabs = new Panel();
    lblDesignSlabs = new Label();
    cboDesignSlabs = new ComboBox();
    btnModifyGroups = new RibbonButton();
    // Define
    btnDesignParams = new RibbonButton();
    // Run
    btnDesignRun = new RibbonButton();
    // Show Results
    btnDesignShow = new RibbonButton();
    // Resize
    btnDesignAutoSize = new RibbonButton();
    btnDesignService = new RibbonButton();
    // Girder Spans
    btnDesignSpans = new RibbonButton();
    // Combos
    btnDesignCombos = new RibbonButton();
    // Design report
    grpDesignReport = new RibbonGroup();
    btnDesignReport = new RibbonButton();
    btnDesignMemberSheet = new RibbonButton();
    btnDesignBasePlates = new RibbonButton();
    btnDesignConnections = new RibbonButton();
    // Design picture
    grpDesignPicture = new RibbonGroup();
    btnDesignSnapCopy = new RibbonButton();
    btnDesignSnapSave = new RibbonButton();
    tabView = new TabPage();
    // Display
    grpViewDisplay = new RibbonGroup();
    btnViewGrid = new RibbonButton();
    btnViewNodeIDs = new RibbonButton();
    btnViewMemberIDs = new RibbonButton();
    btnViewExtruded = new RibbonButton();
    btnViewSectionNames = new RibbonButton();
    btnViewMaterialNames = new RibbonButton();
    btnViewLoads = new RibbonButton();
    btnViewMesh = new RibbonButton();
    btnViewLocalAxes = new RibbonButton();
    btnViewMemberLabels = new RibbonButton();
    // Text
    grpViewText = new RibbonGroup();
    btnViewTextLarger = new RibbonButton();
    btnViewTextSmaller = new RibbonButton();
    btnViewResultValues = new RibbonButton();
    // Undeformed / shell average / rigid zones
    btnViewUndeformed = new RibbonButton();
    btnViewShellAverage = new RibbonButton();
    btnViewRigidZones = new RibbonButton();
    // Picture
    grpViewPicture = new RibbonGroup();
    btnViewSnapCopy = new RibbonButton();
    btnViewSnapSave = new RibbonButton();
    btnViewPrintStyle = new RibbonButton();
    // Ribbon
    grpViewRibbon = new RibbonGroup();
    btnViewRibbonGroups = new RibbonButton();
    tabWindows = new TabPage();
    grpViewWindows = new RibbonGroup();
    btnViewCascade = new RibbonButton();
    btnViewTileHorizontally = new RibbonButton();
    btnViewTileVertically = new RibbonButton();
    btnViewCloseAll = new RibbonButton();
    tabHelp = new TabPage();
    grpViewHelp = new RibbonGroup();
    btnViewControls = new RibbonButton();
    btnViewAbout = new RibbonButton();
    statusStrip = new StatusStrip();
    coordLabel = new ToolStripStatusLabel();
    zoomLabel = new ToolStripStatusLabel();
    countsLabel = new ToolStripStatusLabel();
    promptLabel = new ToolStripStatusLabel();
    analysisProgress = new ToolStripProgressBar();
    progressText = new ToolStripStatusLabel();
    appMenu.SuspendLayout();
    ribbon.SuspendLayout();
    tabHome.SuspendLayout();
    grpHomeEdit.SuspendLayout();
    grpHomeSelect.SuspendLayout();
    grpHomeUnits.SuspendLayout();
    pnlUnits.SuspendLayout();
    grpHomeDraw.SuspendLayout();
    grpHomeModify.SuspendLayout();
    grpHomeSupportsLoads.SuspendLayout();
    grpHomeAnalysis.SuspendLayout();
    grpHomeView.SuspendLayout();
    tabViewPage.SuspendLayout();
    tabSelect.SuspendLayout();
    grpDrawDisplay.SuspendLayout();
    tabDraw.SuspendLayout();
    grpDrawSelect.SuspendLayout();
    grpDrawMembers.SuspendLayout();
    grpDrawSnap.SuspendLayout();
    pnlGridSpacing.SuspendLayout();
    grpDrawGridLines.SuspendLayout();
    grpDrawAxes.SuspendLayout();
    grpDrawMembers2.SuspendLayout();
    tabModify.SuspendLayout();
    grpModifyTransform.SuspendLayout();
    grpModifyMembers.SuspendLayout();
    grpModifyNodes.SuspendLayout();
    grpModifyEdit.SuspendLayout();
    tabLoads.SuspendLayout();
    grpLoadsCase.SuspendLayout();
    pnlLoadCase.SuspendLayout();
    grpLoadsSupports.SuspendLayout();
    pnlSupportType.SuspendLayout();
    grpLoadsLoads.SuspendLayout();
    grpLoadsGenerate.SuspendLayout();
    tabProperties.SuspendLayout();
    grpPropertiesDisplay.SuspendLayout();
    tabAnalysis.SuspendLayout();
    grpAnalysisMesh.SuspendLayout();
    grpAnalysisProperties.SuspendLayout();
    grpAnalysisAssign.SuspendLayout();
    grpAnalysisSolve.SuspendLayout();
    grpAnalysisModes.SuspendLayout();
    pnlAnalysisModes.SuspendLayout();
    tabResults.SuspendLayout();
    grpResultsUnits.SuspendLayout();
    pnlResultsUnits.SuspendLayout();
    pnlResultsOther.SuspendLayout();
    pnlResultsShellOther.SuspendLayout();
    grpResultsSet.SuspendLayout();
    pnlResultSet.SuspendLayout();
    grpResultsGeneral.SuspendLayout();
    grpResultsShow.SuspendLayout();
    grpResultsScale.SuspendLayout();
    grpResultsReport.SuspendLayout();
    tabDesign.SuspendLayout();
    grpDesignCheck.SuspendLayout();
    grpDesignCode.SuspendLayout();
    grpDesignSlabs.SuspendLayout();
    pnlDesignSlabs.SuspendLayout();
    grpDesignReport.SuspendLayout();
    grpDesignPicture.SuspendLayout();
    tabView.SuspendLayout();
    tabWindows.SuspendLayout();
    tabHelp.SuspendLayout();
    grpViewZoom.SuspendLayout();
    grpViewDisplay.SuspendLayout();
    grpViewWindows.SuspendLayout();
    grpViewText.SuspendLayout();
    grpViewPicture.SuspendLayout();
    grpViewHelp.SuspendLayout();
    quickAccess.SuspendLayout();
    snapBar.SuspendLayout();
    statusStrip.SuspendLayout();
    rightPanel.SuspendLayout();
    grpResultsSolve.SuspendLayout();
    SuspendLayout();
    // ============================
    // Application Menu
    // ============================
    appMenu.ImageScalingSize = new System.Drawing.Size(32, 32);
    appMenu.Items.AddRange(new ToolStripItem[] { miNew, miOpen, miSave, miSaveAs, miClose, sepMenu1, miImportMenu, miExportMenu, sepMenu2, miAbout, miSignOut, sepMenu3, miExit });
    appMenu.Name = "appMenu";
    appMenu.Size = new System.Drawing.Size(181, 192);
    miNew.Name = "miNew"; miNew.ShortcutKeyDisplayString = "Ctrl+N"; miNew.Size = new System.Drawing.Size(345, 22); miNew.Tag = "new"; miNew.Text = "New Model"; miNew.Click += AppMenuItem_Click;
    miOpen.Name = "miOpen"; miOpen.ShortcutKeyDisplayString = "Ctrl+O"; miOpen.Size = new System.Drawing.Size(345, 22); miOpen.Tag = "open"; miOpen.Text = "Open…"; miOpen.Click += AppMenuItem_Click;
    miSave.Name = "miSave"; miSave.ShortcutKeyDisplayString = "Ctrl+S"; miSave.Size = new System.Drawing.Size(345, 22); miSave.Tag = "save"; miSave.Text = "Save"; miSave.Click += AppMenuItem_Click;
    miSaveAs.Name = "miSaveAs"; miSaveAs.ShortcutKeyDisplayString = "Ctrl+Shift+S"; miSaveAs.Size = new System.Drawing.Size(345, 22); miSaveAs.Tag = "saveas"; miSaveAs.Text = "Save As…"; miSaveAs.Click += AppMenuItem_Click;
    miClose.Name = "miClose"; miClose.ShortcutKeyDisplayString = "Ctrl+W"; miClose.Size = new System.Drawing.Size(345, 22); miClose.Tag = "close"; miClose.Text = "Close Model"; miClose.Click += AppMenuItem_Click;
    sepMenu1.Name = "sepMenu1"; sepMenu1.Size = new System.Drawing.Size(342, 6);
    miImportMenu.DropDownItems.AddRange(new ToolStripItem[] { miImportDxf, miImportSap, miImportSaf, miImportStaad });
    miImportMenu.Name = "miImportMenu"; miImportMenu.Size = new System.Drawing.Size(180, 22); miImportMenu.Text = "Import";
    miExportMenu.DropDownItems.AddRange(new ToolStripItem[] { miExportDxf, miExportSap, miExportSaf, sepExport, miExport, miExportXlsx, miExportJson });
    miExportMenu.Name = "miExportMenu"; miExportMenu.Size = new System.Drawing.Size(180, 22); miExportMenu.Text = "Export";
    sepExport.Name = "sepExport"; sepExport.Size = new System.Drawing.Size(342, 6);
    miExport.Name = "miExport"; miExport.Size = new System.Drawing.Size(345, 22); miExport.Tag = "export"; miExport.Text = "Nodes && Members (CSV)…"; miExport.ToolTipText = "Nodes and members as CSV tables"; miExport.Click += AppMenuItem_Click;
    miExportXlsx.Name = "miExportXlsx"; miExportXlsx.Size = new System.Drawing.Size(345, 22); miExportXlsx.Tag = "exportxlsx"; miExportXlsx.Text = "Results (Excel)…"; miExportXlsx.ToolTipText = "The results as an Excel workbook (.xlsx)"; miExportXlsx.Click += AppMenuItem_Click;
    miExportJson.Name = "miExportJson"; miExportJson.Size = new System.Drawing.Size(345, 22); miExportJson.Tag = "exportjson"; miExportJson.Text = "Model && Results (JSON)…"; miExportJson.ToolTipText = "The model and the results for other programs (JSON)"; miExportJson.Click += AppMenuItem_Click;
    miImportDxf.Name = "miImportDxf"; miImportDxf.Size = new System.Drawing.Size(345, 22); miImportDxf.Tag = "importdxf"; miImportDxf.Text = "DXF…"; miImportDxf.ToolTipText = "DXF geometry (.dxf)"; miImportDxf.Click += AppMenuItem_Click;
    miExportDxf.Name = "miExportDxf"; miExportDxf.Size = new System.Drawing.Size(345, 22); miExportDxf.Tag = "exportdxf"; miExportDxf.Text = "DXF…"; miExportDxf.ToolTipText = "DXF geometry (.dxf)"; miExportDxf.Click += AppMenuItem_Click;
    miImportSap.Name = "miImportSap"; miImportSap.Size = new System.Drawing.Size(345, 22); miImportSap.Tag = "importsap"; miImportSap.Text = "SAP2000 (.s2k)…"; miImportSap.ToolTipText = "SAP2000 model (.s2k text file)"; miImportSap.Click += AppMenuItem_Click;
    miExportSap.Name = "miExportSap"; miExportSap.Size = new System.Drawing.Size(345, 22); miExportSap.Tag = "exportsap"; miExportSap.Text = "SAP2000 (.s2k)…"; miExportSap.ToolTipText = "SAP2000 model (.s2k text file)"; miExportSap.Click += AppMenuItem_Click;
    miImportSaf.Name = "miImportSaf"; miImportSaf.Size = new System.Drawing.Size(345, 22); miImportSaf.Tag = "importsaf"; miImportSaf.Text = "SAF (.xlsx)…"; miImportSaf.ToolTipText = "SAF model from RISA-3D, SCIA, FEM-Design … (.xlsx)"; miImportSaf.Click += AppMenuItem_Click;
    miImportStaad.Name = "miImportStaad"; miImportStaad.Size = new System.Drawing.Size(345, 22); miImportStaad.Tag = "importstaad"; miImportStaad.Text = "STAAD.Pro (.std)…"; miImportStaad.ToolTipText = "STAAD.Pro model (.std)"; miImportStaad.Click += AppMenuItem_Click;
    miExportSaf.Name = "miExportSaf"; miExportSaf.Size = new System.Drawing.Size(345, 22); miExportSaf.Tag = "exportsaf"; miExportSaf.Text = "SAF (.xlsx)…"; miExportSaf.ToolTipText = "SAF model for RISA-3D, SCIA, FEM-Design … (.xlsx)"; miExportSaf.Click += AppMenuItem_Click;
    sepMenu2.Name = "sepMenu2"; sepMenu2.Size = new System.Drawing.Size(342, 6);
    miAbout.Name = "miAbout"; miAbout.Size = new System.Drawing.Size(345, 22); miAbout.Tag = "about"; miAbout.Text = "About SOLLAVIK.Frame 3D…"; miAbout.Click += AppMenuItem_Click;
    miSignOut.Name = "miSignOut"; miSignOut.Size = new System.Drawing.Size(345, 22); miSignOut.Tag = "signout"; miSignOut.Text = "Sign Out…"; miSignOut.ToolTipText = "Remove the saved license from this computer; the next start asks for an email and password."; miSignOut.Click += AppMenuItem_Click;
    sepMenu3.Name = "sepMenu3"; sepMenu3.Size = new System.Drawing.Size(342, 6);
    miExit.Name = "miExit"; miExit.ShortcutKeyDisplayString = "Alt+F4"; miExit.Size = new System.Drawing.Size(345, 22); miExit.Tag = "exit"; miExit.Text = "Exit"; miExit.Click += AppMenuItem_Click;
    // Results-tab Solve group.
    grpResultsSolve.BackColor = System.Drawing.Color.Transparent;
    grpResultsSolve.Controls.Add(btnResultsRunAnalysis);
    grpResultsSolve.Location = new Point(638, 0);
    grpResultsSolve.Name = "grpResultsSolve";
    grpResultsSolve.Size = new Size(68, 105);
    grpResultsSolve.TabIndex = 4;
    grpResultsSolve.Text = "Solve";
    // 
    // btnResultsRunAnalysis
    // 
    btnResultsRunAnalysis.BackColor = System.Drawing.Color.Transparent;
    btnResultsRunAnalysis.CommandId = "run";
    btnResultsRunAnalysis.IconName = "run";
    btnResultsRunAnalysis.Large = true;
    btnResultsRunAnalysis.Location = new Point(4, 7);
    btnResultsRunAnalysis.Name = "btnResultsRunAnalysis";
    btnResultsRunAnalysis.Size = new Size(58, 76);
    btnResultsRunAnalysis.TabIndex = 0;
    btnResultsRunAnalysis.Text = "Run Analysis";
    btnResultsRunAnalysis.ToolTipText = "Linear static analysis  (F5)";
    // ============================
    // Quick-access strip: new, open, save, undo, redo, help
    // ============================
    quickAccess.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    quickAccess.AutoSize = true;
    quickAccess.BackColor = System.Drawing.Color.FromArgb(232, 235, 240);
    quickAccess.Controls.Add(qatNew);
    quickAccess.Controls.Add(qatOpen);
    quickAccess.Controls.Add(qatSave);
    quickAccess.Controls.Add(qatUndo);
    quickAccess.Controls.Add(qatRedo);
    quickAccess.Controls.Add(qatHelp);
    quickAccess.Location = new Point(1110, 2);
    quickAccess.Name = "quickAccess";
    quickAccess.Size = new Size(156, 24);
    quickAccess.TabIndex = 6;
    quickAccess.WrapContents = false;
    qatNew.BackColor = System.Drawing.Color.Transparent; qatNew.CommandId = "new"; qatNew.IconName = "new"; qatNew.IconOnly = true; qatNew.Location = new Point(1, 1); qatNew.Margin = new Padding(1, 1, 1, 0); qatNew.Name = "qatNew"; qatNew.Size = new Size(24, 22); qatNew.TabIndex = 0; qatNew.ToolTipText = "New Model (Ctrl+N)";
    qatOpen.BackColor = System.Drawing.Color.Transparent; qatOpen.CommandId = "open"; qatOpen.IconName = "open"; qatOpen.IconOnly = true; qatOpen.Location = new Point(27, 1); qatOpen.Margin = new Padding(1, 1, 1, 0); qatOpen.Name = "qatOpen"; qatOpen.Size = new Size(24, 22); qatOpen.TabIndex = 1; qatOpen.ToolTipText = "Open (Ctrl+O)";
    qatSave.BackColor = System.Drawing.Color.Transparent; qatSave.CommandId = "save"; qatSave.IconName = "save"; qatSave.IconOnly = true; qatSave.Location = new Point(53, 1); qatSave.Margin = new Padding(1, 1, 1, 0); qatSave.Name = "qatSave"; qatSave.Size = new Size(24, 22); qatSave.TabIndex = 2; qatSave.ToolTipText = "Save (Ctrl+S)";
    qatUndo.BackColor = System.Drawing.Color.Transparent; qatUndo.CommandId = "undo"; qatUndo.IconName = "undo"; qatUndo.IconOnly = true; qatUndo.Location = new Point(79, 1); qatUndo.Margin = new Padding(1, 1, 1, 0); qatUndo.Name = "qatUndo"; qatUndo.Size = new Size(24, 22); qatUndo.TabIndex = 3; qatUndo.ToolTipText = "Undo (Ctrl+Z)";
    qatRedo.BackColor = System.Drawing.Color.Transparent; qatRedo.CommandId = "redo"; qatRedo.IconName = "redo"; qatRedo.IconOnly = true; qatRedo.Location = new Point(105, 1); qatRedo.Margin = new Padding(1, 1, 1, 0); qatRedo.Name = "qatRedo"; qatRedo.Size = new Size(24, 22); qatRedo.TabIndex = 4; qatRedo.ToolTipText = "Redo (Ctrl+Y)";
    qatHelp.BackColor = System.Drawing.Color.Transparent; qatHelp.CommandId = "help"; qatHelp.IconName = "help"; qatHelp.IconOnly = true; qatHelp.Location = new Point(131, 1); qatHelp.Margin = new Padding(1, 1, 1, 0); qatHelp.Name = "qatHelp"; qatHelp.Size = new Size(24, 22); qatHelp.TabIndex = 5; qatHelp.ToolTipText = "Controls and shortcuts (F1)";
    // ============================
    // Snap bar — the left toolbar: the snap flags (grid / axes / nodes / mid / member) first,
    // then the standard views (iso, plan, the two elevations), then the display toggles.
    // ============================
    snapBar.BackColor = System.Drawing.Color.FromArgb(232, 235, 240);
    snapBar.Controls.Add(snapBarGrid);
    snapBar.Controls.Add(snapBarAxes);
    snapBar.Controls.Add(snapBarNodes);
    snapBar.Controls.Add(snapBarMid);
    snapBar.Controls.Add(snapBarMember);
    snapBar.Controls.Add(snapBarSeparator);
    snapBar.Controls.Add(snapBarViewIso);
    snapBar.Controls.Add(snapBarViewTop);
    snapBar.Controls.Add(snapBarViewFront);
    snapBar.Controls.Add(snapBarViewRight);
    snapBar.Controls.Add(snapBarSeparator2);
    snapBar.Controls.Add(snapBarDispGrid);
    snapBar.Controls.Add(snapBarDispNodeIDs);
    snapBar.Controls.Add(snapBarDispMemberIDs);
    snapBar.Controls.Add(snapBarDispExtruded);
    snapBar.Controls.Add(snapBarDispSections);
    snapBar.Controls.Add(snapBarDispMaterials);
    snapBar.Controls.Add(snapBarDispLoads);
    snapBar.Controls.Add(snapBarDispMesh);
    snapBar.Controls.Add(snapBarDispLocalAxes);
    snapBar.Controls.Add(snapBarDispUndeformed);
    snapBar.Dock = DockStyle.Left;
    snapBar.FlowDirection = FlowDirection.TopDown;
    snapBar.Location = new Point(0, 177);
    snapBar.Name = "snapBar";
    snapBar.Padding = new Padding(2, 4, 0, 0);
    snapBar.Size = new Size(32, 582);
    snapBar.TabIndex = 7;
    snapBar.WrapContents = false;
    snapBarGrid.BackColor = System.Drawing.Color.Transparent; snapBarGrid.CommandId = "toggle.snapgrid"; snapBarGrid.IconName = "snap.grid"; snapBarGrid.IconOnly = true; snapBarGrid.IconSize = 20; snapBarGrid.Margin = new Padding(0, 0, 0, 2); snapBarGrid.Name = "snapBarGrid"; snapBarGrid.Size = new Size(28, 24); snapBarGrid.TabIndex = 0; snapBarGrid.ToolTipText = "Snap to grid: the grid points of the work plane  (F9)";
    snapBarAxes.BackColor = System.Drawing.Color.Transparent; snapBarAxes.CommandId = "toggle.snapgridlines"; snapBarAxes.IconName = "snap.axes"; snapBarAxes.IconOnly = true; snapBarAxes.IconSize = 20; snapBarAxes.Margin = new Padding(0, 0, 0, 2); snapBarAxes.Name = "snapBarAxes"; snapBarAxes.Size = new Size(28, 24); snapBarAxes.TabIndex = 1; snapBarAxes.ToolTipText = "Snap to axes: the structural axes (grid lines) and their crossings  (F4)";
    snapBarNodes.BackColor = System.Drawing.Color.Transparent; snapBarNodes.CommandId = "toggle.snapnode"; snapBarNodes.IconName = "snap.nodes"; snapBarNodes.IconOnly = true; snapBarNodes.IconSize = 20; snapBarNodes.Margin = new Padding(0, 0, 0, 2); snapBarNodes.Name = "snapBarNodes"; snapBarNodes.Size = new Size(28, 24); snapBarNodes.TabIndex = 2; snapBarNodes.ToolTipText = "Snap to nodes  (F3)";
    snapBarMid.BackColor = System.Drawing.Color.Transparent; snapBarMid.CommandId = "toggle.snapmid"; snapBarMid.IconName = "snap.mid"; snapBarMid.IconOnly = true; snapBarMid.IconSize = 20; snapBarMid.Margin = new Padding(0, 0, 0, 2); snapBarMid.Name = "snapBarMid"; snapBarMid.Size = new Size(28, 24); snapBarMid.TabIndex = 3; snapBarMid.ToolTipText = "Snap to mid: the middle of members  (F8)";
    snapBarMember.BackColor = System.Drawing.Color.Transparent; snapBarMember.CommandId = "toggle.snapmember"; snapBarMember.IconName = "snap.member"; snapBarMember.IconOnly = true; snapBarMember.IconSize = 20; snapBarMember.Margin = new Padding(0, 0, 0, 2); snapBarMember.Name = "snapBarMember"; snapBarMember.Size = new Size(28, 24); snapBarMember.TabIndex = 4; snapBarMember.ToolTipText = "Snap on member: the nearest point on a member";
    snapBarSeparator.BackColor = System.Drawing.Color.FromArgb(190, 195, 205); snapBarSeparator.Margin = new Padding(3, 6, 3, 8); snapBarSeparator.Name = "snapBarSeparator"; snapBarSeparator.Size = new Size(24, 1); snapBarSeparator.TabIndex = 5;
    snapBarViewIso.BackColor = System.Drawing.Color.Transparent; snapBarViewIso.CommandId = "view.iso"; snapBarViewIso.IconName = "viewiso"; snapBarViewIso.IconOnly = true; snapBarViewIso.IconSize = 20; snapBarViewIso.Margin = new Padding(0, 0, 0, 2); snapBarViewIso.Name = "snapBarViewIso"; snapBarViewIso.Size = new Size(28, 24); snapBarViewIso.TabIndex = 6; snapBarViewIso.ToolTipText = "Isometric view";
    snapBarViewTop.BackColor = System.Drawing.Color.Transparent; snapBarViewTop.CommandId = "view.top"; snapBarViewTop.IconName = "viewtop"; snapBarViewTop.IconOnly = true; snapBarViewTop.IconSize = 20; snapBarViewTop.Margin = new Padding(0, 0, 0, 2); snapBarViewTop.Name = "snapBarViewTop"; snapBarViewTop.Size = new Size(28, 24); snapBarViewTop.TabIndex = 7; snapBarViewTop.ToolTipText = "Plan view (looking down, X to the right, Y up)";
    snapBarViewFront.BackColor = System.Drawing.Color.Transparent; snapBarViewFront.CommandId = "view.front"; snapBarViewFront.IconName = "viewfront"; snapBarViewFront.IconOnly = true; snapBarViewFront.IconSize = 20; snapBarViewFront.Margin = new Padding(0, 0, 0, 2); snapBarViewFront.Name = "snapBarViewFront"; snapBarViewFront.Size = new Size(28, 24); snapBarViewFront.TabIndex = 8; snapBarViewFront.ToolTipText = "Elevation from −Y (X to the right, Z up)";
    snapBarViewRight.BackColor = System.Drawing.Color.Transparent; snapBarViewRight.CommandId = "view.right"; snapBarViewRight.IconName = "viewright"; snapBarViewRight.IconOnly = true; snapBarViewRight.IconSize = 20; snapBarViewRight.Margin = new Padding(0, 0, 0, 2); snapBarViewRight.Name = "snapBarViewRight"; snapBarViewRight.Size = new Size(28, 24); snapBarViewRight.TabIndex = 9; snapBarViewRight.ToolTipText = "Elevation from +X (Y to the right, Z up)";
    snapBarSeparator2.BackColor = System.Drawing.Color.FromArgb(190, 195, 205); snapBarSeparator2.Margin = new Padding(3, 6, 3, 8); snapBarSeparator2.Name = "snapBarSeparator2"; snapBarSeparator2.Size = new Size(24, 1); snapBarSeparator2.TabIndex = 10;
    snapBarDispGrid.BackColor = System.Drawing.Color.Transparent; snapBarDispGrid.CommandId = "toggle.grid"; snapBarDispGrid.IconName = "disp.grid"; snapBarDispGrid.IconOnly = true; snapBarDispGrid.IconSize = 20; snapBarDispGrid.Margin = new Padding(0, 0, 0, 2); snapBarDispGrid.Name = "snapBarDispGrid"; snapBarDispGrid.Size = new Size(28, 24); snapBarDispGrid.TabIndex = 11; snapBarDispGrid.ToolTipText = "Grid: show the grid of the work plane  (G)";
    snapBarDispNodeIDs.BackColor = System.Drawing.Color.Transparent; snapBarDispNodeIDs.CommandId = "toggle.nodeids"; snapBarDispNodeIDs.IconName = "disp.nodeids"; snapBarDispNodeIDs.IconOnly = true; snapBarDispNodeIDs.IconSize = 20; snapBarDispNodeIDs.Margin = new Padding(0, 0, 0, 2); snapBarDispNodeIDs.Name = "snapBarDispNodeIDs"; snapBarDispNodeIDs.Size = new Size(28, 24); snapBarDispNodeIDs.TabIndex = 12; snapBarDispNodeIDs.ToolTipText = "Node IDs: show node numbers";
    snapBarDispMemberIDs.BackColor = System.Drawing.Color.Transparent; snapBarDispMemberIDs.CommandId = "toggle.memberids"; snapBarDispMemberIDs.IconName = "disp.memberids"; snapBarDispMemberIDs.IconOnly = true; snapBarDispMemberIDs.IconSize = 20; snapBarDispMemberIDs.Margin = new Padding(0, 0, 0, 2); snapBarDispMemberIDs.Name = "snapBarDispMemberIDs"; snapBarDispMemberIDs.Size = new Size(28, 24); snapBarDispMemberIDs.TabIndex = 13; snapBarDispMemberIDs.ToolTipText = "Member IDs: show member numbers";
    snapBarDispExtruded.BackColor = System.Drawing.Color.Transparent; snapBarDispExtruded.CommandId = "toggle.extruded"; snapBarDispExtruded.IconName = "disp.extruded"; snapBarDispExtruded.IconOnly = true; snapBarDispExtruded.IconSize = 20; snapBarDispExtruded.Margin = new Padding(0, 0, 0, 2); snapBarDispExtruded.Name = "snapBarDispExtruded"; snapBarDispExtruded.Size = new Size(28, 24); snapBarDispExtruded.TabIndex = 14; snapBarDispExtruded.ToolTipText = "Extruded: draw members at the true depth of their section (flanges, walls)";
    snapBarDispSections.BackColor = System.Drawing.Color.Transparent; snapBarDispSections.CommandId = "toggle.secnames"; snapBarDispSections.IconName = "disp.secname"; snapBarDispSections.IconOnly = true; snapBarDispSections.IconSize = 20; snapBarDispSections.Margin = new Padding(0, 0, 0, 2); snapBarDispSections.Name = "snapBarDispSections"; snapBarDispSections.Size = new Size(28, 24); snapBarDispSections.TabIndex = 15; snapBarDispSections.ToolTipText = "Section names: write the section name along each member";
    snapBarDispMaterials.BackColor = System.Drawing.Color.Transparent; snapBarDispMaterials.CommandId = "toggle.matnames"; snapBarDispMaterials.IconName = "disp.matname"; snapBarDispMaterials.IconOnly = true; snapBarDispMaterials.IconSize = 20; snapBarDispMaterials.Margin = new Padding(0, 0, 0, 2); snapBarDispMaterials.Name = "snapBarDispMaterials"; snapBarDispMaterials.Size = new Size(28, 24); snapBarDispMaterials.TabIndex = 16; snapBarDispMaterials.ToolTipText = "Material names: write the material name along each member";
    // 
    // snapBarDispLoads — show / hide the applied loads of the active load case
    // 
    snapBarDispLoads.BackColor = System.Drawing.Color.Transparent;
    snapBarDispLoads.CommandId = "toggle.loads";
    snapBarDispLoads.IconName = "disp.loads";
    snapBarDispLoads.IconOnly = true;
    snapBarDispLoads.IconSize = 20;
    snapBarDispLoads.Margin = new Padding(0, 0, 0, 2);
    snapBarDispLoads.Name = "snapBarDispLoads";
    snapBarDispLoads.Size = new Size(28, 24);
    snapBarDispLoads.TabIndex = 17;
    snapBarDispLoads.ToolTipText = "Loads: show or hide the loads of the active load case (supports stay visible)";
    // 
    // snapBarDispMesh — show / hide the internal shell mesh
    // 
    snapBarDispMesh.BackColor = System.Drawing.Color.Transparent;
    snapBarDispMesh.CommandId = "toggle.mesh";
    snapBarDispMesh.IconName = "disp.mesh";
    snapBarDispMesh.IconOnly = true;
    snapBarDispMesh.IconSize = 20;
    snapBarDispMesh.Margin = new Padding(0, 0, 0, 2);
    snapBarDispMesh.Name = "snapBarDispMesh";
    snapBarDispMesh.Size = new Size(28, 24);
    snapBarDispMesh.TabIndex = 18;
    snapBarDispMesh.ToolTipText = "Mesh: show the internal shell mesh on the areas (and the divisions of the beams that follow it)";
    // 
    // snapBarDispLocalAxes — show / hide the member local axes
    // 
    snapBarDispLocalAxes.BackColor = System.Drawing.Color.Transparent;
    snapBarDispLocalAxes.CommandId = "toggle.localaxes";
    snapBarDispLocalAxes.IconName = "disp.localaxes";
    snapBarDispLocalAxes.IconOnly = true;
    snapBarDispLocalAxes.IconSize = 20;
    snapBarDispLocalAxes.Margin = new Padding(0, 0, 0, 2);
    snapBarDispLocalAxes.Name = "snapBarDispLocalAxes";
    snapBarDispLocalAxes.Size = new Size(28, 24);
    snapBarDispLocalAxes.TabIndex = 19;
    snapBarDispLocalAxes.ToolTipText = "Local axes: show the local axes of the members (x red, y green, z blue)";
    // 
    // snapBarDispUndeformed — the undeformed model under the results
    // 
    snapBarDispUndeformed.BackColor = System.Drawing.Color.Transparent;
    snapBarDispUndeformed.CommandId = "toggle.undeformed";
    snapBarDispUndeformed.IconName = "disp.undeformed";
    snapBarDispUndeformed.IconOnly = true;
    snapBarDispUndeformed.IconSize = 20;
    snapBarDispUndeformed.Margin = new Padding(0, 0, 0, 2);
    snapBarDispUndeformed.Name = "snapBarDispUndeformed";
    snapBarDispUndeformed.Size = new Size(28, 24);
    snapBarDispUndeformed.TabIndex = 20;
    snapBarDispUndeformed.ToolTipText = "Undeformed: show or hide the Model drawn under the results";
    // 
    // docTabs
    // 
    docTabs.Dock = DockStyle.Top;
    docTabs.Font = new Font("Segoe UI", 9F);
    docTabs.Location = new Point(0, 150);
    docTabs.Name = "docTabs";
    docTabs.Size = new Size(960, 27);
    docTabs.TabIndex = 1;
    // 
    // splitter
    // 
    splitter.Dock = DockStyle.Right;
    splitter.Location = new Point(960, 150);
    splitter.Name = "splitter";
    splitter.Size = new Size(4, 609);
    splitter.TabIndex = 2;
    splitter.TabStop = false;
    // 
    // rightPanel
    // 
    rightPanel.Controls.Add(propertyGrid);
    rightPanel.Controls.Add(selectionLabel);
    rightPanel.Dock = DockStyle.Right;
    rightPanel.Location = new Point(964, 150);
    rightPanel.Name = "rightPanel";
    rightPanel.Size = new Size(320, 609);
    rightPanel.TabIndex = 3;
    // 
    // selectionLabel
    // 
    selectionLabel.Dock = DockStyle.Top;
    selectionLabel.Location = new Point(0, 0);
    selectionLabel.Name = "selectionLabel";
    selectionLabel.Padding = new Padding(4, 0, 0, 0);
    selectionLabel.Size = new Size(320, 24);
    selectionLabel.TabIndex = 0;
    selectionLabel.Text = "Nothing selected";
    selectionLabel.TextAlign = ContentAlignment.MiddleLeft;
    // 
    // propertyGrid
    // 
    propertyGrid.Dock = DockStyle.Fill;
    propertyGrid.Location = new Point(0, 24);
    propertyGrid.Name = "propertyGrid";
    propertyGrid.Size = new Size(320, 585);
    propertyGrid.TabIndex = 1;
    propertyGrid.ToolbarVisible = false;
    propertyGrid.PropertyValueChanged += PropertyGrid_PropertyValueChanged;
    // 
    // ribbon
    // 
    ribbon.ApplicationMenu = appMenu;
    ribbon.Controls.Add(tabFile);
    ribbon.Controls.Add(tabHome);
    ribbon.Controls.Add(tabViewPage);
    ribbon.Controls.Add(tabSelect);
    ribbon.Controls.Add(tabDraw);
    ribbon.Controls.Add(tabModify);
    ribbon.Controls.Add(tabProperties);
    ribbon.Controls.Add(tabLoads);
    ribbon.Controls.Add(tabAnalysis);
    ribbon.Controls.Add(tabResults);
    ribbon.Controls.Add(tabDesign);
    ribbon.Controls.Add(tabView);
    ribbon.Controls.Add(tabWindows);
    ribbon.Controls.Add(tabHelp);
    ribbon.Dock = DockStyle.Top;
    ribbon.Font = new Font("Segoe UI", 9F);
    ribbon.Location = new Point(0, 0);
    InitializeComponentPart2();
    InitializeComponentPart3();
    InitializeComponentPart4();
    InitializeComponentPart5();
  }
}
