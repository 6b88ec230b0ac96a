// Stand-in for the commercial WinForms control suite's data grid (DevExpress.XtraGrid and its
// views and columns), which is not served on NuGet. Written from the callers in this repository:
// the grid control is a DataGridView bound to the data source; its main view lays out the columns
// by field name, maps row handles to row indexes and raises the focused-row, selection and
// double-click events.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        private BaseView _mainView;

        public GridControl()
        {
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            MultiSelect = false;
            ReadOnly = true;
            RowHeadersVisible = false;
            BackgroundColor = SystemColors.Window;
        }

        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();

        public ViewCollection ViewCollection { get; } = new ViewCollection();

        public BaseView MainView
        {
            get => _mainView;
            set
            {
                _mainView = value;
                if (value != null && value.GridControl != this) value.GridControl = this;
                if (value != null && !ViewCollection.Contains(value)) ViewCollection.Add(value);
                (value as GridView)?.LayoutColumns();
            }
        }

        protected override void OnDataError(bool displayErrorDialogIfNoHandler, DataGridViewDataErrorEventArgs e)
        {
            // A cell whose value cannot be shown stays empty instead of raising a dialog.
            e.ThrowException = false;
            base.OnDataError(false, e);
        }
    }

    public class ViewCollection : Collection<BaseView>
    {
        public void AddRange(BaseView[] views)
        {
            foreach (var view in views)
                if (!Contains(view)) Add(view);
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ShowFilterPanelMode { Default, ShowAlways, Never }

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
        {
            PrevFocusedRowHandle = prevFocusedRowHandle;
            FocusedRowHandle = focusedRowHandle;
        }

        public int PrevFocusedRowHandle { get; }
        public int FocusedRowHandle { get; }
    }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    /// <summary>A way of showing the grid's rows; bound to one grid control.</summary>
    public class BaseView : Component, ISupportInitialize
    {
        private GridControl _gridControl;

        public event EventHandler DoubleClick;

        public string Name { get; set; }

        public GridControl GridControl
        {
            get => _gridControl;
            set
            {
                if (_gridControl == value) return;
                if (_gridControl != null) Detach(_gridControl);
                _gridControl = value;
                if (value != null) Attach(value);
            }
        }

        public virtual void BeginInit() { }

        public virtual void EndInit() { }

        protected virtual void Attach(GridControl grid)
        {
            grid.DoubleClick += OnGridDoubleClick;
        }

        protected virtual void Detach(GridControl grid)
        {
            grid.DoubleClick -= OnGridDoubleClick;
        }

        private void OnGridDoubleClick(object sender, EventArgs e) => DoubleClick?.Invoke(this, e);
    }

    /// <summary>A view made of columns; row handles are the grid's row indexes.</summary>
    public class ColumnView : BaseView
    {
        public const int InvalidRowHandle = int.MinValue;

        private int _focusedRowHandle = InvalidRowHandle;

        public ColumnView()
        {
            Columns = new GridColumnCollection(this);
        }

        public event FocusedRowChangedEventHandler FocusedRowChanged;

        public event SelectionChangedEventHandler SelectionChanged;

        public GridColumnCollection Columns { get; }

        public int SelectedRowsCount => GridControl?.SelectedRows.Count ?? 0;

        public int FocusedRowHandle => GridControl?.CurrentRow?.Index ?? InvalidRowHandle;

        public object GetRow(int rowHandle)
        {
            var grid = GridControl;
            return grid != null && rowHandle >= 0 && rowHandle < grid.Rows.Count ? grid.Rows[rowHandle].DataBoundItem : null;
        }

        public object GetFocusedRow() => GetRow(FocusedRowHandle);

        protected override void Attach(GridControl grid)
        {
            base.Attach(grid);
            grid.CurrentCellChanged += OnGridCurrentCellChanged;
            grid.SelectionChanged += OnGridSelectionChanged;
        }

        protected override void Detach(GridControl grid)
        {
            base.Detach(grid);
            grid.CurrentCellChanged -= OnGridCurrentCellChanged;
            grid.SelectionChanged -= OnGridSelectionChanged;
        }

        private void OnGridCurrentCellChanged(object sender, EventArgs e)
        {
            var handle = FocusedRowHandle;
            if (handle == _focusedRowHandle) return;
            var previous = _focusedRowHandle;
            _focusedRowHandle = handle;
            FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previous, handle));
        }

        private void OnGridSelectionChanged(object sender, EventArgs e)
        {
            // The event arguments carry no action or row handle in this stub, unlike the suite,
            // which reports what kind of change happened and for which row.
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle { None, CellFocus, RowFocus, RowFullFocus }

    public class GridOptionsBehavior
    {
        internal GridView View;
        private bool _editable = true;

        public bool Editable
        {
            get => _editable;
            set { _editable = value; View?.ApplyOptions(); }
        }
    }

    public class GridOptionsFind
    {
        /// <summary>
        /// AlwaysVisible is only stored. This stub draws no find panel, unlike the suite, which
        /// shows it at the top of the view.
        /// </summary>
        public bool AlwaysVisible { get; set; }
    }

    public class GridOptionsSelection
    {
        internal GridView View;
        private bool _multiSelect;

        public bool MultiSelect
        {
            get => _multiSelect;
            set { _multiSelect = value; View?.ApplyOptions(); }
        }

        public bool EnableAppearanceFocusedCell { get; set; } = true;

        public bool EnableAppearanceHideSelection { get; set; } = true;
    }

    public class GridOptionsView
    {
        internal GridView View;
        private bool _showIndicator = true;

        public bool ShowIndicator
        {
            get => _showIndicator;
            set { _showIndicator = value; View?.ApplyOptions(); }
        }

        public bool AllowHtmlDrawGroups { get; set; }

        public bool ShowDetailButtons { get; set; }

        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }

        public bool ShowGroupExpandCollapseButtons { get; set; }

        /// <summary>
        /// ShowGroupPanel, like the other plain flags here, is only stored and defaults to false,
        /// while the suite shows the group panel unless it is turned off.
        /// </summary>
        public bool ShowGroupPanel { get; set; }

        public DefaultBoolean ShowHorizontalLines { get; set; }
    }

    /// <summary>The table view: one grid row per data source row, one grid column per visible column.</summary>
    public class GridView : ColumnView
    {
        private bool _initializing;

        public GridView()
        {
            OptionsBehavior = new GridOptionsBehavior { View = this };
            OptionsSelection = new GridOptionsSelection { View = this };
            OptionsView = new GridOptionsView { View = this };
        }

        public GridOptionsBehavior OptionsBehavior { get; }

        public GridOptionsFind OptionsFind { get; } = new GridOptionsFind();

        public GridOptionsSelection OptionsSelection { get; }

        public GridOptionsView OptionsView { get; }

        public DrawFocusRectStyle FocusRectStyle { get; set; }

        public override void BeginInit() => _initializing = true;

        public override void EndInit()
        {
            _initializing = false;
            LayoutColumns();
        }

        protected override void Attach(GridControl grid)
        {
            base.Attach(grid);
            grid.CellFormatting += OnCellFormatting;
            LayoutColumns();
        }

        protected override void Detach(GridControl grid)
        {
            base.Detach(grid);
            grid.CellFormatting -= OnCellFormatting;
        }

        internal void ApplyOptions()
        {
            var grid = GridControl;
            if (grid == null) return;
            grid.ReadOnly = !OptionsBehavior.Editable;
            grid.MultiSelect = OptionsSelection.MultiSelect;
            grid.RowHeadersVisible = OptionsView.ShowIndicator;
        }

        /// <summary>Builds the grid's columns from the visible columns, in visible-index order.</summary>
        internal void LayoutColumns()
        {
            var grid = GridControl;
            if (grid == null || _initializing || grid.MainView != this) return;
            ApplyOptions();
            grid.Columns.Clear();
            foreach (var column in Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex))
            {
                DataGridViewColumn gridColumn = column.ColumnEdit is RepositoryItemImageComboBox
                    ? new DataGridViewImageColumn { ImageLayout = DataGridViewImageCellLayout.Normal, DefaultCellStyle = { NullValue = null } }
                    : new DataGridViewTextBoxColumn();
                gridColumn.Name = column.Name ?? column.FieldName;
                gridColumn.DataPropertyName = column.FieldName;
                gridColumn.HeaderText = column.Caption;
                gridColumn.Width = column.Width;
                gridColumn.Tag = column;
                gridColumn.ReadOnly = !column.OptionsColumn.AllowEdit;
                gridColumn.SortMode = DataGridViewColumnSortMode.Automatic;
                grid.Columns.Add(gridColumn);
            }
        }

        private void OnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.ColumnIndex < 0 || !(GridControl.Columns[e.ColumnIndex].Tag is GridColumn column)) return;
            if (!(column.ColumnEdit is RepositoryItemImageComboBox imageCombo)) return;
            e.Value = imageCombo.GetImage(e.Value);
            e.FormattingApplied = true;
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;

        public bool AllowMove { get; set; } = true;

        public bool AllowShowHide { get; set; } = true;
    }

    public class GridColumn
    {
        private bool _visible;

        public string Name { get; set; }

        public string Caption { get; set; }

        public string FieldName { get; set; }

        public int VisibleIndex { get; set; } = -1;

        public int Width { get; set; } = 75;

        /// <summary>
        /// Visible is kept apart from VisibleIndex here. A column whose VisibleIndex is set to 0 or
        /// more stays hidden until Visible is set, unlike the suite, where a VisibleIndex of 0 or
        /// more makes the column visible.
        /// </summary>
        public bool Visible
        {
            get => _visible;
            set { _visible = value; if (value && VisibleIndex < 0) VisibleIndex = int.MaxValue; }
        }

        public RepositoryItem ColumnEdit { get; set; }

        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();

        /// <summary>
        /// The header appearance is only stored and is not applied to the grid column, unlike the
        /// suite, which paints the column header with it.
        /// </summary>
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        private readonly ColumnView _view;

        internal GridColumnCollection(ColumnView view)
        {
            _view = view;
        }

        public void AddRange(GridColumn[] columns)
        {
            foreach (var column in columns) Add(column);
        }

        /// <summary>
        /// Only adding a column re-lays out the grid. Removing one, or later changing a column's
        /// caption, width or Visible, leaves the grid columns as they were until the next layout,
        /// unlike the suite, where such changes show at once.
        /// </summary>
        protected override void InsertItem(int index, GridColumn item)
        {
            base.InsertItem(index, item);
            (_view as GridView)?.LayoutColumns();
        }
    }
}
