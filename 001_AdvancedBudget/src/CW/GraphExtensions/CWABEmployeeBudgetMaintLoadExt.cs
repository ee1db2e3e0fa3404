using AdvancedBudget.Common.DAC;
using AdvancedBudget.Common.Extensions;
using AdvancedBudget.CW.DAC;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.CW.Helpers;
using AdvancedBudget.CW.Services;
using AdvancedBudget.GL.CacheExtensions;
using AdvancedBudget.GL.DAC;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PX.Objects.GL;

namespace AdvancedBudget.CW.GraphExtensions
{
  /// <summary>
  /// Loads the employee budget's distributions into general-ledger budget lines and tracks each
  /// amount with CWABBudgetDistributionMapping rows.
  /// </summary>
  public class CWABEmployeeBudgetMaintLoadExt : PXGraphExtension<CWABEmployeeBudgetMaintDistributionsExt, CWABEmployeeBudgetMaint>
  {
    public SelectFrom<CWABBudgetDistributionMapping>.View CWABBudgetDistributionMapping;
    private LoadToBudgetService loadToBudgetService;
    public PXAction<CWABEmployeeBudget> CWABLoadToBudget;

    public override void Initialize() => this.loadToBudgetService = new LoadToBudgetService((PXGraph) this.Base);

    [PXProcessButton]
    [PXUIField(DisplayName = "Load To Budget", MapEnableRights = PXCacheRights.Select, MapViewRights = PXCacheRights.Select)]
    public virtual IEnumerable cWABLoadToBudget(PXAdapter adapter)
    {
      // Distributions and their matching budget lines are read before validation so the prompt can
      // list any manual lines that would be overridden.
      List<CWABEmployeeBudgetDistribution> distributions = ((PXSelectBase<CWABEmployeeBudgetDistribution>) this.Base1.CWABDistributions).SelectMain().ToList<CWABEmployeeBudgetDistribution>();
      GLBudgetEntry budgetGraph = LoadToBudgetService.PrepareBudgetGraph(((PXSelectBase<CWABEmployeeBudget>) this.Base.EmployeeBudgets).Current.FiscalYear, ((PXSelectBase<CWABEmployeeBudget>) this.Base.EmployeeBudgets).Current.LedgerId);
      IEnumerable<int?> nullables = distributions.Select<CWABEmployeeBudgetDistribution, int?>((Func<CWABEmployeeBudgetDistribution, int?>) (dist => dist.BranchId));
      List<GLBudgetLine> budgetLines = LoadToBudgetService.GetBudgetLines(budgetGraph, nullables);
      // A line that matches several distributions is added once for each of them, so the list can
      // hold duplicates.
      budgetLines = this.GetEmployeeBudgetLines(distributions, (IReadOnlyCollection<GLBudgetLine>) budgetLines);
      // Validation and the user prompt run on the request. Only the loading itself runs as a long
      // operation, on a new graph instance whose current budget is copied from this one.
      if (this.ValidateEmployeeBudget((IEnumerable<CWABEmployeeBudgetDistribution>) distributions, (IReadOnlyCollection<GLBudgetLine>) budgetLines))
        PXLongOperation.StartOperation((PXGraph) this.Base, (PXToggleAsyncDelegate) (() =>
        {
          CWABEmployeeBudgetMaint instance = PXGraph.CreateInstance<CWABEmployeeBudgetMaint>();
          CWABEmployeeBudgetMaintLoadExt extension = ((PXGraph) instance).GetExtension<CWABEmployeeBudgetMaintLoadExt>();
          ((PXSelectBase<CWABEmployeeBudget>) instance.EmployeeBudgets).Current = ((PXSelectBase<CWABEmployeeBudget>) this.Base.EmployeeBudgets).Current;
          // budgetGraph, budgetLines and distributions are captured from the request and used
          // inside the operation.
          extension.PerformLoadToBudget(budgetGraph, (ICollection<GLBudgetLine>) budgetLines, distributions);
        }));
      return adapter.Get();
    }

    [PXOverride]
    public void Persist(Action defaultPersist)
    {
      // The base save runs first. The mapping cache is then saved on its own in the order update,
      // delete, insert. Clearing the cache and the query cache afterwards makes later reads of
      // mappings come from the database.
      defaultPersist();
      if (!((PXSelectBase) this.CWABBudgetDistributionMapping).Cache.IsInsertedUpdatedDeleted)
        return;
      ((PXSelectBase) this.CWABBudgetDistributionMapping).Cache.Persist(PXDBOperation.Update);
      ((PXSelectBase) this.CWABBudgetDistributionMapping).Cache.Persist(PXDBOperation.Delete);
      ((PXSelectBase) this.CWABBudgetDistributionMapping).Cache.Persist(PXDBOperation.Insert);
      ((PXSelectBase) this.CWABBudgetDistributionMapping).Cache.Clear();
      ((PXSelectBase) this.CWABBudgetDistributionMapping).Cache.ClearQueryCache();
    }

    protected virtual void _(Events.RowSelected<CWABEmployeeBudget> args)
    {
      if (args.Row == null)
        return;
      // Status is trimmed because it may come back padded. A Loaded budget disables the load
      // action.
      int num = args.Row.Status.TrimEnd() == "Loaded" ? 0 : 1;
      ((PXAction) this.CWABLoadToBudget).SetEnabled(num != 0);
    }

    protected virtual void _(Events.RowDeleting<CWABEmployeeBudgetDistribution> args)
    {
      CWABBudgetDistributionMapping budgetDistribution = this.GetBudgetDistributionMappingByRefNote((Guid?) args.Row.NoteId);
      if (budgetDistribution == null)
        return;
      GLBudgetLine budgetLineByNoteId = this.loadToBudgetService.GetBudgetLineByNoteId(budgetDistribution.SourceNoteId);
      if (budgetLineByNoteId == null)
        return;
      CWABGLBudgetLineExt extension = PXCache<GLBudgetLine>.GetExtension<CWABGLBudgetLineExt>((GLBudgetLine) budgetLineByNoteId);
      string str;
      if (extension == null)
      {
        str = (string) null;
      }
      else
      {
        string usrCwabStatus = extension.UsrCWABStatus;
        str = usrCwabStatus != null ? usrCwabStatus.TrimEnd() : (string) null;
      }
      // Deletion is blocked only when the related line has a status other than On Hold. A line
      // with no extension or no status does not block it.
      if (!(str == "On Hold") && extension?.UsrCWABStatus?.TrimEnd() != null)
        throw new PXException("Related budget line is not in On Hold status.");
    }

    protected virtual void _(Events.RowDeleted<CWABEmployeeBudgetDistribution> args) => this.MarkMappingAsDeleted(args.Row?.NoteId, "EmployeeBudget");

    protected virtual void _(Events.RowDeleted<CWABEmployeeBudgetDistributionDetail> args) => this.MarkMappingAsDeleted(args.Row?.NoteId, "EmployeeBudgetDetail");

    /// <summary>
    /// Any change to a distribution sets its status to Updated.
    /// </summary>
    protected virtual void _(Events.RowUpdating<CWABEmployeeBudgetDistribution> args) => args.Row.Status = "Updated";

    /// <summary>
    /// Editing a Loaded budget puts it back to In Process, which enables the load action again.
    /// </summary>
    protected virtual void _(Events.RowUpdated<CWABEmployeeBudget> args)
    {
      if (args.Row == null)
        return;
      this.UpdateEmployeeBudgetStatus(args.Row);
    }

    private void PerformLoadToBudget(
      GLBudgetEntry budgetGraph,
      ICollection<GLBudgetLine> budgetLines,
      List<CWABEmployeeBudgetDistribution> distributions)
    {
      IEnumerable<Guid?> distributionNoteIds = distributions.Select<CWABEmployeeBudgetDistribution, Guid?>((Func<CWABEmployeeBudgetDistribution, Guid?>) (distribution => distribution.NoteId));
      List<CWABEmployeeBudgetDistributionDetail> distributionDetails = this.GetDistributionDetails(distributionNoteIds);
      // Mappings flagged as deleted are cleaned first, so that amounts from removed distributions
      // are taken off or their lines removed before any new amounts are added.
      budgetLines.ForEach<GLBudgetLine>((Action<GLBudgetLine>) (line => this.CleanExistingMappings(line, budgetGraph)));
      IEnumerable<int?> nullables = distributions.Select<CWABEmployeeBudgetDistribution, int?>((Func<CWABEmployeeBudgetDistribution, int?>) (dist => dist.BranchId));
      // The budget lines are read again because the cleanup above may have deleted some of them;
      // the list passed in would still hold those rows.
      budgetLines = LoadToBudgetService.GetBudgetLines(budgetGraph, nullables);
      distributions.ForEach((Action<CWABEmployeeBudgetDistribution>) (distribution => this.ProcessDistribution((ICollection<GLBudgetLine>) budgetLines, distribution, (IReadOnlyCollection<CWABEmployeeBudgetDistributionDetail>) distributionDetails, budgetGraph)));
      ((PXGraph) budgetGraph).Persist();
      ((PXSelectBase) this.Base.EmployeeBudgets).Cache.SetValue<CWABEmployeeBudget.status>((object) ((PXSelectBase<CWABEmployeeBudget>) this.Base.EmployeeBudgets).Current, (object) "Loaded");
      ((PXSelectBase) this.Base.EmployeeBudgets).Cache.PersistUpdated((object) ((PXSelectBase<CWABEmployeeBudget>) this.Base.EmployeeBudgets).Current);
    }

    private List<GLBudgetLine> GetEmployeeBudgetLines(
      IEnumerable<CWABEmployeeBudgetDistribution> distributions,
      IReadOnlyCollection<GLBudgetLine> budgetLines)
    {
      List<GLBudgetLine> employeeBudgetLines = new List<GLBudgetLine>();
      using (IEnumerator<CWABEmployeeBudgetDistribution> enumerator = distributions.GetEnumerator())
      {
        while (((IEnumerator) enumerator).MoveNext())
        {
          CWABEmployeeBudgetDistribution distribution = enumerator.Current;
          employeeBudgetLines.AddRange(budgetLines.Where<GLBudgetLine>((Func<GLBudgetLine, bool>) (line => this.DoesLineAccordToEmployeeBudget(line, distribution))));
        }
      }
      return employeeBudgetLines;
    }

    private void CleanExistingMappings(GLBudgetLine budgetLine, GLBudgetEntry budgetGraph)
    {
      List<CWABBudgetDistributionMapping> deletedMappings = new List<CWABBudgetDistributionMapping>();
      // Only rows whose WasDeleted is explicitly true are picked; null counts as not deleted.
      List<CWABBudgetDistributionMapping> list = this.GetBudgetDistributionMappingsBySourceNote(budgetLine.NoteID).Where<CWABBudgetDistributionMapping>((Func<CWABBudgetDistributionMapping, bool>) (mapping => mapping.WasDeleted.GetValueOrDefault() & mapping.WasDeleted.HasValue)).ToList<CWABBudgetDistributionMapping>();
      // For each deleted mapping, this also collects the mappings whose source is the deleted
      // mapping's ref note, so that dependent rows are removed with it.
      list.ForEach((Action<CWABBudgetDistributionMapping>) (line => deletedMappings.AddRange((IEnumerable<CWABBudgetDistributionMapping>) this.GetBudgetDistributionMappingsBySourceNote(line.RefNoteId))));
      deletedMappings.AddRange((IEnumerable<CWABBudgetDistributionMapping>) list);
      list.ForEach((Action<CWABBudgetDistributionMapping>) (deletedLine => this.CleanExistingMapping(budgetLine, budgetGraph, (IEnumerable<CWABBudgetDistributionMapping>) new[] { deletedLine })));
      ((PXSelectBase) this.CWABBudgetDistributionMapping).Cache.DeleteAll(deletedMappings);
      ((PXSelectBase) this.CWABBudgetDistributionMapping).Cache.Persist(PXDBOperation.Delete);
    }

    private void CleanExistingMapping(
      GLBudgetLine budgetLine,
      GLBudgetEntry budgetGraph,
      IEnumerable<CWABBudgetDistributionMapping> deletedLines)
    {
      CWABBudgetDistributionMapping budgetDistributionMapping = deletedLines.FirstOrDefault<CWABBudgetDistributionMapping>((Func<CWABBudgetDistributionMapping, bool>) (line =>
      {
        Guid? sourceNoteId1 = line.SourceNoteId;
        Guid? noteId = budgetLine.NoteID;
        return sourceNoteId1.HasValue == noteId.HasValue && (!sourceNoteId1.HasValue || sourceNoteId1.GetValueOrDefault() == noteId.GetValueOrDefault());
      }));
      if (budgetDistributionMapping == null)
        return;
      this.CleanBudgetLine(budgetGraph, budgetLine, budgetDistributionMapping);
    }

    private void CleanBudgetLine(
      GLBudgetEntry budgetGraph,
      GLBudgetLine budgetLine,
      CWABBudgetDistributionMapping deletedLine)
    {
      IEnumerable<GLBudgetLineDetail> budgetLineDetails = this.loadToBudgetService.GetBudgetLineDetails(budgetLine);
      // If another EmployeeBudget mapping still feeds this line, only the deleted share is taken
      // off. Otherwise the line and all its period allocations are deleted.
      if (this.DoesAnyMappingExist(deletedLine))
      {
        // Only detail-level mappings carry a financial period. Those give the amount to take off
        // each period.
        IEnumerable<CWABBudgetDistributionMapping> deleteDetails = this.GetBudgetDistributionMappingsBySourceNote(deletedLine.SourceNoteId).Where<CWABBudgetDistributionMapping>((Func<CWABBudgetDistributionMapping, bool>) (mapping => !string.IsNullOrEmpty(mapping.FinPeriodId)));
        budgetLineDetails.ForEach<GLBudgetLineDetail>((Action<GLBudgetLineDetail>) (detail => CWABEmployeeBudgetMaintLoadExt.ResetBudgetLineDetail(budgetGraph, detail, deleteDetails)));
        GLBudgetLine glBudgetLine1 = budgetLine;
        decimal? nullable = glBudgetLine1.Amount;
        decimal? amount1 = deletedLine.Value;
        GLBudgetLine glBudgetLine2 = glBudgetLine1;
        decimal? nullable1;
        // If either the line amount or the deleted value is null, the result is null. For example,
        // 1000 minus a deleted value of 300 gives 700. The allocated amount below follows the same
        // rule.
        if (!(nullable.HasValue & amount1.HasValue))
        {
          nullable = new decimal?();
          nullable1 = nullable;
        }
        else
          nullable1 = new decimal?((nullable ?? 0M) - (amount1 ?? 0M));
        glBudgetLine2.Amount = nullable1;
        GLBudgetLine glBudgetLine3 = budgetLine;
        amount1 = glBudgetLine3.AllocatedAmount;
        nullable = deletedLine.Value;
        GLBudgetLine glBudgetLine4 = glBudgetLine3;
        decimal? nullable2;
        if (!(amount1.HasValue & nullable.HasValue))
        {
          nullable = new decimal?();
          nullable2 = nullable;
        }
        else
          nullable2 = new decimal?((amount1 ?? 0M) - (nullable ?? 0M));
        glBudgetLine4.AllocatedAmount = nullable2;
        ((PXSelectBase<GLBudgetLine>) budgetGraph.BudgetArticles).Update(budgetLine);
      }
      else
      {
        ((PXSelectBase) budgetGraph.Allocations).Cache.DeleteAll(budgetLineDetails);
        ((PXSelectBase<GLBudgetLine>) budgetGraph.BudgetArticles).Delete(budgetLine);
      }
    }

    private void ProcessDistribution(
      ICollection<GLBudgetLine> budgetLines,
      CWABEmployeeBudgetDistribution distribution,
      IReadOnlyCollection<CWABEmployeeBudgetDistributionDetail> distributionDetails,
      GLBudgetEntry budgetGraph)
    {
      GLBudgetLine budgetLine = budgetLines.FirstOrDefault<GLBudgetLine>((Func<GLBudgetLine, bool>) (line => this.DoesLineAccordToDistribution(line, distribution)));
      if (budgetLine != null)
      {
        CWABGLBudgetLineExt extension1 = PXCache<GLBudgetLine>.GetExtension<CWABGLBudgetLineExt>(budgetLine);
        // Only lines with no status or with status On Hold are changed. Lines in any other status
        // are skipped without a message.
        if (string.IsNullOrEmpty(extension1.UsrCWABStatus?.TrimEnd()) || extension1.UsrCWABStatus?.TrimEnd() == "On Hold")
        {
          CWABGroupGlBudgetLine extension2 = PXCache<GLBudgetLine>.GetExtension<CWABGroupGlBudgetLine>(budgetLine);
          // Manually entered lines are replaced by a new line. EmployeeBudget lines are
          // recalculated. Lines with any other source type are left alone.
          switch (extension2?.UsrCWABSourceType)
          {
            case "Manually":
              // The replacement line is added to the list, so later distributions with the same
              // key find it.
              budgetLines.Add(this.ReplaceBudgetLine(budgetLine, distributionDetails, distribution, budgetGraph));
              break;
            case "EmployeeBudget":
              this.CalculateBudgetLine(budgetGraph, distributionDetails, distribution, budgetLine);
              break;
          }
        }
      }
      else
      {
        IEnumerable<CWABEmployeeBudgetDistributionDetail> distributionDetails1 = distributionDetails.Where<CWABEmployeeBudgetDistributionDetail>((Func<CWABEmployeeBudgetDistributionDetail, bool>) (detail =>
        {
          Guid? refNoteId1 = detail.RefNoteId;
          Guid? noteId = distribution.NoteId;
          return refNoteId1.HasValue == noteId.HasValue && (!refNoteId1.HasValue || refNoteId1.GetValueOrDefault() == noteId.GetValueOrDefault());
        }));
        // The new line is added to the list so that a later distribution with the same branch,
        // account and subaccount updates it instead of creating a second line.
        budgetLines.Add(this.CreateNewBudgetLine(budgetGraph, distribution, distributionDetails1));
      }
    }

    private void CalculateBudgetLine(
      GLBudgetEntry budgetGraph,
      IReadOnlyCollection<CWABEmployeeBudgetDistributionDetail> distributionDetails,
      CWABEmployeeBudgetDistribution distribution,
      GLBudgetLine budgetLine)
    {
      decimal? budgetAmount = this.GetBudgetAmount(distribution, budgetLine);
      this.loadToBudgetService.UpdateBudgetLine(budgetGraph, budgetLine, budgetAmount, "EmployeeBudget");
      this.loadToBudgetService.InsertBudgetDistributionMapping(budgetLine.NoteID, (Guid?) distribution.NoteId, "EmployeeBudget", distribution.Amount, new decimal?());
      IEnumerable<GLBudgetLineDetail> budgetLineDetails = this.loadToBudgetService.GetBudgetLineDetails(budgetLine, budgetGraph, distribution.AccountId, distribution.SubaccountId, distribution.BranchId);
      budgetLineDetails.ForEach<GLBudgetLineDetail>((Action<GLBudgetLineDetail>) (budgetLineDetail => this.UpdateBudgetLineDetail(budgetGraph, distributionDetails, (BaseCache) distribution, budgetLineDetail)));
      // The distribution status is saved right away, apart from the budget graph's save.
      distribution.Status = "Load";
      ((PXSelectBase<CWABEmployeeBudgetDistribution>) this.Base1.CWABDistributions).Update(distribution);
      ((PXSelectBase) this.Base1.CWABDistributions).Cache.PersistUpdated((object) distribution);
    }

    private GLBudgetLine ReplaceBudgetLine(
      GLBudgetLine budgetLine,
      IEnumerable<CWABEmployeeBudgetDistributionDetail> distributionDetails,
      CWABEmployeeBudgetDistribution distribution,
      GLBudgetEntry budgetGraph)
    {
      this.loadToBudgetService.DeleteBudgetLine(budgetGraph, budgetLine);
      return this.CreateNewBudgetLine(budgetGraph, distribution, distributionDetails.Where<CWABEmployeeBudgetDistributionDetail>((Func<CWABEmployeeBudgetDistributionDetail, bool>) (detail =>
      {
        Guid? refNoteId1 = detail.RefNoteId;
        Guid? noteId = distribution.NoteId;
        return refNoteId1.HasValue == noteId.HasValue && (!refNoteId1.HasValue || refNoteId1.GetValueOrDefault() == noteId.GetValueOrDefault());
      })));
    }

    private void UpdateBudgetLineDetail(
      GLBudgetEntry budgetGraph,
      IEnumerable<CWABEmployeeBudgetDistributionDetail> distributionDetails,
      BaseCache distribution,
      GLBudgetLineDetail budgetLineDetail)
    {
      CWABEmployeeBudgetDistributionDetail distributionDetail = distributionDetails.FirstOrDefault<CWABEmployeeBudgetDistributionDetail>((Func<CWABEmployeeBudgetDistributionDetail, bool>) (distDetail =>
      {
        Guid? refNoteId1 = distDetail.RefNoteId;
        Guid? noteId = distribution.NoteId;
        return refNoteId1.HasValue == noteId.HasValue && (!refNoteId1.HasValue || refNoteId1.GetValueOrDefault() == noteId.GetValueOrDefault()) && distDetail.FinPeriodId == budgetLineDetail.FinPeriodID;
      }));
      GLBudgetLineDetail glBudgetLineDetail = budgetLineDetail;
      decimal? nullable1 = glBudgetLineDetail.Amount;
      // A matching detail's null value counts as 0. When no detail matches the period, the
      // allocation amount becomes null.
      decimal? nullable3 = distributionDetail != null ? new decimal?(distributionDetail.Value.GetValueOrDefault()) : new decimal?();
      decimal? nullable4;
      if (!(nullable1.HasValue & nullable3.HasValue))
        nullable4 = new decimal?();
      else
        nullable4 = new decimal?((nullable1 ?? 0M) + (nullable3 ?? 0M));
      glBudgetLineDetail.Amount = nullable4;
      ((PXSelectBase<GLBudgetLineDetail>) budgetGraph.Allocations).Update(budgetLineDetail);
      this.loadToBudgetService.InsertBudgetDistributionMapping(distributionDetail?.RefNoteId, distributionDetail?.NoteId, "EmployeeBudgetDetail", distributionDetail?.Value, new decimal?(), distributionDetail?.FinPeriodId);
    }

    private GLBudgetLine CreateNewBudgetLine(
      GLBudgetEntry budgetGraph,
      CWABEmployeeBudgetDistribution distribution,
      IEnumerable<CWABEmployeeBudgetDistributionDetail> distributionDetails)
    {
      ((PXSelectBase<BudgetFilter>) budgetGraph.Filter).Current.BranchID = distribution.BranchId;
      GLBudgetLine budgetLine = this.loadToBudgetService.InsertBudgetLine(budgetGraph, distribution, ((PXSelectBase<CWABEmployeeBudget>) this.Base.EmployeeBudgets).Current.LedgerId, "EmployeeBudget");
      this.loadToBudgetService.InsertBudgetDistributionMapping(budgetLine.NoteID, (Guid?) distribution.NoteId, "EmployeeBudget", distribution.Amount, new decimal?());
      distributionDetails.ForEach((Action<CWABEmployeeBudgetDistributionDetail>) (distributionDetail => this.InsertBudgetLineDetail(budgetGraph, budgetLine, (CWABDistributionDetailEntityBase) distributionDetail)));
      // The distribution status is saved right away, apart from the budget graph's save.
      distribution.Status = "Load";
      ((PXSelectBase<CWABEmployeeBudgetDistribution>) this.Base1.CWABDistributions).Update(distribution);
      ((PXSelectBase) this.Base1.CWABDistributions).Cache.PersistUpdated((object) distribution);
      return budgetLine;
    }

    private void UpdateEmployeeBudgetStatus(CWABEmployeeBudget employeeBudget)
    {
      if (!(employeeBudget.Status.TrimEnd() == "Loaded"))
        return;
      ((PXSelectBase<CWABEmployeeBudget>) this.Base.EmployeeBudgets).Current.Status = "In Process";
    }

    private bool DoesLineAccordToEmployeeBudget(
      GLBudgetLine line,
      CWABEmployeeBudgetDistribution distribution)
    {
      IEnumerable<CWABBudgetDistributionMapping> sourceMappings = this.GetSourceMappings(line);
      // A line belongs to the employee budget if its keys match the distribution, or if any of its
      // mappings refers to this distribution or to the budget header. The header case covers
      // mappings moved there on delete.
      return this.DoesLineAccordToDistribution(line, distribution) || sourceMappings.Any<CWABBudgetDistributionMapping>((Func<CWABBudgetDistributionMapping, bool>) (mapping =>
      {
        Guid? refNoteId1 = mapping.RefNoteId;
        Guid? noteId = distribution.NoteId;
        if (refNoteId1.HasValue == noteId.HasValue && (!refNoteId1.HasValue || refNoteId1.GetValueOrDefault() == noteId.GetValueOrDefault()))
          return true;
        noteId = mapping.RefNoteId;
        Guid? nullable = ((PXSelectBase<CWABEmployeeBudget>) this.Base.EmployeeBudgets).Current.NoteId;
        return !noteId.HasValue == !nullable.HasValue && (!noteId.HasValue || noteId.GetValueOrDefault() == nullable.GetValueOrDefault());
      }));
    }

    private bool DoesLineAccordToDistribution(
      GLBudgetLine line,
      CWABEmployeeBudgetDistribution distribution)
    {
      int? branchId1 = line.BranchID;
      int? branchId2 = distribution.BranchId;
      // Keys are equal only when both are null or both hold the same value. A null branch, account
      // or subaccount therefore matches only null.
      if (!(branchId1.GetValueOrDefault() == branchId2.GetValueOrDefault() & branchId1.HasValue == branchId2.HasValue))
        return false;
      int? accountId = line.AccountID;
      int? nullable = distribution.AccountId;
      if (!(accountId.GetValueOrDefault() == nullable.GetValueOrDefault() & accountId.HasValue == nullable.HasValue))
        return false;
      int? subId = line.SubID;
      nullable = distribution.SubaccountId;
      if (!(subId.GetValueOrDefault() == nullable.GetValueOrDefault() & subId.HasValue == nullable.HasValue))
        return false;
      subId = line.LedgerID;
      nullable = ((PXSelectBase<CWABEmployeeBudget>) this.Base.EmployeeBudgets).Current.LedgerId;
      // Ledger and financial year come from the current employee budget, not from the
      // distribution.
      return subId.GetValueOrDefault() == nullable.GetValueOrDefault() & subId.HasValue == nullable.HasValue && line.FinYear == ((PXSelectBase<CWABEmployeeBudget>) this.Base.EmployeeBudgets).Current.FiscalYear;
    }

    private void InsertBudgetLineDetail(
      GLBudgetEntry budgetGraph,
      GLBudgetLine budgetLine,
      CWABDistributionDetailEntityBase distributionDetail)
    {
      GLBudgetLineDetail instance = LoadToBudgetService.CreateBudgetLineDetail(budgetLine, distributionDetail.Value, distributionDetail.FinPeriodId);
      ((PXSelectBase<GLBudgetLineDetail>) budgetGraph.Allocations).Insert(instance);
      this.loadToBudgetService.InsertBudgetDistributionMapping(distributionDetail.RefNoteId, (Guid?) distributionDetail.NoteId, "EmployeeBudgetDetail", distributionDetail.Value, new decimal?(), distributionDetail.FinPeriodId);
    }

    private List<CWABEmployeeBudgetDistributionDetail> GetDistributionDetails(
      IEnumerable<Guid?> distributionNoteIds)
    {
      // All details for the given distributions are fetched in one query, using the note ids as an
      // IN list.
      return SelectFrom<CWABEmployeeBudgetDistributionDetail>.Where<CWABDistributionDetailEntityBase.refNoteId.IsIn<P.AsGuid>>.View.Select((PXGraph) this.Base, new object[]
      {
        distributionNoteIds.ToArray<Guid?>()
      }).FirstTableItems.ToList<CWABEmployeeBudgetDistributionDetail>();
    }

    /// <summary>
    /// The inner join keeps only mappings whose source budget line still exists.
    /// </summary>
    private IEnumerable<CWABBudgetDistributionMapping> GetSourceMappings(GLBudgetLine budgetLine) => SelectFrom<CWABBudgetDistributionMapping>.InnerJoin<GLBudgetLine>.On<GLBudgetLine.noteID.IsEqual<CWABBudgetDistributionMapping.sourceNoteId>>.Where<CWABBudgetDistributionMapping.sourceNoteId.IsEqual<P.AsGuid>>.View.Select((PXGraph) this.Base, new object[]
    {
      budgetLine.NoteID
    }).FirstTableItems.ToList<CWABBudgetDistributionMapping>();

    private bool ValidateEmployeeBudget(
      IEnumerable<CWABEmployeeBudgetDistribution> distributions,
      IReadOnlyCollection<GLBudgetLine> budgetLines)
    {
      // The remaining FTE must round to zero at two decimals. Otherwise the load stops with an
      // error before anything is changed.
      if (DecimalHelper.Round(((PXSelectBase<CWABEmployeeBudget>) this.Base.EmployeeBudgets).Current.RemainingFte, 2) != 0M)
        throw new PXException("Remaining FTE doesn't equal to 0");
      List<GLBudgetLine> list = new List<GLBudgetLine>();
      using (IEnumerator<CWABEmployeeBudgetDistribution> enumerator = distributions.GetEnumerator())
      {
        while (((IEnumerator) enumerator).MoveNext())
        {
          CWABEmployeeBudgetDistribution distribution = enumerator.Current;
          GLBudgetLine glBudgetLine = budgetLines.FirstOrDefault<GLBudgetLine>((Func<GLBudgetLine, bool>) (line => this.DoesLineAccordToDistribution(line, distribution)));
          if (glBudgetLine != null)
          {
            CWABGroupGlBudgetLine extension = PXCache<GLBudgetLine>.GetExtension<CWABGroupGlBudgetLine>(glBudgetLine);
            if (extension.UsrCWABSourceType == "Manually")
              list.Add(glBudgetLine);
          }
        }
      }
      // The user is asked only when at least one matching line was entered manually. With none,
      // loading goes ahead without a prompt.
      return !list.Any<GLBudgetLine>() || this.DoesUserConfirmOperation((IReadOnlyCollection<GLBudgetLine>) list);
    }

    private bool DoesUserConfirmOperation(IReadOnlyCollection<GLBudgetLine> lines)
    {
      IEnumerable<object> linePairs = this.GetLinePairs(lines);
      string message = CWABEmployeeBudgetMaintLoadExt.GetValidationMessage(linePairs);
      // Ask raises a dialog and the action runs again once the user answers, so everything before
      // this point is computed again on that second run.
      WebDialogResult webDialogResult = this.CWABBudgetDistributionMapping.Ask("Warning", message, MessageButtons.OKCancel, MessageIcon.Warning);
      return webDialogResult.IsPositive();
    }

    private void MarkMappingAsDeleted(Guid? noteId, string type)
    {
      CWABBudgetDistributionMapping budgetDistribution = this.GetBudgetDistributionMappingByRefNote(noteId);
      if (budgetDistribution == null)
        return;
      // The copy is taken before the delete so that a replacement row can be inserted with
      // WasDeleted set. CleanExistingMappings later looks for that flag.
      CWABBudgetDistributionMapping instance = PXCache<CWABBudgetDistributionMapping>.CreateCopy(budgetDistribution);
      ((PXSelectBase<CWABBudgetDistributionMapping>) this.CWABBudgetDistributionMapping).Delete(budgetDistribution);
      instance.WasDeleted = new bool?(true);
      // For a distribution mapping, RefNoteId is pointed at the employee budget header. For a
      // detail mapping, SourceNoteId is pointed at it instead. This keeps the row findable once
      // its source row is gone.
      if (type == "EmployeeBudget")
        instance.RefNoteId = ((PXSelectBase<CWABEmployeeBudget>) this.Base.EmployeeBudgets).Current.NoteId;
      else if (type == "EmployeeBudgetDetail")
        instance.SourceNoteId = ((PXSelectBase<CWABEmployeeBudget>) this.Base.EmployeeBudgets).Current.NoteId;
      ((PXSelectBase<CWABBudgetDistributionMapping>) this.CWABBudgetDistributionMapping).Insert(instance);
    }

    private IEnumerable<object> GetLinePairs(IReadOnlyCollection<GLBudgetLine> lines)
    {
      IEnumerable<Account> first = SelectFrom<Account>.Where<Account.accountID.IsIn<P.AsInt>>.View.Select((PXGraph) this.Base, new object[]
      {
        lines.Select<GLBudgetLine, int?>((Func<GLBudgetLine, int?>) (line => line.AccountID)).ToArray<int?>()
      }).FirstTableItems;
      IEnumerable<Sub> second = SelectFrom<Sub>.Where<Sub.subID.IsIn<P.AsInt>>.View.Select((PXGraph) this.Base, new object[]
      {
        lines.Select<GLBudgetLine, int?>((Func<GLBudgetLine, int?>) (line => line.SubID)).ToArray<int?>()
      }).FirstTableItems;
      // Each line is turned into an account code and subaccount code pair for the warning text. A
      // code is null when no matching record is found.
      return lines.Select<GLBudgetLine, object>((Func<GLBudgetLine, object>) (line => new
      {
        Account = first.FirstOrDefault<Account>((Func<Account, bool>) (account => account.AccountID.GetValueOrDefault() == line.AccountID.GetValueOrDefault() && account.AccountID.HasValue == line.AccountID.HasValue))?.AccountCD,
        Sub = second.FirstOrDefault<Sub>((Func<Sub, bool>) (sub => sub.SubID.GetValueOrDefault() == line.SubID.GetValueOrDefault() && sub.SubID.HasValue == line.SubID.HasValue))?.SubCD
      }));
    }

    private decimal? GetBudgetAmount(
      CWABEmployeeBudgetDistribution distribution,
      GLBudgetLine budgetLine)
    {
      // Adds this distribution's amount to the stored values of every other mapping on the same
      // budget line. Mappings that point to this distribution are left out, so a reload does not
      // count it twice. For example, other mappings of 400 and 250 plus a distribution amount of
      // 300 give 950.
      List<CWABBudgetDistributionMapping> list = this.GetBudgetDistributionMappingsBySourceNote(budgetLine.NoteID).Where<CWABBudgetDistributionMapping>((Func<CWABBudgetDistributionMapping, bool>) (map =>
      {
        Guid? refNoteId1 = map.RefNoteId;
        Guid? noteId = distribution.NoteId;
        if (refNoteId1.HasValue != noteId.HasValue)
          return true;
        return refNoteId1.HasValue && refNoteId1.GetValueOrDefault() != noteId.GetValueOrDefault();
      })).ToList<CWABBudgetDistributionMapping>();
      // Sum skips null values and gives 0 for an empty list. The result has no value only when the
      // distribution amount is null.
      decimal? nullable1 = list.Sum<CWABBudgetDistributionMapping>((Func<CWABBudgetDistributionMapping, Decimal?>) (mapping => mapping.Value));
      decimal? amount = distribution.Amount;
      decimal? budgetAmount;
      if (!(nullable1.HasValue & amount.HasValue))
      {
        nullable1 = new decimal?();
        budgetAmount = nullable1;
      }
      else
        budgetAmount = new decimal?((nullable1 ?? 0M) + (amount ?? 0M));
      return budgetAmount;
    }

    private CWABBudgetDistributionMapping GetBudgetDistributionMappingByRefNote(
      Guid? refNoteId)
    {
      // The first mapping found for the ref note is returned, or null when there is none.
      return (CWABBudgetDistributionMapping) SelectFrom<CWABBudgetDistributionMapping>.Where<CWABBudgetDistributionMapping.refNoteId.IsEqual<P.AsGuid>>.View.Select((PXGraph) this.Base, new object[]
      {
        refNoteId
      });
    }

    private IEnumerable<CWABBudgetDistributionMapping> GetBudgetDistributionMappingsBySourceNote(
      Guid? sourceNoteId)
    {
      return SelectFrom<CWABBudgetDistributionMapping>.Where<CWABBudgetDistributionMapping.sourceNoteId.IsEqual<P.AsGuid>>.View.Select((PXGraph) this.Base, new object[]
      {
        sourceNoteId
      }).FirstTableItems;
    }

    /// <summary>
    /// Looks for another EmployeeBudget mapping on the same source line, leaving out the mapping
    /// being removed.
    /// </summary>
    private bool DoesAnyMappingExist(CWABBudgetDistributionMapping deletedLine) => SelectFrom<CWABBudgetDistributionMapping>.Where<CWABBudgetDistributionMapping.sourceNoteId.IsEqual<P.AsGuid>.And<CWABBudgetDistributionMapping.noteId.IsNotEqual<P.AsGuid>>.And<CWABBudgetDistributionMapping.type.IsEqual<P.AsString>>>.View.Select((PXGraph) this.Base, new object[]
    {
      deletedLine.SourceNoteId,
      deletedLine.NoteId,
      "EmployeeBudget"
    }).Any<PXResult<CWABBudgetDistributionMapping>>();

    private static string GetValidationMessage(IEnumerable<object> linePairs)
    {
      StringBuilder stringBuilder = new StringBuilder();
      linePairs.ForEach<object>((Action<object>) (line =>
      {
        dynamic pair = line;
        stringBuilder.AppendFormat(string.Format("{0}-{1} ", (object) pair.Account, (object) pair.Sub));
      }));
      // For example, lines 6000/A and 6100/B produce "6000-A 6100-B " inside the sentence.
      return $"There already exists a Budget Line for {stringBuilder} pair. It will be overridden by the data being loaded. Do you want to continue?";
    }

    private static void ResetBudgetLineDetail(
      GLBudgetEntry budgetGraph,
      GLBudgetLineDetail detail,
      IEnumerable<CWABBudgetDistributionMapping> deleteDetails)
    {
      GLBudgetLineDetail glBudgetLineDetail = detail;
      decimal? nullable1 = glBudgetLineDetail.Amount;
      // A period with no matching mapping has 0 taken off, so its amount stays the same.
      decimal deletedValue = (deleteDetails.FirstOrDefault<CWABBudgetDistributionMapping>((Func<CWABBudgetDistributionMapping, bool>) (mapping => mapping.FinPeriodId == detail.FinPeriodID))?.Value).GetValueOrDefault();
      decimal? nullable2;
      if (!nullable1.HasValue)
        nullable2 = new decimal?();
      else
        nullable2 = new decimal?(nullable1.GetValueOrDefault() - deletedValue);
      glBudgetLineDetail.Amount = nullable2;
      ((PXSelectBase<GLBudgetLineDetail>) budgetGraph.Allocations).Update(detail);
    }
  }
}
