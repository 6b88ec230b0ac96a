// Stand-in for the commercial WinForms control suite's bar items and ribbon
// (DevExpress.XtraBars, DevExpress.XtraBars.Ribbon), which is not served on NuGet. Written from the
// callers in this repository: the ribbon is a tab control (one tab per page), each page group a
// captioned box, and each linked bar item a plain button, check box or label raising ItemClick.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link)
        {
            Item = item;
            Link = link;
        }

        public BarItem Item { get; }
        public BarItemLink Link { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarItemImageOptions
    {
        internal BarItem Owner;

        private Image _image;
        private Image _largeImage;

        public Image Image
        {
            get => _image;
            set { _image = value; Owner?.RefreshLinks(); }
        }

        public Image LargeImage
        {
            get => _largeImage;
            set { _largeImage = value; Owner?.RefreshLinks(); }
        }
    }

    /// <summary>A command shown through links (controls) in ribbon groups or status bars.</summary>
    public class BarItem : Component
    {
        private readonly List<Control> _linkControls = new List<Control>();
        private string _caption = string.Empty;

        public BarItem()
        {
            ImageOptions = new BarItemImageOptions { Owner = this };
        }

        public event ItemClickEventHandler ItemClick;

        public string Name { get; set; }

        public int Id { get; set; }

        public BarItemImageOptions ImageOptions { get; }

        public string Caption
        {
            get => _caption;
            set { _caption = value ?? string.Empty; RefreshLinks(); }
        }

        public Image Glyph
        {
            get => ImageOptions.Image;
            set => ImageOptions.Image = value;
        }

        public Image LargeGlyph
        {
            get => ImageOptions.LargeImage;
            set => ImageOptions.LargeImage = value;
        }

        protected void OnClick(BarItemLink link)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, link));
        }

        /// <summary>Makes the control that shows one link of this item.</summary>
        protected virtual Control CreateLinkControl(BarItemLink link)
        {
            var button = new Button { AutoSize = true, TextImageRelation = TextImageRelation.ImageAboveText };
            button.Click += (s, e) => OnClick(link);
            return button;
        }

        internal Control AddLinkControl(BarItemLink link)
        {
            var control = CreateLinkControl(link);
            _linkControls.Add(control);
            UpdateLinkControl(control);
            return control;
        }

        protected virtual void UpdateLinkControl(Control control)
        {
            control.Text = Caption;
            if (control is ButtonBase button) button.Image = LargeGlyph ?? Glyph;
            else if (control is Label label) label.Image = Glyph;
        }

        internal void RefreshLinks()
        {
            foreach (var control in _linkControls) UpdateLinkControl(control);
        }
    }

    public class BarButtonItem : BarItem
    {
    }

    public class BarCheckItem : BarItem
    {
        private bool _checked;

        public bool Checked
        {
            get => _checked;
            set { _checked = value; RefreshLinks(); }
        }

        protected override Control CreateLinkControl(BarItemLink link)
        {
            var box = new CheckBox { AutoSize = true, Appearance = Appearance.Button, TextImageRelation = TextImageRelation.ImageAboveText };
            box.Click += (s, e) => { Checked = box.Checked; OnClick(link); };
            return box;
        }

        protected override void UpdateLinkControl(Control control)
        {
            base.UpdateLinkControl(control);
            ((CheckBox)control).Checked = Checked;
        }
    }

    public class BarStaticItem : BarItem
    {
        /// <summary>
        /// TextAlignment is only stored in this stub and never read, so the label keeps its
        /// middle-right text alignment; in DevExpress, the property aligns the item's caption.
        /// </summary>
        public StringAlignment TextAlignment { get; set; }

        protected override Control CreateLinkControl(BarItemLink link)
        {
            var label = new Label { AutoSize = true, ImageAlign = ContentAlignment.MiddleLeft, TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(18, 3, 3, 3) };
            label.Click += (s, e) => OnClick(link);
            return label;
        }
    }

    /// <summary>Skin chooser item; skins are not drawn here, so it shows as a plain button.</summary>
    public class SkinRibbonGalleryBarItem : BarItem
    {
    }

    public class BarItemLink
    {
        internal BarItemLink(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; }
    }

    /// <summary>Links of items shown in one host (a ribbon group or a status bar).</summary>
    public class BarItemLinkCollection : Collection<BarItemLink>
    {
        private readonly Control _host;

        internal BarItemLinkCollection(Control host)
        {
            _host = host;
        }

        public BarItemLink Add(BarItem item)
        {
            var link = new BarItemLink(item);
            _host.Controls.Add(item.AddLinkControl(link));
            Add(link);
            return link;
        }
    }

    public class BarItems : Collection<BarItem>
    {
        public void AddRange(BarItem[] items)
        {
            foreach (var item in items) Add(item);
        }
    }
}

namespace DevExpress.XtraBars.Ribbon
{
    public enum RibbonControlStyle { Default, Office2007, Office2010, Office2013, Office2019 }

    public class RibbonQuickAccessToolbar
    {
        public bool ShowCustomizeItem { get; set; }
    }

    /// <summary>The ribbon: a tab control docked at the top with one tab per page.</summary>
    public class RibbonControl : TabControl, ISupportInitialize
    {
        public RibbonControl()
        {
            Dock = DockStyle.Top;
            Height = 118;
            Pages = new RibbonPageCollection(this);
        }

        public BarItems Items { get; } = new BarItems();

        public RibbonPageCollection Pages { get; }

        /// <summary>
        /// Categories added here hold no pages and are never shown, unlike DevExpress, where a page
        /// category groups contextual pages under a header on the ribbon.
        /// </summary>
        public RibbonPageCategoryCollection PageCategories { get; } = new RibbonPageCategoryCollection();

        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();

        public BarButtonItem ExpandCollapseItem { get; } = new BarButtonItem();

        public RibbonQuickAccessToolbar Toolbar { get; } = new RibbonQuickAccessToolbar();

        public RibbonStatusBar StatusBar { get; set; }

        /// <summary>
        /// RibbonStyle is only stored in this stub; DevExpress changes how the ribbon is painted by
        /// it.
        /// </summary>
        public RibbonControlStyle RibbonStyle { get; set; }

        public int MaxItemId { get; set; }

        /// <summary>
        /// ApplicationIcon and ApplicationButtonText are only stored here and nothing shows them,
        /// unlike DevExpress, which displays them as part of the ribbon.
        /// </summary>
        public Image ApplicationIcon { get; set; }

        public string ApplicationButtonText { get; set; }

        /// <summary>
        /// This flag and Toolbar.ShowCustomizeItem are only stored, since this stub has no quick
        /// access toolbar; in DevExpress, they show or hide that toolbar's customize menu.
        /// </summary>
        public bool ShowToolbarCustomizeItem { get; set; }

        public void BeginInit() { }

        public void EndInit() { }
    }

    public class RibbonPageCollection : Collection<RibbonPage>
    {
        private readonly RibbonControl _ribbon;

        internal RibbonPageCollection(RibbonControl ribbon)
        {
            _ribbon = ribbon;
        }

        protected override void InsertItem(int index, RibbonPage item)
        {
            base.InsertItem(index, item);
            _ribbon.TabPages.Insert(index, item);
        }

        public void AddRange(RibbonPage[] pages)
        {
            foreach (var page in pages) Add(page);
        }
    }

    /// <summary>A ribbon tab; its groups stand side by side.</summary>
    public class RibbonPage : TabPage
    {
        private readonly FlowLayoutPanel _groupPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };

        public RibbonPage()
        {
            Controls.Add(_groupPanel);
            Groups = new RibbonPageGroupCollection(_groupPanel);
        }

        public RibbonPageGroupCollection Groups { get; }
    }

    public class RibbonPageGroupCollection : Collection<RibbonPageGroup>
    {
        private readonly Control _host;

        internal RibbonPageGroupCollection(Control host)
        {
            _host = host;
        }

        protected override void InsertItem(int index, RibbonPageGroup item)
        {
            base.InsertItem(index, item);
            _host.Controls.Add(item);
            _host.Controls.SetChildIndex(item, index);
        }

        public void AddRange(RibbonPageGroup[] groups)
        {
            foreach (var group in groups) Add(group);
        }
    }

    /// <summary>A captioned box of item links inside a ribbon page.</summary>
    public class RibbonPageGroup : GroupBox
    {
        private readonly FlowLayoutPanel _linkPanel = new FlowLayoutPanel
        {
            Location = new Point(3, 16), WrapContents = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink
        };

        public RibbonPageGroup()
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            MinimumSize = new Size(60, 88);
            Controls.Add(_linkPanel);
            ItemLinks = new DevExpress.XtraBars.BarItemLinkCollection(_linkPanel);
        }

        public DevExpress.XtraBars.BarItemLinkCollection ItemLinks { get; }

        /// <summary>
        /// AllowTextClipping is only stored in this stub, and the group box sizes its caption as
        /// WinForms does; in DevExpress, it decides how a caption wider than the group is fitted.
        /// </summary>
        public bool AllowTextClipping { get; set; }
    }

    public class RibbonPageCategory : Component
    {
        public string Name { get; set; }

        public string Text { get; set; }
    }

    public class RibbonPageCategoryCollection : Collection<RibbonPageCategory>
    {
        public void AddRange(RibbonPageCategory[] categories)
        {
            foreach (var category in categories) Add(category);
        }
    }

    /// <summary>The status bar under a ribbon form: item links from left to right.</summary>
    public class RibbonStatusBar : FlowLayoutPanel
    {
        public RibbonStatusBar()
        {
            Dock = DockStyle.Bottom;
            Height = 27;
            WrapContents = false;
            ItemLinks = new DevExpress.XtraBars.BarItemLinkCollection(this);
        }

        public DevExpress.XtraBars.BarItemLinkCollection ItemLinks { get; }

        public RibbonControl Ribbon { get; set; }
    }
}
