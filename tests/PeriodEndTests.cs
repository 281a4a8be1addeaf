/*
 * Drives each company-specific period-end DIP through MEF against an in-memory company "Z" whose
 * two tables hold records with RecordStatus 0, 2 and 1. Each DIP must remove only the status-2
 * record from its own table, leave the other table as seeded and release every lock it took. If
 * another process already holds the InterCoSettings lock, the nominal DIP must report failure, log
 * the lock error, delete nothing and leave that lock in place.
 */
using System.ComponentModel.Composition.Hosting;
using CNINTERCO_NominalPeriodEndProcess;
using CNINTERCO_PurchasePeriodEndProcess;
using Pegasus.Opera3SE.Commands;
using Pegasus.Opera3SE.Data.OperaORM.Company.Context;
using Pegasus.Opera3SE.Data.OperaORM.Company.Models;
using Pegasus.Opera3SE.IMS.Messages;
using Xunit;

public class PeriodEndTests
{
    private readonly CoreObjects core = new();
    private readonly CompanyContext company = new();

    public PeriodEndTests()
    {
        this.core.Companies["Z"] = this.company;
        // xUnit creates a fresh instance per test, so each test starts from this seed with no
        // locks.
        foreach (var status in new[] { 0, 2, 1 })
        {
            this.company.Set<InterCoSetting>().Add(new InterCoSetting { RecordStatus = status });
            this.company.Set<PirInterCoDetail>().Add(new PirInterCoDetail { RecordStatus = status });
        }
    }

    [Theory]
    [InlineData(typeof(ZenriRioLtd_NominalPeriodEndProcess), new[] { 0, 1 }, new[] { 0, 2, 1 })]
    [InlineData(typeof(ZenriRioLtd_PurchasePeriodEndProcess), new[] { 0, 2, 1 }, new[] { 0, 1 })]
    public void PeriodEndPurgesDeletedRecordsOfItsOwnTable(Type dip, int[] interCoSettings, int[] pirInterCoDetails)
    {
        Assert.True(this.Execute(dip).Success);
        Assert.Equal(interCoSettings, this.company.Set<InterCoSetting>().Select(r => r.RecordStatus));
        Assert.Equal(pirInterCoDetails, this.company.Set<PirInterCoDetail>().Select(r => r.RecordStatus));
        Assert.Empty(this.company.ExclusiveLocks);
    }

    [Fact]
    public void TableLockedByAnotherProcessFailsAndDeletesNothing()
    {
        this.company.ExclusiveLocks.Add(CompanyTables.InterCoSettings);

        Assert.False(this.Execute(typeof(ZenriRioLtd_NominalPeriodEndProcess)).Success);
        Assert.Equal(3, this.company.Set<InterCoSetting>().Count);
        Assert.Contains("Error: Exception: Table InterCoSettings is locked by another process.", this.core.Log);
        Assert.Equal(new[] { CompanyTables.InterCoSettings }, this.company.ExclusiveLocks);
    }

    private SimpleMessage Execute(Type dip)
    {
        // Cataloguing only the DIP's own assembly means GetExportedValue finds that DIP's single
        // IServerCommand; none or several would throw.
        using var container = new CompositionContainer(new AssemblyCatalog(dip.Assembly));
        return (SimpleMessage)container.GetExportedValue<IServerCommand>().Execute(new CommonRequestHeader { CompanyId = "Z" }, new NamedStringsMessage(), this.core);
    }
}
