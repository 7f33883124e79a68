/*
 * Keeps one DataSet together with name-keyed registries of its tables, Table_MEM wrappers,
 * WinForms binding sources and relations, so callers work by table name rather than by object
 * reference. Tables enter either through Table_Add, which takes an existing DataTable and gives it
 * a binding source, or through Table_MEM_Create, which builds a Table_MEM whose fields and keys
 * are then set through this class. Table_Relate joins two tables on their key columns, and
 * Table_UnRelate removes that join and strips the tables' constraints. Clear, also reached through
 * Dispose, tears down relations, constraints, tables, wrappers and binding sources in that order.
 * Progress and errors are written to the wqLog passed to the constructor.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;



namespace AdminTools
{
    public class DataSetController_MEM : IDisposable
    {
        // Flag for Dispose (monitoring if already dispose or not)
        bool disposedValue = false; 

        // Release allocated resource
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call a no-op, so Clear runs at most once through
            // this path.
            if (!disposedValue)
            {
                if (disposing)
                {
                    LG.WriteLog("DISPOSING SDS");
                    Clear();
                }

                
                disposedValue = true;
            }
        }

        #region IDisposable Support
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion


        private string _Name = "";
        /// <summary>
        /// Set only by the constructor, which also uses it as the DataSet's name.
        /// </summary>
        public string Name
        {
            get { return _Name; }
        }

        /// <summary>
        /// Every table registered here belongs to this DataSet, which is also the DataSource of
        /// each binding source.
        /// </summary>
        public DataSet DS;
        /// <summary>
        /// Table name to DataTable, for both kinds of table; entries from Table_MEM_Create point at
        /// the wrapper's own DataTable.
        /// </summary>
        private Hashtable LIST_Table = null;
        /// <summary>
        /// Table name to Table_MEM, only for tables made by Table_MEM_Create; field and width
        /// methods act only on these.
        /// </summary>
        private Hashtable LIST_Table_MEM = null;
        /// <summary>
        /// Table name to BindingSource; tables from Table_Add get one automatically, Table_MEM
        /// tables only through BS_Add.
        /// </summary>
        private Hashtable LIST_BS = null;
        /// <summary>
        /// Relation name, built as Parent_Child, to the DataRelation that Table_Relate added to the
        /// DataSet.
        /// </summary>
        private Hashtable LIST_Relation = null;
        
        /// <summary>
        /// Shared working variable for the relation being added or removed; it holds no state
        /// between calls.
        /// </summary>
        private DataRelation DTRel;
        /// <summary>
        /// Used by almost every method without a null check, so the constructor must receive a
        /// logger.
        /// </summary>
        private wqLog LG;

        /// <summary>
        /// The order matters: relations go first, then constraints, and only then are tables
        /// disposed and removed, because the DataSet refuses to drop a table that a relation or a
        /// foreign key still refers to.
        /// </summary>
        public void Clear()
        {
            string[] Lst_Relation = new string[LIST_Relation.Keys.Count];
            string[] Lst_Table_MEM = new string[LIST_Table_MEM.Keys.Count];
            string[] Lst_Table;
            int x = 0;
            Table_MEM tbl_mem;

            LG.WriteLog(" Clearing SDS~ -------------");
            // Relation names are copied out first so the loop below works from a fixed list.
            foreach (string k in LIST_Relation.Keys)
            {
                Lst_Relation[x++] = k;
            }

            LG.WriteLog("   Clearing Table Relations");
            foreach (string k in Lst_Relation)
            {
                DTRel = (DataRelation)(LIST_Relation[k]);
                DS.Relations.Remove(DTRel);
                LG.WriteLog("    " + DTRel.ToString());
            }

            Lst_Table = new string[DS.Tables.Count];
            x = 0;
            foreach (DataTable DT in DS.Tables)
            {
                Lst_Table[x++] = DT.TableName;
            }

            LG.WriteLog("   Clearing Table Constraints");
            // Reverse order visits tables added later first, so a child table added after its
            // parent loses its foreign keys before the parent loses the unique key they refer to.
            foreach (string k in Enumerable.Reverse(Lst_Table))
            {
                foreach (Constraint dr in DS.Tables[k].Constraints)
                {
                    LG.WriteLog("    Table: " + DS.Tables[k].TableName + ": " + dr.ConstraintName);
                }
                DS.Tables[k].Constraints.Clear();
            }

            LG.WriteLog("   Disposing Tables");
            foreach (string k in Enumerable.Reverse(Lst_Table))
            {
                LG.WriteLog("    " + DS.Tables[k].TableName);
                DS.Tables[k].Dispose();
            }

            x = 0;
            // Disposing a Table_MEM does not remove it from the DataSet; that happens at
            // DS.Tables.Clear below.
            foreach (string k in LIST_Table_MEM.Keys) { Lst_Table_MEM[x++] = k; }

            LG.WriteLog("   Disposing Tables_MEM");
            foreach (string k in Lst_Table_MEM)
            {
                tbl_mem = (Table_MEM)LIST_Table_MEM[k];
                LG.WriteLog("    " + tbl_mem.TBL.TableName);
                tbl_mem.Dispose();
            }

            DS.Tables.Clear();

            // Binding sources are disposed after the tables are gone, and the registries are
            // emptied last so that later lookups return null.
            foreach (System.Windows.Forms.BindingSource BS in LIST_BS.Values) { BS.Dispose(); }

            LIST_Relation.Clear();
            LIST_Table.Clear();
            LIST_Table_MEM.Clear();
            LIST_BS.Clear();
            DS.Tables.Clear();

            LG.WriteLog("------------------------------");
        }

        /// <summary>
        /// All four registries are created here, so every other method can assume they are not
        /// null.
        /// </summary>
        public DataSetController_MEM(string MyName, wqLog LogWriterObject)
        {
            LG = LogWriterObject;
            _Name = MyName;
            DS = new DataSet(MyName);
            // String comparisons inside the DataSet, such as sorting, filtering and unique checks,
            // are case sensitive; the Hashtable keys are case sensitive as well.
            DS.CaseSensitive = true;
            LIST_Table = new Hashtable();
            LIST_Table_MEM = new Hashtable();
            LIST_BS = new Hashtable();
            LIST_Relation = new Hashtable();
        }

        /// <summary>
        /// Calling this twice for one name leaves the first binding source in place, and the table
        /// does not have to exist yet.
        /// </summary>
        public void BS_Add(string TableName)
        {
            System.Windows.Forms.BindingSource BS;

            if (LIST_BS.Contains(TableName)) { return; }

            BS = new System.Windows.Forms.BindingSource();
            BS.DataSource = DS;
            BS.DataMember = TableName;
            LIST_BS.Add(TableName, BS);
        }

        public void BS_Remove(string TableName)
        {
            System.Windows.Forms.BindingSource BS;
            if (!LIST_BS.Contains(TableName)) { return; }

            BS = (System.Windows.Forms.BindingSource)(LIST_BS[TableName]);

            LIST_BS.Remove(TableName);
            BS.Dispose();
        }


        /// <summary>
        /// The table is renamed to TableName before it is added; the DataSet throws if the table
        /// already belongs to another DataSet.
        /// </summary>
        public void Table_Add(DataTable DtaTable, string TableName)
        {
            if (DS.Tables.Contains(TableName)) { return; }
            System.Windows.Forms.BindingSource BS;

            DtaTable.TableName = TableName;

            LIST_Table.Add(TableName, DtaTable);
            DS.Tables.Add(DtaTable);


            BS = new System.Windows.Forms.BindingSource();
            BS.DataSource = DS;
            BS.DataMember = TableName;
            LIST_BS.Add(TableName, BS);
        }

        /// <summary>
        /// A table still used by a relation from Table_Relate cannot be taken out of the DataSet,
        /// so Table_UnRelate must be called first.
        /// </summary>
        public void Table_Remove(string TableName)
        {
            System.Windows.Forms.BindingSource BS;
            DataTable DTA;

            // Only tables in LIST_Table are handled. Table_Add creates a binding source under the
            // same name, but Table_MEM_Create does not, so BS may be null.
            if (!LIST_Table.Contains(TableName)) { return; }

            BS = (System.Windows.Forms.BindingSource)(LIST_BS[TableName]);
            DTA = (DataTable)(LIST_Table[TableName]);


            LIST_BS.Remove(TableName);
            LIST_Table.Remove(TableName);
            LIST_Table_MEM.Remove(TableName);

            // Constraints are cleared before removal so that the table's own keys do not block
            // DS.Tables.Remove.
            DTA.Constraints.Clear();
            DS.Tables.Remove(TableName);

            BS?.Dispose();

            DTA.Rows.Clear();
            DTA.Dispose();
        }

        /// <summary>
        /// A duplicate name is logged as an error and ignored, not thrown; no binding source is
        /// created here.
        /// </summary>
        public void Table_MEM_Create(string TableName)
        {
            LG.WriteLog(System.Environment.NewLine + "Creatimg Table_MEM: '" + TableName + "'");

            if (DS.Tables.Contains(TableName))
            {
                LG.WriteLog("  ERR; Already available in DataSet");
                return;
            }

            if (LIST_Table_MEM.Contains(TableName))
            {
                LG.WriteLog("  ERR; Already available in 'LIST_Table_MEM'");
                return;
            }

            Table_MEM TBL_MEM = new Table_MEM(TableName);

            DS.Tables.Add(TBL_MEM.TBL);
            LIST_Table_MEM.Add(TableName, TBL_MEM);
            // The same DataTable is registered in LIST_Table, so Get_Table, Table_Remove and
            // TableStructure also find it.
            LIST_Table.Add(TableName, TBL_MEM.TBL);
        }

        /// <summary>
        /// Does nothing for names not created by Table_MEM_Create; the wrapper is given the logger
        /// on each call.
        /// </summary>
        public void Field_AddEdit(string TableName, string FieldName, string DisplayName, int Width, int DecWidth, int GridWidth, Table_MEM.ROE ROEditable, bool Show, int DisplayOrder, Table_MEM.DataBaseFieldTypes FieldType)
        {
            if (!LIST_Table_MEM.Contains(TableName)) { return; }

            Table_MEM TBL_MEM = (Table_MEM)(LIST_Table_MEM[TableName]);
            TBL_MEM.LG = LG;
            TBL_MEM.Field_AddEdit(FieldName, DisplayName, Width, DecWidth, GridWidth, ROEditable, Show, DisplayOrder, FieldType);
        }

        /// <summary>
        /// Shorter form: the display name is the field name, the grid width and display order are
        /// 0, and the field is editable and shown.
        /// </summary>
        public void Field_AddEdit(string TableName, string FieldName, int Width, int DecWidth, Table_MEM.DataBaseFieldTypes FieldType)
        {
            LG.WriteLog(string.Format("  Field AddEdit:- TableNameMEM: '{0}', Field Name: '{1}', Width: '{2}', DecWidth: '{3}', Field Type: '{4}'", TableName, FieldName, Width, DecWidth, FieldType));
            Field_AddEdit(TableName, FieldName, FieldName, Width, DecWidth, 0, Table_MEM.ROE.Editable, true, 0, FieldType);
        }

        /// <summary>
        /// Acts only on Table_MEM tables; for other names it returns without doing anything.
        /// </summary>
        public void Field_Remove(string TableName, string FieldName)
        {
            if (!LIST_Table_MEM.Contains(TableName)) { return; }
            Table_MEM TBL_MEM = (Table_MEM)(LIST_Table_MEM[TableName]);
            TBL_MEM.Field_Remove(FieldName);
        }

        public void Field_RemoveAll(string TableName, string FieldName)
        {
            if (!LIST_Table_MEM.Contains(TableName)) { return; }
            Table_MEM TBL_MEM = (Table_MEM)(LIST_Table_MEM[TableName]);
            TBL_MEM.Field_RemoveAll();
        }

        /// <summary>
        /// Returns false without throwing if either table is missing or the pair was already
        /// related; for example, Order and Line give the relation name Order_Line.
        /// </summary>
        public bool Table_Relate(string ParentTable, string ChildTable)
        {
            string RelationName = ParentTable + "_" + ChildTable;
            DataColumn[] PKCols = new DataColumn[2];
            DataColumn[] FKCols = new DataColumn[2];

            int x = 1;

            if (!DS.Tables.Contains(ParentTable)) { return false; }
            if (!DS.Tables.Contains(ChildTable)) { return false; }
            if (LIST_Relation.Contains(RelationName)) { return false; }

            // DBTools fills the parent key columns and the matching child columns; both arrays are
            // also written to the log below.
            PKCols = DBTools.PKColArray(ref PKCols, DS.Tables[ParentTable]);
            FKCols = DBTools.FKColArray(ref FKCols, ref PKCols, DS.Tables[ChildTable]);

            LG.WriteLog(System.Environment.NewLine + "========================" + System.Environment.NewLine + "Table Relation: " + RelationName);
            LG.WriteLog("  Parent Table Column List:" + ParentTable + System.Environment.NewLine + "----------------------------");
            x = 1;
            foreach (DataColumn DC in PKCols)
            {
                LG.WriteLog(" " + x.ToString().PadLeft(4) + ": " + DC.ColumnName);
                x += 1;
            }

            LG.WriteLog("  Child Table Column List:" + ChildTable + System.Environment.NewLine + "----------------------------");
            x = 1;
            foreach (DataColumn DC in FKCols)
            {
                LG.WriteLog(" " + x.ToString().PadLeft(4) + ": " + DC.ColumnName);
                x += 1;
            }

            LG.WriteLog("========================" + System.Environment.NewLine);


            // This constructor creates a unique constraint on the parent columns and a foreign key
            // on the child columns; Relations.Add throws if the column counts or types do not
            // match.
            DTRel = new DataRelation(RelationName, PKCols, FKCols);

            // Nested makes WriteXml put child rows inside their parent row's element.
            DTRel.Nested = true;
            DS.Relations.Add(DTRel);

            LIST_Relation.Add(RelationName, DTRel);

            return true;
        }

        public bool Table_UnRelate(string ParentTable, string ChildTable)
        {
            string RelationName = ParentTable + "_" + ChildTable;
            System.Windows.Forms.BindingSource BS_Parent;
            System.Windows.Forms.BindingSource BS_Child;


            if (!LIST_Relation.Contains(RelationName)) { return false; }
            if (!DS.Tables.Contains(ParentTable)) { return false; }
            if (!DS.Tables.Contains(ChildTable)) { return false; }

            // A missing key gives null from the Hashtable indexer, which the null checks below
            // allow for.
            BS_Parent = (System.Windows.Forms.BindingSource)(LIST_BS[ParentTable]);
            BS_Child = (System.Windows.Forms.BindingSource)(LIST_BS[ChildTable]);

            DTRel = (DataRelation)(LIST_Relation[RelationName]);
            DS.Relations.Remove(DTRel);
            LIST_Relation.Remove(RelationName);

            // This drops every constraint on both tables, including any primary key, not only the
            // ones this relation created. The child goes first: its foreign key refers to the
            // parent's unique key, which cannot be removed while the foreign key stands.
            DS.Tables[ChildTable].Constraints.Clear();
            DS.Tables[ParentTable].Constraints.Clear();

            // The binding sources stay in LIST_BS but are detached, so they must be rebound before
            // use. A table made by Table_MEM_Create has none unless BS_Add gave it one.
            if (BS_Child != null)
            {
                BS_Child.DataSource = null;
                BS_Child.DataMember = null;
            }

            if (BS_Parent != null)
            {
                BS_Parent.DataSource = null;
                BS_Parent.DataMember = null;
            }

            return true;
        }

        /// <summary>
        /// Table_MEM tables are keyed through their wrapper, and plain tables through DBTools
        /// directly; false means the name is in neither registry.
        /// </summary>
        public bool Field_SetPrimaryKey(string TableName, string PKFieldList)
        {
            string TableKind = "(normal)";

            if (LIST_Table_MEM.Contains(TableName)) { TableKind = "(MEM)"; }

            LG.WriteLog(System.Environment.NewLine + "Setting Primary Key: '" + TableName + TableKind + "':- '" + PKFieldList + "'");

            if (LIST_Table_MEM.Contains(TableName))
            {
                Table_MEM TBL_MEM = (Table_MEM)(LIST_Table_MEM[TableName]);
                TBL_MEM.LG = LG;
                // DBTools.LG is static, so this changes the logger for every user of DBTools.
                DBTools.LG = LG;

                TBL_MEM.Field_SetPrimaryKey(PKFieldList);
                return true;
            }

            if (LIST_Table.Contains(TableName))
            {
                DBTools.SetPrimaryKey((DataTable)(LIST_Table[TableName]), PKFieldList);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The listing goes to the log, one line per column with a star marking primary key
        /// members.
        /// </summary>
        public string TableStructure(string TableName)
        {
            string myStr = "";
            DataTable dtaTab;
            int RowNum = 1;
            int LS;  // Left Space //
            int W; // WWidth
            int WD; // Width Dec
            string PK;  // PrimaryKey field

            string TableKind = "(normal)";

            if (LIST_Table_MEM.Contains(TableName)) { TableKind = "(MEM)"; }

            LG.WriteLog(System.Environment.NewLine + "TABLE STRUCTURE: '" + TableName + "' " + TableKind);
            if (!LIST_Table.Contains(TableName))
            {
                LG.WriteLog("  Table Not Found");
                return "";
            }

            LG.WriteLog("----------------------------------------");

            // The log indent is set to 5 for the listing and the previous indent is restored
            // afterwards.
            LS = LG.LeftSpace;
            LG.LeftSpace = 5;


            dtaTab = (DataTable)(LIST_Table[TableName]);
            RowNum = 1;

            foreach (DataColumn DC in dtaTab.Columns)
            {
                if (DBTools.IsColumnPK_Member(dtaTab, DC.ColumnName))
                {
                    PK = "*";
                }
                else
                {
                    PK = " ";
                }

                // For a table that is not a Table_MEM, both widths are -1, so the line ends in
                // -1.-1.
                W = FieldWidth(TableName, DC.ColumnName);
                WD = FieldDecWidth(TableName, DC.ColumnName);
                LG.WriteLog(string.Format("{0}: {1}{2}, {3}; {4}.{5}", RowNum.ToString().PadLeft(3), PK, DC.ColumnName.PadRight(15), DC.DataType.ToString().PadRight(16), W.ToString().PadLeft(5), WD));

                RowNum += 1;
            }

            LG.WriteLog("======================================");

            LG.LeftSpace = LS;
            return myStr;
        }

        /// <summary>
        /// -1 means the name is not a Table_MEM table; otherwise the value comes from the wrapper.
        /// </summary>
        public int FieldWidth(string TableName, string FieldName)
        {
            if (!LIST_Table_MEM.Contains(TableName)) { return -1; }
            Table_MEM TBL_MEM = (Table_MEM)(LIST_Table_MEM[TableName]);
            return TBL_MEM.Field_Width(FieldName);
        }

        public int FieldDecWidth(string TableName, string FieldName)
        {
            if (!LIST_Table_MEM.Contains(TableName)) { return -1; }
            Table_MEM TBL_MEM = (Table_MEM)(LIST_Table_MEM[TableName]);
            return TBL_MEM.Field_DecWidth(FieldName);
        }

        /// <summary>
        /// Returns null for tables added by Table_Add; Get_Table finds both kinds.
        /// </summary>
        public DataTable GetTableObj(string TableName)
        {
            if (!LIST_Table_MEM.Contains(TableName)) { return null; }
            Table_MEM TBL_MEM = (Table_MEM)(LIST_Table_MEM[TableName]);
            return TBL_MEM.TBL;
        }

        public Table_MEM GetTableMObj(string TableName)
        {
            if (!LIST_Table_MEM.Contains(TableName)) { return null; }
            Table_MEM TBL_MEM = (Table_MEM)(LIST_Table_MEM[TableName]);
            return TBL_MEM;
        }

        /// <summary>
        /// Returns null if the name has no binding source, as with a Table_MEM table never passed
        /// to BS_Add.
        /// </summary>
        public System.Windows.Forms.BindingSource Get_BindingSource(string TableName)
        {
            return (System.Windows.Forms.BindingSource)(LIST_BS[TableName]);
        }

        /// <summary>
        /// Returns null for unknown names instead of throwing.
        /// </summary>
        public DataTable Get_Table(string TableName)
        {
            return (DataTable)(LIST_Table[TableName]);
        }



    }
}
