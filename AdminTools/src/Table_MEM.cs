using System;
using System.Collections.Generic;
using System.Data;

namespace AdminTools
{
    /// <summary>
    /// Memmory Computable Table
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class Table_MEM : IDisposable
    {
        #region IDisposable Support
        /// <summary>
        /// The flag makes a second Dispose call do nothing; TBL and MetaTBL are null after the
        /// first call.
        /// </summary>
        private bool disposedValue = false;        // To detect redundant calls
        public wqLog LG;
        [System.Runtime.Serialization.DataMember]
        public DataTable TBL;
        protected DataTable MetaTBL;
        bool isPKSet;
        protected string _MemTblname;

        /// <summary>
        /// Dispose Method: for IDisposable 
        /// </summary>
        /// <param name="disposing">Clears the memory. using(Table_MEM IMem = new Table_MEM(TableName)){..}</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (TBL != null)
                    {
                        // The handlers are detached before the columns are cleared, so the
                        // clean-up raises no ColumnChanged events to subscribers.
                        TBL.ColumnChanged -= TABLE_ColumnChanged;
                        TBL.ColumnChanging -= TABLE_ColumnChanging;
                        // The primary key is cleared before the columns, because a column that is
                        // part of the key cannot be removed.
                        TBL.PrimaryKey = null;
                        TBL.Rows.Clear();
                        TBL.Columns.Clear();
                        TBL.Dispose();
                        TBL = null;
                    }
                    if (MetaTBL != null)
                    {
                        MetaTBL.PrimaryKey = null;
                        MetaTBL.Rows.Clear();
                        MetaTBL.Columns.Clear();
                        MetaTBL.Dispose();
                        MetaTBL = null;
                    }
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// implements the IDisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support

        /// <summary>
        /// The date format
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string DateFormat = "dd/MM/yyyy HH:mm:ss.fff";

        /// <summary>
        /// Field data types of the memory table
        /// </summary>
        public enum DataBaseFieldTypes
        {
            dbf_String = 0,
            dbf_Int32 = 1,
            dbf_Int64 = 2,
            dbf_Double = 3,
            dbf_Boolean = 4,
            dbf_DateTime = 5,
        }

        /// <summary>
        /// Read only or editable field
        /// </summary>
        public enum ROE
        {
            ReadOnly = 0,
            Editable = 1,
        }

        /// <summary>
        /// Our Memmory Table Constructor
        /// </summary>
        /// <param name="TableName">Table Name.</param>
        public Table_MEM(string TableName)
        {
            _MemTblname = TableName;
            isPKSet = false;
            TBL = new DataTable(TableName);
            // MetaTBL holds one row per field, with display settings for the UI grid. It is kept
            // in step with TBL's columns by Field_AddEdit and Field_Remove.
            MetaTBL = new DataTable();
            MetaTBL.Columns.Add(new DataColumn("FieldName", typeof(System.String)));
            MetaTBL.Columns.Add(new DataColumn("DisplayName", typeof(System.String)));
            MetaTBL.Columns.Add(new DataColumn("Width", typeof(System.Int32)));
            MetaTBL.Columns.Add(new DataColumn("DecimalWidth", typeof(System.Int32)));
            MetaTBL.Columns.Add(new DataColumn("GridWidth", typeof(System.String)));
            MetaTBL.Columns.Add(new DataColumn("AllowEdit", typeof(System.Boolean)));
            MetaTBL.Columns.Add(new DataColumn("Show", typeof(System.Boolean)));
            MetaTBL.Columns.Add(new DataColumn("DisplayOrder", typeof(System.Int32)));
            MetaTBL.Columns.Add(new DataColumn("FieldType", typeof(System.String)));
            TBL.ColumnChanged += TABLE_ColumnChanged;
            TBL.ColumnChanging += TABLE_ColumnChanging;
        }

        /// <summary>
        /// Gets the Memory Table Name
        /// </summary>
        /// <returns>System.String.</returns>
        public override System.String ToString() => _MemTblname;

        /// <summary>
        /// Handlers the for Column Changed
        /// </summary>
        /// <param name="ColumnName">Name of the column.</param>
        /// <param name="DR">The row.</param>
        public delegate void dlg_ColumnChanged(string ColumnName, DataRow DR);

        /// <summary>
        /// Occurs when [column changed].
        /// </summary>
        public event dlg_ColumnChanged ColumnChanged;

        /// <summary>
        /// Occurs when [column changing].
        /// </summary>
        public event dlg_ColumnChanged ColumnChanging;

        private void TABLE_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            ColumnChanged?.Invoke(e.Column.ColumnName, e.Row);
        }
        private void TABLE_ColumnChanging(object sender, DataColumnChangeEventArgs e)
        {
            ColumnChanging?.Invoke(e.Column.ColumnName, e.Row);
        }

        /// <summary>
        /// Field_s the add edit.
        /// </summary>
        /// <param name="FieldName">Name of the field.</param>
        /// <param name="FieldType">Type of the field.</param>
        public void Field_AddEdit(string FieldName, DataBaseFieldTypes FieldType)
        {
            // The defaults are: display name equal to the field name, width 50, 2 decimals, grid
            // width 50, editable, shown, and display order 0.
            Field_AddEdit(FieldName, FieldName, 50, 2, 50, ROE.Editable, true, 0, FieldType);
        }

        /// <summary>
        /// Add Field to the Memory Table, used in the UI Grids 
        /// </summary>
        /// <param name="FieldName">Name of the field.</param>
        /// <param name="DisplayName">Name of the display.</param>
        /// <param name="Width">The width.</param>
        /// <param name="DecWidth">Width of the dec.</param>
        /// <param name="GridWidth">Width of the grid.</param>
        /// <param name="ROEditable">The roe editable.</param>
        /// <param name="Show">if set to <c>true</c> [show].</param>
        /// <param name="DisplayOrder">The display order.</param>
        /// <param name="FieldType">Type of the field.</param>
        public void Field_AddEdit(string FieldName, string DisplayName, int Width, int DecWidth, int GridWidth, ROE ROEditable, bool Show, int DisplayOrder, DataBaseFieldTypes FieldType)
        {
            // The field name is placed inside quotes in a Select filter, so a name that contains
            // an apostrophe breaks the expression.
            DataRow[] dr = MetaTBL.Select("FieldName = '" + FieldName + "'");
            bool AllowEdit = ROEditable == ROE.Editable;
            // When the field already exists, only its display settings are updated. The type and
            // the TBL column stay as they are, so the type cannot be changed this way.
            if (dr.Length != 0)
            {
                dr[0]["DisplayName"] = DisplayName;
                dr[0]["Width"] = Width;
                dr[0]["DecimalWidth"] = DecWidth;
                dr[0]["GridWidth"] = GridWidth;
                dr[0]["AllowEdit"] = AllowEdit;
                dr[0]["Show"] = Show;
                dr[0]["DisplayOrder"] = DisplayOrder;
                return;
            }

            DataRow NewMetaRow = MetaTBL.NewRow();
            NewMetaRow["FieldName"] = FieldName;
            NewMetaRow["DisplayName"] = DisplayName;
            NewMetaRow["Width"] = Width;
            NewMetaRow["DecimalWidth"] = DecWidth;
            NewMetaRow["GridWidth"] = GridWidth;
            NewMetaRow["AllowEdit"] = AllowEdit;
            NewMetaRow["Show"] = Show;
            NewMetaRow["DisplayOrder"] = DisplayOrder;
            // The type is stored as the enum's name, for example "dbf_Int32". FieldDataType parses
            // it back from those exact strings.
            NewMetaRow["FieldType"] = FieldType.ToString();
            MetaTBL.Rows.Add(NewMetaRow);
            switch (FieldType)
            {
                case DataBaseFieldTypes.dbf_String:
                    TBL.Columns.Add(new DataColumn(FieldName, typeof(System.String)));
                    break;
                case DataBaseFieldTypes.dbf_Int32:
                    TBL.Columns.Add(new DataColumn(FieldName, typeof(System.Int32)));
                    break;
                case DataBaseFieldTypes.dbf_Int64:
                    TBL.Columns.Add(new DataColumn(FieldName, typeof(System.Int64)));
                    break;
                case DataBaseFieldTypes.dbf_Double:
                    TBL.Columns.Add(new DataColumn(FieldName, typeof(System.Double)));
                    break;
                case DataBaseFieldTypes.dbf_DateTime:
                    TBL.Columns.Add(new DataColumn(FieldName, typeof(System.DateTime)));
                    break;
                case DataBaseFieldTypes.dbf_Boolean:
                    TBL.Columns.Add(new DataColumn(FieldName, typeof(System.Boolean)));
                    break;
            }
        }

        /// <summary>
        /// Field_s the remove.
        /// </summary>
        /// <param name="FieldName">Name of the field.</param>
        public void Field_Remove(string FieldName)
        {
            DataRow[] dr = MetaTBL.Select("FieldName = '" + FieldName + "'");
            if (dr.Length == 0) return;
            // TBL.Columns.Remove throws if the column is part of the primary key or is used by an
            // expression or a constraint; in that case the meta row is kept.
            TBL.Columns.Remove(FieldName);
            // Delete on an Added row removes it from MetaTBL at once.
            dr[0].Delete();
        }

        /// <summary>
        /// Field_s the remove all.
        /// </summary>
        public void Field_RemoveAll()
        {
            MetaTBL.Rows.Clear();
            TBL.Rows.Clear();
            // Constraints and the key are cleared before the columns, since columns tied to them
            // cannot be removed.
            TBL.Constraints.Clear();
            TBL.PrimaryKey = null;
            TBL.Columns.Clear();
            TBL.Clear();
            isPKSet = false;
        }

        /// <summary>
        /// Field_s the formula.
        /// </summary>
        /// <param name="FieldName">Name of the field.</param>
        /// <param name="Formula">The formula.</param>
        public void Field_Formula(string FieldName, string Formula)
        {
            // An expression column is computed, so it cannot take values; that is why it is marked
            // non-editable below. An unknown field name throws here, before MetaTBL is touched.
            TBL.Columns[FieldName].Expression = Formula;
            DataRow dr = MetaTBL.Select("FieldName = '" + FieldName + "'")[0];
            dr["AllowEdit"] = false;
        }

        /// <summary>
        /// Field_s the set primary key. ONLY CALL ONCE
        /// </summary>
        /// <param name="PKFieldList">List of pk fields.</param>
        /// <returns><c>true</c> if [is pk set] [the specified pk field list]; otherwise, <c>false</c>.</returns>
        public bool Field_SetPrimaryKey(string[] PKFieldList)
        {
            // The key can be set only once; later calls return false and leave the current key
            // unchanged.
            if (isPKSet)
            {
                return false;
            }

            DBTools.SetPrimaryKey(TBL, PKFieldList);
            this.isPKSet = true;

            return true;
        }

        /// <summary>
        /// Field_s the set primary key. ONLY CALL ONCE
        /// </summary>
        /// <param name="PKFieldName">Name of the pk field.</param>
        /// <returns><c>true</c> if [is pk set] [the specified pk field name]; otherwise, <c>false</c>.</returns>
        public bool Field_SetPrimaryKey(string PKFieldName)
        {
            if (isPKSet)
            {
                return false;
            }

            DBTools.SetPrimaryKey(TBL, PKFieldName);
            this.isPKSet = true;

            return true;
        }

        /// <summary>
        /// Field_s the width.
        /// </summary>
        /// <param name="FieldName">Name of the field.</param>
        /// <returns></returns>
        public int Field_Width(string FieldName)
        {
            DataRow[] dr = MetaTBL.Select("FieldName = '" + FieldName + "'");
            if (dr.Length == 0) return -1;
            // This returns -1 for an unknown field, so callers must check for it before using the
            // value as a width.
            return int.Parse(dr[0]["Width"].ToString());
        }

        /// <summary>
        /// Gets the width of the deciaml.
        /// </summary>
        /// <param name="FieldName">Name of the field.</param>
        /// <returns></returns>
        public int Field_DecWidth(string FieldName)
        {
            DataRow[] dr = MetaTBL.Select("FieldName = '" + FieldName + "'");
            if (dr.Length == 0) return -1;
            return int.Parse(dr[0]["DecimalWidth"].ToString());
        }

        /// <summary>
        /// speedy Find_Unique_ColValue().
        /// </summary>
        /// <param name="FilterStr">The filter string.</param>
        /// <param name="ColName">Name of the col.</param>
        /// <returns>System.String.</returns>
        public System.String Find_Unique_ColValue(string FilterStr, string ColName)
        {
            string oRetVal = "";
            // FilterStr uses DataTable.Select expression syntax. If several rows match, the first
            // one in the table's order is used.
            DataRow[] dr = TBL.Select(FilterStr);
            // When nothing matches, an empty string is returned, the same as for a matching row
            // whose value is empty or DBNull.
            if (dr.Length == 0) { return oRetVal; }
            return dr[0][ColName].ToString();
        }


        /// <summary>
        /// Zap() on the table
        /// </summary>
        public void ZAP()
        {
            TBL.Rows.Clear();
        }

        private DataBaseFieldTypes FieldDataType(string FieldName)
        {
            // An unknown field name leaves dr empty, and the index below throws
            // IndexOutOfRangeException. Any unrecognized stored type falls back to dbf_String.
            DataRow[] dr = MetaTBL.Select("FieldName = '" + FieldName + "'");
            DataBaseFieldTypes oRetVal = DataBaseFieldTypes.dbf_String;
            switch (dr[0]["FieldType"].ToString())
            {
                case "dbf_String":
                    oRetVal = DataBaseFieldTypes.dbf_String;
                    break;
                case "dbf_Int32":
                    oRetVal = DataBaseFieldTypes.dbf_Int32;
                    break;
                case "dbf_Int64":
                    oRetVal = DataBaseFieldTypes.dbf_Int64;
                    break;
                case "dbf_Double":
                    oRetVal = DataBaseFieldTypes.dbf_Double;
                    break;
                case "dbf_DateTime":
                    oRetVal = DataBaseFieldTypes.dbf_DateTime;
                    break;
                case "dbf_Boolean":
                    oRetVal = DataBaseFieldTypes.dbf_Boolean;
                    break;
            }
            return oRetVal;
        }
    }    
}
