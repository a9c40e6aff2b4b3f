using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes.Operations;

namespace NorviRix
{
    /// <summary>
    /// Walks the tree nodes and remembers the one whose record matches the search node by name and
    /// by driver flag.
    /// </summary>
    public class FindNodeOperation : TreeListOperation
    {
        TreeList _printerList;
        private PrinterNode _searchNode;
        DevExpress.XtraTreeList.Nodes.TreeListNode _foundNode;

        public FindNodeOperation(TreeList printerList, PrinterNode searchNode)
        {
            _printerList = printerList;
            _searchNode = searchNode;
        }

        // Accesses the node found by the search operation.
        public DevExpress.XtraTreeList.Nodes.TreeListNode FoundNode { get { return _foundNode; } }

        // Checks if the current node is the node to be found and stores the result if it is.
         public override void Execute(DevExpress.XtraTreeList.Nodes.TreeListNode node)
        {
            // The cast assumes every record bound to the tree is a PrinterNode.
            PrinterNode currNode = (PrinterNode)_printerList.GetDataRecordByNode(node);
            // The last match wins, since the search goes on after a hit and overwrites the found
            // node.
            if (currNode.Name == _searchNode.Name && currNode.IsDriver == _searchNode.IsDriver)
                    _foundNode = node;
        }
    }
}
