/*
 * Builds a Telerik RadGridView's columns by hand. The constructor turns off automatic column
 * generation and sets the selection mode. Each Add method then creates one column, appends it to
 * the grid in call order and returns it so the caller can adjust it further.
 */
using System.Collections;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Cordova.UtilityClasses;

public class DataGridViewColumns
{
    private RadGridView _grid;

    /// <summary>
    /// Selection mode defaults to Multiple. With AutoGenerateColumns off, only the columns added
    /// through this class are shown.
    /// </summary>
    public DataGridViewColumns(RadGridView grid, SelectionMode selectionMode = SelectionMode.Multiple)
    {
        _grid = grid;
        _grid.AutoGenerateColumns = false;
        _grid.SelectionMode = selectionMode;
    }

    // Normal text column
    public GridViewDataColumn AddTextCol(string header, string boundProperty, bool isVisible = true)
    {
        var newCol = new GridViewDataColumn
        {
            Header = header,
            DataMemberBinding = new Binding(boundProperty),
            IsVisible = isVisible
        };

        _grid.Columns.Add(newCol);

        return newCol;
    }

    // Read only text column
    public GridViewDataColumn AddROTextCol(string header, string boundProperty)
    {
        var newCol = new GridViewDataColumn
        {
            Header = header,
            DataMemberBinding = new Binding(boundProperty),
            IsReadOnly = true
        };

        _grid.Columns.Add(newCol);

        return newCol;
    }

    /// <summary>
    /// The dataSource items supply the choices. For items with Id and Name, valueMember "Id" stores
    /// the chosen Id in boundProperty, while displayMember "Name" is what the cell shows.
    /// </summary>
    public GridViewComboBoxColumn AddComboBoxCol(string header, string boundProperty, string displayMember, string valueMember, IEnumerable dataSource)
    {
        var newCol = new GridViewComboBoxColumn
        {
            Header = header,
            ItemsSource = dataSource,
            DataMemberBinding = new Binding(boundProperty),
            DisplayMemberPath = displayMember,
            SelectedValueMemberPath = valueMember
        };

        _grid.Columns.Add(newCol);

        return newCol;
    }

    /// <summary>
    /// Clicking the current cell puts the check box into edit mode.
    /// </summary>
    public GridViewCheckBoxColumn AddCheckBoxCol(string header, string boundProperty)
    {
        var newCol = new GridViewCheckBoxColumn
        {
            Header = header,
            DataMemberBinding = new Binding(boundProperty),
            EditTriggers = GridViewEditTriggers.CurrentCellClick,
            AutoSelectOnEdit = true
        };

        _grid.Columns.Add(newCol);

        return newCol;
    }

    /// <summary>
    /// The check boxes follow the grid's row selection and are bound to no item property.
    /// </summary>
    public GridViewSelectColumn AddSelectionCheckBoxCol()
    {
        var newCol = new GridViewSelectColumn();

        _grid.Columns.Add(newCol);

        return newCol;
    }

    /// <summary>
    /// No binding or expression is set here, so the caller sets the expression on the returned
    /// column.
    /// </summary>
    public GridViewExpressionColumn AddExpressionCol(string header)
    {
        var newCol = new GridViewExpressionColumn
        {
            Header = header
        };

        _grid.Columns.Add(newCol);

        return newCol;
    }
}
