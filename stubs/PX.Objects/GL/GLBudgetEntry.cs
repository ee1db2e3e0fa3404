// Stand-in for the ERP host: the GL Budget screen (budget lines of a ledger/year, their period amounts, distribution).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PX.Data;
using PX.Objects.GL.FinPeriods;
using PX.Objects.GL.FinPeriods.TableDefinition;

namespace PX.Objects.GL
{
    /// <summary>
    /// Budget lines of the filter's ledger and year (and branch, when one is chosen). Each line has one
    /// GLBudgetLineDetail per period (FinPeriodID = year + 2-digit period number), shown as the dynamic
    /// columns "Period1".."PeriodN"; a line's AllocatedAmount is the sum of its details.
    /// </summary>
    public class GLBudgetEntry : PXGraph<GLBudgetEntry>
    {
        public const string PeriodFieldPrefix = "Period";

        public PXSave<BudgetFilter> Save;
        public PXCancel<BudgetFilter> Cancel;

        public PXFilter<BudgetFilter> Filter;

        public PXSelect<GLBudgetLine,
            Where<GLBudgetLine.ledgerID, Equal<Current<BudgetFilter.ledgerID>>,
                And<GLBudgetLine.finYear, Equal<Current<BudgetFilter.finYear>>,
                And<Where<GLBudgetLine.branchID, Equal<Current<BudgetFilter.branchID>>,
                    Or<Current<BudgetFilter.branchID>, IsNull>>>>>,
            OrderBy<Asc<GLBudgetLine.sortOrder>>> BudgetArticles;

        public PXSelect<GLBudgetLineDetail,
            Where<GLBudgetLineDetail.groupID, Equal<Current<GLBudgetLine.groupID>>>,
            OrderBy<Asc<GLBudgetLineDetail.finPeriodID>>> Allocations;

        public PXFilter<BudgetDistributeFilter> DistrFilter;

        public PXAction<BudgetFilter> Distribute;
        public PXAction<BudgetFilter> DistributeOK;

        public GLBudgetEntry()
        {
            int periods = GetPeriodColumnCount();
            for (int i = 1; i <= periods; i++)
            {
                int fieldNbr = i;
                string name = PeriodFieldPrefix + fieldNbr;
                if (!BudgetArticles.Cache.Fields.Contains(name))
                {
                    BudgetArticles.Cache.Fields.Add(name);
                }
                FieldSelecting.AddHandler(typeof(GLBudgetLine), name,
                    (PXCache cache, PXFieldSelectingEventArgs e) => AllocationFieldSelecting(cache, e, fieldNbr));
                FieldUpdating.AddHandler(typeof(GLBudgetLine), name,
                    (PXCache cache, PXFieldUpdatingEventArgs e) => AllocationFieldUpdating(cache, e, fieldNbr));
            }
        }

        #region Actions

        /// <summary>Opens the Distribute dialog; on OK spreads the current line (see distributeOK).</summary>
        [PXUIField(DisplayName = "Distribute", MapEnableRights = PXCacheRights.Update, MapViewRights = PXCacheRights.Select)]
        [PXButton]
        public virtual IEnumerable distribute(PXAdapter adapter)
        {
            if (BudgetArticles.Current != null && DistrFilter.AskExt().IsPositive())
            {
                distributeOK();
            }
            return adapter.Get();
        }

        /// <summary>
        /// Spreads the current line's Amount evenly over the periods of its year (2 decimals, the rounding
        /// difference goes to the last period); with ApplyToAll, also the other lines of the same node.
        /// </summary>
        [PXUIField(DisplayName = "OK", MapEnableRights = PXCacheRights.Update, MapViewRights = PXCacheRights.Select)]
        [PXButton]
        public virtual void distributeOK()
        {
            // The dialog's Method and ApplyToSubGroups are ignored in this stub, so every chosen
            // line is spread evenly. On the GL Budget screen, the chosen method is applied, which
            // can also base the spread on the previous year's amounts, and the distribution can
            // reach subarticles.
            GLBudgetLine current = BudgetArticles.Current;
            if (current == null) return;

            var lines = new List<GLBudgetLine> { current };
            if (DistrFilter.Current?.ApplyToAll == true)
            {
                lines.AddRange(BudgetArticles.Select().FirstTableItems
                    .Where(l => !ReferenceEquals(l, current) && l.GroupID != current.GroupID && l.ParentGroupID == current.ParentGroupID));
            }

            foreach (GLBudgetLine line in lines)
            {
                DistributeEvenly(line);
            }
        }

        protected virtual void DistributeEvenly(GLBudgetLine line)
        {
            if (line == null || line.IsGroup == true || line.Comparison == true) return;

            int periods = GetPeriodCount(line.FinYear, PXAccess.GetParentOrganizationID(line.BranchID));
            if (periods <= 0) return;

            decimal amount = Math.Round(line.Amount ?? 0m, 2, MidpointRounding.AwayFromZero);
            decimal share = Math.Round(amount / periods, 2, MidpointRounding.AwayFromZero);
            for (int i = 1; i <= periods; i++)
            {
                decimal value = i < periods ? share : amount - share * (periods - 1);
                UpdateAlloc(value, line, i);
            }
        }

        #endregion

        #region Period amounts

        /// <summary>Writes the amount of period <paramref name="periodNbr"/> of the line (inserting the detail when missing).</summary>
        public virtual void UpdateAlloc(decimal? amount, GLBudgetLine line, int periodNbr)
        {
            if (line == null) return;
            string periodID = line.FinYear + periodNbr.ToString("00", CultureInfo.InvariantCulture);

            GLBudgetLineDetail detail = GetDetail(line.GroupID, periodID);
            if (detail == null)
            {
                Allocations.Insert(new GLBudgetLineDetail
                {
                    GroupID = line.GroupID,
                    BranchID = line.BranchID,
                    LedgerID = line.LedgerID,
                    FinYear = line.FinYear,
                    AccountID = line.AccountID,
                    SubID = line.SubID,
                    FinPeriodID = periodID,
                    Amount = amount ?? 0m,
                    ReleasedAmount = 0m,
                });
            }
            else
            {
                detail.Amount = amount ?? 0m;
                Allocations.Update(detail);
            }
        }

        /// <summary>Value of the dynamic column "Period{fieldNbr}" (extensions may [PXOverride] it).</summary>
        public virtual void AllocationFieldSelecting(PXCache cache, PXFieldSelectingEventArgs e, int fieldNbr)
            => CallOverridable(nameof(AllocationFieldSelecting),
                new Action<PXCache, PXFieldSelectingEventArgs, int>(AllocationFieldSelectingBase), cache, e, fieldNbr);

        /// <summary>The amount of the line's detail of that period, in a 2-decimal state.</summary>
        protected virtual void AllocationFieldSelectingBase(PXCache cache, PXFieldSelectingEventArgs e, int fieldNbr)
        {
            decimal? value = null;
            string year = (e.Row as GLBudgetLine)?.FinYear ?? Filter.Current?.FinYear;
            if (e.Row is GLBudgetLine line && line.IsGroup != true)
            {
                value = GetDetail(line.GroupID, line.FinYear + fieldNbr.ToString("00", CultureInfo.InvariantCulture))?.Amount ?? 0m;
            }

            e.ReturnValue = value;
            PXDecimalState state = PXDecimalState.CreateInstance(value, 2, PeriodFieldPrefix + fieldNbr, false, 0, null, null);
            state.DisplayName = year != null ? fieldNbr.ToString("00", CultureInfo.InvariantCulture) + "-" + year : PeriodFieldPrefix + " " + fieldNbr;
            state.Visible = true;
            state.Enabled = e.Row is GLBudgetLine l && l.IsGroup != true && l.Comparison != true;
            e.ReturnState = state;
        }

        /// <summary>An edit of the dynamic column "Period{fieldNbr}" (extensions may [PXOverride] it).</summary>
        public virtual void AllocationFieldUpdating(PXCache cache, PXFieldUpdatingEventArgs e, int fieldNbr)
            => CallOverridable(nameof(AllocationFieldUpdating),
                new Action<PXCache, PXFieldUpdatingEventArgs, int>(AllocationFieldUpdatingBase), cache, e, fieldNbr);

        /// <summary>Stores the edited amount in the line's detail of that period.</summary>
        protected virtual void AllocationFieldUpdatingBase(PXCache cache, PXFieldUpdatingEventArgs e, int fieldNbr)
        {
            decimal? value = ToDecimal(e.NewValue);
            e.NewValue = value;
            if (e.Row is GLBudgetLine line && line.IsGroup != true && line.Comparison != true)
            {
                UpdateAlloc(value, line, fieldNbr);
            }
        }

        private static decimal? ToDecimal(object value)
        {
            switch (value)
            {
                case null: return null;
                case decimal d: return d;
                case string s when string.IsNullOrWhiteSpace(s): return null;
                case string s: return decimal.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);
                default: return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
        }

        protected GLBudgetLineDetail GetDetail(Guid? groupID, string periodID)
        {
            if (groupID == null) return null;
            return PXSelect<GLBudgetLineDetail,
                    Where<GLBudgetLineDetail.groupID, Equal<Required<GLBudgetLineDetail.groupID>>,
                        And<GLBudgetLineDetail.finPeriodID, Equal<Required<GLBudgetLineDetail.finPeriodID>>>>>
                .Select(this, groupID, periodID).FirstTableItems.FirstOrDefault();
        }

        /// <summary>Keeps the line's AllocatedAmount equal to the sum of its details.</summary>
        protected virtual void RecalcAllocatedAmount(Guid? groupID)
        {
            if (groupID == null) return;
            GLBudgetLine line = PXSelect<GLBudgetLine, Where<GLBudgetLine.groupID, Equal<Required<GLBudgetLine.groupID>>>>
                .Select(this, groupID).FirstTableItems.FirstOrDefault();
            if (line == null) return;

            decimal total = PXSelect<GLBudgetLineDetail, Where<GLBudgetLineDetail.groupID, Equal<Required<GLBudgetLineDetail.groupID>>>>
                .Select(this, groupID).FirstTableItems.Sum(d => d.Amount ?? 0m);
            if (line.AllocatedAmount != total)
            {
                line.AllocatedAmount = total;
                BudgetArticles.Cache.Update(line);
            }
        }

        /// <summary>
        /// Number of regular periods of a year: the company's calendar, else the master calendar, else the
        /// master year's period count, else 12.
        /// </summary>
        public virtual int GetPeriodCount(string finYear, int? organizationID)
        {
            if (finYear == null) return 0;
            int count = PXSelect<FinPeriod,
                    Where<FinPeriod.finYear, Equal<Required<FinPeriod.finYear>>,
                        And<FinPeriod.organizationID, Equal<Required<FinPeriod.organizationID>>>>>
                .Select(this, finYear, organizationID ?? 0).FirstTableItems.Count(p => p.IsAdjustment != true);
            if (count > 0) return count;

            count = PXSelect<MasterFinPeriod, Where<MasterFinPeriod.finYear, Equal<Required<MasterFinPeriod.finYear>>>>
                .Select(this, finYear).FirstTableItems.Count(p => p.IsAdjustment != true);
            if (count > 0) return count;

            MasterFinYear year = PXSelect<MasterFinYear, Where<MasterFinYear.year, Equal<Required<MasterFinYear.year>>>>
                .Select(this, finYear).FirstTableItems.FirstOrDefault();
            return year?.FinPeriods ?? 12;
        }

        /// <summary>Number of dynamic period columns: the largest period count of the master years (12 without years).</summary>
        protected virtual int GetPeriodColumnCount()
        {
            var years = PXSelect<MasterFinYear>.Select(this).FirstTableItems.ToList();
            int max = years.Select(y => (int)(y.FinPeriods ?? 0)).DefaultIfEmpty(0).Max();
            return max > 0 ? max : 12;
        }

        #endregion

        #region Event handlers

        protected virtual void BudgetFilter_BranchID_FieldUpdated(PXCache cache, PXFieldUpdatedEventArgs e)
        {
            Caches[typeof(SelectedGroup)].Current = null;
        }

        protected virtual void BudgetDistributeFilter_RowSelected(PXCache cache, PXRowSelectedEventArgs e)
        {
            if (e.Row is BudgetDistributeFilter filter)
            {
                PXUIFieldAttribute.SetEnabled<BudgetDistributeFilter.applyToSubGroups>(cache, filter, filter.ApplyToAll == true);
            }
        }

        protected virtual void GLBudgetLine_RowSelected(PXCache cache, PXRowSelectedEventArgs e)
        {
            if (e.Row is GLBudgetLine line)
            {
                bool editable = line.Comparison != true;
                PXUIFieldAttribute.SetEnabled<GLBudgetLine.accountID>(cache, line, editable && line.IsGroup != true);
                PXUIFieldAttribute.SetEnabled<GLBudgetLine.subID>(cache, line, editable && line.IsGroup != true);
                PXUIFieldAttribute.SetEnabled<GLBudgetLine.description>(cache, line, editable);
                PXUIFieldAttribute.SetEnabled<GLBudgetLine.amount>(cache, line, editable);
            }
        }

        protected virtual void GLBudgetLine_RowInserting(PXCache cache, PXRowInsertingEventArgs e)
        {
            if (e.Row is GLBudgetLine line)
            {
                if (line.ParentGroupID == null) line.ParentGroupID = Caches[typeof(SelectedGroup)].Current is SelectedGroup g && g.Group != null ? g.Group : Guid.Empty;
                if (line.IsGroup == null) line.IsGroup = false;
            }
        }

        protected virtual void GLBudgetLineDetail_RowInserted(PXCache cache, PXRowInsertedEventArgs e)
            => RecalcAllocatedAmount((e.Row as GLBudgetLineDetail)?.GroupID);

        protected virtual void GLBudgetLineDetail_RowUpdated(PXCache cache, PXRowUpdatedEventArgs e)
            => RecalcAllocatedAmount((e.Row as GLBudgetLineDetail)?.GroupID);

        protected virtual void GLBudgetLineDetail_RowDeleted(PXCache cache, PXRowDeletedEventArgs e)
            => RecalcAllocatedAmount((e.Row as GLBudgetLineDetail)?.GroupID);

        #endregion
    }

    /// <summary>Release of GL budget lines: marks them (and their period details) released.</summary>
    public class GLBudgetRelease : PXGraph<GLBudgetRelease>
    {
        public PXSelect<GLBudgetLine> BudgetArticles;
        public PXSelect<GLBudgetLineDetail> Allocations;

        public static void Approve(List<GLBudgetLine> list)
        {
            if (list == null || list.Count == 0) return;
            GLBudgetRelease graph = CreateInstance<GLBudgetRelease>();
            foreach (GLBudgetLine item in list)
            {
                graph.ReleaseLine(item);
            }
            graph.Persist();
        }

        public virtual void ReleaseLine(GLBudgetLine item)
        {
            if (item == null) return;
            GLBudgetLine line = PXSelect<GLBudgetLine, Where<GLBudgetLine.groupID, Equal<Required<GLBudgetLine.groupID>>>>
                .Select(this, item.GroupID).FirstTableItems.FirstOrDefault();
            if (line == null)
            {
                throw new PXException("The budget line cannot be released because it has not been saved.");
            }

            line.Released = true;
            line.ReleasedAmount = line.Amount;
            BudgetArticles.Update(line);

            foreach (GLBudgetLineDetail detail in PXSelect<GLBudgetLineDetail,
                         Where<GLBudgetLineDetail.groupID, Equal<Required<GLBudgetLineDetail.groupID>>>>
                         .Select(this, line.GroupID).FirstTableItems.ToList())
            {
                detail.ReleasedAmount = detail.Amount;
                Allocations.Update(detail);
            }

            item.Released = true;
            item.ReleasedAmount = line.Amount;
        }
    }
}
