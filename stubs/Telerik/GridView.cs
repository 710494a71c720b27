// Stands in for Telerik UI for WPF's RadGridView family (Telerik.Windows.Controls.GridView): a grid
// hosting WPF's own DataGrid, the columns Cordova creates, and the events and arguments it handles.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Grid on WPF's DataGrid. SelectionMode Multiple: a click toggles a row's selection (as does a click
    /// in a GridViewSelectColumn in any mode). BeginInsert adds the AddingNewDataItem's NewObject to
    /// ItemsSource; CommitEdit (or a committed row edit) runs RowValidating, which can stop the commit.
    /// </summary>
    public class RadGridView : Decorator
    {
        readonly DataGrid grid = new DataGrid { CanUserAddRows = false };
        SelectionMode selectionMode;
        object inserting;

        public event EventHandler<GridViewAddingNewEventArgs> AddingNewDataItem;
        public event EventHandler<GridViewRowValidatingEventArgs> RowValidating;
        public event EventHandler<GridViewRowEditEndedEventArgs> RowEditEnded;
        public event EventHandler<RowUnloadedEventArgs> RowUnloaded;
        public event EventHandler<SelectionChangeEventArgs> SelectionChanged;
        public event EventHandler DataLoaded;

        public RadGridView()
        {
            Child = grid;
            SelectionMode = SelectionMode.Single;
            grid.SelectionChanged += (s, e) =>
            {
                if (e.OriginalSource != grid) return;
                e.Handled = true;
                SelectionChanged?.Invoke(this, new SelectionChangeEventArgs());
            };
            grid.UnloadingRow += (s, e) => RowUnloaded?.Invoke(this, new RowUnloadedEventArgs());
            grid.RowEditEnding += OnRowEditEnding;
            grid.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        }

        public IEnumerable ItemsSource
        {
            get => grid.ItemsSource;
            set { grid.ItemsSource = value; DataLoaded?.Invoke(this, EventArgs.Empty); }
        }

        public ItemCollection Items => grid.Items;
        public IList SelectedItems => grid.SelectedItems;
        public object SelectedItem { get => grid.SelectedItem; set => grid.SelectedItem = value; }
        /// <summary>
        /// Telerik's Columns is a GridViewColumnCollection of GridViewColumn objects. Here it is
        /// the DataGrid's own collection of DataGridColumn, so any DataGrid column can be added to
        /// it.
        /// </summary>
        public ObservableCollection<DataGridColumn> Columns => grid.Columns;
        public bool AutoGenerateColumns { get => grid.AutoGenerateColumns; set => grid.AutoGenerateColumns = value; }
        public bool IsReadOnly { get => grid.IsReadOnly; set => grid.IsReadOnly = value; }

        public SelectionMode SelectionMode
        {
            get => selectionMode;
            set
            {
                selectionMode = value;
                grid.SelectionMode = value == SelectionMode.Single ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
            }
        }

        /// <summary>The current cell; its DataContext is the current row's item.</summary>
        public GridViewCell CurrentCell => new GridViewCell { ParentDataControl = this, DataContext = grid.CurrentItem };

        public void BeginInsert()
        {
            CommitEdit();
            var e = new GridViewAddingNewEventArgs();
            AddingNewDataItem?.Invoke(this, e);
            if (e.Cancel || e.NewObject == null)
                return;
            ((IList)ItemsSource).Add(inserting = e.NewObject);
            SelectedItem = inserting;
            grid.ScrollIntoView(inserting);
        }

        public bool CommitEdit()
        {
            if (!grid.CommitEdit(DataGridEditingUnit.Row, true))
                return false;
            if (inserting == null)
                return true;
            var item = inserting;
            inserting = null;
            if (!Validate(GridViewEditOperationType.Insert, new FrameworkElement { DataContext = item }))
            {
                ((IList)ItemsSource).Remove(item);
                return false;
            }
            RowEditEnded?.Invoke(this, new GridViewRowEditEndedEventArgs());
            return true;
        }

        public void Rebind()
        {
            if (grid.CommitEdit(DataGridEditingUnit.Row, true))
                grid.Items.Refresh();
        }

        void OnRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit)
                return;
            bool insert = e.Row.Item == inserting;
            if (!Validate(insert ? GridViewEditOperationType.Insert : GridViewEditOperationType.Edit, e.Row))
            {
                e.Cancel = true;
                return;
            }
            if (insert)
                inserting = null;
            // The row's values reach its item after this event: tell the listeners afterwards.
            Dispatcher.BeginInvoke(new Action(() => RowEditEnded?.Invoke(this, new GridViewRowEditEndedEventArgs())));
        }

        bool Validate(GridViewEditOperationType operation, FrameworkElement row)
        {
            var e = new GridViewRowValidatingEventArgs(operation, row);
            RowValidating?.Invoke(this, e);
            // A failed validation here pops up a message box that lists the error messages,
            // whereas RadGridView shows validation errors on the row and its cells inside the
            // grid.
            if (!e.IsValid)
                MessageBox.Show(string.Join(Environment.NewLine, e.ValidationResults.Select(r => r.ErrorMessage)), "Validation");
            return e.IsValid;
        }

        void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var cell = Find<DataGridCell>(e.OriginalSource as DependencyObject);
            var row = Find<DataGridRow>(cell);
            if (row == null || !(cell.Column is GridViewSelectColumn || selectionMode == SelectionMode.Multiple && cell.IsReadOnly))
                return;
            row.IsSelected = !row.IsSelected;
            grid.CurrentCell = new DataGridCellInfo(cell);
            cell.Focus();
            e.Handled = true;
        }

        static T Find<T>(DependencyObject d) where T : DependencyObject
        {
            while (d != null && !(d is T))
                d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            return d as T;
        }
    }

    /// <summary>Base column: a cell shows what CreateCellElement makes, inside a GridViewCell.</summary>
    public class GridViewColumn : DataGridColumn
    {
        /// <summary>Kept for the callers; this grid has no filter row.</summary>
        public bool IsFilterable { get; set; } = true;

        public bool IsVisible
        {
            get => Visibility == Visibility.Visible;
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public virtual FrameworkElement CreateCellElement(GridViewCell cell, object dataItem) => null;

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var gridViewCell = new GridViewCell { ParentDataControl = DataGridOwner?.Parent as RadGridView };
            gridViewCell.Content = CreateCellElement(gridViewCell, dataItem);
            return gridViewCell;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem) => GenerateElement(cell, dataItem);
    }

    /// <summary>Column bound to DataMemberBinding's path: each cell is what CreateElement makes.</summary>
    public abstract class GridViewBoundColumnBase : GridViewColumn
    {
        Binding binding;

        public Binding DataMemberBinding
        {
            get => binding;
            set { binding = value; SortMemberPath = value?.Path?.Path; }
        }

        protected Binding Bind(bool editing) => new Binding
        {
            Path = binding.Path,
            Mode = editing ? BindingMode.TwoWay : BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };

        protected abstract FrameworkElement CreateElement(bool editing);

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem) => CreateElement(false);
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem) => CreateElement(true);

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            editingElement.Focus();
            (editingElement as TextBox)?.SelectAll();
            return null;
        }
    }

    /// <summary>Bound column: text to show, a text box to edit.</summary>
    public class GridViewDataColumn : GridViewBoundColumnBase
    {
        protected override FrameworkElement CreateElement(bool editing)
        {
            if (!editing)
            {
                var text = new TextBlock { Margin = new Thickness(2, 0, 2, 0) };
                text.SetBinding(TextBlock.TextProperty, Bind(false));
                return text;
            }
            var box = new TextBox();
            box.SetBinding(TextBox.TextProperty, Bind(true));
            return box;
        }
    }

    /// <summary>Column whose bound value is the SelectedValueMemberPath of one of ItemsSource, shown by DisplayMemberPath.</summary>
    public class GridViewComboBoxColumn : GridViewBoundColumnBase
    {
        public IEnumerable ItemsSource { get; set; }
        public string DisplayMemberPath { get; set; }
        public string SelectedValueMemberPath { get; set; }

        protected override FrameworkElement CreateElement(bool editing)
        {
            var combo = new ComboBox
            {
                ItemsSource = ItemsSource,
                DisplayMemberPath = DisplayMemberPath,
                SelectedValuePath = SelectedValueMemberPath,
                IsHitTestVisible = editing,
                Focusable = editing
            };
            combo.SetBinding(Selector.SelectedValueProperty, Bind(editing));
            return combo;
        }
    }

    /// <summary>Column of check boxes; with AutoSelectOnEdit the click that starts the edit toggles the value.</summary>
    public class GridViewCheckBoxColumn : GridViewBoundColumnBase
    {
        /// <summary>Kept for the callers: DataGrid starts an edit on a click in the current cell (CurrentCellClick).</summary>
        public GridViewEditTriggers EditTriggers { get; set; }
        public bool AutoSelectOnEdit { get; set; }

        protected override FrameworkElement CreateElement(bool editing)
        {
            var check = new CheckBox { IsHitTestVisible = editing, HorizontalAlignment = HorizontalAlignment.Center };
            check.SetBinding(ToggleButton.IsCheckedProperty, Bind(editing));
            return check;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            var check = (CheckBox)editingElement;
            check.Focus();
            if (AutoSelectOnEdit && editingEventArgs is MouseButtonEventArgs)
                check.IsChecked = check.IsChecked != true;
            return null;
        }
    }

    /// <summary>Check box column showing (and, on click, toggling) the selection of its row.</summary>
    public class GridViewSelectColumn : GridViewColumn
    {
        public GridViewSelectColumn() { IsReadOnly = true; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var check = new CheckBox { IsHitTestVisible = false, HorizontalAlignment = HorizontalAlignment.Center };
            check.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(DataGridRow.IsSelected))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1),
                Mode = BindingMode.OneWay
            });
            return check;
        }
    }

    /// <summary>
    /// This class is empty in this stub, so its cells stay blank because CreateCellElement gives
    /// null. Telerik's expression column has an Expression property, and each cell shows that
    /// expression's result.
    /// </summary>
    public class GridViewExpressionColumn : GridViewColumn { }

    public class GridViewRowValidatingEventArgs : EventArgs
    {
        public GridViewRowValidatingEventArgs(GridViewEditOperationType editOperationType, FrameworkElement row)
        {
            EditOperationType = editOperationType;
            Row = row;
        }

        public GridViewEditOperationType EditOperationType { get; }
        /// <summary>The row; its DataContext is the row's item.</summary>
        public FrameworkElement Row { get; }
        public Collection<GridViewCellValidationResult> ValidationResults { get; } = new Collection<GridViewCellValidationResult>();
        public bool IsValid { get; set; } = true;
    }

    /// <summary>
    /// These arguments carry nothing in this stub, whereas Telerik's row-edit-ended arguments carry
    /// the row, its new data and the edit action.
    /// </summary>
    public class GridViewRowEditEndedEventArgs : EventArgs { }

    /// <summary>
    /// These arguments carry nothing in this stub, whereas Telerik's selection arguments list the
    /// added and removed items.
    /// </summary>
    public class SelectionChangeEventArgs : EventArgs { }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>A grid cell's content holder: the element that CreateCellElement makes is its child.</summary>
    public class GridViewCell : ContentControl
    {
        public RadGridView ParentDataControl { get; internal set; }
    }

    public class GridViewCellValidationResult
    {
        public string PropertyName { get; set; }
        public string ErrorMessage { get; set; }
    }

    public enum GridViewEditOperationType { Insert, Edit, Delete }

    /// <summary>
    /// This stub has only CurrentCellClick. Telerik's enum also has other triggers, such as a cell
    /// click, F2 and text input, and they combine as flags.
    /// </summary>
    public enum GridViewEditTriggers { CurrentCellClick = 1 }

    public class GridViewAddingNewEventArgs : CancelEventArgs
    {
        public object NewObject { get; set; }
    }

    /// <summary>
    /// These arguments carry nothing in this stub, whereas Telerik's arguments give the row that
    /// was unloaded.
    /// </summary>
    public class RowUnloadedEventArgs : EventArgs { }
}
