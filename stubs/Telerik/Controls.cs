// Stands in for Telerik UI for WPF (Telerik.Windows.Controls): the buttons, tool bar, progress bar,
// docking with split containers of tabbed panes, tree view, file/folder dialogs, syntax editor and spreadsheet view that Cordova uses,
// each a plain control on WPF's own (or the framework's dialogs).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Telerik.Windows.SyntaxEditor.Core.Text;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }
}

namespace Telerik.Windows.SyntaxEditor.Core.Text
{
    public class TextDocument
    {
        public TextDocument(string text) { Text = text; }
        internal string Text { get; }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadButton : Button { }

    public class RadToolBar : ToolBar { }

    public class RadProgressBar : ProgressBar { }

    /// <summary>Hosts the split containers of pane groups (this stand-in has no document host).</summary>
    public class RadDocking : ContentControl
    {
        /// <summary>
        /// HasDocumentHost is stored but changes nothing here; in Telerik's RadDocking it decides
        /// whether a document host is shown.
        /// </summary>
        public bool HasDocumentHost { get; set; }
    }

    /// <summary>Lays its pane groups out side by side (or one above the other), with a bar between each two to resize them.</summary>
    public class RadSplitContainer : Grid
    {
        public Orientation Orientation { get; set; }

        /// <summary>
        /// Children are laid out once, at initialization. Ones added later get no row, column or
        /// splitter, and changing Orientation afterwards does not lay them out again, unlike
        /// Telerik's split container.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            var parts = Children.OfType<UIElement>().ToList();
            for (int i = 0; i < parts.Count; i++)
            {
                if (i > 0)
                {
                    var bar = new GridSplitter { ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                        HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
                    bar.SetValue(Orientation == Orientation.Horizontal ? WidthProperty : HeightProperty, 5.0);
                    Place(bar, GridLength.Auto);
                }
                Place(parts[i], new GridLength(1, GridUnitType.Star));
            }
        }

        void Place(UIElement element, GridLength size)
        {
            if (Orientation == Orientation.Horizontal)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                SetColumn(element, ColumnDefinitions.Count - 1);
            }
            else
            {
                RowDefinitions.Add(new RowDefinition { Height = size });
                SetRow(element, RowDefinitions.Count - 1);
            }
            if (!Children.Contains(element))
                Children.Add(element);
        }
    }

    /// <summary>A group of panes shown as tabs; a pane added comes to the front.</summary>
    public class RadPaneGroup : TabControl
    {
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (e.Action == NotifyCollectionChangedAction.Add)
                SelectedItem = e.NewItems[0];
        }
    }

    /// <summary>A tab of a RadPaneGroup; its header carries a close button.</summary>
    public class RadPane : TabItem
    {
        static readonly DataTemplate header = CreateHeader();

        /// <summary>
        /// The header's close button removes the pane from its group directly, without the closing
        /// events that Telerik's docking raises.
        /// </summary>
        public RadPane() { HeaderTemplate = header; }

        static DataTemplate CreateHeader()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding());
            panel.AppendChild(text);
            var close = new FrameworkElementFactory(typeof(Button));
            close.SetValue(ContentControl.ContentProperty, "\u00D7");
            close.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 0, 0));
            close.SetValue(Control.PaddingProperty, new Thickness(3, 0, 3, 0));
            close.SetValue(Control.BorderThicknessProperty, new Thickness(0));
            close.SetValue(Control.BackgroundProperty, Brushes.Transparent);
            close.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Close));
            panel.AppendChild(close);
            return new DataTemplate { VisualTree = panel };
        }

        static void Close(object sender, RoutedEventArgs e)
        {
            var d = sender as DependencyObject;
            while (d != null && !(d is RadPane))
                d = VisualTreeHelper.GetParent(d);
            if (d is RadPane pane && pane.Parent is ItemsControl group)
                group.Items.Remove(pane);
        }
    }

    public class RadTreeView : TreeView
    {
        public event EventHandler<RadRoutedEventArgs> Expanded;
        public event EventHandler<RadRoutedEventArgs> Selected;

        public RadTreeView()
        {
            AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler((s, e) => Expanded?.Invoke(this, new RadRoutedEventArgs(e.RoutedEvent, e.OriginalSource))));
            AddHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler((s, e) => Selected?.Invoke(this, new RadRoutedEventArgs(e.RoutedEvent, e.OriginalSource))));
        }

        public void ExpandAll() => Expand(Items);

        static void Expand(ItemCollection items)
        {
            foreach (var item in items.OfType<TreeViewItem>())
            {
                item.IsExpanded = true;
                Expand(item.Items);
            }
        }
    }

    public class RadTreeViewItem : TreeViewItem
    {
        public object DefaultImageSrc { get; set; }

        /// <summary>The headers from the root item down to this one, joined by "\".</summary>
        public string FullPath
        {
            get
            {
                var parts = new List<string>();
                for (var item = this; item != null; item = item.Parent as RadTreeViewItem)
                    parts.Insert(0, Convert.ToString(item.Header));
                return string.Join("\\", parts);
            }
        }
    }

    /// <summary>Common part of the file and folder dialogs: modal to the window holding Owner.</summary>
    public abstract class RadFileDialogBase
    {
        public ContentControl Owner { get; set; }
        public string FileName { get; set; }
        public string InitialDirectory { get; set; }
        public bool? DialogResult { get; private set; }

        public bool? ShowDialog() => DialogResult = Show(Owner == null ? null : Window.GetWindow(Owner));

        protected abstract bool? Show(Window owner);

        protected bool? Show(Microsoft.Win32.FileDialog dialog, Window owner)
        {
            dialog.FileName = FileName;
            dialog.InitialDirectory = InitialDirectory;
            var result = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
            if (result == true)
                FileName = dialog.FileName;
            return result;
        }
    }

    public class RadOpenFileDialog : RadFileDialogBase
    {
        protected override bool? Show(Window owner) => Show(new Microsoft.Win32.OpenFileDialog(), owner);
    }

    public class RadSaveFileDialog : RadFileDialogBase
    {
        protected override bool? Show(Window owner) => Show(new Microsoft.Win32.SaveFileDialog(), owner);
    }

    /// <summary>Picks a folder; FileName is the folder's path.</summary>
    public class RadOpenFolderDialog : RadFileDialogBase
    {
        class OwnerHandle : System.Windows.Forms.IWin32Window { public IntPtr Handle { get; set; } }

        protected override bool? Show(Window owner)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = FileName ?? InitialDirectory ?? "" })
            {
                var result = owner == null ? dialog.ShowDialog()
                    : dialog.ShowDialog(new OwnerHandle { Handle = new WindowInteropHelper(owner).Handle });
                if (result != System.Windows.Forms.DialogResult.OK)
                    return false;
                FileName = dialog.SelectedPath;
                return true;
            }
        }
    }

    /// <summary>Shows a TextDocument as plain monospaced text.</summary>
    public class RadSyntaxEditor : TextBox
    {
        TextDocument document;

        public RadSyntaxEditor()
        {
            FontFamily = new FontFamily("Consolas");
            AcceptsReturn = true;
            AcceptsTab = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// Setting Document copies its text into the box once. Typing does not change the
        /// TextDocument, unlike Telerik's editor, which edits the document itself, and nothing is
        /// highlighted.
        /// </summary>
        public TextDocument Document
        {
            get => document;
            set { document = value; Text = value?.Text; }
        }
    }

    /// <summary>Shows each worksheet of its Workbook as a read-only grid on its own tab.</summary>
    public class RadSpreadsheet : TabControl
    {
        Workbook workbook;

        public RadSpreadsheet() { TabStripPlacement = Dock.Bottom; }

        public Workbook Workbook
        {
            get => workbook;
            set
            {
                workbook = value;
                Items.Clear();
                foreach (var sheet in value?.Worksheets ?? Enumerable.Empty<Worksheet>())
                {
                    int rows = sheet.Rows.Count == 0 ? 0 : sheet.Rows.Keys.Max() + 1;
                    int cols = sheet.Rows.Values.Select(r => r.Keys.DefaultIfEmpty(-1).Max() + 1).DefaultIfEmpty(0).Max();
                    var grid = new DataGrid { IsReadOnly = true, AutoGenerateColumns = false, CanUserSortColumns = false };
                    grid.ItemsSource = Enumerable.Range(0, rows).Select(r => Enumerable.Range(0, cols)
                        .Select(c => sheet.Rows.TryGetValue(r, out var row) && row.TryGetValue(c, out var v) ? v : null).ToArray()).ToList();
                    for (int c = 0; c < cols; c++)
                        grid.Columns.Add(new DataGridTextColumn { Header = Worksheet.ColumnName(c), Binding = new Binding("[" + c + "]") });
                    grid.LoadingRow += (s, e) => e.Row.Header = e.Row.GetIndex() + 1;
                    Items.Add(new TabItem { Header = sheet.Name, Content = grid });
                }
                SelectedIndex = Items.Count > 0 ? 0 : -1;
            }
        }
    }
}
