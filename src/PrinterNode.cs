/*
 * Holds one tree entry's name, model and driver flag; only driver nodes get their own child list,
 * so other nodes return a null TreeList.
 */
using System.ComponentModel;

namespace NorviRix
{
    public class PrinterNode
    {
        private string _model = "";
        private string _name = "";
        private bool _isDriver;
        private PrinterTreeList _treeList;

        private PrinterNode() { }

        public PrinterNode (string name, string model, bool isDriver)
        {
            _name = name;
            _model = model;
            _isDriver = isDriver;

            if (isDriver)
            {
                _treeList = new PrinterTreeList();
            }
        }

        public string Name { get { return _name; } }

        /// <summary>
        /// Browsable(false) keeps Model, IsDriver and TreeList out of the property descriptors that
        /// data binding reads, leaving Name visible.
        /// </summary>
        [Browsable(false)]
        public string Model { get { return _model; } }

        [Browsable(false)]
        public bool IsDriver { get { return _isDriver; } }

        [Browsable(false)]
        public PrinterTreeList TreeList { get { return _treeList; } }
    }
}
