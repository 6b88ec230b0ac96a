namespace Dravenor.Vuem.ResultantActionsViewer
{
    partial class RsltMainFrm1
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RsltMainFrm1));
            this.panelActionResults = new DevExpress.XtraEditors.PanelControl();
            this.groupActionResults = new DevExpress.XtraEditors.GroupControl();
            this.tabControlActions = new DevExpress.XtraTab.XtraTabControl();
            this.tabAppliedActions = new DevExpress.XtraTab.XtraTabPage();
            this.tvAppliedActions = new Dravenor.Ui.Elements.TreeViewEx();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.tabExcludedActions = new DevExpress.XtraTab.XtraTabPage();
            this.tvExcludedActions = new Dravenor.Ui.Elements.TreeViewEx();
            this.tabEnvironmentalSettings = new DevExpress.XtraTab.XtraTabPage();
            this.tvEnvironmentalSettings = new Dravenor.Ui.Elements.TreeViewEx();
            this.tabUSVSettings = new DevExpress.XtraTab.XtraTabPage();
            this.tvUSVSettings = new Dravenor.Ui.Elements.TreeViewEx();
            this.tabAgentSettings = new DevExpress.XtraTab.XtraTabPage();
            this.tvAgentSettings = new Dravenor.Ui.Elements.TreeViewEx();
            this.tabUserGroupMembership = new DevExpress.XtraTab.XtraTabPage();
            this.tvUserGroupMembership = new Dravenor.Ui.Elements.TreeViewEx();
            this.tabLogs = new DevExpress.XtraTab.XtraTabPage();
            this.memoEditLogs = new DevExpress.XtraEditors.MemoEdit();
            this.ribbonControl1 = new DevExpress.XtraBars.Ribbon.RibbonControl();
            this.btnRibbonRefresh = new DevExpress.XtraBars.BarButtonItem();
            this.btnRibbonExit = new DevExpress.XtraBars.BarButtonItem();
            this.cbxRibbonDebugMode = new DevExpress.XtraBars.BarCheckItem();
            this.barStaticItem1 = new DevExpress.XtraBars.BarStaticItem();
            this.ribbonPage1 = new DevExpress.XtraBars.Ribbon.RibbonPage();
            this.ribbonPageGroup1 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroup3 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPageGroup2 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonStatusBar1 = new DevExpress.XtraBars.Ribbon.RibbonStatusBar();
            this.panelActions = new DevExpress.XtraEditors.PanelControl();
            this.groupActions = new DevExpress.XtraEditors.GroupControl();
            this.btnExit = new DevExpress.XtraEditors.SimpleButton();
            this.btnRefresh = new DevExpress.XtraEditors.SimpleButton();
            this.defaultLookAndFeel1 = new DevExpress.LookAndFeel.DefaultLookAndFeel(this.components);
            this.splashScreenManager1 = new DevExpress.XtraSplashScreen.SplashScreenManager(this, typeof(WaitForm1), true, true);
            this.panelMain = new DevExpress.XtraEditors.PanelControl();
            ((System.ComponentModel.ISupportInitialize)(this.panelActionResults)).BeginInit();
            this.panelActionResults.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupActionResults)).BeginInit();
            this.groupActionResults.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControlActions)).BeginInit();
            this.tabControlActions.SuspendLayout();
            this.tabAppliedActions.SuspendLayout();
            this.tabExcludedActions.SuspendLayout();
            this.tabEnvironmentalSettings.SuspendLayout();
            this.tabUSVSettings.SuspendLayout();
            this.tabAgentSettings.SuspendLayout();
            this.tabUserGroupMembership.SuspendLayout();
            this.tabLogs.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.memoEditLogs.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ribbonControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelActions)).BeginInit();
            this.panelActions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupActions)).BeginInit();
            this.groupActions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelMain)).BeginInit();
            this.panelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelActionResults
            // 
            this.panelActionResults.Controls.Add(this.groupActionResults);
            this.panelActionResults.Controls.Add(this.panelActions);
            this.panelActionResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelActionResults.Location = new System.Drawing.Point(3, 3);
            this.panelActionResults.Name = "panelActionResults";
            this.panelActionResults.Size = new System.Drawing.Size(753, 482);
            this.panelActionResults.TabIndex = 0;
            // 
            // groupActionResults
            // 
            this.groupActionResults.Controls.Add(this.tabControlActions);
            this.groupActionResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupActionResults.Location = new System.Drawing.Point(2, 2);
            this.groupActionResults.Name = "groupActionResults";
            this.groupActionResults.Size = new System.Drawing.Size(749, 417);
            this.groupActionResults.TabIndex = 0;
            this.groupActionResults.Text = "Actions Results";
            // 
            // tabControlActions
            // 
            this.tabControlActions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlActions.Location = new System.Drawing.Point(2, 32);
            this.tabControlActions.Name = "tabControlActions";
            this.tabControlActions.SelectedTabPage = this.tabAppliedActions;
            this.tabControlActions.Size = new System.Drawing.Size(745, 383);
            this.tabControlActions.TabIndex = 0;
            this.tabControlActions.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabAppliedActions,
            this.tabExcludedActions,
            this.tabEnvironmentalSettings,
            this.tabUSVSettings,
            this.tabAgentSettings,
            this.tabUserGroupMembership,
            this.tabLogs});
            // 
            // tabAppliedActions
            // 
            this.tabAppliedActions.Controls.Add(this.tvAppliedActions);
            this.tabAppliedActions.Name = "tabAppliedActions";
            this.tabAppliedActions.Padding = new System.Windows.Forms.Padding(3);
            this.tabAppliedActions.Size = new System.Drawing.Size(739, 354);
            this.tabAppliedActions.Text = "Applied Actions";

            this.tvAppliedActions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvAppliedActions.ImageIndex = 0;
            this.tvAppliedActions.ImageList = this.imageList1;
            this.tvAppliedActions.Location = new System.Drawing.Point(3, 3);
            this.tvAppliedActions.Name = "tvAppliedActions";
            this.tvAppliedActions.SelectedImageIndex = 247;
            this.tvAppliedActions.Size = new System.Drawing.Size(733, 348);
            this.tvAppliedActions.TabIndex = 2;
            this.tvAppliedActions.DoubleClick += new System.EventHandler(this.treeViewEx_DoubleClick);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "0000.ico");
            this.imageList1.Images.SetKeyName(1, "0001.ico");
            this.imageList1.Images.SetKeyName(2, "0002.ico");
            this.imageList1.Images.SetKeyName(3, "0003.ico");
            this.imageList1.Images.SetKeyName(4, "0004.ico");
            this.imageList1.Images.SetKeyName(5, "0005.ico");
            this.imageList1.Images.SetKeyName(6, "0006.ico");
            this.imageList1.Images.SetKeyName(7, "0007.ico");
            this.imageList1.Images.SetKeyName(8, "0008.ico");
            this.imageList1.Images.SetKeyName(9, "009.ico");
            this.imageList1.Images.SetKeyName(10, "0010.ico");
            this.imageList1.Images.SetKeyName(11, "0011.ico");
            this.imageList1.Images.SetKeyName(12, "0012.ico");
            this.imageList1.Images.SetKeyName(13, "0013.ico");
            this.imageList1.Images.SetKeyName(14, "0014.ico");
            this.imageList1.Images.SetKeyName(15, "0015.ico");
            this.imageList1.Images.SetKeyName(16, "0016.ico");
            this.imageList1.Images.SetKeyName(17, "0017.ico");
            this.imageList1.Images.SetKeyName(18, "0018.ico");
            this.imageList1.Images.SetKeyName(19, "0019.ico");
            this.imageList1.Images.SetKeyName(20, "0020.ico");
            this.imageList1.Images.SetKeyName(21, "0021.ico");
            this.imageList1.Images.SetKeyName(22, "0022.ico");
            this.imageList1.Images.SetKeyName(23, "0023.ico");
            this.imageList1.Images.SetKeyName(24, "0024.ico");
            this.imageList1.Images.SetKeyName(25, "0025.ico");
            this.imageList1.Images.SetKeyName(26, "0026.ico");
            this.imageList1.Images.SetKeyName(27, "0027.ico");
            this.imageList1.Images.SetKeyName(28, "0028.ico");
            this.imageList1.Images.SetKeyName(29, "0029.ico");
            this.imageList1.Images.SetKeyName(30, "0030.ico");
            this.imageList1.Images.SetKeyName(31, "0031.ico");
            this.imageList1.Images.SetKeyName(32, "0032.ico");
            this.imageList1.Images.SetKeyName(33, "0033.ico");
            this.imageList1.Images.SetKeyName(34, "0034.ico");
            this.imageList1.Images.SetKeyName(35, "0035.ico");
            this.imageList1.Images.SetKeyName(36, "0036.ico");
            this.imageList1.Images.SetKeyName(37, "0037.ico");
            this.imageList1.Images.SetKeyName(38, "0038.ico");
            this.imageList1.Images.SetKeyName(39, "0039.ico");
            this.imageList1.Images.SetKeyName(40, "0040.ico");
            this.imageList1.Images.SetKeyName(41, "0041.ico");
            this.imageList1.Images.SetKeyName(42, "0042.ico");
            this.imageList1.Images.SetKeyName(43, "0043.ico");
            this.imageList1.Images.SetKeyName(44, "0044.ico");
            this.imageList1.Images.SetKeyName(45, "0045.ico");
            this.imageList1.Images.SetKeyName(46, "0046.ico");
            this.imageList1.Images.SetKeyName(47, "0047.ico");
            this.imageList1.Images.SetKeyName(48, "0048.ico");
            this.imageList1.Images.SetKeyName(49, "0049.ico");
            this.imageList1.Images.SetKeyName(50, "0050.ico");
            this.imageList1.Images.SetKeyName(51, "0051.ico");
            this.imageList1.Images.SetKeyName(52, "0052.ico");
            this.imageList1.Images.SetKeyName(53, "0053.ico");
            this.imageList1.Images.SetKeyName(54, "0054.ico");
            this.imageList1.Images.SetKeyName(55, "0055.ico");
            this.imageList1.Images.SetKeyName(56, "0056.ico");
            this.imageList1.Images.SetKeyName(57, "0057.ico");
            this.imageList1.Images.SetKeyName(58, "0058.ico");
            this.imageList1.Images.SetKeyName(59, "0059.ico");
            this.imageList1.Images.SetKeyName(60, "0060.ico");
            this.imageList1.Images.SetKeyName(61, "0061.ico");
            this.imageList1.Images.SetKeyName(62, "0062.ico");
            this.imageList1.Images.SetKeyName(63, "0063.ico");
            this.imageList1.Images.SetKeyName(64, "0064.ico");
            this.imageList1.Images.SetKeyName(65, "0065.ico");
            this.imageList1.Images.SetKeyName(66, "0066.ico");
            this.imageList1.Images.SetKeyName(67, "0067.ico");
            this.imageList1.Images.SetKeyName(68, "0068.ico");
            this.imageList1.Images.SetKeyName(69, "0069.ico");
            this.imageList1.Images.SetKeyName(70, "0070.ico");
            this.imageList1.Images.SetKeyName(71, "0071.ico");
            this.imageList1.Images.SetKeyName(72, "0072.ico");
            this.imageList1.Images.SetKeyName(73, "0073.ico");
            this.imageList1.Images.SetKeyName(74, "0074.ico");
            this.imageList1.Images.SetKeyName(75, "0075.ico");
            this.imageList1.Images.SetKeyName(76, "0076.ico");
            this.imageList1.Images.SetKeyName(77, "0077.ico");
            this.imageList1.Images.SetKeyName(78, "0078.ico");
            this.imageList1.Images.SetKeyName(79, "0079.ico");
            this.imageList1.Images.SetKeyName(80, "0080.ico");
            this.imageList1.Images.SetKeyName(81, "0081.ico");
            this.imageList1.Images.SetKeyName(82, "0082.ico");
            this.imageList1.Images.SetKeyName(83, "0083.ico");
            this.imageList1.Images.SetKeyName(84, "0084.ico");
            this.imageList1.Images.SetKeyName(85, "0085.ico");
            this.imageList1.Images.SetKeyName(86, "0086.ico");
            this.imageList1.Images.SetKeyName(87, "0087.ico");
            this.imageList1.Images.SetKeyName(88, "0088.ico");
            this.imageList1.Images.SetKeyName(89, "0089.ico");
            this.imageList1.Images.SetKeyName(90, "0090.ico");
            this.imageList1.Images.SetKeyName(91, "0091.ico");
            this.imageList1.Images.SetKeyName(92, "0092.ico");
            this.imageList1.Images.SetKeyName(93, "0093.ico");
            this.imageList1.Images.SetKeyName(94, "0094.ico");
            this.imageList1.Images.SetKeyName(95, "0095.ico");
            this.imageList1.Images.SetKeyName(96, "0096.ico");
            this.imageList1.Images.SetKeyName(97, "0097.ico");
            this.imageList1.Images.SetKeyName(98, "0098.ico");
            this.imageList1.Images.SetKeyName(99, "0099.ico");
            this.imageList1.Images.SetKeyName(100, "0100.ico");
            this.imageList1.Images.SetKeyName(101, "0101.ico");
            this.imageList1.Images.SetKeyName(102, "0102.ico");
            this.imageList1.Images.SetKeyName(103, "0103.ico");
            this.imageList1.Images.SetKeyName(104, "0104.ico");
            this.imageList1.Images.SetKeyName(105, "0105.ico");
            this.imageList1.Images.SetKeyName(106, "0106.ico");
            this.imageList1.Images.SetKeyName(107, "0107.ico");
            this.imageList1.Images.SetKeyName(108, "0108.ico");
            this.imageList1.Images.SetKeyName(109, "0109.ico");
            this.imageList1.Images.SetKeyName(110, "0110.ico");
            this.imageList1.Images.SetKeyName(111, "0111.ico");
            this.imageList1.Images.SetKeyName(112, "0112.ico");
            this.imageList1.Images.SetKeyName(113, "0113.ico");
            this.imageList1.Images.SetKeyName(114, "0114.ico");
            this.imageList1.Images.SetKeyName(115, "0115.ico");
            this.imageList1.Images.SetKeyName(116, "0116.ico");
            this.imageList1.Images.SetKeyName(117, "0117.ico");
            this.imageList1.Images.SetKeyName(118, "0118.ico");
            this.imageList1.Images.SetKeyName(119, "0119.ico");
            this.imageList1.Images.SetKeyName(120, "0120.ico");
            this.imageList1.Images.SetKeyName(121, "0121.ico");
            this.imageList1.Images.SetKeyName(122, "0122.ico");
            this.imageList1.Images.SetKeyName(123, "0123.ico");
            this.imageList1.Images.SetKeyName(124, "0124.ico");
            this.imageList1.Images.SetKeyName(125, "0125.ico");
            this.imageList1.Images.SetKeyName(126, "0126.ico");
            this.imageList1.Images.SetKeyName(127, "0127.ico");
            this.imageList1.Images.SetKeyName(128, "0128.ico");
            this.imageList1.Images.SetKeyName(129, "0129.ico");
            this.imageList1.Images.SetKeyName(130, "0130.ico");
            this.imageList1.Images.SetKeyName(131, "0131.ico");
            this.imageList1.Images.SetKeyName(132, "0132.ico");
            this.imageList1.Images.SetKeyName(133, "0133.ico");
            this.imageList1.Images.SetKeyName(134, "0134.ico");
            this.imageList1.Images.SetKeyName(135, "0135.ico");
            this.imageList1.Images.SetKeyName(136, "0136.ico");
            this.imageList1.Images.SetKeyName(137, "0137.ico");
            this.imageList1.Images.SetKeyName(138, "0138.ico");
            this.imageList1.Images.SetKeyName(139, "0139.ico");
            this.imageList1.Images.SetKeyName(140, "0140.ico");
            this.imageList1.Images.SetKeyName(141, "0141.ico");
            this.imageList1.Images.SetKeyName(142, "0142.ico");
            this.imageList1.Images.SetKeyName(143, "0143.ico");
            this.imageList1.Images.SetKeyName(144, "0144.ico");
            this.imageList1.Images.SetKeyName(145, "0145.ico");
            this.imageList1.Images.SetKeyName(146, "0146.ico");
            this.imageList1.Images.SetKeyName(147, "0147.ico");
            this.imageList1.Images.SetKeyName(148, "0148.ico");
            this.imageList1.Images.SetKeyName(149, "0149.ico");
            this.imageList1.Images.SetKeyName(150, "0150.ico");
            this.imageList1.Images.SetKeyName(151, "0151.ico");
            this.imageList1.Images.SetKeyName(152, "0152.ico");
            this.imageList1.Images.SetKeyName(153, "0153.ico");
            this.imageList1.Images.SetKeyName(154, "0154.ico");
            this.imageList1.Images.SetKeyName(155, "0155.ico");
            this.imageList1.Images.SetKeyName(156, "0156.ico");
            this.imageList1.Images.SetKeyName(157, "0157.ico");
            this.imageList1.Images.SetKeyName(158, "0158.ico");
            this.imageList1.Images.SetKeyName(159, "0159.ico");
            this.imageList1.Images.SetKeyName(160, "0160.ico");
            this.imageList1.Images.SetKeyName(161, "0161.ico");
            this.imageList1.Images.SetKeyName(162, "0162.ico");
            this.imageList1.Images.SetKeyName(163, "0163.ico");
            this.imageList1.Images.SetKeyName(164, "0164.ico");
            this.imageList1.Images.SetKeyName(165, "0165.ico");
            this.imageList1.Images.SetKeyName(166, "0166.ico");
            this.imageList1.Images.SetKeyName(167, "0167.ico");
            this.imageList1.Images.SetKeyName(168, "0168.ico");
            this.imageList1.Images.SetKeyName(169, "0169.ico");
            this.imageList1.Images.SetKeyName(170, "0170.ico");
            this.imageList1.Images.SetKeyName(171, "0171.ico");
            this.imageList1.Images.SetKeyName(172, "0172.ico");
            this.imageList1.Images.SetKeyName(173, "0173.ico");
            this.imageList1.Images.SetKeyName(174, "0174.ico");
            this.imageList1.Images.SetKeyName(175, "0175.ico");
            this.imageList1.Images.SetKeyName(176, "0176.ico");
            this.imageList1.Images.SetKeyName(177, "0177.ico");
            this.imageList1.Images.SetKeyName(178, "0178.ico");
            this.imageList1.Images.SetKeyName(179, "0179.ico");
            this.imageList1.Images.SetKeyName(180, "0180.ico");
            this.imageList1.Images.SetKeyName(181, "0181.ico");
            this.imageList1.Images.SetKeyName(182, "0182.ico");
            this.imageList1.Images.SetKeyName(183, "0183.ico");
            this.imageList1.Images.SetKeyName(184, "0184.ico");
            this.imageList1.Images.SetKeyName(185, "0185.ico");
            this.imageList1.Images.SetKeyName(186, "0186.ico");
            this.imageList1.Images.SetKeyName(187, "0187.ico");
            this.imageList1.Images.SetKeyName(188, "0188.ico");
            this.imageList1.Images.SetKeyName(189, "0189.ico");
            this.imageList1.Images.SetKeyName(190, "0190.ico");
            this.imageList1.Images.SetKeyName(191, "0191.ico");
            this.imageList1.Images.SetKeyName(192, "0192.ico");
            this.imageList1.Images.SetKeyName(193, "0193.ico");
            this.imageList1.Images.SetKeyName(194, "0194.ico");
            this.imageList1.Images.SetKeyName(195, "0195.ico");
            this.imageList1.Images.SetKeyName(196, "dsuiext_4116.ico");
            this.imageList1.Images.SetKeyName(197, "dsuiext_4108.ico");
            this.imageList1.Images.SetKeyName(198, "shell32_244.ico");
            this.imageList1.Images.SetKeyName(199, "cross.png");
            this.imageList1.Images.SetKeyName(200, "cross-circle.png");
            this.imageList1.Images.SetKeyName(201, "cross-circle-frame.png");
            this.imageList1.Images.SetKeyName(202, "cross-script.png");
            this.imageList1.Images.SetKeyName(203, "cross-white.png");
            this.imageList1.Images.SetKeyName(204, "exclamation.png");
            this.imageList1.Images.SetKeyName(205, "exclamation--frame.png");
            this.imageList1.Images.SetKeyName(206, "exclamation-red.png");
            this.imageList1.Images.SetKeyName(207, "exclamation-red-frame.png");
            this.imageList1.Images.SetKeyName(208, "exclamation-white.png");
            this.imageList1.Images.SetKeyName(209, "information.png");
            this.imageList1.Images.SetKeyName(210, "information-balloon.png");
            this.imageList1.Images.SetKeyName(211, "information-frame.png");
            this.imageList1.Images.SetKeyName(212, "information-white.png");
            this.imageList1.Images.SetKeyName(213, "minus.png");
            this.imageList1.Images.SetKeyName(214, "minus-circle.png");
            this.imageList1.Images.SetKeyName(215, "minus-circle-frame.png");
            this.imageList1.Images.SetKeyName(216, "minus-white.png");
            this.imageList1.Images.SetKeyName(217, "navigation.png");
            this.imageList1.Images.SetKeyName(218, "navigation-000-frame.png");
            this.imageList1.Images.SetKeyName(219, "navigation-000-white.png");
            this.imageList1.Images.SetKeyName(220, "navigation-090-frame.png");
            this.imageList1.Images.SetKeyName(221, "navigation-090-white.png");
            this.imageList1.Images.SetKeyName(222, "navigation-180.png");
            this.imageList1.Images.SetKeyName(223, "navigation-180-frame.png");
            this.imageList1.Images.SetKeyName(224, "navigation-180-white.png");
            this.imageList1.Images.SetKeyName(225, "navigation-270.png");
            this.imageList1.Images.SetKeyName(226, "navigation-270-frame.png");
            this.imageList1.Images.SetKeyName(227, "navigation-270-white.png");
            this.imageList1.Images.SetKeyName(228, "plus.png");
            this.imageList1.Images.SetKeyName(229, "plus-circle.png");
            this.imageList1.Images.SetKeyName(230, "plus-circle-frame.png");
            this.imageList1.Images.SetKeyName(231, "plus-white.png");
            this.imageList1.Images.SetKeyName(232, "question.png");
            this.imageList1.Images.SetKeyName(233, "question-balloon.png");
            this.imageList1.Images.SetKeyName(234, "question-frame.png");
            this.imageList1.Images.SetKeyName(235, "question-white.png");
            this.imageList1.Images.SetKeyName(236, "slash.png");
            this.imageList1.Images.SetKeyName(237, "target.png");
            this.imageList1.Images.SetKeyName(238, "target--arrow.png");
            this.imageList1.Images.SetKeyName(239, "target--exclamation.png");
            this.imageList1.Images.SetKeyName(240, "target--minus.png");
            this.imageList1.Images.SetKeyName(241, "target--plus.png");
            this.imageList1.Images.SetKeyName(242, "tick.png");
            this.imageList1.Images.SetKeyName(243, "tick-circle.png");
            this.imageList1.Images.SetKeyName(244, "tick-circle-frame.png");
            this.imageList1.Images.SetKeyName(245, "tick-white.png");
            this.imageList1.Images.SetKeyName(246, "folder-horizontal.png");
            this.imageList1.Images.SetKeyName(247, "folder-horizontal-open.png");
            this.imageList1.Images.SetKeyName(248, "universal.png");
            this.imageList1.Images.SetKeyName(249, "globe.png");
            this.imageList1.Images.SetKeyName(250, "Maintenance.png");
            this.imageList1.Images.SetKeyName(251, "gpo-disable.png");
            this.imageList1.Images.SetKeyName(252, "gpo-enable.png");
            this.imageList1.Images.SetKeyName(253, "0002Disabled.png");
            this.imageList1.Images.SetKeyName(254, "0002Enabled.png");
            this.imageList1.Images.SetKeyName(255, "aad-user.png");
            this.imageList1.Images.SetKeyName(256, "aad-group.png");
            // 
            // tabExcludedActions
            // 
            this.tabExcludedActions.Controls.Add(this.tvExcludedActions);
            this.tabExcludedActions.Name = "tabExcludedActions";
            this.tabExcludedActions.Padding = new System.Windows.Forms.Padding(3);
            this.tabExcludedActions.Size = new System.Drawing.Size(739, 354);
            this.tabExcludedActions.Text = "Excluded Actions";
            // 
            // tvExcludedActions
            // 
            this.tvExcludedActions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvExcludedActions.ImageIndex = 0;
            this.tvExcludedActions.ImageList = this.imageList1;
            this.tvExcludedActions.Location = new System.Drawing.Point(3, 3);
            this.tvExcludedActions.Name = "tvExcludedActions";
            this.tvExcludedActions.SelectedImageIndex = 247;
            this.tvExcludedActions.Size = new System.Drawing.Size(733, 348);
            this.tvExcludedActions.TabIndex = 1;
            this.tvExcludedActions.DoubleClick += new System.EventHandler(this.treeViewEx_DoubleClick);
            // 
            // tabEnvironmentalSettings
            // 
            this.tabEnvironmentalSettings.Controls.Add(this.tvEnvironmentalSettings);
            this.tabEnvironmentalSettings.Name = "tabEnvironmentalSettings";
            this.tabEnvironmentalSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tabEnvironmentalSettings.Size = new System.Drawing.Size(739, 354);
            this.tabEnvironmentalSettings.Text = "Environmental Settings";

            this.tvEnvironmentalSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvEnvironmentalSettings.ImageIndex = 0;
            this.tvEnvironmentalSettings.ImageList = this.imageList1;
            this.tvEnvironmentalSettings.Location = new System.Drawing.Point(3, 3);
            this.tvEnvironmentalSettings.Name = "tvEnvironmentalSettings";
            this.tvEnvironmentalSettings.SelectedImageIndex = 247;
            this.tvEnvironmentalSettings.Size = new System.Drawing.Size(733, 348);
            this.tvEnvironmentalSettings.TabIndex = 1;
            this.tvEnvironmentalSettings.DoubleClick += new System.EventHandler(this.treeViewEx_DoubleClick);
            // 
            // tabUSVSettings
            // 
            this.tabUSVSettings.Controls.Add(this.tvUSVSettings);
            this.tabUSVSettings.Name = "tabUSVSettings";
            this.tabUSVSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tabUSVSettings.Size = new System.Drawing.Size(739, 354);
            this.tabUSVSettings.Text = "Microsoft USV Settings";

            this.tvUSVSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvUSVSettings.ImageIndex = 0;
            this.tvUSVSettings.ImageList = this.imageList1;
            this.tvUSVSettings.Location = new System.Drawing.Point(3, 3);
            this.tvUSVSettings.Name = "tvUSVSettings";
            this.tvUSVSettings.SelectedImageIndex = 247;
            this.tvUSVSettings.Size = new System.Drawing.Size(733, 348);
            this.tvUSVSettings.TabIndex = 2;
            this.tvUSVSettings.DoubleClick += new System.EventHandler(this.treeViewEx_DoubleClick);
            // 
            // tabAgentSettings
            // 
            this.tabAgentSettings.Controls.Add(this.tvAgentSettings);
            this.tabAgentSettings.Name = "tabAgentSettings";
            this.tabAgentSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tabAgentSettings.Size = new System.Drawing.Size(739, 354);
            this.tabAgentSettings.Text = "Agent Settings";

            this.tvAgentSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvAgentSettings.ImageIndex = 0;
            this.tvAgentSettings.ImageList = this.imageList1;
            this.tvAgentSettings.Location = new System.Drawing.Point(3, 3);
            this.tvAgentSettings.Name = "tvAgentSettings";
            this.tvAgentSettings.SelectedImageIndex = 247;
            this.tvAgentSettings.Size = new System.Drawing.Size(733, 348);
            this.tvAgentSettings.TabIndex = 2;
            this.tvAgentSettings.DoubleClick += new System.EventHandler(this.treeViewEx_DoubleClick);
            // 
            // tabUserGroupMembership
            // 
            this.tabUserGroupMembership.Controls.Add(this.tvUserGroupMembership);
            this.tabUserGroupMembership.Name = "tabUserGroupMembership";
            this.tabUserGroupMembership.Padding = new System.Windows.Forms.Padding(3);
            this.tabUserGroupMembership.Size = new System.Drawing.Size(739, 354);
            this.tabUserGroupMembership.Text = "User Groups Membership";
            // 
            // tvUserGroupMembership
            // 
            this.tvUserGroupMembership.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvUserGroupMembership.ImageIndex = 248;
            this.tvUserGroupMembership.ImageList = this.imageList1;
            this.tvUserGroupMembership.Location = new System.Drawing.Point(3, 3);
            this.tvUserGroupMembership.Name = "tvUserGroupMembership";
            this.tvUserGroupMembership.SelectedImageIndex = 247;
            this.tvUserGroupMembership.Size = new System.Drawing.Size(733, 348);
            this.tvUserGroupMembership.TabIndex = 1;
            this.tvUserGroupMembership.DoubleClick += new System.EventHandler(this.treeViewEx_DoubleClick);
            // 
            // tabLogs
            // 
            this.tabLogs.Controls.Add(this.memoEditLogs);
            this.tabLogs.Name = "tabLogs";
            this.tabLogs.Padding = new System.Windows.Forms.Padding(3);
            this.tabLogs.Size = new System.Drawing.Size(739, 354);
            this.tabLogs.Text = "Logs";
            // 
            // memoEditLogs
            // 
            this.memoEditLogs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.memoEditLogs.Location = new System.Drawing.Point(3, 3);
            this.memoEditLogs.MenuManager = this.ribbonControl1;
            this.memoEditLogs.Name = "memoEditLogs";
            this.memoEditLogs.Size = new System.Drawing.Size(733, 348);
            this.memoEditLogs.TabIndex = 0;
            // 
            // ribbonControl1
            // 
            this.ribbonControl1.ApplicationButtonText = null;
            this.ribbonControl1.ApplicationIcon = global::Dravenor.Vuem.ResultantActionsViewer.Properties.Resources.Icon_01;
            this.ribbonControl1.ExpandCollapseItem.Id = 0;
            this.ribbonControl1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.ribbonControl1.ExpandCollapseItem,
            this.btnRibbonRefresh,
            this.btnRibbonExit,
            this.cbxRibbonDebugMode,
            this.barStaticItem1});
            this.ribbonControl1.Location = new System.Drawing.Point(0, 0);
            this.ribbonControl1.MaxItemId = 7;
            this.ribbonControl1.Name = "ribbonControl1";
            this.ribbonControl1.Pages.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPage[] {
            this.ribbonPage1});
            this.ribbonControl1.ShowToolbarCustomizeItem = false;
            this.ribbonControl1.Size = new System.Drawing.Size(759, 145);
            this.ribbonControl1.StatusBar = this.ribbonStatusBar1;
            this.ribbonControl1.Toolbar.ShowCustomizeItem = false;
            // 
            // btnRibbonRefresh
            // 
            this.btnRibbonRefresh.Id = 1;
            this.btnRibbonRefresh.LargeGlyph = global::Dravenor.Vuem.ResultantActionsViewer.Properties.Resources.button_reload_01;
            this.btnRibbonRefresh.Name = "btnRibbonRefresh";
            this.btnRibbonRefresh.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnRibbonRefresh_ItemClick);
            // 
            // btnRibbonExit
            // 
            this.btnRibbonExit.Id = 2;
            this.btnRibbonExit.LargeGlyph = global::Dravenor.Vuem.ResultantActionsViewer.Properties.Resources.application_exit;
            this.btnRibbonExit.Name = "btnRibbonExit";
            this.btnRibbonExit.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnRibbonExit_ItemClick);
            // 
            // cbxRibbonDebugMode
            // 
            this.cbxRibbonDebugMode.Caption = "Debug Mode";
            this.cbxRibbonDebugMode.Id = 5;
            this.cbxRibbonDebugMode.LargeGlyph = global::Dravenor.Vuem.ResultantActionsViewer.Properties.Resources.information;
            this.cbxRibbonDebugMode.Name = "cbxRibbonDebugMode";
            // 
            // barStaticItem1
            // 
            this.barStaticItem1.Caption = "Disconnected";
            this.barStaticItem1.Glyph = global::Dravenor.Vuem.ResultantActionsViewer.Properties.Resources.Symbols_Critical_icon;
            this.barStaticItem1.Id = 6;
            this.barStaticItem1.Name = "barStaticItem1";
            this.barStaticItem1.TextAlignment = System.Drawing.StringAlignment.Near;
            // 
            // ribbonPage1
            // 
            this.ribbonPage1.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
            this.ribbonPageGroup1,
            this.ribbonPageGroup3,
            this.ribbonPageGroup2});
            this.ribbonPage1.Name = "ribbonPage1";
            this.ribbonPage1.Text = "Home";
            // 
            // ribbonPageGroup1
            // 
            this.ribbonPageGroup1.AllowTextClipping = false;
            this.ribbonPageGroup1.ItemLinks.Add(this.btnRibbonRefresh);
            this.ribbonPageGroup1.Name = "ribbonPageGroup1";
            this.ribbonPageGroup1.Text = "Refresh";
            // 
            // ribbonPageGroup3
            // 
            this.ribbonPageGroup3.AllowTextClipping = false;
            this.ribbonPageGroup3.ItemLinks.Add(this.cbxRibbonDebugMode);
            this.ribbonPageGroup3.Name = "ribbonPageGroup3";
            this.ribbonPageGroup3.Text = "Options";
            // 
            // ribbonPageGroup2
            // 
            this.ribbonPageGroup2.AllowTextClipping = false;
            this.ribbonPageGroup2.ItemLinks.Add(this.btnRibbonExit);
            this.ribbonPageGroup2.Name = "ribbonPageGroup2";
            this.ribbonPageGroup2.Text = "Exit";
            // 
            // ribbonStatusBar1
            // 
            this.ribbonStatusBar1.ItemLinks.Add(this.barStaticItem1);
            this.ribbonStatusBar1.Location = new System.Drawing.Point(0, 633);
            this.ribbonStatusBar1.Name = "ribbonStatusBar1";
            this.ribbonStatusBar1.Ribbon = this.ribbonControl1;
            this.ribbonStatusBar1.Size = new System.Drawing.Size(759, 35);
            // 
            // panelActions
            // 
            this.panelActions.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelActions.Controls.Add(this.groupActions);
            this.panelActions.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelActions.Location = new System.Drawing.Point(2, 419);
            this.panelActions.Name = "panelActions";
            this.panelActions.Size = new System.Drawing.Size(749, 61);
            this.panelActions.TabIndex = 2;
            // 
            // groupActions
            // 
            this.groupActions.Controls.Add(this.btnExit);
            this.groupActions.Controls.Add(this.btnRefresh);
            this.groupActions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupActions.Location = new System.Drawing.Point(0, 0);
            this.groupActions.Name = "groupActions";
            this.groupActions.Size = new System.Drawing.Size(749, 61);
            this.groupActions.TabIndex = 0;
            this.groupActions.Text = "Actions";
            // 
            // btnExit
            // 
            this.btnExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExit.Location = new System.Drawing.Point(661, 32);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(75, 23);
            this.btnExit.TabIndex = 1;
            this.btnExit.Text = "Exit";
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRefresh.Location = new System.Drawing.Point(568, 32);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(75, 23);
            this.btnRefresh.TabIndex = 0;
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // defaultLookAndFeel1
            // 
            this.defaultLookAndFeel1.LookAndFeel.SkinName = "Seven";
            // 
            // panelMain
            // 
            this.panelMain.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelMain.Controls.Add(this.panelActionResults);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(0, 145);
            this.panelMain.Name = "panelMain";
            this.panelMain.Padding = new System.Windows.Forms.Padding(3);
            this.panelMain.Size = new System.Drawing.Size(759, 488);
            this.panelMain.TabIndex = 3;
            // 
            // RsltMainFrm1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(759, 668);
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.ribbonStatusBar1);
            this.Controls.Add(this.ribbonControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(588, 580);
            this.Name = "RsltMainFrm1";
            this.Ribbon = this.ribbonControl1;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.StatusBar = this.ribbonStatusBar1;
            this.Text = "Workspace Environment Management Resultant Actions Viewer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.rsltMainFrm1_FormClosing);
            this.Load += new System.EventHandler(this.rsltMainFrm1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.panelActionResults)).EndInit();
            this.panelActionResults.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupActionResults)).EndInit();
            this.groupActionResults.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabControlActions)).EndInit();
            this.tabControlActions.ResumeLayout(false);
            this.tabAppliedActions.ResumeLayout(false);
            this.tabExcludedActions.ResumeLayout(false);
            this.tabEnvironmentalSettings.ResumeLayout(false);
            this.tabUSVSettings.ResumeLayout(false);
            this.tabAgentSettings.ResumeLayout(false);
            this.tabUserGroupMembership.ResumeLayout(false);
            this.tabLogs.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.memoEditLogs.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ribbonControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelActions)).EndInit();
            this.panelActions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupActions)).EndInit();
            this.groupActions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelMain)).EndInit();
            this.panelMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
