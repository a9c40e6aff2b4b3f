// Stand-in for DevExpress's TreeList (DevExpress.XtraTreeList), written from NorviRix's callers: a
// TreeView bound to a list that implements TreeList.IVirtualTreeListData, which gives each item's
// children and text.
using System;
using System.Collections;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;

namespace DevExpress.XtraTreeList
{
    public class VirtualTreeGetChildNodesInfo
    {
        public object Node { get; set; }
        public IList Children { get; set; }
    }

    /// <summary>
    /// Carries no column here, so each node gets a single text; DevExpress's own
    /// VirtualTreeGetCellValueInfo also names the Column whose cell is asked for.
    /// </summary>
    public class VirtualTreeGetCellValueInfo
    {
        public object Node { get; set; }
        public object CellData { get; set; }
    }

    public class VirtualTreeSetCellValueInfo
    {
        public object Node { get; set; }
    }

    public class FocusedNodeChangedEventArgs : EventArgs
    {
        public TreeListNode Node { get; set; }
    }

    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

    public class TreeList : Control
    {
        public interface IVirtualTreeListData
        {
            void VirtualTreeGetChildNodes(VirtualTreeGetChildNodesInfo info);
            void VirtualTreeGetCellValue(VirtualTreeGetCellValueInfo info);
            /// <summary>
            /// This stub never calls VirtualTreeSetCellValue, whereas DevExpress's TreeList calls
            /// it when a cell value is edited.
            /// </summary>
            void VirtualTreeSetCellValue(VirtualTreeSetCellValueInfo info);
        }

        private TreeView _treeView = new TreeView();
        private object _dataSource;
        private TreeListNode _focusedNode;

        public TreeList()
        {
            _treeView.Dock = DockStyle.Fill;
            _treeView.HideSelection = false;
            _treeView.AfterSelect += (sender, e) => SetFocusedNode((TreeListNode)e.Node);
            Controls.Add(_treeView);
            NodesIterator = new TreeListNodesIterator(this);
        }

        public event FocusedNodeChangedEventHandler FocusedNodeChanged;

        public TreeListNodesIterator NodesIterator { get; private set; }

        /// <summary>
        /// The bound list; setting it builds the nodes again.
        /// </summary>
        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                // Here the value must implement IVirtualTreeListData and the whole tree is read at
                // once; DevExpress's TreeList also binds other kinds of source and, in virtual
                // mode, asks for a node's children when they are needed.
                _dataSource = value;
                // The root's children are asked for with the data source itself as the node.
                VirtualTreeGetChildNodesInfo rootInfo = new VirtualTreeGetChildNodesInfo { Node = value };
                ((IVirtualTreeListData)value).VirtualTreeGetChildNodes(rootInfo);
                _treeView.BeginUpdate();
                _treeView.Nodes.Clear();
                AddNodes(_treeView.Nodes, rootInfo.Children);
                _treeView.EndUpdate();
                SetFocusedNode(null);
            }
        }

        public TreeListNode FocusedNode
        {
            get { return _focusedNode; }
            set
            {
                // A node set from code may raise no AfterSelect, so the event is raised here.
                _treeView.SelectedNode = value;
                SetFocusedNode(value);
            }
        }

        public void ExpandAll()
        {
            _treeView.ExpandAll();
        }

        public object GetDataRecordByNode(TreeListNode node)
        {
            return node.Record;
        }

        internal TreeNodeCollection Nodes { get { return _treeView.Nodes; } }

        private void AddNodes(TreeNodeCollection nodes, IList records)
        {
            IVirtualTreeListData data = (IVirtualTreeListData)_dataSource;
            foreach (object record in records ?? new object[0])
            {
                VirtualTreeGetCellValueInfo cellInfo = new VirtualTreeGetCellValueInfo { Node = record };
                data.VirtualTreeGetCellValue(cellInfo);
                TreeListNode node = new TreeListNode(record, Convert.ToString(cellInfo.CellData));
                nodes.Add(node);

                VirtualTreeGetChildNodesInfo childInfo = new VirtualTreeGetChildNodesInfo { Node = record };
                data.VirtualTreeGetChildNodes(childInfo);
                AddNodes(node.Nodes, childInfo.Children);
            }
        }

        private void SetFocusedNode(TreeListNode node)
        {
            if (node != _focusedNode)
            {
                _focusedNode = node;
                if (FocusedNodeChanged != null)
                {
                    FocusedNodeChanged(this, new FocusedNodeChangedEventArgs { Node = node });
                }
            }
        }
    }

    /// <summary>
    /// Runs an operation on every node, parents before their children.
    /// </summary>
    public class TreeListNodesIterator
    {
        private TreeList _treeList;

        internal TreeListNodesIterator(TreeList treeList)
        {
            _treeList = treeList;
        }

        public void DoOperation(TreeListOperation operation)
        {
            DoOperation(_treeList.Nodes, operation);
        }

        private void DoOperation(TreeNodeCollection nodes, TreeListOperation operation)
        {
            foreach (TreeListNode node in nodes)
            {
                operation.Execute(node);
                DoOperation(node.Nodes, operation);
            }
        }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode : TreeNode
    {
        internal TreeListNode(object record, string text) : base(text)
        {
            Record = record;
        }

        internal object Record { get; private set; }
    }
}

namespace DevExpress.XtraTreeList.Nodes.Operations
{
    public abstract class TreeListOperation
    {
        public abstract void Execute(TreeListNode node);
    }
}
