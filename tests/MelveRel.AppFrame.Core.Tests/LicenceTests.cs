/*
 * Checks the licence service against licence files written to fresh temp folders and against a
 * server that cannot be reached. WriteLicence writes one "Key: value" line per field, with the
 * machine address, term and count supplied by the caller. The read view, local validation, and the
 * static term and machine checks are each exercised on these files.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace MelveRel.AppFrame.Core.Tests;

public class LicenceTests
{
    /// <summary>
    /// num defaults to -1, and the read view returns it unchanged as AuthNum.
    /// </summary>
    private static string WriteLicence(string dir, string mac, string start, string stop, string num = "-1")
    {
        var file = Path.Combine(dir, "license.lic");
        File.WriteAllLines(file, new[]
        {
            "AuthFileID: F1",
            "AuthMac: " + mac,
            "AuthProduct: Qualera2.0",
            "AuthStart: " + start,
            "AuthStop: " + stop,
            "AuthNum: " + num,
            "AuthCode: ABCDEF",
        });
        return file;
    }

    [Fact]
    public void A_missing_licence_file_is_refused_with_a_message()
    {
        // Nothing is written into the new folder, so the path names a file that does not exist.
        var service = new LisenceService(Path.Combine(TestSupport.NewDir(), "license.lic"));
        Assert.False(service.ValidingLocalLicense(out string message));
        Assert.Contains("license.lic", message);
        Assert.False(service.TryLocalValiding("Qualera2.0", out var lic));
        Assert.Null(lic);
    }

    [Fact]
    public void A_licence_for_this_machine_and_term_is_still_refused_without_a_provable_code()
    {
        var today = DateTime.Now;
        // The machine address and a term running from yesterday to tomorrow are both met here, yet
        // every check below still refuses the file.
        var file = WriteLicence(TestSupport.NewDir(), LisenceService.GetMacAddress(),
            today.AddDays(-1).ToString("MM/dd/yyyy"), today.AddDays(1).ToString("MM/dd/yyyy"));
        var service = new LisenceService(file);

        Assert.True(LisenceService.TryReadLicenseView(file, out var view));
        Assert.Equal(("F1", "Qualera2.0", -1, "ABCDEF"), (view.AuthFileID, view.Lisences[0].AuthProduct, view.Lisences[0].AuthNum, view.Lisences[0].AuthCode));
        Assert.False(view.IsValidLicense("Qualera2.0"));
        Assert.False(service.ValidingLocalLicense(out string message));
        Assert.Contains("Qualera2.0", message);
        Assert.False(service.TryLocalValiding("Qualera2.0", out _));
    }

    [Fact]
    public void Term_and_machine_checks()
    {
        var day = new DateTime(2024, 3, 10);
        // Start and stop on the same day still cover an hour late in that day, so the time of day
        // is not compared.
        Assert.True(AuthLisence.IsInTerm("03/10/2024", "03/10/2024", day.AddHours(23)));
        Assert.False(AuthLisence.IsInTerm("03/11/2024", "03/20/2024", day));
        Assert.False(AuthLisence.IsInTerm("03/01/2024", "03/09/2024", day));
        // A start that is not a date makes the check return false rather than throw.
        Assert.False(AuthLisence.IsInTerm("soon", "03/20/2024", day));
        Assert.False(AuthLisence.IsThisMachine("00-00-5E-00-53-AF"));
        Assert.False(AuthLisence.IsThisMachine(""));
    }

    [Fact]
    public void A_licence_line_before_any_product_makes_the_file_unreadable()
    {
        var file = Path.Combine(TestSupport.NewDir(), "bad.lic");
        // The file holds only an address line and a start line, with no id or product line, and
        // reading it fails.
        File.WriteAllLines(file, new[] { "AuthMac: 00-11", "AuthStart: 01/01/2024" });
        Assert.False(LisenceService.TryReadLicenseView(file, out _));
    }

    [Fact]
    public async Task An_unreachable_licence_server_gives_an_error_result()
    {
        var service = new LisenceService("");
        // Port 1 on the loopback address gives a failed connection, which comes back as an Error
        // result with a message instead of an exception.
        var result = await service.TryApplyAuthLink("127.0.0.1", 1, "Qualera2.0");
        Assert.Equal(AuthResultFlag.Error, result.Flag);
        Assert.False(string.IsNullOrEmpty(result.MsgValue));
    }
}
