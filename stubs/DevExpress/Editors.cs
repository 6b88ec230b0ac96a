// Stand-in for the commercial WinForms control suite's editors, repository items, error provider
// and tab control (DevExpress.XtraEditors, .Controls, .Repository, .DXErrorProvider,
// DevExpress.XtraTab), which is not served on NuGet. Written from the callers in this repository:
// each editor is the plain WinForms control it resembles (so it holds its value and raises the
// control's change events), and its Properties object writes through to it.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Glyph, Close, Right, Left, Up, Down, Ellipsis, Combo, DropDown, Plus, Minus, Delete, OK, Search, Clear }

    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }

    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    public class EditorButton
    {
        public EditorButton() : this(ButtonPredefines.Ellipsis) { }

        public EditorButton(ButtonPredefines kind)
        {
            Kind = kind;
        }

        public ButtonPredefines Kind { get; }
    }

    public class EditorButtonCollection : Collection<EditorButton>
    {
        public void AddRange(EditorButton[] buttons)
        {
            foreach (var button in buttons) Add(button);
        }
    }

    /// <summary>An entry of an image combo box: shown text, stored value and image index.</summary>
    public class ImageComboBoxItem
    {
        public ImageComboBoxItem(string description, object value, int imageIndex)
        {
            Description = description;
            Value = value;
            ImageIndex = imageIndex;
        }

        public string Description { get; }

        public object Value { get; }

        public int ImageIndex { get; }

        public override string ToString() => Description;
    }

    public class ImageComboBoxItemCollection : Collection<ImageComboBoxItem>
    {
        public void AddRange(ImageComboBoxItem[] items)
        {
            foreach (var item in items) Add(item);
        }

        /// <summary>The item whose value equals the given value, or null.</summary>
        internal ImageComboBoxItem GetItem(object value)
        {
            foreach (var item in this)
                if (Equals(item.Value, value)) return item;
            return null;
        }
    }

    /// <summary>Items of a combo box editor, kept in the combo box itself.</summary>
    public class ComboBoxItemCollection
    {
        private readonly ComboBox _owner;

        internal ComboBoxItemCollection(ComboBox owner)
        {
            _owner = owner;
        }

        public int Count => _owner.Items.Count;

        public object this[int index] => _owner.Items[index];

        public int Add(object item) => _owner.Items.Add(item);
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Settings of an editor, standing alone (in a grid or ribbon) or owned by an editor control.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        public string Name { get; set; }

        public bool AutoHeight { get; set; } = true;

        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();

        /// <summary>
        /// BeginInit and EndInit do nothing in this stub, so each setting takes effect as soon as
        /// it is set, while the suite holds change notifications back until EndInit.
        /// </summary>
        public void BeginInit() { }

        public void EndInit() { }
    }

    public class RepositoryItemCollection : Collection<RepositoryItem>
    {
        public void AddRange(RepositoryItem[] items)
        {
            foreach (var item in items) Add(item);
        }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        internal TextBoxBase OwnerEdit;
        private bool _readOnly;

        public bool ReadOnly
        {
            get => _readOnly;
            set { _readOnly = value; if (OwnerEdit != null) OwnerEdit.ReadOnly = value; }
        }
    }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
    }

    /// <summary>Settings of a combo box editor, applied to its combo box.</summary>
    public class RepositoryItemComboBox : RepositoryItem
    {
        private readonly ComboBox _owner;
        private TextEditStyles _textEditStyle;

        internal RepositoryItemComboBox(ComboBox owner)
        {
            _owner = owner;
            Items = new ComboBoxItemCollection(owner);
        }

        /// <summary>
        /// Buttons are only kept in this stub. No button is drawn or raises a click, unlike the
        /// suite, whose editors show each button in the collection.
        /// </summary>
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();

        public ComboBoxItemCollection Items { get; }

        public TextEditStyles TextEditStyle
        {
            get => _textEditStyle;
            // HideTextEditor maps to DropDownList just like DisableTextEditor, so the selected
            // text stays visible, while the suite hides the text box for that style and shows only
            // the buttons.
            set
            {
                _textEditStyle = value;
                _owner.DropDownStyle = value == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            }
        }

        public bool Sorted
        {
            get => _owner.Sorted;
            set => _owner.Sorted = value;
        }
    }

    /// <summary>Combo box of value/image pairs; in a grid column the cell shows the item's image.</summary>
    public class RepositoryItemImageComboBox : RepositoryItem
    {
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();

        public ImageComboBoxItemCollection Items { get; } = new ImageComboBoxItemCollection();

        public object SmallImages { get; set; }

        public HorzAlignment GlyphAlignment { get; set; }

        /// <summary>The image shown for a value, taken from SmallImages by the matching item's index.</summary>
        internal Image GetImage(object value)
        {
            var item = Items.GetItem(value);
            return item != null && SmallImages is ImageList images && item.ImageIndex >= 0 && item.ImageIndex < images.Images.Count
                ? images.Images[item.ImageIndex]
                : null;
        }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        private readonly CheckBox _owner;

        internal RepositoryItemCheckEdit(CheckBox owner)
        {
            _owner = owner;
        }

        public string Caption
        {
            get => _owner.Text;
            set => _owner.Text = value;
        }
    }

    public class RepositoryItemMarqueeProgressBar : RepositoryItem
    {
    }
}

namespace DevExpress.XtraEditors
{
    public enum ImageLocation { Default, TopCenter, TopLeft, TopRight, MiddleCenter, MiddleLeft, MiddleRight, BottomCenter, BottomLeft, BottomRight }

    public class TextEdit : TextBox
    {
        public TextEdit()
        {
            Properties = CreateProperties();
            Properties.OwnerEdit = this;
        }

        public RepositoryItemTextEdit Properties { get; }

        /// <summary>
        /// MenuManager is only stored and has no effect in this stub, while the suite uses it for
        /// the editor's context menu.
        /// </summary>
        public object MenuManager { get; set; }

        protected virtual RepositoryItemTextEdit CreateProperties() => new RepositoryItemTextEdit();
    }

    public class MemoEdit : TextEdit
    {
        public MemoEdit()
        {
            Multiline = true;
            ScrollBars = ScrollBars.Both;
            WordWrap = false;
        }

        public new RepositoryItemMemoEdit Properties => (RepositoryItemMemoEdit)base.Properties;

        protected override RepositoryItemTextEdit CreateProperties() => new RepositoryItemMemoEdit();
    }

    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit()
        {
            Properties = new RepositoryItemComboBox(this);
        }

        public RepositoryItemComboBox Properties { get; }
    }

    public class CheckEdit : CheckBox
    {
        public CheckEdit()
        {
            Properties = new RepositoryItemCheckEdit(this);
        }

        public RepositoryItemCheckEdit Properties { get; }

        public bool AutoSizeInLayoutControl { get; set; }
    }

    public class SimpleButton : Button
    {
        private readonly ToolTip _toolTip = new ToolTip();
        private string _toolTipText;
        private ImageLocation _imageLocation;

        public AppearanceObject Appearance { get; } = new AppearanceObject();

        public string ToolTip
        {
            get => _toolTipText;
            set { _toolTipText = value; _toolTip.SetToolTip(this, value); }
        }

        public ImageLocation ImageLocation
        {
            get => _imageLocation;
            // ImageLocation.Default falls to MiddleCenter here, whereas the suite's default places
            // the image to the left of the text.
            set
            {
                _imageLocation = value;
                ImageAlign = value switch
                {
                    ImageLocation.TopCenter => ContentAlignment.TopCenter,
                    ImageLocation.TopLeft => ContentAlignment.TopLeft,
                    ImageLocation.TopRight => ContentAlignment.TopRight,
                    ImageLocation.MiddleLeft => ContentAlignment.MiddleLeft,
                    ImageLocation.MiddleRight => ContentAlignment.MiddleRight,
                    ImageLocation.BottomCenter => ContentAlignment.BottomCenter,
                    ImageLocation.BottomLeft => ContentAlignment.BottomLeft,
                    ImageLocation.BottomRight => ContentAlignment.BottomRight,
                    _ => ContentAlignment.MiddleCenter,
                };
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _toolTip.Dispose();
            base.Dispose(disposing);
        }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        private BorderStyles _borderStyle;

        public new BorderStyles BorderStyle
        {
            get => _borderStyle;
            // Every style other than NoBorder becomes a single-line border here, so Style3D and
            // the flat styles look alike, unlike the suite, which draws each style its own way.
            set
            {
                _borderStyle = value;
                base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
            }
        }

        public void BeginInit() { }

        public void EndInit() { }
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        public void BeginInit() { }

        public void EndInit() { }
    }

    public class MarqueeProgressBarControl : ProgressBar
    {
        public MarqueeProgressBarControl()
        {
            Style = ProgressBarStyle.Marquee;
        }

        public RepositoryItemMarqueeProgressBar Properties { get; } = new RepositoryItemMarqueeProgressBar();

        public object EditValue { get; set; }
    }

    public enum TileItemSize { Default, Small, Medium, Wide, Large }

    public enum TileItemContentAlignment { Default, TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight, Manual }

    /// <summary>A tile: an image with a caption that can be checked.</summary>
    public class TileItem
    {
        public string Text { get; set; }

        public Image Image { get; set; }

        public TileItemSize ItemSize { get; set; }

        public TileItemContentAlignment ImageAlignment { get; set; }

        public bool Checked { get; set; }
    }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    public class DXErrorProvider : ErrorProvider
    {
        public DXErrorProvider(IContainer container) : base(container) { }

        public void ClearErrors() => Clear();
    }
}

namespace DevExpress.XtraTab
{
    public class XtraTabControl : TabControl, ISupportInitialize
    {
        public XtraTabPage SelectedTabPage
        {
            get => SelectedTab as XtraTabPage;
            set => SelectedTab = value;
        }

        public void BeginInit() { }

        public void EndInit() { }
    }

    public class XtraTabPage : TabPage
    {
    }
}
