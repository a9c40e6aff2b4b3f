using DevExpress.XtraTreeList;
using System.ComponentModel;

namespace NorviRix
{
    /// <summary>
    /// Serves as the virtual data source of the tree: each driver returns its own child list and
    /// each cell shows the node name.
    /// </summary>
    public class PrinterTreeList : BindingList<PrinterNode>, TreeList.IVirtualTreeListData
    {
        void TreeList.IVirtualTreeListData.VirtualTreeGetChildNodes(VirtualTreeGetChildNodesInfo info)
        {
            PrinterNode driver = info.Node as PrinterNode;
            // The root is asked for with this list itself, whose children are the drivers. For a
            // printer node this hands the tree a null child list, which leaves it a leaf.
            info.Children = (null != driver) ? driver.TreeList : this;
        }

        protected override void InsertItem(int index, PrinterNode item)
        {
            base.InsertItem(index, item);
        }

        void TreeList.IVirtualTreeListData.VirtualTreeGetCellValue(VirtualTreeGetCellValueInfo info)
        {
            PrinterNode driver = info.Node as PrinterNode;
            info.CellData = driver.Name;
        }
        void TreeList.IVirtualTreeListData.VirtualTreeSetCellValue(VirtualTreeSetCellValueInfo info)
        {
            // Edits from the tree are not written back; names can only be set through the
            // constructor.
            PrinterNode driver = info.Node as PrinterNode;
        }
    }
}
