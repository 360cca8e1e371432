// Stand-in for DevExpress.XtraGrid (GridControl, GridView, GridColumn, cell custom draw): a DataGridView that binds
// DataSource through the main view's columns and lets the view's CustomDrawCell decide each cell's text and image.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        BaseView _mainView;

        public GridControl()
        {
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
        }

        public BaseView MainView
        {
            get => _mainView;
            set
            {
                _mainView = value;
                SyncColumns();
            }
        }

        public List<BaseView> ViewCollection { get; } = new List<BaseView>();

        public new object DataSource
        {
            get => base.DataSource;
            set
            {
                SyncColumns();
                base.DataSource = value;
            }
        }

        /// <summary>Rebuilds the grid's columns and options from the main view.</summary>
        internal void SyncColumns()
        {
            if (!(_mainView is GridView view) || view.Initializing)
                return;
            Columns.Clear();
            foreach (var c in view.Columns.OrderBy(c => c.VisibleIndex))
            {
                var column = new DataGridViewTextBoxColumn
                {
                    Name = c.Name ?? c.FieldName,
                    DataPropertyName = c.FieldName,
                    HeaderText = c.Caption ?? "",
                    Visible = c.Visible,
                    Tag = c
                };
                if (c.Width > 0)
                    column.Width = c.Width;
                if (c.MinWidth > 0)
                    column.MinimumWidth = c.MinWidth;
                Columns.Add(column);
            }
            ReadOnly = !view.OptionsBehavior.Editable;
            RowHeadersVisible = view.OptionsView.ShowIndicator;
            ColumnHeadersVisible = view.OptionsView.ShowColumnHeaders;
            SelectionMode = view.FocusRectStyle == DrawFocusRectStyle.CellFocus ? DataGridViewSelectionMode.CellSelect : DataGridViewSelectionMode.FullRowSelect;
            CellBorderStyle = view.OptionsView.ShowHorizontalLines == DefaultBoolean.False && view.OptionsView.ShowVerticalLines == DefaultBoolean.False
                ? DataGridViewCellBorderStyle.None : DataGridViewCellBorderStyle.Single;
        }

        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            base.OnCellPainting(e);
            if (e.Handled || e.RowIndex < 0 || e.ColumnIndex < 0 || !(_mainView is GridView view))
                return;
            var viewInfo = new TextEditViewInfo { Bounds = e.CellBounds };
            viewInfo.SetDisplayText(e.FormattedValue?.ToString());
            viewInfo.CalcViewInfo(e.Graphics);
            var args = new RowCellCustomDrawEventArgs(e.Graphics, e.CellBounds, Columns[e.ColumnIndex].Tag as GridColumn, e.RowIndex, new GridCellInfo(viewInfo));
            view.RaiseCustomDrawCell(args);
            if (!args.Handled)
            {
                var selected = (e.State & DataGridViewElementStates.Selected) != 0;
                e.PaintBackground(e.ClipBounds, selected);
                if (viewInfo.ContextImage != null)
                    e.Graphics.DrawImage(viewInfo.ContextImage, viewInfo.ContextImageBounds);
                TextRenderer.DrawText(e.Graphics, viewInfo.DisplayText, e.CellStyle.Font, viewInfo.TextBounds,
                    selected ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
            e.Handled = true;
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; }
        public int Width { get; set; }
        public int MinWidth { get; set; }
        public int MaxWidth { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class BaseView : Component
    {
        public string Name { get; set; }
        public GridControl GridControl { get; set; }
    }

    public class RowCellCustomDrawEventArgs : EventArgs
    {
        public RowCellCustomDrawEventArgs(Graphics graphics, Rectangle bounds, GridColumn column, int rowHandle, object cell)
        {
            Graphics = graphics;
            Bounds = bounds;
            Column = column;
            RowHandle = rowHandle;
            Cell = cell;
        }

        public Graphics Graphics { get; }
        public Rectangle Bounds { get; }
        public GridColumn Column { get; }
        public int RowHandle { get; }
        public object Cell { get; }
        /// <summary>Set when the handler drew the cell itself.</summary>
        public bool Handled { get; set; }
    }

    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle { None, CellFocus, RowFocus }

    public class GridOptionsBehavior
    {
        public bool Editable { get; set; } = true;
    }

    public class GridOptionsSelection
    {
        public bool EnableAppearanceFocusedCell { get; set; } = true;
    }

    public class GridOptionsView
    {
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
        public bool ShowColumnHeaders { get; set; } = true;
        public DefaultBoolean ShowHorizontalLines { get; set; }
        public DefaultBoolean ShowVerticalLines { get; set; }
    }

    /// <summary>The columns and options of a grid; GetRow gives the bound item shown in a row.</summary>
    public class GridView : BaseView, ISupportInitialize
    {
        public List<GridColumn> Columns { get; } = new List<GridColumn>();
        public DrawFocusRectStyle FocusRectStyle { get; set; } = DrawFocusRectStyle.CellFocus;
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
        public GridOptionsView OptionsView { get; } = new GridOptionsView();

        public event RowCellCustomDrawEventHandler CustomDrawCell;

        internal void RaiseCustomDrawCell(RowCellCustomDrawEventArgs e) => CustomDrawCell?.Invoke(this, e);

        public object GetRow(int rowHandle) =>
            GridControl != null && rowHandle >= 0 && rowHandle < GridControl.Rows.Count ? GridControl.Rows[rowHandle].DataBoundItem : null;

        internal bool Initializing { get; private set; }

        public void BeginInit() => Initializing = true;

        public void EndInit()
        {
            Initializing = false;
            GridControl?.SyncColumns();
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public class GridCellInfo
    {
        public GridCellInfo(BaseEditViewInfo viewInfo) => ViewInfo = viewInfo;
        public BaseEditViewInfo ViewInfo { get; }
    }
}
