/*
 * Tests FileFolderTools' attribute, delete and empty helpers on a folder tree built for each test,
 * checking both their results and the FileFolderErrMsg text they leave.
 */
using System.IO;
using AdminTools;
using Xunit;

public class FileFolderToolsTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own Dir.
    /// </summary>
    readonly string Dir = TestEnv.NewDir();

    /// <summary>
    /// FileFolderTools.LG is static, so each test assigns it again before making its calls.
    /// </summary>
    public FileFolderToolsTests() { FileFolderTools.LG = TestEnv.Log(); }

    /// <summary>
    /// Joins the parts under Dir, creates any missing folders, and writes a one-character file. For
    /// example, Touch("sub", "c.txt") gives Dir/sub/c.txt.
    /// </summary>
    string Touch(params string[] Parts)
    {
        string FileName = Path.Combine(Dir, Path.Combine(Parts));
        Directory.CreateDirectory(Path.GetDirectoryName(FileName));
        File.WriteAllText(FileName, "x");
        return FileName;
    }

    [Fact]
    public void DeletesFilesAndEmptiesFolders()
    {
        // Three files sit at the top and one in sub, so a count that reaches 4 includes the
        // subfolder.
        string Locked = Touch("locked.txt"), Old = Touch("a.tmp"), Keep = Touch("b.txt"), Deep = Touch("sub", "c.txt");
        File.SetAttributes(Locked, FileAttributes.ReadOnly | FileAttributes.Hidden);

        // With false, Folder_RemoveAttributes clears ReadOnly on all 4 files but deletes none of
        // them.
        Assert.Equal(4, FileFolderTools.Folder_RemoveAttributes(Dir, false).Count);
        Assert.Equal((FileAttributes)0, File.GetAttributes(Locked) & FileAttributes.ReadOnly);
        Assert.True(File.Exists(Locked));

        Assert.True(FileFolderTools.File_DeleteIfExists(Dir, "*.tmp"));
        Assert.False(File.Exists(Old));
        Assert.True(FileFolderTools.File_DeleteIfExists(Keep));
        Assert.False(File.Exists(Keep));

        // Folder_Empty with false deletes the top-level files, including Locked now that it is no
        // longer read-only, and leaves the file in sub.
        Assert.True(FileFolderTools.Folder_Empty(Dir, false));
        Assert.False(File.Exists(Locked));
        Assert.True(File.Exists(Deep));
        // With false, Folder_DeleteIfExists still removes Dir together with sub and its file.
        Assert.True(FileFolderTools.Folder_DeleteIfExists(Dir, false));
        Assert.False(Directory.Exists(Dir));
    }

    [Fact]
    public void RemoveAttributesCanDeleteTheWholeTree()
    {
        Touch("a.txt");
        Touch("sub", "b.txt");
        // With true, Folder_RemoveAttributes deletes every file in the tree. Folder_DeleteIfExists
        // with true then removes the subfolders but keeps Dir itself.
        FileFolderTools.Folder_RemoveAttributes(Dir, true);
        Assert.Empty(Directory.GetFiles(Dir, "*", SearchOption.AllDirectories));
        Assert.True(FileFolderTools.Folder_DeleteIfExists(Dir, true));
        Assert.True(Directory.Exists(Dir));
        Assert.False(Directory.Exists(Path.Combine(Dir, "sub")));
    }

    [Fact]
    public void ForcedDeleteGoesThroughCmd()
    {
        string Log = TestEnv.StubLog();
        Assert.True(FileFolderTools.Folder_DeleteIfExists_Force(Dir));
        // The command is checked by the text found in Log: cmd.exe /c rmdir /s/q followed by Dir,
        // unquoted.
        Assert.Equal("cmd.exe /c rmdir /s/q " + Dir, File.ReadAllText(Log).Trim());
    }

    [Fact]
    public void MissingOrBusyTargetsAreReported()
    {
        string Missing = Path.Combine(Dir, "missing");
        // A missing file counts as deleted and leaves an empty message, but a missing folder with
        // a pattern fails.
        Assert.True(FileFolderTools.File_DeleteIfExists(Path.Combine(Dir, "none.txt")));
        Assert.Equal("", FileFolderTools.FileFolderErrMsg);

        Assert.False(FileFolderTools.File_DeleteIfExists(Missing, "*"));
        Assert.Equal("Folder Not Exists", FileFolderTools.FileFolderErrMsg);
        // The tests pin the exact messages, whose capitals differ ("Folder Not Exists" and "Folder
        // not exists").
        Assert.False(FileFolderTools.Folder_Empty(null));
        Assert.Equal("Folder Name is Empty or null", FileFolderTools.FileFolderErrMsg);
        Assert.False(FileFolderTools.Folder_Empty(Missing));
        Assert.Equal("Folder not exists", FileFolderTools.FileFolderErrMsg);
        // A missing folder gives true with a message here, whereas the forced form returns false.
        Assert.True(FileFolderTools.Folder_DeleteIfExists(Missing));
        Assert.Equal("Folder Not Found for Delete: " + Missing, FileFolderTools.FileFolderErrMsg);
        Assert.False(FileFolderTools.Folder_DeleteIfExists_Force(Missing));

        Touch("a.txt");
        // The one-argument form does not delete a folder that still holds a file, and the failure
        // leaves a message.
        Assert.False(FileFolderTools.Folder_DeleteIfExists(Dir));
        Assert.NotEqual("", FileFolderTools.FileFolderErrMsg);
    }
}
