/*
 * Builds in-memory tables and checks their metadata, keys and relations. Table_MEM adds DataTable
 * columns with width, decimals and type, DBTools reads and sets keys and relations on plain
 * DataTables, and DataSetController_MEM holds several tables in one DataSet with binding sources
 * and logs their structure. Each test builds its own tables.
 */
using System.Data;
using AdminTools;
using Xunit;

public class TableToolsTests
{
    /// <summary>
    /// Id uses the long overload with width 8; the other columns pass only a type, and Price gets 2
    /// decimals by default.
    /// </summary>
    static Table_MEM Orders()
    {
        var T = new Table_MEM("Orders");
        T.Field_AddEdit("Id", "Order", 8, 0, 60, Table_MEM.ROE.Editable, true, 1, Table_MEM.DataBaseFieldTypes.dbf_Int32);
        T.Field_AddEdit("Price", Table_MEM.DataBaseFieldTypes.dbf_Double);
        T.Field_AddEdit("Qty", Table_MEM.DataBaseFieldTypes.dbf_Int32);
        T.Field_AddEdit("Total", Table_MEM.DataBaseFieldTypes.dbf_Double);
        return T;
    }

    [Fact]
    public void FieldsCarryTheirMetadataKeyAndFormula()
    {
        var T = Orders();
        Assert.Equal(typeof(int), T.TBL.Columns["Id"].DataType);
        Assert.Equal(8, T.Field_Width("Id"));
        Assert.Equal(2, T.Field_DecWidth("Price"));
        Assert.Equal(-1, T.Field_Width("Nothing"));
        // Re-adding Id changes its width to 9, but the column stays Int32 although dbf_String is
        // passed.
        T.Field_AddEdit("Id", "Order No", 9, 0, 60, Table_MEM.ROE.ReadOnly, true, 1, Table_MEM.DataBaseFieldTypes.dbf_String);
        Assert.Equal(9, T.Field_Width("Id"));
        Assert.Equal(typeof(int), T.TBL.Columns["Id"].DataType);

        // Qty fails after Id is set, and the key stays Id alone.
        Assert.True(T.Field_SetPrimaryKey("Id"));
        Assert.False(T.Field_SetPrimaryKey("Qty"));
        Assert.Equal("Id", DBTools.PKColList(T.TBL));

        // Total becomes an expression column: the row is added by position as Id 1, Price 2.5, Qty
        // 4, so Total reads 2.5 × 4 = 10.
        T.Field_Formula("Total", "Price * Qty");
        T.TBL.Rows.Add(1, 2.5, 4);
        Assert.Equal("10", T.Find_Unique_ColValue("Id = 1", "Total"));
        // No matching row gives an empty string rather than null.
        Assert.Equal("", T.Find_Unique_ColValue("Id = 2", "Total"));
        // Id is the primary key, so a second row with Id 1 breaks its unique constraint.
        Assert.Throws<ConstraintException>(() => T.TBL.Rows.Add(1, 1.0, 1));

        T.ZAP();
        T.Field_Remove("Total");
        Assert.Equal(-1, T.Field_Width("Total"));
        Assert.Equal(3, T.TBL.Columns.Count);
    }

    [Fact]
    public void DBToolsSetsKeysAndRelatesTables()
    {
        var DS = new DataSet();
        var Master = DS.Tables.Add("Master");
        Master.Columns.Add("Id", typeof(int));
        Master.Columns.Add("Code", typeof(string));
        var Child = DS.Tables.Add("Child");
        Child.Columns.Add("Id", typeof(int));
        Child.Columns.Add("Code", typeof(string));
        Child.Columns.Add("Line", typeof(int));

        // Key columns go in comma-separated and PKColList reads them back joined by '; '.
        DBTools.SetPrimaryKey(Master, "Id, Code");
        Assert.Equal("Id; Code", DBTools.PKColList(Master));
        Assert.True(DBTools.IsColumnPK_Member(Master, "Code"));
        Assert.False(DBTools.IsColumnPK_Member(Child, "Code"));
        Assert.Equal("", DBTools.PKColList(Child));
        Assert.Equal("\r\nId -> System.Int32\r\nCode -> System.String", DBTools.TableStru(Master));

        // With true, the relation is named Master_Child and links the child's Id and Code, the
        // master key's column names.
        var Rel = DBTools.RelateTables("Master", "Child", DS, true);
        Assert.Equal("Master_Child", Rel.RelationName);
        Assert.Equal(new[] { Child.Columns["Id"], Child.Columns["Code"] }, Rel.ChildColumns);
        // With explicit columns and false, the name is reversed to Child_Master.
        var Rel2 = DBTools.RelateTables("Master", "Child", DS, new[] { "Id" }, new[] { "Line" }, "", false);
        Assert.Equal("Child_Master", Rel2.RelationName);
    }

    [Fact]
    public void DataSetControllerBuildsRelatedTablesWithBindingSources()
    {
        var LG = TestEnv.Log();
        var SDS = new DataSetController_MEM("Shop", LG);
        SDS.Table_MEM_Create("Parent");
        SDS.Table_MEM_Create("Parent");
        SDS.Field_AddEdit("Parent", "Id", 5, 0, Table_MEM.DataBaseFieldTypes.dbf_Int32);
        SDS.Table_MEM_Create("Kid");
        SDS.Field_AddEdit("Kid", "Id", 5, 0, Table_MEM.DataBaseFieldTypes.dbf_Int32);
        SDS.Field_AddEdit("Kid", "No", 3, 0, Table_MEM.DataBaseFieldTypes.dbf_Int32);
        Assert.True(SDS.Field_SetPrimaryKey("Parent", "Id"));
        Assert.True(SDS.Field_SetPrimaryKey("Kid", "Id, No"));
        Assert.False(SDS.Field_SetPrimaryKey("Nothing", "Id"));
        Assert.Equal(5, SDS.FieldWidth("Kid", "Id"));

        var Plain = new DataTable();
        Plain.Columns.Add("Id", typeof(int));
        // Table_Add registers a plain DataTable that Get_Table returns, but it has no Table_MEM
        // object, so GetTableObj is null and FieldWidth gives -1. A binding source already exists
        // for it.
        SDS.Table_Add(Plain, "Plain");
        Assert.Same(Plain, SDS.Get_Table("Plain"));
        Assert.Null(SDS.GetTableObj("Plain"));
        Assert.Equal(-1, SDS.FieldWidth("Plain", "Id"));
        Assert.Equal("Plain", SDS.Get_BindingSource("Plain").DataMember);
        SDS.BS_Add("Parent");
        SDS.BS_Add("Kid");
        Assert.NotNull(SDS.Get_BindingSource("Kid"));

        // Relating the same pair again returns false, as does relating to an unknown table.
        Assert.True(SDS.Table_Relate("Parent", "Kid"));
        Assert.False(SDS.Table_Relate("Parent", "Kid"));
        Assert.False(SDS.Table_Relate("Parent", "Nothing"));
        SDS.GetTableObj("Parent").Rows.Add(1);
        SDS.GetTableObj("Kid").Rows.Add(1, 1);
        // The second Kid row refers to Parent Id 2, which has no row, so the foreign key rejects
        // it.
        Assert.Throws<InvalidConstraintException>(() => SDS.GetTableObj("Kid").Rows.Add(2, 1));

        SDS.TableStructure("Kid");
        Assert.Contains("TABLE STRUCTURE: 'Kid' (MEM)", TestEnv.Text(LG.LogFileName));
        // Key columns are marked with a leading asterisk in the logged structure.
        Assert.Contains("*Id", TestEnv.Text(LG.LogFileName));

        Assert.True(SDS.Table_UnRelate("Parent", "Kid"));
        Assert.Null(SDS.Get_BindingSource("Kid").DataSource);
        SDS.Table_Remove("Plain");
        Assert.False(SDS.DS.Tables.Contains("Plain"));
        // Dispose empties the DataSet and drops every binding source.
        SDS.Dispose();
        Assert.Empty(SDS.DS.Tables);
        Assert.Null(SDS.Get_BindingSource("Kid"));
    }

    [Fact]
    public void MemTablesWithoutBindingSourcesUnrelateAndAreRemoved()
    {
        var SDS = new DataSetController_MEM("Shop", TestEnv.Log());
        foreach (string Name in new[] { "Parent", "Kid" })
        {
            SDS.Table_MEM_Create(Name);
            SDS.Field_AddEdit(Name, "Id", 5, 0, Table_MEM.DataBaseFieldTypes.dbf_Int32);
            SDS.Field_SetPrimaryKey(Name, "Id");
        }
        // Relating, unrelating and removing work without any BS_Add call.
        Assert.True(SDS.Table_Relate("Parent", "Kid"));
        Assert.True(SDS.Table_UnRelate("Parent", "Kid"));
        SDS.Table_Remove("Kid");
        Assert.False(SDS.DS.Tables.Contains("Kid"));
        Assert.Null(SDS.GetTableObj("Kid"));
        SDS.Dispose();
    }
}
