/*
 * Exercises the SeltaVex helpers and the system-check service: pulling an error code out of enum
 * names and strings, looking up properties regardless of case, running spawned checks with a
 * per-result callback, and formatting times as UTC. Two small check classes fix the outcome of
 * each run.
 */
using System.Globalization;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.SystemCheck;
using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.ElementsHub.Tests;

public class SeltaVexTests
{
    /// <summary>
    /// The member name starts with E42, which the first assertion expects ExtractErrorNumber to
    /// find.
    /// </summary>
    private enum SampleCodes { E42SomethingWentWrong }

    [Fact]
    public void ExtractErrorNumberFindsTheCodeOrGivesE0()
    {
        Assert.Equal("E42", SampleCodes.E42SomethingWentWrong.ExtractErrorNumber());
        Assert.Equal("E12", "Device E12: scanner".ExtractErrorNumber());
        // A lowercase "e12" yields E0, so matching is case-sensitive; empty input also falls back
        // to E0.
        Assert.Equal("E0", "e12 lower case".ExtractErrorNumber());
        Assert.Equal("E0", "".ExtractErrorNumber());
    }

    [Fact]
    public void GetPropertyCaseInsensitiveIgnoresCasing()
    {
        Assert.Equal(nameof(SystemCheckResult.Status), typeof(SystemCheckResult).GetPropertyCaseInsensitive("sTATUS")!.Name);
        Assert.Null(typeof(SystemCheckResult).GetPropertyCaseInsensitive("unknown"));
    }

    /// <summary>
    /// Run returns the status given to the constructor and the class name as its message, so each
    /// subclass has a fixed outcome.
    /// </summary>
    private abstract class SampleCheck(SystemCheckStatus status) : ISystemCheck
    {
        public int Identifier => 1;
        public string Name => GetType().Name;
        public string LocalizedName { get; set; } = "";
        public SystemCheckOptions Options { get; set; } = new();
        public Task<bool> Initialize() => Task.FromResult(true);
        public Task<(SystemCheckStatus, string)> Run() => Task.FromResult((status, Name));
    }

    private class PassingCheck() : SampleCheck(SystemCheckStatus.Passed);

    private class FailingCheck() : SampleCheck(SystemCheckStatus.Failed);

    [Fact]
    public async Task RunChecksReportsEachResultAndFailsWhenOneFails()
    {
        var service = new SystemCheckService();
        var results = new List<SystemCheckResult>();

        // results.Add receives each result, and the expected statuses follow the order of the
        // types passed in.
        var passed = await service.RunChecks(service.SpawnSystemCheckRun(typeof(PassingCheck), typeof(FailingCheck)), results.Add);

        Assert.False(passed);
        Assert.Equal([SystemCheckStatus.Passed, SystemCheckStatus.Failed], results.Select(r => r.Status));
        // Without a callback, a run of only passing checks returns true.
        Assert.True(await service.RunChecks(service.SpawnSystemCheckRun(typeof(PassingCheck))));
    }

    [Fact]
    public void UtcStringsAreIso8601WhateverTheCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // th-TH uses the Thai Buddhist calendar by default, so culture-sensitive formatting would
        // show a different year.
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        try
        {
            // 17:00 at +02:00 is 15:00 UTC, and the 123 ms appear only in the millisecond variant.
            var time = new DateTimeOffset(2024, 11, 29, 17, 0, 0, 123, TimeSpan.FromHours(2));
            Assert.Equal("2024-11-29T15:00:00Z", time.ToUtcString());
            Assert.Equal("2024-11-29T15:00:00.123Z", time.ToUtcStringWithMilliseconds());
        }
        finally
        {
            // Restoring in finally keeps the original culture for other tests even when an
            // assertion fails.
            CultureInfo.CurrentCulture = culture;
        }
    }
}
