/*
 * Shows road-condition records from a RoadConditionDataManager in a WinForms DataGridView.
 * FillGridView runs the B variant: it builds one text column per field name/type pair, then adds
 * one row per imported record and tags each row with that record's overlay shape. FillGridView_A
 * loads the same values into a DataTable and binds the grid to it instead. CreateComboBoxWithEnums
 * builds a drop-down column listing every value of an enum type.
 */
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using static MapTools.ShapeLib;
using Shared.Classes;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class RoadConditionDataManagerGridViewControl
    {
        #region private data members
        private readonly RoadConditionDataManager _dataManager = null;
        private readonly DataGridView _gv = null;
        #endregion

        // constructor 
        public RoadConditionDataManagerGridViewControl(DataGridView gv, RoadConditionDataManager dataManager)
        {
            _gv = gv;
            _dataManager = dataManager;
        }

        public void FillGridView()
        {
            FillGridView_B();
        }

        private void FillGridView_B()
        {
            DataGridView gv = _gv;

            // Columns must be added before rows, because Rows.Add with a value array fills cells
            // in column order.
            _gv.AutoSize = true;
            foreach (Pair<string, DBFFieldType> nameAndType in _dataManager.ColumNamesAndTypes)
            {
                var createColumn = new DataGridViewTextBoxColumn();            
                        
                createColumn.ToolTipText = nameAndType.value2.ToString();
                // The field name serves as both column key and header, while the tooltip shows the
                // field's DBF type.
                createColumn.Name = createColumn.HeaderText = nameAndType.value1;
                gv.Columns.Add(createColumn);
            }

            for (int i = 0; i < _dataManager.ImportedRecordCount; ++i)
            {
                // The record's value array must match the order and count of ColumNamesAndTypes,
                // or values land under the wrong headers.
                gv.Rows.Add(_dataManager.GetDbfRowDataIdx(i));
                // Indexing by i assumes the grid held no rows before this loop; the tag lets a
                // selected row be traced back to its shape.
                gv.Rows[i].Tag = _dataManager.GetOverlayShapeIdx(i);
            }
        }

        private void FillGridView_A()
        {
            BindingList<Shape> dataListShapeIdx = new BindingList<Shape>();

            for (int i = 0; i < _dataManager.ImportedRecordCount; ++i)
            {
                Shape s = new Shape(_dataManager) { Values = _dataManager.GetDbfRowShapeIdx(i) };
                dataListShapeIdx.Add(s);
            }

            DataTable dataTable = new DataTable();
            _gv.AutoSize = true;

            foreach (Pair<string, DBFFieldType> nameAndType in _dataManager.ColumNamesAndTypes)
            {
                var col = new DataGridViewTextBoxColumn();
                col.DataPropertyName = nameAndType.value1;
                col.Name = nameAndType.value1;

                dataTable.Columns.Add((nameAndType.value1));
            }

            foreach (Shape s in dataListShapeIdx)
            {
                DataGridViewRow r = new DataGridViewRow();
                r.CreateCells(_gv, s.Values);
                DataRow item = dataTable.NewRow();
                // ItemArray is assigned by position, so the values must follow the order of the
                // columns added to the table above.
                item.ItemArray = s.Values;
                dataTable.Rows.Add(item);
            }

            // With automatic generation off, the bound table's columns do not create grid columns
            // by themselves.
            _gv.AutoGenerateColumns = false;
            _gv.AutoSize = true;
            _gv.DataSource = dataTable;
        }

        /// <summary>
        /// Holds one record's field values alongside the manager it came from.
        /// </summary>
        class Shape : INotifyPropertyChanged
        {
            // this number of columns 'ColumnCount' assumes that the contents of the one object is the same
            // as the number of properties that it holds. 
            private const int ColumnCount = 1;
            private readonly RoadConditionDataManager _Parent = null;
            public object[] Values;

            public Shape(RoadConditionDataManager p)
            {
                _Parent = p;
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }


        /// <summary>
        /// Only the argument's type matters: passing DayOfWeek.Monday yields a column listing all
        /// seven days, with Name and DataPropertyName both set to "System.DayOfWeek".
        /// </summary>
        public DataGridViewComboBoxColumn CreateComboBoxWithEnums(System.Enum eEnum)
        {
            var comboBoxColumn = new DataGridViewComboBoxColumn();

            var enumType = eEnum.GetType();
            
            comboBoxColumn.DataSource = System.Enum.GetValues(eEnum.GetType());
            
            comboBoxColumn.DataPropertyName = enumType.ToString();

            comboBoxColumn.Name = enumType.ToString();
            return comboBoxColumn;
        }

        class ShapeDataAdapter : DataAdapter
        {
        }
    }
}
