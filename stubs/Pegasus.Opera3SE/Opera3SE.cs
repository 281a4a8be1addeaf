/* Stand-in for the Opera 3 SE server and DIP SDK: in memory, only what the DIPs call.
 * Opera's own period-end work and activation check are not rebuilt. */

using Pegasus.Opera3SE.Commands;
using Pegasus.Opera3SE.Data.OperaORM.Company.Context;
using Pegasus.Opera3SE.IMS.Messages;

namespace Pegasus.Opera3SE.IMS.Messages
{
    public class MessageBase { }

    public class SimpleMessage : MessageBase
    {
        public bool Success { get; set; }
    }

    public class NamedStringsMessage : MessageBase { }

    public class CommonRequestHeader
    {
        public string CompanyId { get; set; }
    }
}

namespace Pegasus.Opera3SE.Commands
{
    public interface IServerCommand
    {
        MessageBase Execute(CommonRequestHeader header, MessageBase details, ICoreObjects coreObjects);
    }

    public class ServerCommandAttribute : Attribute
    {
        public string Name, Description, Author, AllowCallerRoles, AllowUserTypes, AllowRunModes, AllowDetailTypes;
        public bool AllowOverride, AllowWhenNotActivated;
    }

    public interface ICoreObjects
    {
        Dictionary<string, CompanyContext> Companies { get; }
        List<string> Log { get; }
    }

    public class CoreObjects : ICoreObjects
    {
        public Dictionary<string, CompanyContext> Companies { get; } = new();
        public List<string> Log { get; } = new();
    }
}

namespace Pegasus.Opera3SE.Data.OperaORM.Company.Models
{
    public class InterCoSetting
    {
        public int RecordStatus { get; set; }
    }

    public class PirInterCoDetail
    {
        public int RecordStatus { get; set; }
    }
}

namespace Pegasus.Opera3SE.Data.OperaORM.Company.Context
{
    public enum CompanyTables
    {
        InterCoSettings,
        PirInterCoDetails
    }

    public class CompanyContext
    {
        private readonly Dictionary<Type, object> records = new();

        public HashSet<CompanyTables> ExclusiveLocks { get; } = new();

        public List<T> Set<T>() => (List<T>)(this.records.TryGetValue(typeof(T), out var list) ? list : this.records[typeof(T)] = new List<T>());
    }
}

namespace Pegasus.Opera3SE.OperaDips.DipUtils
{
    public class BulkUpdateUtil
    {
        public void DeleteRecords<T>(CompanyContext context, Predicate<T> match) => context.Set<T>().RemoveAll(match);
    }
}

namespace Pegasus.Opera3SE.OperaDips.DipCore
{
    public abstract class PeriodEndProcess
    {
        private readonly List<CompanyTables> lockedByThisRun = new();

        public CommonRequestHeader RequestHeader { get; set; }
        public NamedStringsMessage MessageDetails { get; set; }
        public ICoreObjects CoreObjects { get; set; }
        public abstract string ProcessName { get; }
        public string TargetCompanyId => this.RequestHeader.CompanyId;
        public CompanyContext TargetCompanyContext { get; set; }
        public List<CompanyTables> ExclusiveLocksTargetCompanyTablesList { get; } = new();

        public void Initialise()
        {
            this.ExclusiveLocksTargetCompanyTablesList.Clear();
            this.SetExclusiveCompanyTablesList();
        }

        public void StartProcessing()
        {
            this.TargetCompanyContext = this.CoreObjects.Companies[this.TargetCompanyId];
            foreach (var table in this.ExclusiveLocksTargetCompanyTablesList)
            {
                if (!this.TargetCompanyContext.ExclusiveLocks.Add(table))
                {
                    throw new InvalidOperationException("Table " + table + " is locked by another process.");
                }

                this.lockedByThisRun.Add(table);
            }

            this.RunPeriodEnd();
        }

        public void Clean()
        {
            this.TargetCompanyContext?.ExclusiveLocks.ExceptWith(this.lockedByThisRun);
            this.lockedByThisRun.Clear();
        }

        public void SendFinalProgress(bool success, string message) => this.CoreObjects.Log.Add((success ? "Done: " : "Failed: ") + message);

        public void LogAudit(string message) => this.CoreObjects.Log.Add("Audit: " + message);

        public void LogError(string message) => this.CoreObjects.Log.Add("Error: " + message);

        protected virtual void SetExclusiveCompanyTablesList() { }

        protected abstract void RunPeriodEnd();
    }
}

namespace Pegasus.Opera3SE.OperaDips.DipCore.Nominal.PeriodEnd
{
    public class NominalPeriodEndProcess : PeriodEndProcess
    {
        public override string ProcessName => "Nominal Period End";

        protected override void RunPeriodEnd() => this.PackTables();

        protected virtual void PackTables() { }
    }
}

namespace Pegasus.Opera3SE.OperaDips.DipCore.Purchase.PeriodEnd
{
    public class PurchasePeriodEndProcess : PeriodEndProcess
    {
        public override string ProcessName => "Purchase Period End";

        protected override void RunPeriodEnd() => this.TidyPIR();

        protected virtual void TidyPIR() { }
    }
}
