/*
 * Tests FileOperationService. A .bin in a "~plan" work folder is packed into a .garvelio archive
 * and unpacked again, and the test checks the unpacked file's name and bytes. It also checks that
 * the archive's locked state follows LockFile and UnLockFile.
 */
using System.IO;
using GARVELIO.MelveRel.DataService;
using Xunit;

namespace GARVELIO.MelveRel.DataService.Tests;

public class FileOperationTests
{
    [Fact]
    public void A_packed_project_folder_unpacks_to_its_bin_and_a_locked_archive_reports_locked()
    {
        var root = Path.Combine(Path.GetTempPath(), "fo-" + Path.GetRandomFileName());
        var work = Path.Combine(root, "~plan");
        Directory.CreateDirectory(work);
        var bin = Path.Combine(work, "k1.bin");
        File.WriteAllBytes(bin, new byte[] { 1, 2, 3 });
        var archive = Path.Combine(root, "plan.garvelio");
        var files = FileOperationService.Instance();

        files.CompressModzip(bin, archive);
        // The out values are the unpack folder and the unpacked project file. The unpack folder is
        // deleted at the end.
        Assert.True(files.TryDecompressWrpzip(archive, out var unzipPath, out var projectPath, true));
        Assert.Equal("k1.bin", Path.GetFileName(projectPath));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(projectPath));

        Assert.False(files.FileIsLocked(archive));
        files.LockFile(archive);
        Assert.True(files.FileIsLocked(archive));
        files.UnLockFile(archive);
        Assert.False(files.FileIsLocked(archive));
        FileOperationService.DeleteDirectory(unzipPath);
    }
}
