sealed partial class MainForm
{
    private System.ComponentModel.IContainer components;

    protected override void Dispose(bool componentDisposing)
    {
        if (componentDisposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(componentDisposing);
    }

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        defaultLookAndFeel = new DevExpress.LookAndFeel.DefaultLookAndFeel(this.components);
        hashTextBox = new System.Windows.Forms.TextBox();
        hashLabel = new System.Windows.Forms.Label();
        filePathLabel = new System.Windows.Forms.Label();
        filePathTextBox = new System.Windows.Forms.TextBox();
        fileInfoGroupBox = new System.Windows.Forms.GroupBox();
        fileVersionLabel = new System.Windows.Forms.Label();
        productLabel = new System.Windows.Forms.Label();
        publisherLabel = new System.Windows.Forms.Label();
        fileNameLabel = new System.Windows.Forms.Label();
        fileNameTextBox = new System.Windows.Forms.TextBox();
        productTextBox = new System.Windows.Forms.TextBox();
        fileVersionTextBox = new System.Windows.Forms.TextBox();
        publisherTextBox = new System.Windows.Forms.TextBox();
        ribbonPageCategory = new DevExpress.XtraBars.Ribbon.RibbonPageCategory();
        openFileGroup = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
        openFileButton = new DevExpress.XtraBars.BarButtonItem();
        repositoryItemButtonEdit = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
        skinGalleryBarItem = new DevExpress.XtraBars.SkinRibbonGalleryBarItem();
        ribbonControl = new DevExpress.XtraBars.Ribbon.RibbonControl();
        ribbonPage = new DevExpress.XtraBars.Ribbon.RibbonPage();
        installGroup = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
        installButton = new DevExpress.XtraBars.BarButtonItem();
        uninstallButton = new DevExpress.XtraBars.BarButtonItem();
        uninstallGroup = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
        this.fileInfoGroupBox.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.repositoryItemButtonEdit)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.ribbonControl)).BeginInit();
        this.SuspendLayout();
        // 
        // defaultLookAndFeel
        // 
        this.defaultLookAndFeel.LookAndFeel.SkinName = StringDecoder.Decode(2086346708);
        // 
        // hashTextBox
        // 
        this.hashTextBox.Location = new System.Drawing.Point(83, 197);
        this.hashTextBox.Name = StringDecoder.Decode(2086346656);
        this.hashTextBox.ReadOnly = true;
        this.hashTextBox.Size = new System.Drawing.Size(482, 21);
        this.hashTextBox.TabIndex = 9;
        this.hashTextBox.Text = StringDecoder.Decode(2086346675);
        // 
        // hashLabel
        // 
        this.hashLabel.AutoSize = true;
        this.hashLabel.Location = new System.Drawing.Point(29, 200);
        this.hashLabel.Name = StringDecoder.Decode(2086346645);
        this.hashLabel.Size = new System.Drawing.Size(54, 13);
        this.hashLabel.TabIndex = 8;
        this.hashLabel.Text = StringDecoder.Decode(2086346342);
        // 
        // filePathLabel
        // 
        this.filePathLabel.AutoSize = true;
        this.filePathLabel.Location = new System.Drawing.Point(29, 159);
        this.filePathLabel.Name = StringDecoder.Decode(2086346359);
        this.filePathLabel.Size = new System.Drawing.Size(52, 13);
        this.filePathLabel.TabIndex = 7;
        this.filePathLabel.Text = StringDecoder.Decode(2086346304);
        // 
        // filePathTextBox
        // 
        this.filePathTextBox.Location = new System.Drawing.Point(83, 156);
        this.filePathTextBox.Name = StringDecoder.Decode(2086346321);
        this.filePathTextBox.ReadOnly = true;
        this.filePathTextBox.Size = new System.Drawing.Size(482, 21);
        this.filePathTextBox.TabIndex = 6;
        this.filePathTextBox.Text = StringDecoder.Decode(2086346272);
        // 
        // fileInfoGroupBox
        // 
        this.fileInfoGroupBox.Controls.Add(this.fileVersionLabel);
        this.fileInfoGroupBox.Controls.Add(this.productLabel);
        this.fileInfoGroupBox.Controls.Add(this.publisherLabel);
        this.fileInfoGroupBox.Controls.Add(this.fileNameLabel);
        this.fileInfoGroupBox.Controls.Add(this.fileNameTextBox);
        this.fileInfoGroupBox.Controls.Add(this.productTextBox);
        this.fileInfoGroupBox.Controls.Add(this.fileVersionTextBox);
        this.fileInfoGroupBox.Controls.Add(this.publisherTextBox);
        this.fileInfoGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
        this.fileInfoGroupBox.Location = new System.Drawing.Point(23, 237);
        this.fileInfoGroupBox.Name = StringDecoder.Decode(2086346242);
        this.fileInfoGroupBox.Size = new System.Drawing.Size(542, 144);
        this.fileInfoGroupBox.TabIndex = 5;
        this.fileInfoGroupBox.TabStop = false;
        this.fileInfoGroupBox.Text = StringDecoder.Decode(2086346258);
        // 
        // fileVersionLabel
        // 
        this.fileVersionLabel.AutoSize = true;
        this.fileVersionLabel.Location = new System.Drawing.Point(11, 101);
        this.fileVersionLabel.Name = StringDecoder.Decode(2086346466);
        this.fileVersionLabel.Size = new System.Drawing.Size(65, 13);
        this.fileVersionLabel.TabIndex = 7;
        this.fileVersionLabel.Text = StringDecoder.Decode(2086346479);
        // 
        // productLabel
        // 
        this.productLabel.AutoSize = true;
        this.productLabel.Location = new System.Drawing.Point(11, 74);
        this.productLabel.Name = StringDecoder.Decode(2086346435);
        this.productLabel.Size = new System.Drawing.Size(57, 13);
        this.productLabel.TabIndex = 6;
        this.productLabel.Text = StringDecoder.Decode(2086346444);
        // 
        // publisherLabel
        // 
        this.publisherLabel.AutoSize = true;
        this.publisherLabel.Location = new System.Drawing.Point(10, 48);
        this.publisherLabel.Name = StringDecoder.Decode(2086346461);
        this.publisherLabel.Size = new System.Drawing.Size(78, 13);
        this.publisherLabel.TabIndex = 5;
        this.publisherLabel.Text = StringDecoder.Decode(2086346414);
        // 
        // fileNameLabel
        // 
        this.fileNameLabel.AutoSize = true;
        this.fileNameLabel.Location = new System.Drawing.Point(10, 21);
        this.fileNameLabel.Name = StringDecoder.Decode(2086346370);
        this.fileNameLabel.Size = new System.Drawing.Size(54, 13);
        this.fileNameLabel.TabIndex = 4;
        this.fileNameLabel.Text = StringDecoder.Decode(2086346383);
        // 
        // fileNameTextBox
        // 
        this.fileNameTextBox.Location = new System.Drawing.Point(97, 18);
        this.fileNameTextBox.Name = StringDecoder.Decode(2086346396);
        this.fileNameTextBox.ReadOnly = true;
        this.fileNameTextBox.Size = new System.Drawing.Size(350, 21);
        this.fileNameTextBox.TabIndex = 3;
        this.fileNameTextBox.Text = StringDecoder.Decode(2086345071);
        // 
        // productTextBox
        // 
        this.productTextBox.Location = new System.Drawing.Point(98, 72);
        this.productTextBox.Name = StringDecoder.Decode(2086345033);
        this.productTextBox.ReadOnly = true;
        this.productTextBox.Size = new System.Drawing.Size(349, 21);
        this.productTextBox.TabIndex = 2;
        this.productTextBox.Text = StringDecoder.Decode(2086345048);
        // 
        // fileVersionTextBox
        // 
        this.fileVersionTextBox.Location = new System.Drawing.Point(98, 100);
        this.fileVersionTextBox.Name = StringDecoder.Decode(2086345016);
        this.fileVersionTextBox.ReadOnly = true;
        this.fileVersionTextBox.Size = new System.Drawing.Size(349, 21);
        this.fileVersionTextBox.TabIndex = 1;
        this.fileVersionTextBox.Text = StringDecoder.Decode(2086344971);
        // 
        // publisherTextBox
        // 
        this.publisherTextBox.Location = new System.Drawing.Point(98, 45);
        this.publisherTextBox.Name = StringDecoder.Decode(2086345191);
        this.publisherTextBox.ReadOnly = true;
        this.publisherTextBox.Size = new System.Drawing.Size(349, 21);
        this.publisherTextBox.TabIndex = 0;
        this.publisherTextBox.Text = StringDecoder.Decode(2086345206);
        // 
        // ribbonPageCategory
        // 
        this.ribbonPageCategory.Name = StringDecoder.Decode(2086345163);
        this.ribbonPageCategory.Text = StringDecoder.Decode(2086345163);
        // 
        // ribbonPage
        // 
        this.ribbonPage.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
        this.openFileGroup,
        this.installGroup,
        this.uninstallGroup});
        this.ribbonPage.Name = StringDecoder.Decode(2086345121);
        this.ribbonPage.Text = StringDecoder.Decode(2086345132);
        // 
        // openFileGroup
        // 
        this.openFileGroup.ItemLinks.Add(this.openFileButton);
        this.openFileGroup.Name = StringDecoder.Decode(2086345147);
        // 
        // openFileButton
        // 
        this.openFileButton.Caption = StringDecoder.Decode(2086345106);
        this.openFileButton.Id = 5;
        this.openFileButton.ImageOptions.LargeImage = ((System.Drawing.Image)(ResourceImages.GetOpenFileImage()));
        this.openFileButton.Name = StringDecoder.Decode(2086344810);
        this.openFileButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.OpenFileButton_ItemClick);
        // 
        // installGroup
        // 
        this.installGroup.ItemLinks.Add(this.installButton);
        this.installGroup.Name = StringDecoder.Decode(2086344831);
        // 
        // installButton
        // 
        this.installButton.Caption = StringDecoder.Decode(2086345872);
        this.installButton.Id = 8;
        this.installButton.ImageOptions.LargeImage = ((System.Drawing.Image)(ResourceImages.GetBuildImage()));
        this.installButton.Name = StringDecoder.Decode(2086344790);
        this.installButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.InstallButton_ItemClick);
        // 
        // uninstallButton
        // 
        this.uninstallButton.Caption = StringDecoder.Decode(2086346732);
        this.uninstallButton.Id = 9;
        this.uninstallButton.ImageOptions.LargeImage = ((System.Drawing.Image)(ResourceImages.GetBuildImage()));
        this.uninstallButton.Name = StringDecoder.Decode(2086344706);
        this.uninstallButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.UninstallButton_ItemClick);
        // 
        // uninstallGroup
        // 
        this.uninstallGroup.ItemLinks.Add(this.uninstallButton);
        this.uninstallGroup.Name = StringDecoder.Decode(2086344747);
        // 
        // repositoryItemButtonEdit
        // 
        this.repositoryItemButtonEdit.AutoHeight = false;
        this.repositoryItemButtonEdit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
        new DevExpress.XtraEditors.Controls.EditorButton()});
        this.repositoryItemButtonEdit.LookAndFeel.SkinName = StringDecoder.Decode(2086346708);
        this.repositoryItemButtonEdit.Name = StringDecoder.Decode(2086344727);
        // 
        // skinGalleryBarItem
        // 
        this.skinGalleryBarItem.Caption = StringDecoder.Decode(2086344951);
        this.skinGalleryBarItem.Id = 1;
        this.skinGalleryBarItem.Name = StringDecoder.Decode(2086344951);
        // 
        // ribbonControl
        // 
        this.ribbonControl.ApplicationIcon = ResourceImages.GetLogoIcon();
        // 
        // 
        // 
        this.ribbonControl.ExpandCollapseItem.Id = 0;
        this.ribbonControl.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
        this.ribbonControl.ExpandCollapseItem,
        this.skinGalleryBarItem,
        this.openFileButton,
        this.installButton,
        this.uninstallButton});
        this.ribbonControl.Location = new System.Drawing.Point(0, 0);
        this.ribbonControl.MaxItemId = 10;
        this.ribbonControl.Name = StringDecoder.Decode(2086344919);
        this.ribbonControl.PageCategories.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageCategory[] {
        this.ribbonPageCategory});
        this.ribbonControl.Pages.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPage[] {
        this.ribbonPage});
        this.ribbonControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
        this.repositoryItemButtonEdit});
        this.ribbonControl.RibbonStyle = DevExpress.XtraBars.Ribbon.RibbonControlStyle.Office2007;
        this.ribbonControl.ShowToolbarCustomizeItem = false;
        this.ribbonControl.Size = new System.Drawing.Size(585, 146);
        this.ribbonControl.Toolbar.ShowCustomizeItem = false;
        // 
        // MainForm
        // 
        this.AllowFormGlass = DevExpress.Utils.DefaultBoolean.False;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(585, 403);
        this.Controls.Add(this.hashTextBox);
        this.Controls.Add(this.hashLabel);
        this.Controls.Add(this.filePathLabel);
        this.Controls.Add(this.filePathTextBox);
        this.Controls.Add(this.fileInfoGroupBox);
        this.Controls.Add(this.ribbonControl);
        this.Name = StringDecoder.Decode(2086344872);
        this.Ribbon = this.ribbonControl;
        this.Text = StringDecoder.Decode(2086344890);
        this.fileInfoGroupBox.ResumeLayout(false);
        this.fileInfoGroupBox.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.repositoryItemButtonEdit)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.ribbonControl)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    private DevExpress.LookAndFeel.DefaultLookAndFeel defaultLookAndFeel;
    private System.Windows.Forms.TextBox hashTextBox;
    private System.Windows.Forms.Label hashLabel;
    private System.Windows.Forms.Label filePathLabel;
    private System.Windows.Forms.TextBox filePathTextBox;
    private System.Windows.Forms.GroupBox fileInfoGroupBox;
    private System.Windows.Forms.Label fileVersionLabel;
    private System.Windows.Forms.Label productLabel;
    private System.Windows.Forms.Label publisherLabel;
    private System.Windows.Forms.Label fileNameLabel;
    private System.Windows.Forms.TextBox fileNameTextBox;
    private System.Windows.Forms.TextBox productTextBox;
    private System.Windows.Forms.TextBox fileVersionTextBox;
    private System.Windows.Forms.TextBox publisherTextBox;
    private DevExpress.XtraBars.Ribbon.RibbonPageCategory ribbonPageCategory;
    private DevExpress.XtraBars.Ribbon.RibbonPageGroup openFileGroup;
    private DevExpress.XtraBars.BarButtonItem openFileButton;
    private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemButtonEdit;
    private DevExpress.XtraBars.SkinRibbonGalleryBarItem skinGalleryBarItem;
    private DevExpress.XtraBars.Ribbon.RibbonControl ribbonControl;
    private DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage;
    private DevExpress.XtraBars.Ribbon.RibbonPageGroup installGroup;
    private DevExpress.XtraBars.BarButtonItem installButton;
    private DevExpress.XtraBars.BarButtonItem uninstallButton;
    private DevExpress.XtraBars.Ribbon.RibbonPageGroup uninstallGroup;
}
