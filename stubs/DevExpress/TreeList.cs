// Stand-in for DevExpress's TreeList (DevExpress.XtraTreeList): skeleton until issue 5.
using System;
using System.Collections;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    public class VirtualTreeGetChildNodesInfo
    {
        public object Node { get; set; }
        public IList Children { get; set; }
    }

    public class VirtualTreeGetCellValueInfo
    {
        public object Node { get; set; }
        public object CellData { get; set; }
    }

    public class VirtualTreeSetCellValueInfo
    {
        public object Node { get; set; }
    }

    public class TreeList : Control
    {
        public interface IVirtualTreeListData
        {
            void VirtualTreeGetChildNodes(VirtualTreeGetChildNodesInfo info);
            void VirtualTreeGetCellValue(VirtualTreeGetCellValueInfo info);
            void VirtualTreeSetCellValue(VirtualTreeSetCellValueInfo info);
        }

        public object GetDataRecordByNode(TreeListNode node)
        {
            throw new NotImplementedException("issue 5");
        }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
    }
}

namespace DevExpress.XtraTreeList.Nodes.Operations
{
    public abstract class TreeListOperation
    {
        public abstract void Execute(TreeListNode node);
    }
}
