using System;
using System.Data.SqlClient;

namespace AdminTools
{
    public static class DBTools
    {
        public static wqLog LG;
        /// <summary>
        /// Define a relation for 2 tables using first column of each table as relation key
        /// </summary>
        /// <param name="MasterTableName">Master table that is source of records</param>
        /// <param name="ChildTableName">Child Table that is a slave table</param>
        /// <param name="DSet">DataSet that contain two tables</param>
        /// <param name="Nested">If true, data table is nested to each other</param>
        /// <returns>DataRelation</returns>
        public static System.Data.DataRelation RelateTables(string MasterTableName, string ChildTableName, System.Data.DataSet DSet, bool Nested)
        {
            System.Data.DataRelation DR = null;
            // The starting size is irrelevant: PKColArray and FKColArray resize both arrays to the
            // master key's length.
            System.Data.DataColumn[] MasterArray = new System.Data.DataColumn[2];
            System.Data.DataColumn[] ChildArray = new System.Data.DataColumn[2];
            string MasterRelationName = MasterTableName + "_" + ChildTableName;
            // The master table must already have PrimaryKey set. With no key, both arrays are
            // empty and the DataRelation constructor throws.
            PKColArray(ref MasterArray, DSet.Tables[MasterTableName]);
            // Child columns are matched by the master key column names, so the child table needs
            // columns with the same names.
            FKColArray(ref ChildArray, ref MasterArray,DSet.Tables[ChildTableName]);
            DR = new System.Data.DataRelation(MasterRelationName , MasterArray, ChildArray);
            DR.Nested = Nested;
            // Adding fails if a relation with this name already exists, for example when the same
            // pair is related twice.
            DSet.Relations.Add(DR);
            // These strings are built and then discarded, so the calls have no effect on the
            // result.
            PKColList(DSet.Tables[MasterTableName]);
            PKColList(DSet.Tables[ChildTableName]);
            return DR;
        }
        /// <summary>
        /// Define a relation for 2 tables using list of column for relation key
        /// </summary>
        /// <param name="MasterTableName">Master table that is source of records</param>
        /// <param name="ChildTableName">Child Table that is a slave table</param>
        /// <param name="DSet">DataSet that contain two tables</param>
        /// <param name="MasterTableFields">Key field list in master table</param>
        /// <param name="ChildTableFields">Key field list in child table</param>
        /// <param name="RelName">Relation Name</param>
        /// <param name="Nested">If true, data table is nested to each other</param>
        /// <returns>DataRelation</returns>
        public static System.Data.DataRelation RelateTables(string MasterTableName, string ChildTableName, System.Data.DataSet DSet,
            string[] MasterTableFields, string[] ChildTableFields, string RelName, bool Nested)
        {
            System.Data.DataRelation DR = null;
            System.Data.DataColumn[] MasterArray = new System.Data.DataColumn[2];
            System.Data.DataColumn[] ChildArray = new System.Data.DataColumn[2];
            short i = 0;
            // Each array is sized from its own field list. The two lists must have the same
            // length, in matching order, for the relation to be built.
            Array.Resize<System.Data.DataColumn>(ref MasterArray, MasterTableFields.Length);
            Array.Resize<System.Data.DataColumn>(ref ChildArray, ChildTableFields.Length);
            // The default name here is Child_Master, the reverse of the Master_Child name used by
            // the other overload.
            if (RelName == "") { RelName = ChildTableName + "_" + MasterTableName; }
            foreach (string s in MasterTableFields)
            {
                // A name that is not a column gives a null entry, and the DataRelation constructor
                // then fails.
                MasterArray[i++] = DSet.Tables[MasterTableName].Columns[s];
            }
            i = 0;
            foreach (string s in ChildTableFields)
            {
                ChildArray[i++] = DSet.Tables[ChildTableName].Columns[s];
            }
            DR = new System.Data.DataRelation(RelName, MasterArray, ChildArray);
            DR.Nested = Nested;
            DSet.Relations.Add(DR);
            return DR;
        }

        /// <summary>
        /// Make a PK Array for a data table
        /// </summary>
        /// <param name="PKArray">PK Array (should be empty)</param>
        /// <param name="Tbl">Data Table to make PK Array</param>
        /// <returns>DataColumn[] as PK Array</returns>
        public static System.Data.DataColumn [] PKColArray(ref System.Data.DataColumn [] PKArray, System.Data.DataTable Tbl)
        {
            // The array passed in is replaced in place and also returned. Its old contents never
            // matter.
            Array.Resize<System.Data.DataColumn>(ref PKArray, Tbl.PrimaryKey.Length);
            for(int i=0;i<=PKArray.Length -1 ; i++)
            { PKArray[i] = Tbl.PrimaryKey[i]; }
            return PKArray;
        }

        /// <summary>
        /// Make corresponding FK array for relation between two table using PK Column list
        /// </summary>
        /// <param name="FKArray">Empty array</param>
        /// <param name="PKArray">PK Columns array</param>
        /// <param name="Tbl">FK Table that is key that we make key for</param>
        /// <returns>FK Column Array</returns>
        public static System.Data.DataColumn[] FKColArray(ref System.Data.DataColumn[] FKArray,ref System.Data.DataColumn [] PKArray, System.Data.DataTable Tbl)
        {
            Array.Resize<System.Data.DataColumn>(ref FKArray, PKArray.Length);
            for (int i = 0; i <= FKArray.Length - 1; i++)
            { FKArray[i] = Tbl.Columns[PKArray[i].ColumnName]; }
            return FKArray;
        }
        /// <summary>
        /// Set Data table Primary key for a list of key names
        /// </summary>
        /// <param name="DT">Data Table that we are working on</param>
        /// <param name="PKFieldList">string array of PK column names</param>
        public static void SetPrimaryKey(System.Data.DataTable DT, string [] PKFieldList)
        {
            System.Data.DataColumn[] TempArray = new System.Data.DataColumn[1];
            Array.Resize<System.Data.DataColumn>(ref TempArray, PKFieldList.Length);
            int i = 0;
            foreach (string s in PKFieldList)
            {
                // An unknown name puts a null into the key array, and assigning PrimaryKey then
                // fails.
                TempArray[i] = DT.Columns[s];
                i++;
            }
            // Setting PrimaryKey fails if the existing rows already contain duplicate key values.
            DT.PrimaryKey = TempArray;
        }
        /// <summary>
        /// Set Data table Primary key for a comma delimited single key name
        /// </summary>
        /// <param name="DT">Data Table that we are working on</param>
        /// <param name="PKFieldName">PK column name or names delimited by comma</param>
        public static void SetPrimaryKey(System.Data.DataTable DT, string PKFieldName)
        {
            // For example, "Id, Code" becomes "Id" and "Code" after trimming. A name without
            // commas gives one entry.
            string[] PKNames = PKFieldName.Split(',');
            for(int i = 0; i < PKNames.Length; i++)
            {
                PKNames[i] = PKNames[i].Trim();
                LG?.WriteLog("    " + i.ToString().PadLeft(4) + ": " + PKNames[i]);
            }
            if (PKNames.Length == 1)
            {
                System.Data.DataColumn[] TempArray = new System.Data.DataColumn[1];
                TempArray[0] = DT.Columns[PKNames[0]];
                DT.PrimaryKey = TempArray;
                LG?.WriteLog("         " + PKFieldName + ": " + TempArray[0].ColumnName);
            }
            else
            {
                // Two or more names go through the array overload, which keeps the same order.
                SetPrimaryKey(DT, PKNames);
            }
        }
        /// <summary>
        /// Check if Column is a member of Primary keys for a data table
        /// </summary>
        /// <param name="DT">Data Table that we are working on</param>
        /// <param name="ColName">Column that we want to check</param>
        /// <returns>True or False</returns>
        public static bool IsColumnPK_Member(System.Data.DataTable DT, string ColName)
        {
            if (DT == null) { return false; }
            foreach (System.Data.DataColumn DC in DT.PrimaryKey)
            {
                // The compare is exact and case-sensitive. A table without a key always gives
                // false.
                if (DC.ColumnName == ColName) { return true; }
            }
            return false;
        }


        /// <summary>
        /// Return table Stru for you as a string
        /// </summary>
        /// <param name="DT">Data Table that we are working on</param>
        /// <returns>Column Names and Data Type in string</returns>
        public static string TableStru(System.Data.DataTable DT)
        {
            string TableStru = "";
            foreach (System.Data.DataColumn DC in DT.Columns)
            {
                // Each entry begins with a line break, so the result starts with "\r\n". An empty
                // table gives "".
                TableStru = TableStru + "\r\n" + DC.ColumnName + " -> " + DC.DataType.ToString();
            }
            return TableStru;
        }

        /// <summary>
        /// Return Primary key list for a data table
        /// </summary>
        /// <param name="DT">Data Table that we are working on</param>
        /// <returns>Table Primary key</returns>
        public static string PKColList(System.Data.DataTable DT)
        {
            string PKNames = "";
            int LastPos;
            foreach (System.Data.DataColumn DC in DT.PrimaryKey)
            { PKNames = PKNames + DC.ColumnName + "; "; }
            // Cuts the trailing separator, for example "Id; Code; " becomes "Id; Code". With no
            // key, LastPos is -1 and "" is returned.
            LastPos=PKNames.LastIndexOf("; ");
            if (LastPos < 0) { return PKNames; }
            return PKNames.Substring(0, LastPos);
        }

    }
}
