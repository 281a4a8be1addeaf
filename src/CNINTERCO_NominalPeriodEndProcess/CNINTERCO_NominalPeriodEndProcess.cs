using Pegasus.Opera3SE.Commands;
using Pegasus.Opera3SE.Data.OperaORM.Company.Context;
using Pegasus.Opera3SE.Data.OperaORM.Company.Models;
using Pegasus.Opera3SE.IMS.Messages;
using Pegasus.Opera3SE.OperaDips.DipCore.Nominal.PeriodEnd;
using Pegasus.Opera3SE.OperaDips.DipUtils;
using System;
using System.ComponentModel.Composition;

/* For use when replacing a standard Opera command and all clients will be using it
 * Otherwise prefer to create a bespoke command to call on a button EG BespokeCustomerBalanceReport */

namespace CNINTERCO_NominalPeriodEndProcess
{
    //WARNING There can only be one export per Dip
    [Export(typeof(IServerCommand))]
    [ServerCommand(Name = "NominalPeriodEndProcess",
        Description = "ZenriRioLtd subclass of NominalPeriodEndProcess",
        Author = "ZenriRioLtd",
        AllowCallerRoles = "ClientDLL",
        AllowUserTypes = "Opera",
        AllowRunModes = "Async,Planned",
        AllowDetailTypes = "NamedStringsMessage",
        AllowOverride = true,
        AllowWhenNotActivated = false)]
    public class ZenriRioLtd_NominalPeriodEndProcess : NominalPeriodEndProcess, IServerCommand
    {
        public string BespokeInformation { get; set; } = string.Empty;

        /// <summary>
        /// Returns Success true only if every step in the try completes. Any exception is logged
        /// and reported as failed progress, and is never rethrown, so callers see only Success
        /// false.
        /// </summary>
        public MessageBase Execute(CommonRequestHeader header,  MessageBase details, ICoreObjects coreObjects)
        {
            var result = new SimpleMessage();
            this.RequestHeader = header;
            // Details of any other message type throw here, before the try, so no final progress
            // is sent and Clean does not run.
            this.MessageDetails = (NamedStringsMessage)details;
            this.CoreObjects = coreObjects;

            this.Initialise();
            try
            {
                this.StartProcessing();

                this.SendFinalProgress(true, "Finished " + this.ProcessName);
                this.Clean();
                result.Success = true;
                this.LogAudit("Finished " + this.ProcessName + " for CompanyId " + this.TargetCompanyId + ".");
            }
            catch (Exception ex)
            {
                this.LogError("Exception: " + ex.Message);

                this.SendFinalProgress(false, "Exception occurred. Please check error logs.");
                // Clean runs on the failure path as well as after success.
                this.Clean();

            }

            return result;
        }

        protected override void SetExclusiveCompanyTablesList()
        {
            base.SetExclusiveCompanyTablesList();
            // Base locks are kept by calling base first. InterCoSettings must be locked
            // exclusively because PackTables deletes records from it.
            this.ExclusiveLocksTargetCompanyTablesList.Add(CompanyTables.InterCoSettings);
            /* Add tables that WILL have records changed or deleted */
        }

        protected override void PackTables()
        {
            base.PackTables();

            /* Clear deleted records and indicate can pack */
            var bulkUpdateUtil = new Pegasus.Opera3SE.OperaDips.DipUtils.BulkUpdateUtil();
            // Runs only after the base packing has finished, and removes only rows whose
            // RecordStatus is 2.
            bulkUpdateUtil.DeleteRecords<InterCoSetting>(TargetCompanyContext, t => t.RecordStatus == 2);

        }
    }
}
