/*
 * Loads an employee budget's distributions into the general ledger budget for the same ledger and
 * fiscal year, and tracks each loaded amount through distribution mapping rows. The Load To Budget
 * action finds the budget lines the distributions touch, checks that the budget is complete, and
 * asks before overriding manually entered lines. It then hands the work to a long operation that
 * runs on a fresh graph. That operation first reverses mappings flagged as deleted, then inserts,
 * replaces or adds to budget lines per distribution, and finally marks the employee budget Loaded.
 * Row events flag mappings of deleted distributions so the next load can take their amounts back
 * out of the budget.
 */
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
  /// Adds budget loading on top of the distributions extension (Base1), whose CWABDistributions
  /// view supplies the rows being loaded.
  /// </summary>
  public class CWABEmployeeBudgetMaintLoadExt : PXGraphExtension<CWABEmployeeBudgetMaintDistributionsExt, CWABEmployeeBudgetMaint>
  {
    /// <summary>
    /// Mapping rows link a budget line or distribution (source) to the distribution or detail (ref)
    /// whose value went into it, so a later load can subtract that value.
    /// </summary>
    public SelectFrom<CWABBudgetDistributionMapping>.View CWABBudgetDistributionMapping;
    private LoadToBudgetService loadToBudgetService;
    public PXAction<CWABEmployeeBudget> CWABLoadToBudget;

    /// <summary>
    /// The service is built per graph, so the copy of this extension on the long-operation graph
    /// gets its own service.
    /// </summary>
    public override void Initialize() => loadToBudgetService = new LoadToBudgetService(Base);

    [PXProcessButton]
    [PXUIField(DisplayName = "Load To Budget", MapEnableRights = PXCacheRights.Select, MapViewRights = PXCacheRights.Select)]
    public virtual IEnumerable cWABLoadToBudget(PXAdapter adapter)
    {
      List<CWABEmployeeBudgetDistribution> distributions = Base1.CWABDistributions.SelectMain().ToList();
      // The budget graph is prepared here, outside the long operation, and the lambda below
      // captures it, so the same graph instance is persisted at the end.
      GLBudgetEntry budgetGraph = LoadToBudgetService.PrepareBudgetGraph(Base.EmployeeBudgets.Current.FiscalYear, Base.EmployeeBudgets.Current.LedgerId);
      IEnumerable<int?> branchIds = distributions.Select(dist => dist.BranchId);
      List<GLBudgetLine> budgetLines = LoadToBudgetService.GetBudgetLines(budgetGraph, branchIds);
      // Keeps only lines tied to this employee budget; a line that matches several distributions
      // is added once per match.
      budgetLines = GetEmployeeBudgetLines(distributions, budgetLines);
      // Nothing is loaded when validation throws or the user cancels the warning about manual
      // lines.
      if (ValidateEmployeeBudget(distributions, budgetLines))
        PXLongOperation.StartOperation(Base, () =>
        {
          // The work runs on a new graph whose current employee budget is copied from this one, so
          // PerformLoadToBudget's use of Base refers to that graph.
          CWABEmployeeBudgetMaint graph = PXGraph.CreateInstance<CWABEmployeeBudgetMaint>();
          CWABEmployeeBudgetMaintLoadExt extension = graph.GetExtension<CWABEmployeeBudgetMaintLoadExt>();
          graph.EmployeeBudgets.Current = Base.EmployeeBudgets.Current;
          extension.PerformLoadToBudget(budgetGraph, budgetLines, distributions);
        });
      return adapter.Get();
    }

    [PXOverride]
    public void Persist(Action defaultPersist)
    {
      defaultPersist();
      if (!CWABBudgetDistributionMapping.Cache.IsInsertedUpdatedDeleted)
        return;
      // Deletes are written before inserts, matching the delete-then-insert pairs that
      // MarkMappingAsDeleted leaves in this cache.
      CWABBudgetDistributionMapping.Cache.Persist(PXDBOperation.Update);
      CWABBudgetDistributionMapping.Cache.Persist(PXDBOperation.Delete);
      CWABBudgetDistributionMapping.Cache.Persist(PXDBOperation.Insert);
      // The cache and the query cache are cleared so that later selects read the saved mapping
      // rows.
      CWABBudgetDistributionMapping.Cache.Clear();
      CWABBudgetDistributionMapping.Cache.ClearQueryCache();
    }

    protected virtual void _(Events.RowSelected<CWABEmployeeBudget> args)
    {
      if (args.Row == null)
        return;
      // A budget already loaded cannot be loaded again until an edit puts it back to In Process.
      CWABLoadToBudget.SetEnabled(args.Row.Status.TrimEnd() != "Loaded");
    }

    protected virtual void _(Events.RowDeleting<CWABEmployeeBudgetDistribution> args)
    {
      // A distribution that was never loaded has no mapping, and its deletion is not checked.
      CWABBudgetDistributionMapping budgetDistribution = GetBudgetDistributionMappingByRefNote(args.Row.NoteId);
      if (budgetDistribution == null)
        return;
      GLBudgetLine budgetLineByNoteId = loadToBudgetService.GetBudgetLineByNoteId(budgetDistribution.SourceNoteId);
      if (budgetLineByNoteId == null)
        return;
      CWABGLBudgetLineExt extension = PXCache<GLBudgetLine>.GetExtension<CWABGLBudgetLineExt>(budgetLineByNoteId);
      string status = extension?.UsrCWABStatus?.TrimEnd();
      // Throwing cancels the deletion; a line with no status or in On Hold status may lose its
      // distribution.
      if (status != "On Hold" && status != null)
        throw new PXException("Related budget line is not in On Hold status.");
    }

    /// <summary>
    /// Distribution and detail deletions differ only in which end of the mapping is redirected to
    /// the employee budget; see MarkMappingAsDeleted.
    /// </summary>
    protected virtual void _(Events.RowDeleted<CWABEmployeeBudgetDistribution> args) => MarkMappingAsDeleted(args.Row?.NoteId, "EmployeeBudget");

    protected virtual void _(Events.RowDeleted<CWABEmployeeBudgetDistributionDetail> args) => MarkMappingAsDeleted(args.Row?.NoteId, "EmployeeBudgetDetail");

    protected virtual void _(Events.RowUpdating<CWABEmployeeBudgetDistribution> args) => args.Row.Status = "Updated";

    protected virtual void _(Events.RowUpdated<CWABEmployeeBudget> args)
    {
      if (args.Row == null)
        return;
      // An edit to a Loaded budget sets it back to In Process, which re-enables Load To Budget.
      UpdateEmployeeBudgetStatus(args.Row);
    }

    private void PerformLoadToBudget(
      GLBudgetEntry budgetGraph,
      ICollection<GLBudgetLine> budgetLines,
      List<CWABEmployeeBudgetDistribution> distributions)
    {
      IEnumerable<Guid?> distributionNoteIds = distributions.Select(distribution => distribution.NoteId);
      // Details for all distributions are read in one query and then filtered per distribution in
      // ProcessDistribution.
      List<CWABEmployeeBudgetDistributionDetail> distributionDetails = GetDistributionDetails(distributionNoteIds);
      // Amounts of deleted distributions are taken out first, because this step may delete lines
      // or lower their amounts.
      budgetLines.ForEach(line => CleanExistingMappings(line, budgetGraph));
      IEnumerable<int?> branchIds = distributions.Select(dist => dist.BranchId);
      // Lines are read again after cleaning, so lines deleted in the step above are not matched to
      // distributions.
      budgetLines = LoadToBudgetService.GetBudgetLines(budgetGraph, branchIds);
      // Distributions are handled in order, and new lines are added to this list, so a later
      // distribution with the same branch, account and subaccount finds the line an earlier one
      // created.
      distributions.ForEach(distribution => ProcessDistribution(budgetLines, distribution, distributionDetails, budgetGraph));
      budgetGraph.Persist();
      // The status is written and saved directly on the employee budget row once the budget graph
      // has been saved.
      Base.EmployeeBudgets.Cache.SetValue<CWABEmployeeBudget.status>(Base.EmployeeBudgets.Current, "Loaded");
      Base.EmployeeBudgets.Cache.PersistUpdated(Base.EmployeeBudgets.Current);
    }

    private List<GLBudgetLine> GetEmployeeBudgetLines(
      IEnumerable<CWABEmployeeBudgetDistribution> distributions,
      IReadOnlyCollection<GLBudgetLine> budgetLines)
    {
      List<GLBudgetLine> employeeBudgetLines = new List<GLBudgetLine>();
      foreach (CWABEmployeeBudgetDistribution distribution in distributions)
      {
        // A line counts when its keys match the distribution or when a mapping links it to the
        // distribution or to the employee budget itself.
        employeeBudgetLines.AddRange(budgetLines.Where(line => DoesLineAccordToEmployeeBudget(line, distribution)));
      }
      return employeeBudgetLines;
    }

    private void CleanExistingMappings(GLBudgetLine budgetLine, GLBudgetEntry budgetGraph)
    {
      List<CWABBudgetDistributionMapping> deletedMappings = new List<CWABBudgetDistributionMapping>();
      // Only mappings flagged by MarkMappingAsDeleted are cleaned; for a deleted distribution
      // their RefNoteId points at the employee budget.
      List<CWABBudgetDistributionMapping> flaggedMappings = GetBudgetDistributionMappingsBySourceNote(budgetLine.NoteID).Where(mapping => mapping.WasDeleted == true).ToList();
      // Following each flagged mapping's RefNoteId collects the mappings whose SourceNoteId was
      // set to that note, which is where deleted detail mappings point.
      flaggedMappings.ForEach(line => deletedMappings.AddRange(GetBudgetDistributionMappingsBySourceNote(line.RefNoteId)));
      deletedMappings.AddRange(flaggedMappings);
      flaggedMappings.ForEach(deletedLine => CleanExistingMapping(budgetLine, budgetGraph, new[] { deletedLine }));
      // The flagged mappings and the ones found through them are removed and written at once, so
      // the next load does not subtract them again.
      CWABBudgetDistributionMapping.Cache.DeleteAll(deletedMappings);
      CWABBudgetDistributionMapping.Cache.Persist(PXDBOperation.Delete);
    }

    private void CleanExistingMapping(
      GLBudgetLine budgetLine,
      GLBudgetEntry budgetGraph,
      IEnumerable<CWABBudgetDistributionMapping> deletedLines)
    {
      // The mappings passed in were read by this line's NoteID, so a match is expected; a null
      // result leaves the line untouched.
      CWABBudgetDistributionMapping budgetDistributionMapping = deletedLines.FirstOrDefault(line => line.SourceNoteId == budgetLine.NoteID);
      if (budgetDistributionMapping == null)
        return;
      CleanBudgetLine(budgetGraph, budgetLine, budgetDistributionMapping);
    }

    private void CleanBudgetLine(
      GLBudgetEntry budgetGraph,
      GLBudgetLine budgetLine,
      CWABBudgetDistributionMapping deletedLine)
    {
      IEnumerable<GLBudgetLineDetail> budgetLineDetails = loadToBudgetService.GetBudgetLineDetails(budgetLine);
      // When another employee budget mapping still feeds the line, only this mapping's value is
      // taken out; otherwise the line and its period details are deleted.
      if (DoesAnyMappingExist(deletedLine))
      {
        // Only mappings that carry a financial period are used to lower the per-period detail
        // amounts.
        IEnumerable<CWABBudgetDistributionMapping> deleteDetails = GetBudgetDistributionMappingsBySourceNote(deletedLine.SourceNoteId).Where(mapping => !string.IsNullOrEmpty(mapping.FinPeriodId));
        budgetLineDetails.ForEach(detail => ResetBudgetLineDetail(budgetGraph, detail, deleteDetails));
        // For example, a line of 1000 fed by mappings of 600 and 400 drops to 600 for both Amount
        // and AllocatedAmount when the 400 mapping is deleted.
        budgetLine.Amount -= deletedLine.Value;
        budgetLine.AllocatedAmount -= deletedLine.Value;
        budgetGraph.BudgetArticles.Update(budgetLine);
      }
      else
      {
        budgetGraph.Allocations.Cache.DeleteAll(budgetLineDetails);
        budgetGraph.BudgetArticles.Delete(budgetLine);
      }
    }

    private void ProcessDistribution(
      ICollection<GLBudgetLine> budgetLines,
      CWABEmployeeBudgetDistribution distribution,
      IReadOnlyCollection<CWABEmployeeBudgetDistributionDetail> distributionDetails,
      GLBudgetEntry budgetGraph)
    {
      // The first line whose branch, account, subaccount, ledger and fiscal year match the
      // distribution is used.
      GLBudgetLine budgetLine = budgetLines.FirstOrDefault(line => DoesLineAccordToDistribution(line, distribution));
      if (budgetLine != null)
      {
        CWABGLBudgetLineExt statusExtension = PXCache<GLBudgetLine>.GetExtension<CWABGLBudgetLineExt>(budgetLine);
        // Lines in any status other than empty or On Hold are left alone, and so is the
        // distribution.
        if (string.IsNullOrEmpty(statusExtension.UsrCWABStatus?.TrimEnd()) || statusExtension.UsrCWABStatus?.TrimEnd() == "On Hold")
        {
          CWABGroupGlBudgetLine groupExtension = PXCache<GLBudgetLine>.GetExtension<CWABGroupGlBudgetLine>(budgetLine);
          switch (groupExtension?.UsrCWABSourceType)
          {
            case "Manually":
              // A manually entered line is deleted and a new employee budget line is created and
              // added to the list in its place; the user agreed to this in
              // DoesUserConfirmOperation.
              budgetLines.Add(ReplaceBudgetLine(budgetLine, distributionDetails, distribution, budgetGraph));
              break;
            case "EmployeeBudget":
              // Source types other than these two leave the line unchanged.
              CalculateBudgetLine(budgetGraph, distributionDetails, distribution, budgetLine);
              break;
          }
        }
      }
      else
      {
        IEnumerable<CWABEmployeeBudgetDistributionDetail> ownDetails = distributionDetails.Where(detail => detail.RefNoteId == distribution.NoteId);
        budgetLines.Add(CreateNewBudgetLine(budgetGraph, distribution, ownDetails));
      }
    }

    private void CalculateBudgetLine(
      GLBudgetEntry budgetGraph,
      IReadOnlyCollection<CWABEmployeeBudgetDistributionDetail> distributionDetails,
      CWABEmployeeBudgetDistribution distribution,
      GLBudgetLine budgetLine)
    {
      // The new amount is rebuilt from the mappings instead of being added to the line amount, so
      // loading the same distribution again does not count it twice.
      decimal? budgetAmount = GetBudgetAmount(distribution, budgetLine);
      loadToBudgetService.UpdateBudgetLine(budgetGraph, budgetLine, budgetAmount, "EmployeeBudget");
      loadToBudgetService.InsertBudgetDistributionMapping(budgetLine.NoteID, distribution.NoteId, "EmployeeBudget", distribution.Amount, null);
      // Only period details for the distribution's account, subaccount and branch are updated.
      IEnumerable<GLBudgetLineDetail> budgetLineDetails = loadToBudgetService.GetBudgetLineDetails(budgetLine, budgetGraph, distribution.AccountId, distribution.SubaccountId, distribution.BranchId);
      budgetLineDetails.ForEach(budgetLineDetail => UpdateBudgetLineDetail(budgetGraph, distributionDetails, distribution, budgetLineDetail));
      // The distribution is marked Load and saved at once, apart from the budget graph, which is
      // saved later in PerformLoadToBudget.
      distribution.Status = "Load";
      Base1.CWABDistributions.Update(distribution);
      Base1.CWABDistributions.Cache.PersistUpdated(distribution);
    }

    private GLBudgetLine ReplaceBudgetLine(
      GLBudgetLine budgetLine,
      IEnumerable<CWABEmployeeBudgetDistributionDetail> distributionDetails,
      CWABEmployeeBudgetDistribution distribution,
      GLBudgetEntry budgetGraph)
    {
      loadToBudgetService.DeleteBudgetLine(budgetGraph, budgetLine);
      // The new line gets only the details whose RefNoteId is this distribution.
      return CreateNewBudgetLine(budgetGraph, distribution, distributionDetails.Where(detail => detail.RefNoteId == distribution.NoteId));
    }

    private void UpdateBudgetLineDetail(
      GLBudgetEntry budgetGraph,
      IEnumerable<CWABEmployeeBudgetDistributionDetail> distributionDetails,
      BaseCache distribution,
      GLBudgetLineDetail budgetLineDetail)
    {
      // The detail for this distribution and the same financial period is added to that period's
      // amount.
      CWABEmployeeBudgetDistributionDetail distributionDetail = distributionDetails.FirstOrDefault(distDetail => distDetail.RefNoteId == distribution.NoteId && distDetail.FinPeriodId == budgetLineDetail.FinPeriodID);
      budgetLineDetail.Amount += distributionDetail?.Value.GetValueOrDefault();
      budgetGraph.Allocations.Update(budgetLineDetail);
      // A detail mapping is recorded with the distribution as source and the detail as ref, so a
      // deletion can later be traced.
      loadToBudgetService.InsertBudgetDistributionMapping(distributionDetail?.RefNoteId, distributionDetail?.NoteId, "EmployeeBudgetDetail", distributionDetail?.Value, null, distributionDetail?.FinPeriodId);
    }

    private GLBudgetLine CreateNewBudgetLine(
      GLBudgetEntry budgetGraph,
      CWABEmployeeBudgetDistribution distribution,
      IEnumerable<CWABEmployeeBudgetDistributionDetail> distributionDetails)
    {
      // Distributions in one load can belong to different branches, so the filter branch is set
      // for each insert.
      budgetGraph.Filter.Current.BranchID = distribution.BranchId;
      GLBudgetLine budgetLine = loadToBudgetService.InsertBudgetLine(budgetGraph, distribution, Base.EmployeeBudgets.Current.LedgerId, "EmployeeBudget");
      loadToBudgetService.InsertBudgetDistributionMapping(budgetLine.NoteID, distribution.NoteId, "EmployeeBudget", distribution.Amount, null);
      // One period detail and one detail mapping are inserted for each distribution detail passed
      // in.
      distributionDetails.ForEach(distributionDetail => InsertBudgetLineDetail(budgetGraph, budgetLine, distributionDetail));
      distribution.Status = "Load";
      Base1.CWABDistributions.Update(distribution);
      Base1.CWABDistributions.Cache.PersistUpdated(distribution);
      return budgetLine;
    }

    private void UpdateEmployeeBudgetStatus(CWABEmployeeBudget employeeBudget)
    {
      if (employeeBudget.Status.TrimEnd() != "Loaded")
        return;
      // Sets the graph's current employee budget, not only the row that was passed in.
      Base.EmployeeBudgets.Current.Status = "In Process";
    }

    private bool DoesLineAccordToEmployeeBudget(
      GLBudgetLine line,
      CWABEmployeeBudgetDistribution distribution)
    {
      IEnumerable<CWABBudgetDistributionMapping> sourceMappings = GetSourceMappings(line);
      // Mappings whose RefNoteId is the employee budget are those redirected by
      // MarkMappingAsDeleted, so lines fed by deleted distributions are kept for cleaning.
      return DoesLineAccordToDistribution(line, distribution) || sourceMappings.Any(mapping => mapping.RefNoteId == distribution.NoteId || mapping.RefNoteId == Base.EmployeeBudgets.Current.NoteId);
    }

    private bool DoesLineAccordToDistribution(
      GLBudgetLine line,
      CWABEmployeeBudgetDistribution distribution)
    {
      if (line.BranchID != distribution.BranchId)
        return false;
      if (line.AccountID != distribution.AccountId)
        return false;
      if (line.SubID != distribution.SubaccountId)
        return false;
      // All five keys must be equal; the ledger and year come from the current employee budget.
      return line.LedgerID == Base.EmployeeBudgets.Current.LedgerId && line.FinYear == Base.EmployeeBudgets.Current.FiscalYear;
    }

    private void InsertBudgetLineDetail(
      GLBudgetEntry budgetGraph,
      GLBudgetLine budgetLine,
      CWABDistributionDetailEntityBase distributionDetail)
    {
      GLBudgetLineDetail budgetLineDetail = LoadToBudgetService.CreateBudgetLineDetail(budgetLine, distributionDetail.Value, distributionDetail.FinPeriodId);
      budgetGraph.Allocations.Insert(budgetLineDetail);
      loadToBudgetService.InsertBudgetDistributionMapping(distributionDetail.RefNoteId, distributionDetail.NoteId, "EmployeeBudgetDetail", distributionDetail.Value, null, distributionDetail.FinPeriodId);
    }

    private List<CWABEmployeeBudgetDistributionDetail> GetDistributionDetails(
      IEnumerable<Guid?> distributionNoteIds)
    {
      // One query selects the details of all given distributions by their RefNoteId.
      return SelectFrom<CWABEmployeeBudgetDistributionDetail>.Where<CWABDistributionDetailEntityBase.refNoteId.IsIn<P.AsGuid>>.View.Select(Base, new object[]
      {
        distributionNoteIds.ToArray()
      }).FirstTableItems.ToList();
    }

    /// <summary>
    /// The inner join keeps only mappings whose source budget line still exists.
    /// </summary>
    private IEnumerable<CWABBudgetDistributionMapping> GetSourceMappings(GLBudgetLine budgetLine) => SelectFrom<CWABBudgetDistributionMapping>.InnerJoin<GLBudgetLine>.On<GLBudgetLine.noteID.IsEqual<CWABBudgetDistributionMapping.sourceNoteId>>.Where<CWABBudgetDistributionMapping.sourceNoteId.IsEqual<P.AsGuid>>.View.Select(Base, new object[]
    {
      budgetLine.NoteID
    }).FirstTableItems.ToList();

    private bool ValidateEmployeeBudget(
      IEnumerable<CWABEmployeeBudgetDistribution> distributions,
      IReadOnlyCollection<GLBudgetLine> budgetLines)
    {
      // Rounding to two places means a remaining FTE of 0.003 passes while 0.01 stops the load.
      if (DecimalHelper.Round(Base.EmployeeBudgets.Current.RemainingFte, 2) != 0M)
        throw new PXException("Remaining FTE doesn't equal to 0");
      List<GLBudgetLine> manualLines = new List<GLBudgetLine>();
      foreach (CWABEmployeeBudgetDistribution distribution in distributions)
      {
        GLBudgetLine budgetLine = budgetLines.FirstOrDefault(line => DoesLineAccordToDistribution(line, distribution));
        if (budgetLine != null)
        {
          CWABGroupGlBudgetLine extension = PXCache<GLBudgetLine>.GetExtension<CWABGroupGlBudgetLine>(budgetLine);
          // Only lines entered manually need a warning; lines loaded from an employee budget are
          // added to without asking.
          if (extension.UsrCWABSourceType == "Manually")
            manualLines.Add(budgetLine);
        }
      }
      // With no manual lines there is no dialog; otherwise the answer decides whether the load
      // runs.
      return !manualLines.Any() || DoesUserConfirmOperation(manualLines);
    }

    private bool DoesUserConfirmOperation(IReadOnlyCollection<GLBudgetLine> lines)
    {
      IEnumerable<object> linePairs = GetLinePairs(lines);
      string message = GetValidationMessage(linePairs);
      WebDialogResult webDialogResult = CWABBudgetDistributionMapping.Ask("Warning", message, MessageButtons.OKCancel, MessageIcon.Warning);
      // Cancel returns false, and the action then ends without starting the long operation.
      return webDialogResult.IsPositive();
    }

    private void MarkMappingAsDeleted(Guid? noteId, string type)
    {
      CWABBudgetDistributionMapping budgetDistribution = GetBudgetDistributionMappingByRefNote(noteId);
      if (budgetDistribution == null)
        return;
      // The mapping is replaced by a flagged copy rather than deleted, so CleanExistingMappings
      // can still find it and subtract its value.
      CWABBudgetDistributionMapping replacement = PXCache<CWABBudgetDistributionMapping>.CreateCopy(budgetDistribution);
      CWABBudgetDistributionMapping.Delete(budgetDistribution);
      replacement.WasDeleted = true;
      // A distribution mapping keeps its budget line as source and points its ref at the employee
      // budget; a detail mapping instead points its source at the employee budget.
      if (type == "EmployeeBudget")
        replacement.RefNoteId = Base.EmployeeBudgets.Current.NoteId;
      else if (type == "EmployeeBudgetDetail")
        replacement.SourceNoteId = Base.EmployeeBudgets.Current.NoteId;
      // The delete and insert stay in the cache until Persist writes them.
      CWABBudgetDistributionMapping.Insert(replacement);
    }

    private IEnumerable<object> GetLinePairs(IReadOnlyCollection<GLBudgetLine> lines)
    {
      // Account and subaccount codes are read in two queries for all lines at once.
      IEnumerable<Account> accounts = SelectFrom<Account>.Where<Account.accountID.IsIn<P.AsInt>>.View.Select(Base, new object[]
      {
        lines.Select(line => line.AccountID).ToArray()
      }).FirstTableItems;
      IEnumerable<Sub> subs = SelectFrom<Sub>.Where<Sub.subID.IsIn<P.AsInt>>.View.Select(Base, new object[]
      {
        lines.Select(line => line.SubID).ToArray()
      }).FirstTableItems;
      // A code missing from the query results gives null in the pair.
      return lines.Select<GLBudgetLine, object>(line => new
      {
        Account = accounts.FirstOrDefault(account => account.AccountID == line.AccountID)?.AccountCD,
        Sub = subs.FirstOrDefault(sub => sub.SubID == line.SubID)?.SubCD
      });
    }

    private decimal? GetBudgetAmount(
      CWABEmployeeBudgetDistribution distribution,
      GLBudgetLine budgetLine)
    {
      // Every other mapping of the line counts as it is, and the current distribution counts at
      // its new amount.
      List<CWABBudgetDistributionMapping> otherMappings = GetBudgetDistributionMappingsBySourceNote(budgetLine.NoteID).Where(map => map.RefNoteId != distribution.NoteId).ToList();
      // For example, mappings of 300 from distribution A and 500 from B, with B now at 700, give
      // 300 + 700 = 1000.
      return otherMappings.Sum(mapping => mapping.Value) + distribution.Amount;
    }

    private CWABBudgetDistributionMapping GetBudgetDistributionMappingByRefNote(
      Guid? refNoteId)
    {
      // Casting the result set gives its first mapping, or null when none has this ref note.
      return (CWABBudgetDistributionMapping) SelectFrom<CWABBudgetDistributionMapping>.Where<CWABBudgetDistributionMapping.refNoteId.IsEqual<P.AsGuid>>.View.Select(Base, new object[]
      {
        refNoteId
      });
    }

    private IEnumerable<CWABBudgetDistributionMapping> GetBudgetDistributionMappingsBySourceNote(
      Guid? sourceNoteId)
    {
      return SelectFrom<CWABBudgetDistributionMapping>.Where<CWABBudgetDistributionMapping.sourceNoteId.IsEqual<P.AsGuid>>.View.Select(Base, new object[]
      {
        sourceNoteId
      }).FirstTableItems;
    }

    /// <summary>
    /// Looks for another employee budget mapping from the same source, leaving out the mapping
    /// being deleted.
    /// </summary>
    private bool DoesAnyMappingExist(CWABBudgetDistributionMapping deletedLine) => SelectFrom<CWABBudgetDistributionMapping>.Where<CWABBudgetDistributionMapping.sourceNoteId.IsEqual<P.AsGuid>.And<CWABBudgetDistributionMapping.noteId.IsNotEqual<P.AsGuid>>.And<CWABBudgetDistributionMapping.type.IsEqual<P.AsString>>>.View.Select(Base, new object[]
    {
      deletedLine.SourceNoteId,
      deletedLine.NoteId,
      "EmployeeBudget"
    }).Any();

    private static string GetValidationMessage(IEnumerable<object> linePairs)
    {
      StringBuilder stringBuilder = new StringBuilder();
      linePairs.ForEach(line =>
      {
        dynamic pair = line;
        // Each pair adds its account code, a dash, its subaccount code and a space to the message.
        stringBuilder.AppendFormat(string.Format("{0}-{1} ", (object) pair.Account, (object) pair.Sub));
      });
      return $"There already exists a Budget Line for {stringBuilder} pair. It will be overridden by the data being loaded. Do you want to continue?";
    }

    private static void ResetBudgetLineDetail(
      GLBudgetEntry budgetGraph,
      GLBudgetLineDetail detail,
      IEnumerable<CWABBudgetDistributionMapping> deleteDetails)
    {
      // The first mapping for the detail's financial period is subtracted; a period with no
      // mapping subtracts zero.
      decimal deletedValue = (deleteDetails.FirstOrDefault(mapping => mapping.FinPeriodId == detail.FinPeriodID)?.Value).GetValueOrDefault();
      detail.Amount -= deletedValue;
      budgetGraph.Allocations.Update(detail);
    }
  }
}
