namespace SyvoRix.VELSAZA.CodeMap
{
    partial class FOptions
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FOptions));
            System.Windows.Forms.ListViewGroup listViewGroup1 = new System.Windows.Forms.ListViewGroup("General", System.Windows.Forms.HorizontalAlignment.Center);
            System.Windows.Forms.ListViewGroup listViewGroup2 = new System.Windows.Forms.ListViewGroup("Items, Etc", System.Windows.Forms.HorizontalAlignment.Center);
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("General Settings");
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem("Exclusions");
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem("Troubleshooting");
            System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem("About");
            System.Windows.Forms.ListViewItem listViewItem5 = new System.Windows.Forms.ListViewItem("Item Contents");
            System.Windows.Forms.ListViewItem listViewItem6 = new System.Windows.Forms.ListViewItem("Item Fonts");
            System.Windows.Forms.ListViewItem listViewItem7 = new System.Windows.Forms.ListViewItem("History, Favorites");
            System.Windows.Forms.ListViewItem listViewItem8 = new System.Windows.Forms.ListViewItem("Sorting, Syncing");
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.llbWwwSyvorix = new System.Windows.Forms.LinkLabel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.chkEnableGlobalShortcuts = new System.Windows.Forms.CheckBox();
            this.chkDoNotAutohide = new System.Windows.Forms.CheckBox();
            this.chkProgressivelyScale = new System.Windows.Forms.CheckBox();
            this.chkSingleClickNavigation = new System.Windows.Forms.CheckBox();
            this.cmbBackground = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.prgColorIntensity = new System.Windows.Forms.ProgressBar();
            this.chkAlwaysShowFilter = new System.Windows.Forms.CheckBox();
            this.cmbVarsConstsAndEnumItems = new System.Windows.Forms.ComboBox();
            this.lblAlsoList = new System.Windows.Forms.Label();
            this.chkUseAnimations = new System.Windows.Forms.CheckBox();
            this.chkAutoHide = new System.Windows.Forms.CheckBox();
            this.lblOpacity = new System.Windows.Forms.Label();
            this.cmbColorTheme = new System.Windows.Forms.ComboBox();
            this.lblColorTheme = new System.Windows.Forms.Label();
            this.cmbSide = new System.Windows.Forms.ComboBox();
            this.lblShowCode = new System.Windows.Forms.Label();
            this.tabPage7 = new System.Windows.Forms.TabPage();
            this.updownMaxLineCount = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtExclusions = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.lblCodeMap = new System.Windows.Forms.Label();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.chkShowDocComments = new System.Windows.Forms.CheckBox();
            this.upDownRegionsOpacity = new System.Windows.Forms.NumericUpDown();
            this.chkShowInterfaces = new System.Windows.Forms.CheckBox();
            this.chkShowRegions = new System.Windows.Forms.CheckBox();
            this.chkPrefixRegions = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.chkShowImplemInterfaceNames = new System.Windows.Forms.CheckBox();
            this.chkShowSupertypeName = new System.Windows.Forms.CheckBox();
            this.chkDistinguishPublic = new System.Windows.Forms.CheckBox();
            this.upDownParametersOpacity = new System.Windows.Forms.NumericUpDown();
            this.chkShowParameters = new System.Windows.Forms.CheckBox();
            this.chkDisplayContainerImages = new System.Windows.Forms.CheckBox();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this.updownCondensedParams = new System.Windows.Forms.NumericUpDown();
            this.updownCondensedFont = new System.Windows.Forms.NumericUpDown();
            this.chkCondensedParam = new System.Windows.Forms.CheckBox();
            this.chkUseCondensed = new System.Windows.Forms.CheckBox();
            this.lblFontFace = new System.Windows.Forms.Label();
            this.cmbClassFonts = new System.Windows.Forms.ComboBox();
            this.updownWidenInterfaceImplTitles = new System.Windows.Forms.NumericUpDown();
            this.updownWidenTypeTitles = new System.Windows.Forms.NumericUpDown();
            this.chkUseWiderFontsInterfaceImpl = new System.Windows.Forms.CheckBox();
            this.chkUseWiderFontsTypes = new System.Windows.Forms.CheckBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.updownGlobalHistory = new System.Windows.Forms.NumericUpDown();
            this.updownLocalHistory = new System.Windows.Forms.NumericUpDown();
            this.chkShowGlobalHistory = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.lbl1 = new System.Windows.Forms.Label();
            this.chkScrollMapHistory = new System.Windows.Forms.CheckBox();
            this.chkScrollMapFavorites = new System.Windows.Forms.CheckBox();
            this.updownOpacityCodeBackground = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.chkHighlightLocalHistory = new System.Windows.Forms.CheckBox();
            this.chkHighlightFavorite = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblLocalHistory = new System.Windows.Forms.Label();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.chkScrollToSelected = new System.Windows.Forms.CheckBox();
            this.chkPlaceClassesAtTop = new System.Windows.Forms.CheckBox();
            this.chkPlaceRegionsAtTop = new System.Windows.Forms.CheckBox();
            this.chkGroupByItemKind = new System.Windows.Forms.CheckBox();
            this.chkGroupByItemScope = new System.Windows.Forms.CheckBox();
            this.chkSyncCollapsingCodeMapToEditor = new System.Windows.Forms.CheckBox();
            this.chkSyncCollapsingEditorToCodeMap = new System.Windows.Forms.CheckBox();
            this.lblExpandCollapse = new System.Windows.Forms.Label();
            this.chkTrackActiveItem = new System.Windows.Forms.CheckBox();
            this.radSortByName = new System.Windows.Forms.RadioButton();
            this.radSortAsInCode = new System.Windows.Forms.RadioButton();
            this.lblSort = new System.Windows.Forms.Label();
            this.tabPage8 = new System.Windows.Forms.TabPage();
            this.chkDebugOption4 = new System.Windows.Forms.CheckBox();
            this.chkDebugOption3 = new System.Windows.Forms.CheckBox();
            this.chkDebugOption2 = new System.Windows.Forms.CheckBox();
            this.chkDebugOption1 = new System.Windows.Forms.CheckBox();
            this.lblYouWill = new System.Windows.Forms.Label();
            this.chkTroubleshootingDisableRefresh = new System.Windows.Forms.CheckBox();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.lblEDate = new System.Windows.Forms.Label();
            this.lblLicensedTo2 = new System.Windows.Forms.Label();
            this.lblSupportInfo = new System.Windows.Forms.Label();
            this.btnRegister = new System.Windows.Forms.Button();
            this.lblLicensedTo = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.lvwlistView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.updownMaxLineCount)).BeginInit();
            this.tabPage4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.upDownRegionsOpacity)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDownParametersOpacity)).BeginInit();
            this.tabPage6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.updownCondensedParams)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.updownCondensedFont)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.updownWidenInterfaceImplTitles)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.updownWidenTypeTitles)).BeginInit();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.updownGlobalHistory)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.updownLocalHistory)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.updownOpacityCodeBackground)).BeginInit();
            this.tabPage3.SuspendLayout();
            this.tabPage8.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(463, 312);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(87, 25);
            this.btnOK.TabIndex = 85;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(557, 312);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(87, 25);
            this.btnCancel.TabIndex = 86;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // llbWwwSyvorix
            // 
            this.llbWwwSyvorix.AutoSize = true;
            this.llbWwwSyvorix.Location = new System.Drawing.Point(49, 317);
            this.llbWwwSyvorix.Name = "llbWwwSyvorix";
            this.llbWwwSyvorix.Size = new System.Drawing.Size(89, 15);
            this.llbWwwSyvorix.TabIndex = 84;
            this.llbWwwSyvorix.TabStop = true;
            this.llbWwwSyvorix.Text = "CodeSMART 10";
            this.llbWwwSyvorix.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llbWwwSyvorix_LinkClicked);
            // 
            // tabControl1
            // 
            this.tabControl1.Appearance = System.Windows.Forms.TabAppearance.Buttons;
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage7);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Controls.Add(this.tabPage6);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage8);
            this.tabControl1.Controls.Add(this.tabPage5);
            this.tabControl1.Location = new System.Drawing.Point(135, -4);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Padding = new System.Drawing.Point(0, 0);
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(527, 336);
            this.tabControl1.TabIndex = 1;
            this.tabControl1.TabStop = false;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.chkEnableGlobalShortcuts);
            this.tabPage1.Controls.Add(this.chkDoNotAutohide);
            this.tabPage1.Controls.Add(this.chkProgressivelyScale);
            this.tabPage1.Controls.Add(this.chkSingleClickNavigation);
            this.tabPage1.Controls.Add(this.cmbBackground);
            this.tabPage1.Controls.Add(this.label7);
            this.tabPage1.Controls.Add(this.prgColorIntensity);
            this.tabPage1.Controls.Add(this.chkAlwaysShowFilter);
            this.tabPage1.Controls.Add(this.cmbVarsConstsAndEnumItems);
            this.tabPage1.Controls.Add(this.lblAlsoList);
            this.tabPage1.Controls.Add(this.chkUseAnimations);
            this.tabPage1.Controls.Add(this.chkAutoHide);
            this.tabPage1.Controls.Add(this.lblOpacity);
            this.tabPage1.Controls.Add(this.cmbColorTheme);
            this.tabPage1.Controls.Add(this.lblColorTheme);
            this.tabPage1.Controls.Add(this.cmbSide);
            this.tabPage1.Controls.Add(this.lblShowCode);
            this.tabPage1.Location = new System.Drawing.Point(4, 27);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(519, 305);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "General Settings";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // chkEnableGlobalShortcuts
            // 
            this.chkEnableGlobalShortcuts.AutoSize = true;
            this.chkEnableGlobalShortcuts.Location = new System.Drawing.Point(15, 279);
            this.chkEnableGlobalShortcuts.Name = "chkEnableGlobalShortcuts";
            this.chkEnableGlobalShortcuts.Size = new System.Drawing.Size(277, 19);
            this.chkEnableGlobalShortcuts.TabIndex = 17;
            this.chkEnableGlobalShortcuts.Text = "Enable the 'Global Solution Shortcuts' container";
            this.chkEnableGlobalShortcuts.UseVisualStyleBackColor = true;
            // 
            // chkDoNotAutohide
            // 
            this.chkDoNotAutohide.AutoSize = true;
            this.chkDoNotAutohide.Location = new System.Drawing.Point(35, 61);
            this.chkDoNotAutohide.Name = "chkDoNotAutohide";
            this.chkDoNotAutohide.Size = new System.Drawing.Size(330, 19);
            this.chkDoNotAutohide.TabIndex = 5;
            this.chkDoNotAutohide.Text = "Do not autohide as long as Code Map has keyboard focus";
            this.chkDoNotAutohide.UseVisualStyleBackColor = true;
            // 
            // chkProgressivelyScale
            // 
            this.chkProgressivelyScale.AutoSize = true;
            this.chkProgressivelyScale.Location = new System.Drawing.Point(15, 195);
            this.chkProgressivelyScale.Name = "chkProgressivelyScale";
            this.chkProgressivelyScale.Size = new System.Drawing.Size(279, 19);
            this.chkProgressivelyScale.TabIndex = 13;
            this.chkProgressivelyScale.Text = "Progressively scale down nested type containers";
            this.chkProgressivelyScale.UseVisualStyleBackColor = true;
            // 
            // chkSingleClickNavigation
            // 
            this.chkSingleClickNavigation.AutoSize = true;
            this.chkSingleClickNavigation.Location = new System.Drawing.Point(15, 145);
            this.chkSingleClickNavigation.Name = "chkSingleClickNavigation";
            this.chkSingleClickNavigation.Size = new System.Drawing.Size(165, 19);
            this.chkSingleClickNavigation.TabIndex = 11;
            this.chkSingleClickNavigation.Text = "Use single click navigation";
            this.chkSingleClickNavigation.UseVisualStyleBackColor = true;
            // 
            // cmbBackground
            // 
            this.cmbBackground.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBackground.FormattingEnabled = true;
            this.cmbBackground.Items.AddRange(new object[] {
            "Light",
            "Dark"});
            this.cmbBackground.Location = new System.Drawing.Point(438, 100);
            this.cmbBackground.Name = "cmbBackground";
            this.cmbBackground.Size = new System.Drawing.Size(68, 23);
            this.cmbBackground.TabIndex = 10;
            this.cmbBackground.Visible = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(360, 104);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(80, 15);
            this.label7.TabIndex = 9;
            this.label7.Text = ", background:";
            this.label7.Visible = false;
            // 
            // prgColorIntensity
            // 
            this.prgColorIntensity.Cursor = System.Windows.Forms.Cursors.SizeWE;
            this.prgColorIntensity.Location = new System.Drawing.Point(275, 102);
            this.prgColorIntensity.MarqueeAnimationSpeed = 1;
            this.prgColorIntensity.Maximum = 3;
            this.prgColorIntensity.Name = "prgColorIntensity";
            this.prgColorIntensity.Size = new System.Drawing.Size(85, 18);
            this.prgColorIntensity.Step = 1;
            this.prgColorIntensity.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.prgColorIntensity.TabIndex = 8;
            this.prgColorIntensity.TabStop = false;
            this.prgColorIntensity.MouseClick += new System.Windows.Forms.MouseEventHandler(this.prgColorIntensity_MouseClick);
            this.prgColorIntensity.MouseMove += new System.Windows.Forms.MouseEventHandler(this.prgColorIntensity_MouseMove);
            // 
            // chkAlwaysShowFilter
            // 
            this.chkAlwaysShowFilter.AutoSize = true;
            this.chkAlwaysShowFilter.Location = new System.Drawing.Point(15, 220);
            this.chkAlwaysShowFilter.Name = "chkAlwaysShowFilter";
            this.chkAlwaysShowFilter.Size = new System.Drawing.Size(182, 19);
            this.chkAlwaysShowFilter.TabIndex = 14;
            this.chkAlwaysShowFilter.Text = "Always show the filter textbox";
            this.chkAlwaysShowFilter.UseVisualStyleBackColor = true;
            // 
            // cmbVarsConstsAndEnumItems
            // 
            this.cmbVarsConstsAndEnumItems.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbVarsConstsAndEnumItems.FormattingEnabled = true;
            this.cmbVarsConstsAndEnumItems.Items.AddRange(new object[] {
            "Never",
            "Only if public",
            "Always"});
            this.cmbVarsConstsAndEnumItems.Location = new System.Drawing.Point(273, 241);
            this.cmbVarsConstsAndEnumItems.Name = "cmbVarsConstsAndEnumItems";
            this.cmbVarsConstsAndEnumItems.Size = new System.Drawing.Size(115, 23);
            this.cmbVarsConstsAndEnumItems.TabIndex = 16;
            // 
            // lblAlsoList
            // 
            this.lblAlsoList.AutoSize = true;
            this.lblAlsoList.Location = new System.Drawing.Point(12, 245);
            this.lblAlsoList.Name = "lblAlsoList";
            this.lblAlsoList.Size = new System.Drawing.Size(259, 15);
            this.lblAlsoList.TabIndex = 15;
            this.lblAlsoList.Text = "Also show variables, constants and enum items:";
            // 
            // chkUseAnimations
            // 
            this.chkUseAnimations.AutoSize = true;
            this.chkUseAnimations.Location = new System.Drawing.Point(15, 170);
            this.chkUseAnimations.Name = "chkUseAnimations";
            this.chkUseAnimations.Size = new System.Drawing.Size(196, 19);
            this.chkUseAnimations.TabIndex = 12;
            this.chkUseAnimations.Text = "Use expand/collapse animations";
            this.chkUseAnimations.UseVisualStyleBackColor = true;
            // 
            // chkAutoHide
            // 
            this.chkAutoHide.AutoSize = true;
            this.chkAutoHide.Location = new System.Drawing.Point(15, 39);
            this.chkAutoHide.Name = "chkAutoHide";
            this.chkAutoHide.Size = new System.Drawing.Size(136, 19);
            this.chkAutoHide.TabIndex = 4;
            this.chkAutoHide.Text = "Auto hide Code Map";
            this.chkAutoHide.UseVisualStyleBackColor = true;
            this.chkAutoHide.CheckedChanged += new System.EventHandler(this.chkAutoHide_CheckedChanged);
            // 
            // lblOpacity
            // 
            this.lblOpacity.AutoSize = true;
            this.lblOpacity.Location = new System.Drawing.Point(214, 104);
            this.lblOpacity.Name = "lblOpacity";
            this.lblOpacity.Size = new System.Drawing.Size(61, 15);
            this.lblOpacity.TabIndex = 8;
            this.lblOpacity.Text = ", intensity:";
            // 
            // cmbColorTheme
            // 
            this.cmbColorTheme.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbColorTheme.FormattingEnabled = true;
            this.cmbColorTheme.Items.AddRange(new object[] {
            "Grayscale",
            "Red",
            "Green",
            "Blue",
            "Alternating",
            "By Item Type",
            "Dark"});
            this.cmbColorTheme.Location = new System.Drawing.Point(87, 100);
            this.cmbColorTheme.Name = "cmbColorTheme";
            this.cmbColorTheme.Size = new System.Drawing.Size(127, 23);
            this.cmbColorTheme.TabIndex = 7;
            this.cmbColorTheme.SelectedIndexChanged += new System.EventHandler(this.cmbColorTheme_SelectedIndexChanged);
            // 
            // lblColorTheme
            // 
            this.lblColorTheme.AutoSize = true;
            this.lblColorTheme.Location = new System.Drawing.Point(12, 104);
            this.lblColorTheme.Name = "lblColorTheme";
            this.lblColorTheme.Size = new System.Drawing.Size(76, 15);
            this.lblColorTheme.TabIndex = 6;
            this.lblColorTheme.Text = "Color theme:";
            // 
            // cmbSide
            // 
            this.cmbSide.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSide.FormattingEnabled = true;
            this.cmbSide.Items.AddRange(new object[] {
            "Left",
            "Right"});
            this.cmbSide.Location = new System.Drawing.Point(272, 12);
            this.cmbSide.Name = "cmbSide";
            this.cmbSide.Size = new System.Drawing.Size(63, 23);
            this.cmbSide.TabIndex = 3;
            // 
            // lblShowCode
            // 
            this.lblShowCode.AutoSize = true;
            this.lblShowCode.Location = new System.Drawing.Point(12, 16);
            this.lblShowCode.Name = "lblShowCode";
            this.lblShowCode.Size = new System.Drawing.Size(257, 15);
            this.lblShowCode.TabIndex = 2;
            this.lblShowCode.Text = "Show Code Map on this side of the code editor:";
            // 
            // tabPage7
            // 
            this.tabPage7.Controls.Add(this.updownMaxLineCount);
            this.tabPage7.Controls.Add(this.label4);
            this.tabPage7.Controls.Add(this.label3);
            this.tabPage7.Controls.Add(this.txtExclusions);
            this.tabPage7.Controls.Add(this.label6);
            this.tabPage7.Controls.Add(this.lblCodeMap);
            this.tabPage7.Location = new System.Drawing.Point(4, 27);
            this.tabPage7.Name = "tabPage7";
            this.tabPage7.Size = new System.Drawing.Size(519, 305);
            this.tabPage7.TabIndex = 7;
            this.tabPage7.Text = "Exclusions";
            this.tabPage7.UseVisualStyleBackColor = true;
            // 
            // updownMaxLineCount
            // 
            this.updownMaxLineCount.Increment = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.updownMaxLineCount.Location = new System.Drawing.Point(270, 14);
            this.updownMaxLineCount.Maximum = new decimal(new int[] {
            500000,
            0,
            0,
            0});
            this.updownMaxLineCount.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.updownMaxLineCount.Name = "updownMaxLineCount";
            this.updownMaxLineCount.Size = new System.Drawing.Size(65, 23);
            this.updownMaxLineCount.TabIndex = 19;
            this.updownMaxLineCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.updownMaxLineCount.Value = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            this.updownMaxLineCount.Enter += new System.EventHandler(this.updownMaxLineCount_Enter);
            this.updownMaxLineCount.MouseDown += new System.Windows.Forms.MouseEventHandler(this.updownMaxLineCount_MouseDown);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(336, 16);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(31, 15);
            this.label4.TabIndex = 20;
            this.label4.Text = "lines";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(255, 15);
            this.label3.TabIndex = 18;
            this.label3.Text = "Do not process text documents with more than";
            // 
            // txtExclusions
            // 
            this.txtExclusions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtExclusions.Location = new System.Drawing.Point(17, 183);
            this.txtExclusions.Name = "txtExclusions";
            this.txtExclusions.Size = new System.Drawing.Size(488, 23);
            this.txtExclusions.TabIndex = 23;
            this.txtExclusions.Text = "T4MVC.*";
            // 
            // label6
            // 
            this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label6.Location = new System.Drawing.Point(15, 145);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(490, 35);
            this.label6.TabIndex = 22;
            this.label6.Text = "If you want to skip other text documents based on their file name, please enter them below separated by semicolon:";
            // 
            // lblCodeMap
            // 
            this.lblCodeMap.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCodeMap.Location = new System.Drawing.Point(15, 72);
            this.lblCodeMap.Name = "lblCodeMap";
            this.lblCodeMap.Size = new System.Drawing.Size(493, 55);
            this.lblCodeMap.TabIndex = 21;
            this.lblCodeMap.Text = resources.GetString("lblCodeMap.Text");
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.chkShowDocComments);
            this.tabPage4.Controls.Add(this.upDownRegionsOpacity);
            this.tabPage4.Controls.Add(this.chkShowInterfaces);
            this.tabPage4.Controls.Add(this.chkShowRegions);
            this.tabPage4.Controls.Add(this.chkPrefixRegions);
            this.tabPage4.Controls.Add(this.label9);
            this.tabPage4.Controls.Add(this.chkShowImplemInterfaceNames);
            this.tabPage4.Controls.Add(this.chkShowSupertypeName);
            this.tabPage4.Controls.Add(this.chkDistinguishPublic);
            this.tabPage4.Controls.Add(this.upDownParametersOpacity);
            this.tabPage4.Controls.Add(this.chkShowParameters);
            this.tabPage4.Controls.Add(this.chkDisplayContainerImages);
            this.tabPage4.Location = new System.Drawing.Point(4, 27);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(519, 305);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Item Contents";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // chkShowDocComments
            // 
            this.chkShowDocComments.AutoSize = true;
            this.chkShowDocComments.Location = new System.Drawing.Point(15, 280);
            this.chkShowDocComments.Name = "chkShowDocComments";
            this.chkShowDocComments.Size = new System.Drawing.Size(274, 17);
            this.chkShowDocComments.TabIndex = 35;
            this.chkShowDocComments.Text = "Show XML documentation (if available) in item tooltip";
            this.chkShowDocComments.UseVisualStyleBackColor = true;
            // 
            // upDownRegionsOpacity
            // 
            this.upDownRegionsOpacity.Location = new System.Drawing.Point(421, 184);
            this.upDownRegionsOpacity.Maximum = new decimal(new int[] {
            90,
            0,
            0,
            0});
            this.upDownRegionsOpacity.Minimum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.upDownRegionsOpacity.Name = "upDownRegionsOpacity";
            this.upDownRegionsOpacity.Size = new System.Drawing.Size(36, 23);
            this.upDownRegionsOpacity.TabIndex = 32;
            this.upDownRegionsOpacity.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.upDownRegionsOpacity.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
            // 
            // chkShowInterfaces
            // 
            this.chkShowInterfaces.AutoSize = true;
            this.chkShowInterfaces.Location = new System.Drawing.Point(15, 247);
            this.chkShowInterfaces.Name = "chkShowInterfaces";
            this.chkShowInterfaces.Size = new System.Drawing.Size(423, 17);
            this.chkShowInterfaces.TabIndex = 34;
            this.chkShowInterfaces.Text = "Members that are part of interface contracts should be placed in interface containers";
            this.chkShowInterfaces.UseVisualStyleBackColor = true;
            // 
            // chkShowRegions
            // 
            this.chkShowRegions.AutoSize = true;
            this.chkShowRegions.Location = new System.Drawing.Point(17, 185);
            this.chkShowRegions.Name = "chkShowRegions";
            this.chkShowRegions.Size = new System.Drawing.Size(361, 17);
            this.chkShowRegions.TabIndex = 31;
            this.chkShowRegions.Text = "Also show text editor regions (when non-empty). Region names opacity:";
            this.chkShowRegions.UseVisualStyleBackColor = true;
            this.chkShowRegions.CheckedChanged += new System.EventHandler(this.chkShowRegions_CheckedChanged);
            // 
            // chkPrefixRegions
            // 
            this.chkPrefixRegions.AutoSize = true;
            this.chkPrefixRegions.Location = new System.Drawing.Point(31, 210);
            this.chkPrefixRegions.Name = "chkPrefixRegions";
            this.chkPrefixRegions.Size = new System.Drawing.Size(203, 17);
            this.chkPrefixRegions.TabIndex = 33;
            this.chkPrefixRegions.Text = "Prefix region names with the # symbol";
            this.chkPrefixRegions.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(12, 150);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(440, 15);
            this.label9.TabIndex = 29;
            this.label9.Text = "Base type name, implemented interface names and parameter list text opacity (%):";
            // 
            // chkShowImplemInterfaceNames
            // 
            this.chkShowImplemInterfaceNames.AutoSize = true;
            this.chkShowImplemInterfaceNames.Location = new System.Drawing.Point(15, 98);
            this.chkShowImplemInterfaceNames.Name = "chkShowImplemInterfaceNames";
            this.chkShowImplemInterfaceNames.Size = new System.Drawing.Size(399, 17);
            this.chkShowImplemInterfaceNames.TabIndex = 27;
            this.chkShowImplemInterfaceNames.Text = "Items representing classes should also display the implemented interface names";
            this.chkShowImplemInterfaceNames.UseVisualStyleBackColor = true;
            // 
            // chkShowSupertypeName
            // 
            this.chkShowSupertypeName.AutoSize = true;
            this.chkShowSupertypeName.Location = new System.Drawing.Point(15, 74);
            this.chkShowSupertypeName.Name = "chkShowSupertypeName";
            this.chkShowSupertypeName.Size = new System.Drawing.Size(440, 17);
            this.chkShowSupertypeName.TabIndex = 26;
            this.chkShowSupertypeName.Text = "Items representing classes should also display the base type name (if not System.Object)";
            this.chkShowSupertypeName.UseVisualStyleBackColor = true;
            // 
            // chkDistinguishPublic
            // 
            this.chkDistinguishPublic.AutoSize = true;
            this.chkDistinguishPublic.Location = new System.Drawing.Point(15, 39);
            this.chkDistinguishPublic.Name = "chkDistinguishPublic";
            this.chkDistinguishPublic.Size = new System.Drawing.Size(341, 17);
            this.chkDistinguishPublic.TabIndex = 25;
            this.chkDistinguishPublic.Text = "Use fully opaque images for public functions, properties, events etc";
            this.chkDistinguishPublic.UseVisualStyleBackColor = true;
            // 
            // upDownParametersOpacity
            // 
            this.upDownParametersOpacity.Location = new System.Drawing.Point(455, 148);
            this.upDownParametersOpacity.Maximum = new decimal(new int[] {
            80,
            0,
            0,
            0});
            this.upDownParametersOpacity.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.upDownParametersOpacity.Name = "upDownParametersOpacity";
            this.upDownParametersOpacity.Size = new System.Drawing.Size(36, 23);
            this.upDownParametersOpacity.TabIndex = 30;
            this.upDownParametersOpacity.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.upDownParametersOpacity.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
            // 
            // chkShowParameters
            // 
            this.chkShowParameters.AutoSize = true;
            this.chkShowParameters.Location = new System.Drawing.Point(15, 123);
            this.chkShowParameters.Name = "chkShowParameters";
            this.chkShowParameters.Size = new System.Drawing.Size(332, 17);
            this.chkShowParameters.TabIndex = 28;
            this.chkShowParameters.Text = "Items representing functions should also display the parameter list";
            this.chkShowParameters.UseVisualStyleBackColor = true;
            // 
            // chkDisplayContainerImages
            // 
            this.chkDisplayContainerImages.AutoSize = true;
            this.chkDisplayContainerImages.Location = new System.Drawing.Point(15, 14);
            this.chkDisplayContainerImages.Name = "chkDisplayContainerImages";
            this.chkDisplayContainerImages.Size = new System.Drawing.Size(296, 17);
            this.chkDisplayContainerImages.TabIndex = 24;
            this.chkDisplayContainerImages.Text = "Also display images for classes, interfaces, enums, structs";
            this.chkDisplayContainerImages.UseVisualStyleBackColor = true;
            // 
            // tabPage6
            // 
            this.tabPage6.Controls.Add(this.updownCondensedParams);
            this.tabPage6.Controls.Add(this.updownCondensedFont);
            this.tabPage6.Controls.Add(this.chkCondensedParam);
            this.tabPage6.Controls.Add(this.chkUseCondensed);
            this.tabPage6.Controls.Add(this.lblFontFace);
            this.tabPage6.Controls.Add(this.cmbClassFonts);
            this.tabPage6.Controls.Add(this.updownWidenInterfaceImplTitles);
            this.tabPage6.Controls.Add(this.updownWidenTypeTitles);
            this.tabPage6.Controls.Add(this.chkUseWiderFontsInterfaceImpl);
            this.tabPage6.Controls.Add(this.chkUseWiderFontsTypes);
            this.tabPage6.Location = new System.Drawing.Point(4, 27);
            this.tabPage6.Name = "tabPage6";
            this.tabPage6.Size = new System.Drawing.Size(519, 305);
            this.tabPage6.TabIndex = 5;
            this.tabPage6.Text = "Item Fonts";
            this.tabPage6.UseVisualStyleBackColor = true;
            // 
            // updownCondensedParams
            // 
            this.updownCondensedParams.Location = new System.Drawing.Point(446, 141);
            this.updownCondensedParams.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.updownCondensedParams.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.updownCondensedParams.Name = "updownCondensedParams";
            this.updownCondensedParams.Size = new System.Drawing.Size(36, 23);
            this.updownCondensedParams.TabIndex = 45;
            this.updownCondensedParams.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.updownCondensedParams.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            // 
            // updownCondensedFont
            // 
            this.updownCondensedFont.Location = new System.Drawing.Point(393, 116);
            this.updownCondensedFont.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.updownCondensedFont.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.updownCondensedFont.Name = "updownCondensedFont";
            this.updownCondensedFont.Size = new System.Drawing.Size(36, 23);
            this.updownCondensedFont.TabIndex = 43;
            this.updownCondensedFont.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.updownCondensedFont.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // chkCondensedParam
            // 
            this.chkCondensedParam.AutoSize = true;
            this.chkCondensedParam.Location = new System.Drawing.Point(13, 142);
            this.chkCondensedParam.Name = "chkCondensedParam";
            this.chkCondensedParam.Size = new System.Drawing.Size(390, 17);
            this.chkCondensedParam.TabIndex = 44;
            this.chkCondensedParam.Text = "Use a condensed font for parameter lists in function names. Condense by (%):";
            this.chkCondensedParam.UseVisualStyleBackColor = true;
            this.chkCondensedParam.CheckedChanged += new System.EventHandler(this.chkCondensedParam_CheckedChanged);
            // 
            // chkUseCondensed
            // 
            this.chkUseCondensed.AutoSize = true;
            this.chkUseCondensed.Location = new System.Drawing.Point(13, 117);
            this.chkUseCondensed.Name = "chkUseCondensed";
            this.chkUseCondensed.Size = new System.Drawing.Size(343, 17);
            this.chkUseCondensed.TabIndex = 42;
            this.chkUseCondensed.Text = "Use a condensed font for regular member names. Condense by (%):";
            this.chkUseCondensed.UseVisualStyleBackColor = true;
            this.chkUseCondensed.CheckedChanged += new System.EventHandler(this.chkUseCondensed_CheckedChanged);
            // 
            // lblFontFace
            // 
            this.lblFontFace.AutoSize = true;
            this.lblFontFace.Location = new System.Drawing.Point(10, 15);
            this.lblFontFace.Name = "lblFontFace";
            this.lblFontFace.Size = new System.Drawing.Size(59, 15);
            this.lblFontFace.TabIndex = 36;
            this.lblFontFace.Text = "Font face:";
            // 
            // cmbClassFonts
            // 
            this.cmbClassFonts.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.cmbClassFonts.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cmbClassFonts.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbClassFonts.FormattingEnabled = true;
            this.cmbClassFonts.Location = new System.Drawing.Point(71, 13);
            this.cmbClassFonts.Name = "cmbClassFonts";
            this.cmbClassFonts.Size = new System.Drawing.Size(204, 21);
            this.cmbClassFonts.TabIndex = 37;
            // 
            // updownWidenInterfaceImplTitles
            // 
            this.updownWidenInterfaceImplTitles.Location = new System.Drawing.Point(421, 78);
            this.updownWidenInterfaceImplTitles.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.updownWidenInterfaceImplTitles.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.updownWidenInterfaceImplTitles.Name = "updownWidenInterfaceImplTitles";
            this.updownWidenInterfaceImplTitles.Size = new System.Drawing.Size(36, 23);
            this.updownWidenInterfaceImplTitles.TabIndex = 41;
            this.updownWidenInterfaceImplTitles.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.updownWidenInterfaceImplTitles.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // updownWidenTypeTitles
            // 
            this.updownWidenTypeTitles.Location = new System.Drawing.Point(471, 53);
            this.updownWidenTypeTitles.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.updownWidenTypeTitles.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.updownWidenTypeTitles.Name = "updownWidenTypeTitles";
            this.updownWidenTypeTitles.Size = new System.Drawing.Size(36, 23);
            this.updownWidenTypeTitles.TabIndex = 39;
            this.updownWidenTypeTitles.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.updownWidenTypeTitles.Value = new decimal(new int[] {
            7,
            0,
            0,
            0});
            // 
            // chkUseWiderFontsInterfaceImpl
            // 
            this.chkUseWiderFontsInterfaceImpl.AutoSize = true;
            this.chkUseWiderFontsInterfaceImpl.Location = new System.Drawing.Point(13, 79);
            this.chkUseWiderFontsInterfaceImpl.Name = "chkUseWiderFontsInterfaceImpl";
            this.chkUseWiderFontsInterfaceImpl.Size = new System.Drawing.Size(363, 17);
            this.chkUseWiderFontsInterfaceImpl.TabIndex = 40;
            this.chkUseWiderFontsInterfaceImpl.Text = "Use a slightly wider font for implemented interface names. Widen by (%):";
            this.chkUseWiderFontsInterfaceImpl.UseVisualStyleBackColor = true;
            this.chkUseWiderFontsInterfaceImpl.CheckedChanged += new System.EventHandler(this.chkUseWiderFontsInterfaceImpl_CheckedChanged);
            // 
            // chkUseWiderFontsTypes
            // 
            this.chkUseWiderFontsTypes.AutoSize = true;
            this.chkUseWiderFontsTypes.Location = new System.Drawing.Point(13, 54);
            this.chkUseWiderFontsTypes.Name = "chkUseWiderFontsTypes";
            this.chkUseWiderFontsTypes.Size = new System.Drawing.Size(413, 17);
            this.chkUseWiderFontsTypes.TabIndex = 38;
            this.chkUseWiderFontsTypes.Text = "Use a slightly wider font for class, interface, enum and struct names. Widen by (%):";
            this.chkUseWiderFontsTypes.UseVisualStyleBackColor = true;
            this.chkUseWiderFontsTypes.CheckedChanged += new System.EventHandler(this.chkUseWiderFontsTypes_CheckedChanged);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.updownGlobalHistory);
            this.tabPage2.Controls.Add(this.updownLocalHistory);
            this.tabPage2.Controls.Add(this.chkShowGlobalHistory);
            this.tabPage2.Controls.Add(this.label5);
            this.tabPage2.Controls.Add(this.lbl1);
            this.tabPage2.Controls.Add(this.chkScrollMapHistory);
            this.tabPage2.Controls.Add(this.chkScrollMapFavorites);
            this.tabPage2.Controls.Add(this.updownOpacityCodeBackground);
            this.tabPage2.Controls.Add(this.label2);
            this.tabPage2.Controls.Add(this.chkHighlightLocalHistory);
            this.tabPage2.Controls.Add(this.chkHighlightFavorite);
            this.tabPage2.Controls.Add(this.label1);
            this.tabPage2.Controls.Add(this.lblLocalHistory);
            this.tabPage2.Location = new System.Drawing.Point(4, 27);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(519, 305);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "History, Favorites";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // updownGlobalHistory
            // 
            this.updownGlobalHistory.Location = new System.Drawing.Point(236, 123);
            this.updownGlobalHistory.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.updownGlobalHistory.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.updownGlobalHistory.Name = "updownGlobalHistory";
            this.updownGlobalHistory.Size = new System.Drawing.Size(36, 23);
            this.updownGlobalHistory.TabIndex = 53;
            this.updownGlobalHistory.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.updownGlobalHistory.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // updownLocalHistory
            // 
            this.updownLocalHistory.Location = new System.Drawing.Point(214, 13);
            this.updownLocalHistory.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.updownLocalHistory.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.updownLocalHistory.Name = "updownLocalHistory";
            this.updownLocalHistory.Size = new System.Drawing.Size(36, 23);
            this.updownLocalHistory.TabIndex = 47;
            this.updownLocalHistory.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.updownLocalHistory.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // chkShowGlobalHistory
            // 
            this.chkShowGlobalHistory.AutoSize = true;
            this.chkShowGlobalHistory.Location = new System.Drawing.Point(15, 101);
            this.chkShowGlobalHistory.Name = "chkShowGlobalHistory";
            this.chkShowGlobalHistory.Size = new System.Drawing.Size(239, 17);
            this.chkShowGlobalHistory.TabIndex = 51;
            this.chkShowGlobalHistory.Text = "Show the 'Global Solution History' combo box";
            this.chkShowGlobalHistory.UseVisualStyleBackColor = true;
            this.chkShowGlobalHistory.CheckedChanged += new System.EventHandler(this.chkShowGlobalHistory_CheckedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(273, 125);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(38, 15);
            this.label5.TabIndex = 54;
            this.label5.Text = "(1-20)";
            // 
            // lbl1
            // 
            this.lbl1.AutoSize = true;
            this.lbl1.Location = new System.Drawing.Point(251, 15);
            this.lbl1.Name = "lbl1";
            this.lbl1.Size = new System.Drawing.Size(38, 15);
            this.lbl1.TabIndex = 48;
            this.lbl1.Text = "(1-20)";
            // 
            // chkScrollMapHistory
            // 
            this.chkScrollMapHistory.AutoSize = true;
            this.chkScrollMapHistory.Location = new System.Drawing.Point(15, 39);
            this.chkScrollMapHistory.Name = "chkScrollMapHistory";
            this.chkScrollMapHistory.Size = new System.Drawing.Size(444, 17);
            this.chkScrollMapHistory.TabIndex = 49;
            this.chkScrollMapHistory.Text = "Represent local history items' location on the scroll map (near the editor vertical scroll bar)";
            this.chkScrollMapHistory.UseVisualStyleBackColor = true;
            // 
            // chkScrollMapFavorites
            // 
            this.chkScrollMapFavorites.AutoSize = true;
            this.chkScrollMapFavorites.Location = new System.Drawing.Point(15, 161);
            this.chkScrollMapFavorites.Name = "chkScrollMapFavorites";
            this.chkScrollMapFavorites.Size = new System.Drawing.Size(424, 17);
            this.chkScrollMapFavorites.TabIndex = 55;
            this.chkScrollMapFavorites.Text = "Represent favorite items' location on the scroll map (near the editor vertical scroll bar)";
            this.chkScrollMapFavorites.UseVisualStyleBackColor = true;
            // 
            // updownOpacityCodeBackground
            // 
            this.updownOpacityCodeBackground.Location = new System.Drawing.Point(267, 223);
            this.updownOpacityCodeBackground.Maximum = new decimal(new int[] {
            80,
            0,
            0,
            0});
            this.updownOpacityCodeBackground.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.updownOpacityCodeBackground.Name = "updownOpacityCodeBackground";
            this.updownOpacityCodeBackground.Size = new System.Drawing.Size(36, 23);
            this.updownOpacityCodeBackground.TabIndex = 58;
            this.updownOpacityCodeBackground.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.updownOpacityCodeBackground.Value = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this.updownOpacityCodeBackground.Enter += new System.EventHandler(this.updownOpacityCodeBackground_Enter);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 225);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(255, 15);
            this.label2.TabIndex = 57;
            this.label2.Text = "Background opacity for in-code highlights (%):";
            // 
            // chkHighlightLocalHistory
            // 
            this.chkHighlightLocalHistory.AutoSize = true;
            this.chkHighlightLocalHistory.Location = new System.Drawing.Point(15, 64);
            this.chkHighlightLocalHistory.Name = "chkHighlightLocalHistory";
            this.chkHighlightLocalHistory.Size = new System.Drawing.Size(360, 17);
            this.chkHighlightLocalHistory.TabIndex = 50;
            this.chkHighlightLocalHistory.Text = "Highlight local history items in code with a blue toned background color";
            this.chkHighlightLocalHistory.UseVisualStyleBackColor = true;
            // 
            // chkHighlightFavorite
            // 
            this.chkHighlightFavorite.AutoSize = true;
            this.chkHighlightFavorite.Location = new System.Drawing.Point(15, 186);
            this.chkHighlightFavorite.Name = "chkHighlightFavorite";
            this.chkHighlightFavorite.Size = new System.Drawing.Size(335, 17);
            this.chkHighlightFavorite.TabIndex = 56;
            this.chkHighlightFavorite.Text = "Highlight favorite items in code with a red toned background color";
            this.chkHighlightFavorite.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(30, 125);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(206, 15);
            this.label1.TabIndex = 52;
            this.label1.Text = "Global history items maximum count:";
            // 
            // lblLocalHistory
            // 
            this.lblLocalHistory.AutoSize = true;
            this.lblLocalHistory.Location = new System.Drawing.Point(12, 15);
            this.lblLocalHistory.Name = "lblLocalHistory";
            this.lblLocalHistory.Size = new System.Drawing.Size(200, 15);
            this.lblLocalHistory.TabIndex = 46;
            this.lblLocalHistory.Text = "Local history items maximum count:";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.chkScrollToSelected);
            this.tabPage3.Controls.Add(this.chkPlaceClassesAtTop);
            this.tabPage3.Controls.Add(this.chkPlaceRegionsAtTop);
            this.tabPage3.Controls.Add(this.chkGroupByItemKind);
            this.tabPage3.Controls.Add(this.chkGroupByItemScope);
            this.tabPage3.Controls.Add(this.chkSyncCollapsingCodeMapToEditor);
            this.tabPage3.Controls.Add(this.chkSyncCollapsingEditorToCodeMap);
            this.tabPage3.Controls.Add(this.lblExpandCollapse);
            this.tabPage3.Controls.Add(this.chkTrackActiveItem);
            this.tabPage3.Controls.Add(this.radSortByName);
            this.tabPage3.Controls.Add(this.radSortAsInCode);
            this.tabPage3.Controls.Add(this.lblSort);
            this.tabPage3.Location = new System.Drawing.Point(4, 27);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(519, 305);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Sorting, Syncing";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // chkScrollToSelected
            // 
            this.chkScrollToSelected.AutoSize = true;
            this.chkScrollToSelected.Location = new System.Drawing.Point(30, 280);
            this.chkScrollToSelected.Name = "chkScrollToSelected";
            this.chkScrollToSelected.Size = new System.Drawing.Size(304, 17);
            this.chkScrollToSelected.TabIndex = 72;
            this.chkScrollToSelected.Text = "Also scroll the Code Map in order to bring the item into view";
            this.chkScrollToSelected.UseVisualStyleBackColor = true;
            // 
            // chkPlaceClassesAtTop
            // 
            this.chkPlaceClassesAtTop.AutoSize = true;
            this.chkPlaceClassesAtTop.Location = new System.Drawing.Point(73, 137);
            this.chkPlaceClassesAtTop.Name = "chkPlaceClassesAtTop";
            this.chkPlaceClassesAtTop.Size = new System.Drawing.Size(269, 17);
            this.chkPlaceClassesAtTop.TabIndex = 64;
            this.chkPlaceClassesAtTop.Text = "Place inner types at the top instead of at the bottom";
            this.chkPlaceClassesAtTop.UseVisualStyleBackColor = true;
            // 
            // chkPlaceRegionsAtTop
            // 
            this.chkPlaceRegionsAtTop.AutoSize = true;
            this.chkPlaceRegionsAtTop.Location = new System.Drawing.Point(73, 112);
            this.chkPlaceRegionsAtTop.Name = "chkPlaceRegionsAtTop";
            this.chkPlaceRegionsAtTop.Size = new System.Drawing.Size(252, 17);
            this.chkPlaceRegionsAtTop.TabIndex = 63;
            this.chkPlaceRegionsAtTop.Text = "Place regions at the top instead of at the bottom";
            this.chkPlaceRegionsAtTop.UseVisualStyleBackColor = true;
            // 
            // chkGroupByItemKind
            // 
            this.chkGroupByItemKind.AutoSize = true;
            this.chkGroupByItemKind.Location = new System.Drawing.Point(73, 87);
            this.chkGroupByItemKind.Name = "chkGroupByItemKind";
            this.chkGroupByItemKind.Size = new System.Drawing.Size(378, 17);
            this.chkGroupByItemKind.TabIndex = 62;
            this.chkGroupByItemKind.Text = "Group by item kind (constructors first, then events, properties, methods etc)";
            this.chkGroupByItemKind.UseVisualStyleBackColor = true;
            // 
            // chkGroupByItemScope
            // 
            this.chkGroupByItemScope.AutoSize = true;
            this.chkGroupByItemScope.Location = new System.Drawing.Point(73, 63);
            this.chkGroupByItemScope.Name = "chkGroupByItemScope";
            this.chkGroupByItemScope.Size = new System.Drawing.Size(290, 17);
            this.chkGroupByItemScope.TabIndex = 61;
            this.chkGroupByItemScope.Text = "Group by item scope (public items first, private items last)";
            this.chkGroupByItemScope.UseVisualStyleBackColor = true;
            // 
            // chkSyncCollapsingCodeMapToEditor
            // 
            this.chkSyncCollapsingCodeMapToEditor.AutoSize = true;
            this.chkSyncCollapsingCodeMapToEditor.Location = new System.Drawing.Point(30, 221);
            this.chkSyncCollapsingCodeMapToEditor.Name = "chkSyncCollapsingCodeMapToEditor";
            this.chkSyncCollapsingCodeMapToEditor.Size = new System.Drawing.Size(407, 17);
            this.chkSyncCollapsingCodeMapToEditor.TabIndex = 67;
            this.chkSyncCollapsingCodeMapToEditor.Text = "Code Map containers collapsing/expanding => Editor code collapsing/expanding";
            this.chkSyncCollapsingCodeMapToEditor.UseVisualStyleBackColor = true;
            // 
            // chkSyncCollapsingEditorToCodeMap
            // 
            this.chkSyncCollapsingEditorToCodeMap.AutoSize = true;
            this.chkSyncCollapsingEditorToCodeMap.Location = new System.Drawing.Point(30, 196);
            this.chkSyncCollapsingEditorToCodeMap.Name = "chkSyncCollapsingEditorToCodeMap";
            this.chkSyncCollapsingEditorToCodeMap.Size = new System.Drawing.Size(407, 17);
            this.chkSyncCollapsingEditorToCodeMap.TabIndex = 66;
            this.chkSyncCollapsingEditorToCodeMap.Text = "Editor code collapsing/expanding => Code Map containers collapsing/expanding";
            this.chkSyncCollapsingEditorToCodeMap.UseVisualStyleBackColor = true;
            // 
            // lblExpandCollapse
            // 
            this.lblExpandCollapse.AutoSize = true;
            this.lblExpandCollapse.Location = new System.Drawing.Point(12, 173);
            this.lblExpandCollapse.Name = "lblExpandCollapse";
            this.lblExpandCollapse.Size = new System.Drawing.Size(183, 15);
            this.lblExpandCollapse.TabIndex = 65;
            this.lblExpandCollapse.Text = "Expand/collapse synchronization:";
            // 
            // chkTrackActiveItem
            // 
            this.chkTrackActiveItem.AutoSize = true;
            this.chkTrackActiveItem.Location = new System.Drawing.Point(15, 255);
            this.chkTrackActiveItem.Name = "chkTrackActiveItem";
            this.chkTrackActiveItem.Size = new System.Drawing.Size(395, 17);
            this.chkTrackActiveItem.TabIndex = 69;
            this.chkTrackActiveItem.Text = "The current item in the editor should be emphasized in the Code Map (C# only)";
            this.chkTrackActiveItem.UseVisualStyleBackColor = true;
            this.chkTrackActiveItem.CheckedChanged += new System.EventHandler(this.chkTrackActiveItem_CheckedChanged);
            // 
            // radSortByName
            // 
            this.radSortByName.AutoSize = true;
            this.radSortByName.Location = new System.Drawing.Point(53, 37);
            this.radSortByName.Name = "radSortByName";
            this.radSortByName.Size = new System.Drawing.Size(186, 17);
            this.radSortByName.TabIndex = 56;
            this.radSortByName.Text = "By name, eventually with grouping";
            this.radSortByName.UseVisualStyleBackColor = true;
            this.radSortByName.CheckedChanged += new System.EventHandler(this.radSort_CheckedChanged);
            // 
            // radSortAsInCode
            // 
            this.radSortAsInCode.AutoSize = true;
            this.radSortAsInCode.Checked = true;
            this.radSortAsInCode.Location = new System.Drawing.Point(53, 14);
            this.radSortAsInCode.Name = "radSortAsInCode";
            this.radSortAsInCode.Size = new System.Drawing.Size(75, 17);
            this.radSortAsInCode.TabIndex = 60;
            this.radSortAsInCode.TabStop = true;
            this.radSortAsInCode.Text = "As in code";
            this.radSortAsInCode.UseVisualStyleBackColor = true;
            this.radSortAsInCode.CheckedChanged += new System.EventHandler(this.radSort_CheckedChanged);
            // 
            // lblSort
            // 
            this.lblSort.AutoSize = true;
            this.lblSort.Location = new System.Drawing.Point(12, 16);
            this.lblSort.Name = "lblSort";
            this.lblSort.Size = new System.Drawing.Size(31, 15);
            this.lblSort.TabIndex = 59;
            this.lblSort.Text = "Sort:";
            // 
            // tabPage8
            // 
            this.tabPage8.Controls.Add(this.chkDebugOption4);
            this.tabPage8.Controls.Add(this.chkDebugOption3);
            this.tabPage8.Controls.Add(this.chkDebugOption2);
            this.tabPage8.Controls.Add(this.chkDebugOption1);
            this.tabPage8.Controls.Add(this.lblYouWill);
            this.tabPage8.Controls.Add(this.chkTroubleshootingDisableRefresh);
            this.tabPage8.Location = new System.Drawing.Point(4, 27);
            this.tabPage8.Name = "tabPage8";
            this.tabPage8.Size = new System.Drawing.Size(519, 305);
            this.tabPage8.TabIndex = 8;
            this.tabPage8.Text = "Troubleshooting";
            this.tabPage8.UseVisualStyleBackColor = true;
            // 
            // chkDebugOption4
            // 
            this.chkDebugOption4.AutoSize = true;
            this.chkDebugOption4.Location = new System.Drawing.Point(32, 164);
            this.chkDebugOption4.Name = "chkDebugOption4";
            this.chkDebugOption4.Size = new System.Drawing.Size(187, 17);
            this.chkDebugOption4.TabIndex = 78;
            this.chkDebugOption4.Text = "Debug option 4 (no M, no FI/I/ctr)";
            this.chkDebugOption4.UseVisualStyleBackColor = true;
            // 
            // chkDebugOption3
            // 
            this.chkDebugOption3.AutoSize = true;
            this.chkDebugOption3.Location = new System.Drawing.Point(32, 139);
            this.chkDebugOption3.Name = "chkDebugOption3";
            this.chkDebugOption3.Size = new System.Drawing.Size(246, 17);
            this.chkDebugOption3.TabIndex = 76;
            this.chkDebugOption3.Text = "Debug option 3 (has M, not populated, no FI/I)";
            this.chkDebugOption3.UseVisualStyleBackColor = true;
            // 
            // chkDebugOption2
            // 
            this.chkDebugOption2.AutoSize = true;
            this.chkDebugOption2.Location = new System.Drawing.Point(32, 114);
            this.chkDebugOption2.Name = "chkDebugOption2";
            this.chkDebugOption2.Size = new System.Drawing.Size(238, 17);
            this.chkDebugOption2.TabIndex = 74;
            this.chkDebugOption2.Text = "Debug option 2 (has M, not populated, no FI)";
            this.chkDebugOption2.UseVisualStyleBackColor = true;
            // 
            // chkDebugOption1
            // 
            this.chkDebugOption1.AutoSize = true;
            this.chkDebugOption1.Location = new System.Drawing.Point(32, 89);
            this.chkDebugOption1.Name = "chkDebugOption1";
            this.chkDebugOption1.Size = new System.Drawing.Size(262, 17);
            this.chkDebugOption1.TabIndex = 71;
            this.chkDebugOption1.Text = "Debug option 1 (has M, populated, no ev. sinking)";
            this.chkDebugOption1.UseVisualStyleBackColor = true;
            // 
            // lblYouWill
            // 
            this.lblYouWill.Location = new System.Drawing.Point(12, 50);
            this.lblYouWill.Name = "lblYouWill";
            this.lblYouWill.Size = new System.Drawing.Size(490, 36);
            this.lblYouWill.TabIndex = 70;
            this.lblYouWill.Text = "You will only be able to access and use the following options after receiving instructions from the VelsaZa Code Map support team:";
            // 
            // chkTroubleshootingDisableRefresh
            // 
            this.chkTroubleshootingDisableRefresh.AutoSize = true;
            this.chkTroubleshootingDisableRefresh.Location = new System.Drawing.Point(15, 14);
            this.chkTroubleshootingDisableRefresh.Name = "chkTroubleshootingDisableRefresh";
            this.chkTroubleshootingDisableRefresh.Size = new System.Drawing.Size(407, 17);
            this.chkTroubleshootingDisableRefresh.TabIndex = 68;
            this.chkTroubleshootingDisableRefresh.Text = "Disable Code Map automatic refresh (if you experience problems in VB code files)";
            this.chkTroubleshootingDisableRefresh.UseVisualStyleBackColor = true;
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.lblEDate);
            this.tabPage5.Controls.Add(this.lblLicensedTo2);
            this.tabPage5.Controls.Add(this.lblSupportInfo);
            this.tabPage5.Controls.Add(this.btnRegister);
            this.tabPage5.Controls.Add(this.lblLicensedTo);
            this.tabPage5.Controls.Add(this.lblVersion);
            this.tabPage5.Controls.Add(this.lblName);
            this.tabPage5.Location = new System.Drawing.Point(4, 27);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage5.Size = new System.Drawing.Size(519, 305);
            this.tabPage5.TabIndex = 6;
            this.tabPage5.Text = "About";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // lblEDate
            // 
            this.lblEDate.AutoSize = true;
            this.lblEDate.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEDate.Location = new System.Drawing.Point(117, 96);
            this.lblEDate.Name = "lblEDate";
            this.lblEDate.Size = new System.Drawing.Size(76, 17);
            this.lblEDate.TabIndex = 80;
            this.lblEDate.Text = "Expires on: ";
            this.lblEDate.Visible = false;
            // 
            // lblLicensedTo2
            // 
            this.lblLicensedTo2.AutoSize = true;
            this.lblLicensedTo2.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLicensedTo2.Location = new System.Drawing.Point(116, 76);
            this.lblLicensedTo2.Name = "lblLicensedTo2";
            this.lblLicensedTo2.Size = new System.Drawing.Size(257, 20);
            this.lblLicensedTo2.TabIndex = 79;
            this.lblLicensedTo2.Text = "NOT REGISTERED (Trial Days Left: 30)";
            // 
            // lblSupportInfo
            // 
            this.lblSupportInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSupportInfo.Location = new System.Drawing.Point(18, 245);
            this.lblSupportInfo.Name = "lblSupportInfo";
            this.lblSupportInfo.Size = new System.Drawing.Size(488, 47);
            this.lblSupportInfo.TabIndex = 82;
            this.lblSupportInfo.Text = resources.GetString("lblSupportInfo.Text");
            // 
            // btnRegister
            // 
            this.btnRegister.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRegister.Location = new System.Drawing.Point(420, 75);
            this.btnRegister.Name = "btnRegister";
            this.btnRegister.Size = new System.Drawing.Size(87, 25);
            this.btnRegister.TabIndex = 81;
            this.btnRegister.Text = "Register";
            this.btnRegister.UseVisualStyleBackColor = true;
            this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
            // 
            // lblLicensedTo
            // 
            this.lblLicensedTo.AutoSize = true;
            this.lblLicensedTo.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLicensedTo.Location = new System.Drawing.Point(20, 76);
            this.lblLicensedTo.Name = "lblLicensedTo";
            this.lblLicensedTo.Size = new System.Drawing.Size(90, 20);
            this.lblLicensedTo.TabIndex = 77;
            this.lblLicensedTo.Text = "Licensed To:";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.Location = new System.Drawing.Point(20, 49);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(58, 20);
            this.lblVersion.TabIndex = 75;
            this.lblVersion.Text = "Version";
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblName.Location = new System.Drawing.Point(18, 18);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(155, 25);
            this.lblName.TabIndex = 73;
            this.lblName.Text = "VelsaZa Code Map";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(10, 317);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(42, 15);
            this.label8.TabIndex = 83;
            this.label8.Text = "Part of";
            // 
            // lvwlistView1
            // 
            this.lvwlistView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lvwlistView1.FullRowSelect = true;
            listViewGroup1.Header = "General";
            listViewGroup1.HeaderAlignment = System.Windows.Forms.HorizontalAlignment.Center;
            listViewGroup1.Name = "listViewGroupGeneral";
            listViewGroup2.Header = "Items, Etc";
            listViewGroup2.HeaderAlignment = System.Windows.Forms.HorizontalAlignment.Center;
            listViewGroup2.Name = "listViewGroupItemsEtc";
            this.lvwlistView1.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            listViewGroup1,
            listViewGroup2});
            this.lvwlistView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            listViewItem1.Group = listViewGroup1;
            listViewItem2.Group = listViewGroup1;
            listViewItem3.Group = listViewGroup1;
            listViewItem4.Group = listViewGroup1;
            listViewItem5.Group = listViewGroup2;
            listViewItem6.Group = listViewGroup2;
            listViewItem7.Group = listViewGroup2;
            listViewItem8.Group = listViewGroup2;
            this.lvwlistView1.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2,
            listViewItem3,
            listViewItem4,
            listViewItem5,
            listViewItem6,
            listViewItem7,
            listViewItem8});
            this.lvwlistView1.Location = new System.Drawing.Point(7, 8);
            this.lvwlistView1.MultiSelect = false;
            this.lvwlistView1.Name = "lvwlistView1";
            this.lvwlistView1.Scrollable = false;
            this.lvwlistView1.Size = new System.Drawing.Size(126, 299);
            this.lvwlistView1.TabIndex = 0;
            this.lvwlistView1.TileSize = new System.Drawing.Size(110, 20);
            this.lvwlistView1.UseCompatibleStateImageBehavior = false;
            this.lvwlistView1.View = System.Windows.Forms.View.Details;
            this.lvwlistView1.SelectedIndexChanged += new System.EventHandler(this.lvwlistView1_SelectedIndexChanged);
            this.lvwlistView1.Leave += new System.EventHandler(this.lvwlistView1_Leave);
            this.lvwlistView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lvwlistView1_MouseUp);
            // 
            // FOptions
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(656, 347);
            this.Controls.Add(this.lvwlistView1);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.llbWwwSyvorix);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FOptions";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "VelsaZa Code Map - Customize";
            this.Load += new System.EventHandler(this.FOptions_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage7.ResumeLayout(false);
            this.tabPage7.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.updownMaxLineCount)).EndInit();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.upDownRegionsOpacity)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDownParametersOpacity)).EndInit();
            this.tabPage6.ResumeLayout(false);
            this.tabPage6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.updownCondensedParams)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.updownCondensedFont)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.updownWidenInterfaceImplTitles)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.updownWidenTypeTitles)).EndInit();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.updownGlobalHistory)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.updownLocalHistory)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.updownOpacityCodeBackground)).EndInit();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.tabPage8.ResumeLayout(false);
            this.tabPage8.PerformLayout();
            this.tabPage5.ResumeLayout(false);
            this.tabPage5.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.LinkLabel llbWwwSyvorix;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Label lblOpacity;
        private System.Windows.Forms.ComboBox cmbColorTheme;
        private System.Windows.Forms.Label lblColorTheme;
        private System.Windows.Forms.ComboBox cmbSide;
        private System.Windows.Forms.Label lblShowCode;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.CheckBox chkScrollMapHistory;
        private System.Windows.Forms.CheckBox chkScrollMapFavorites;
        private System.Windows.Forms.NumericUpDown updownOpacityCodeBackground;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkHighlightLocalHistory;
        private System.Windows.Forms.CheckBox chkHighlightFavorite;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblLocalHistory;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.CheckBox chkTrackActiveItem;
        private System.Windows.Forms.RadioButton radSortByName;
        private System.Windows.Forms.RadioButton radSortAsInCode;
        private System.Windows.Forms.Label lblSort;
        private System.Windows.Forms.CheckBox chkAutoHide;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lbl1;
        private System.Windows.Forms.CheckBox chkSyncCollapsingCodeMapToEditor;
        private System.Windows.Forms.CheckBox chkSyncCollapsingEditorToCodeMap;
        private System.Windows.Forms.Label lblExpandCollapse;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.CheckBox chkDisplayContainerImages;
        private System.Windows.Forms.CheckBox chkShowGlobalHistory;
        private System.Windows.Forms.CheckBox chkShowParameters;
        private System.Windows.Forms.CheckBox chkUseAnimations;
        private System.Windows.Forms.NumericUpDown upDownParametersOpacity;
        private System.Windows.Forms.Label lblAlsoList;
        private System.Windows.Forms.ComboBox cmbVarsConstsAndEnumItems;
        private System.Windows.Forms.NumericUpDown updownGlobalHistory;
        private System.Windows.Forms.NumericUpDown updownLocalHistory;
        private System.Windows.Forms.CheckBox chkAlwaysShowFilter;
        private System.Windows.Forms.NumericUpDown upDownRegionsOpacity;
        private System.Windows.Forms.ProgressBar prgColorIntensity;
        private System.Windows.Forms.ComboBox cmbBackground;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.CheckBox chkSingleClickNavigation;
        private System.Windows.Forms.CheckBox chkDistinguishPublic;
        private System.Windows.Forms.TabPage tabPage6;
        private System.Windows.Forms.NumericUpDown updownCondensedParams;
        private System.Windows.Forms.NumericUpDown updownCondensedFont;
        private System.Windows.Forms.CheckBox chkCondensedParam;
        private System.Windows.Forms.CheckBox chkUseCondensed;
        private System.Windows.Forms.Label lblFontFace;
        private System.Windows.Forms.ComboBox cmbClassFonts;
        private System.Windows.Forms.NumericUpDown updownWidenInterfaceImplTitles;
        private System.Windows.Forms.NumericUpDown updownWidenTypeTitles;
        private System.Windows.Forms.CheckBox chkUseWiderFontsInterfaceImpl;
        private System.Windows.Forms.CheckBox chkUseWiderFontsTypes;
        private System.Windows.Forms.CheckBox chkShowImplemInterfaceNames;
        private System.Windows.Forms.CheckBox chkShowSupertypeName;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.CheckBox chkShowInterfaces;
        private System.Windows.Forms.CheckBox chkShowRegions;
        private System.Windows.Forms.CheckBox chkPrefixRegions;
        private System.Windows.Forms.CheckBox chkProgressivelyScale;
        private System.Windows.Forms.CheckBox chkDoNotAutohide;
        private System.Windows.Forms.CheckBox chkGroupByItemKind;
        private System.Windows.Forms.CheckBox chkGroupByItemScope;
        private System.Windows.Forms.CheckBox chkPlaceRegionsAtTop;
        private System.Windows.Forms.CheckBox chkPlaceClassesAtTop;
        private System.Windows.Forms.TabPage tabPage5;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblLicensedTo;
        private System.Windows.Forms.Button btnRegister;
        private System.Windows.Forms.Label lblSupportInfo;
        private System.Windows.Forms.Label lblLicensedTo2;
        private System.Windows.Forms.Label lblEDate;
        private System.Windows.Forms.TabPage tabPage7;
        private System.Windows.Forms.Label lblCodeMap;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtExclusions;
        private System.Windows.Forms.NumericUpDown updownMaxLineCount;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox chkEnableGlobalShortcuts;
        private System.Windows.Forms.CheckBox chkScrollToSelected;
        private System.Windows.Forms.CheckBox chkShowDocComments;
        private System.Windows.Forms.TabPage tabPage8;
        private System.Windows.Forms.CheckBox chkTroubleshootingDisableRefresh;
        private System.Windows.Forms.ListView lvwlistView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.Label lblYouWill;
        private System.Windows.Forms.CheckBox chkDebugOption3;
        private System.Windows.Forms.CheckBox chkDebugOption2;
        private System.Windows.Forms.CheckBox chkDebugOption1;
        private System.Windows.Forms.CheckBox chkDebugOption4;
    }
}
