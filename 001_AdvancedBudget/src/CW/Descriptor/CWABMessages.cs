/*
 * Holds the English text for the Advanced Budgeting screens as string constants: labels, captions,
 * confirmation questions and error messages. They are grouped into one nested static class per
 * record type, screen or action. The [PXLocalizable] attribute on the outer class and on most
 * nested classes marks their constants for the framework's translation tooling. Nothing here runs.
 * Other code reads the constants by name, and several contain positional placeholders such as {0}
 * and {1} that the caller fills when it formats the text. Because the members are const, each
 * value is copied into every compiled use, so a changed text reaches callers only after they are
 * rebuilt.
 */
using PX.Common;

namespace AdvancedBudget.CW.Descriptor
{
	/// <summary>
	/// Code reaches these texts through the nested class, as in
	/// CWABMessages.CWABBudgetEntry.ApprovalStatusCheck, so several classes can each hold a
	/// Description or FiscalYear without clashing. A class of the same name in
	/// AdvancedBudget.Common.Descriptor holds the shared warning and license texts, so the using
	/// directive decides which one a caller gets.
	/// </summary>
	[PXLocalizable]
	public static class CWABMessages
	{
		/// <summary>
		/// Has one placeholder: the single formatted argument lands before the word pair, so the
		/// caller passes one value naming the account and subaccount. The text ends in a question,
		/// so it reads as a confirmation before overwriting rather than as a plain error.
		/// </summary>
		public const string LoadToBudgetAccountValidation =
			"There already exists a Budget Line for {0} pair. It will be overridden by the data being loaded. Do you want to continue?";

		/// <summary>
		/// Labels for the settings of the preferences record. The Preferences screen named in
		/// CWABCopyBudgetProcess.CopiedYearMustBeSpecifiedOnPreferences appears to be where the
		/// user edits them.
		/// </summary>
		[PXLocalizable]
		public static class CWABAssumptionSetup
		{
			public const string CacheName = "Advanced Budgeting Preferences";

			public const string EventColumnNumberingSequenceId = "Event Column Numbering Sequence";
			public const string EmployeeBudgetNumberingSequenceId = "Employee Subledger Budget Numbering Sequence";
			public const string BudgetAllocationNumberingSequenceId = "Budget Allocation Numbering Sequence";
			public const string VariableSubledgerBudgetNumberingSequenceID = "Variable Subledger Budget Numbering Sequence";
			public const string AssignmentMapId = "Budget Approval Map";
			public const string AssignmentNotificationId = "Budget Approval Notification";
			public const string SuperUserRole = "SuperUser Role";
			/// <summary>
			/// The same words, Decimal Places, also appear as separate constants in
			/// CWABVariableAssumption and CWABVariableSubledgerBudgetDetailBase, so editing this
			/// label leaves those two unchanged.
			/// </summary>
			public const string VariableSubledgerProjectionDecimalPlaces = "Variable Subledger Budget Projection Decimal Places";
			public const string LockSubmittedBudgetLines = "Lock Submitted Budget Lines";
			public const string DefaultCurrencyVariableID = "Default Currency Variable";
			public const string DefaultNumberVariableID = "Default Number Variable";
			public const string DefaultPayrateAccountID = "Default Pay Rate Account";
			public const string DefaultBonusAccountID = "Default Bonus Account";
			public const string DefaultOvertimeAccountID = "Default Overtime Account";
			public const string EnableSubAcctVisibilyRestrictions = "Enable SubAcct Visibily Restrictions";
		}

		/// <summary>
		/// Field labels come first, then four messages without placeholders, each of which stops an
		/// allocation from being run, processed or changed, so they can be shown exactly as
		/// written.
		/// </summary>
		[PXLocalizable]
		public static class CWABBudgetAllocation
		{
			public const string CacheName = "Budget Allocation";

			public const string BudgetAllocationCd = "Allocation ID";
			public const string Description = "Description";
			public const string Active = "Active";
			public const string ByPercent = "By Percent";
			public const string ByWeight = "By Weight";
			public const string DistributionMethod = "Distribution Method";
			public const string AllocationLedgerId = "Allocation Ledger";
			public const string SourceLedgerId = "Source Ledger";
			public const string SortOrder = "Sort Order";
			public const string LastRevisionOn = "Last Revision Date";
			public const string Selected = "Selected";
			public const string AccountSubaccountPairCannotFoundOnBudgets
				= "Account-Subaccount pair cannot found on Budgets. Allocation is not possible.";
			public const string BudgetAllocationCannotBeProcessed
				= "This Budget Allocation cannot be processed. There are Budget Allocations with higher priority that must be executed first.";
			/// <summary>
			/// AccountSubaccountPairHasUnderlyingData refuses a single account-subaccount pair.
			/// AccountSubaccountPairDependOnUnderlyingData, just below, covers both the source and
			/// the destination pairs of a whole allocation.
			/// </summary>
			public const string AccountSubaccountPairHasUnderlyingData
				= "Account-Subaccount pair has an underlying data on Budgets. Allocation is not possible.";
			public const string AccountSubaccountPairDependOnUnderlyingData
				= "Source or Destination Account-Subaccount pairs defined in this Allocation cannot be modified. They are dependent on underlying information.";
		}

		[PXLocalizable]
		public static class CWABBudgetAllocationApprove
		{
			public const string CacheName = "Approve Budget Allocations";

			public const string AllocationAmount = "Amount";
			public const string CalculationProcessFinished = "Calculation Process Finished";
		}

		[PXLocalizable]
		public static class CWABBudgetAllocationDestination
		{
			public const string CacheName = "Budget Allocation Destination";

			public const string WeightPercentAmount = "Weight/Percent";
			public const string WeightPercentTotalAmount = "Weight/Percent total";
			public const string DestAccountNotSpecified = "You have to specify one or more destination Budget Accounts.";
			/// <summary>
			/// Two placeholders hold the lower and upper bounds in that order. Formatting it with 0
			/// and 100 gives "Weight value must be in the range of 0-100."
			/// IBudgetAllocationValidator.ValidateWeightValueForPercentageAmount takes the single
			/// nullable weight that such a range applies to.
			/// </summary>
			public const string ValueForWeight = "Weight value must be in the range of {0}-{1}.";
			/// <summary>
			/// The percent sign is ordinary text and only braces are format syntax, so the string
			/// passes through string formatting unchanged.
			/// </summary>
			public const string SumOfDestinationMustBe100 = "The total percentage for destination Budget Ledger Accounts must equal 100%.";
			public const string AllocationDestinationAccountAreIdentical =
				"These Allocation destinations have identical accounts settings. Probably, they should be merged.";
		}

		[PXLocalizable]
		public static class CWABBudgetAllocationFilter
		{
			/// <summary>
			/// Company is the shown text for OrganizationId here and in four other classes:
			/// CWABEmployeeBudget, CWABEventFilter, CWABVariableSubledgerBudget and
			/// CWABVariableSubledgerBudgetDetailBase. That makes five separate constants, and each
			/// one must be edited on its own.
			/// </summary>
			public const string OrganizationId = "Company";
			public const string LedgerId = "Ledger";
			public const string FiscalYear = "Fiscal Year";
			/// <summary>
			/// "Copy to Year" pairs with CWABBudgetLineFilter.CopyLedger, "Copy to Ledger". The two
			/// messages in CWABBudgetLineFilter refer to exactly these two choices.
			/// </summary>
			public const string CopyFiscalYear = "Copy to Year";
		}

		[PXLocalizable]
		public static class CWABBudgetAllocationSource
		{
			public const string CacheName = "Budget Allocation Source";

			public const string ContrAccountId = "Contra Account";
			public const string ContrSubaccountId = "Contra Subaccount";
			/// <summary>
			/// LimitAmount and LimitPercent are separate labels for an amount cap and a percentage
			/// cap on a source line.
			/// </summary>
			public const string LimitAmount = "Amount Limit";
			public const string LimitPercent = "Percentage Limit";
			public const string SourceAccountNotSpecified = "You have to specify one or more source Budget Accounts.";
			public const string AllocationSourceAccountSubInterlacingDetected
				= "Account-Sub combination can not be included into several source lines.";
		}

		/// <summary>
		/// Unlike its neighbours, this class carries no [PXLocalizable] attribute. It holds three
		/// status texts: Not Calculated, Calculated and Outdated.
		/// </summary>
		public static class CWABBudgetCalculationStatus
		{
			public const string NotCalculated = "Not Calculated";
			public const string Calculated = "Calculated";
			public const string Outdated = "Outdated";
		}

		[PXLocalizable]
		public static class CWABBudgetEntry
		{
			public const string ApprovalStatusCheck = "Related budget line is not in On Hold status.";
			/// <summary>
			/// The two frozen-ledger texts differ only in the closing request. The one named for
			/// persisting asks the user to pick another ledger, and the one named for deleting
			/// states the fact alone.
			/// </summary>
			public const string FreezesLedgerPersistingCheck = "Selected Ledger was marked as freezed. Please select another Ledger.";
			public const string FreezesLedgerDeletingCheck = "Selected Ledger was marked as freezed.";
		}

		[PXLocalizable]
		public static class CWABBudgetGroup
		{
			public const string GroupID = "Group ID";
			public const string Description = "Description";
		}

		[PXLocalizable]
		public static class CWABBudgetLineFilter
		{
			public const string CopyLedger = "Copy to Ledger";
			/// <summary>
			/// Two versions of the copy requirement: the first accepts either a target ledger or a
			/// target year, and the second requires the target ledger.
			/// </summary>
			public const string AtLeastOneOfCopyToLedgerOrYearShouldBeFilled = "At least one of the Copy to Ledger Or Year should be selected.";
			public const string AtLeastCopyToLedgerShouldBeSelected = "At least Copy to Ledger should be selected.";
		}

		[PXLocalizable]
		public static class CWABBudgetSubGroup
		{
			public const string SubGroupID = "Sub Group ID";
			public const string BudgetGroupID = "Budget Group ID";
			public const string Description = "Description";
			public const string IsDefault = "Is Default";
		}

		[PXLocalizable]
		public static class CWABBusinessAccountDetail
		{
			public const string CacheName = "Business Account Detail";
		}

		[PXLocalizable]
		public static class CWABBusinessAccountDistributeFilter
		{
			public const string Method = "Method";
		}

		[PXLocalizable]
		public static class CWABBusinessAccountSubledgerBudgetMaint
		{
			public const string Distribute = "Distribute";
			/// <summary>
			/// The same two amount ideas also appear in CWABEmployeeBudgetDistribution (Amount,
			/// Distributed Amount) and as CWABBusinessAccountViewDetail.AllocatedAmount. The member
			/// name of that last one differs from its shown text.
			/// </summary>
			public const string DistributedAmountIsNotEqualAmount = "Distributed Amount is not equal to Amount.";
		}

		[PXLocalizable]
		public static class CWABBusinessAccountSubledgerBudgetMaintLoadExt
		{
			/// <summary>
			/// "Load To Budget" is also kept separately in CWABEmployeeBudget and CWABEventMaint.
			/// "Load Budget" in CWABCopyBudgetProcess is different text. Changing one of these
			/// constants changes no other.
			/// </summary>
			public const string CWABLoadToBudget = "Load To Budget";
			/// <summary>
			/// A general override question with no placeholder, unlike
			/// LoadToBudgetAccountValidation in the outer class, which names the account-subaccount
			/// pair through {0}.
			/// </summary>
			public const string ConfirmOverridingBudgetLines = "Do you want to override existing lines?";
		}

		[PXLocalizable]
		public static class CWABBusinessAccountSubledgerFilter
		{
			public const string ViewId = "View";
			public const string LedgerId = "Ledger";
			public const string FiscalYear = "Fiscal Year";
			public const string AccountId = "Account";
			public const string SubId = "Subaccount";
		}

		[PXLocalizable]
		public static class CWABBusinessAccountView
		{
			public const string CacheName = "Bus. Acct. Subledger Configuration";

			public const string ViewId = "View";
			public const string Description = "Description";
			public const string FiscalYear = "Fiscal Year";
		}

		[PXLocalizable]
		public static class CWABBusinessAccountViewDetail
		{
			public const string CacheName = "Subledger Configuration Detail by Business Accounts";

			public const string AccountId = "Account";
			public const string AccountDescription = "Account Description";
			public const string SubDescription = "Subaccount Description";
			public const string BusinessDescription = "Buss. Acct. Description";
			public const string DefaultAmount = "Default Amount";
			public const string BusinessAccount = "Bus. Acc.";
			public const string Item = "Item";
			public const string Status = "Status";
			public const string Amount = "Amount";
			public const string SubId = "Subaccount";
			/// <summary>
			/// The member is named AllocatedAmount but shows "Distributed Amount", so a search by
			/// the on-screen text will not find it under Allocated.
			/// </summary>
			public const string AllocatedAmount = "Distributed Amount";
			public const string SourceType = "Source Type";
			/// <summary>
			/// The message speaks of branches in the view that do not belong to the selected
			/// ledger.
			/// </summary>
			public const string ViewContainsBranchesNotBelongedToLedger = "View contains branches that are not belonged to the selected Ledger.";
		}

		[PXLocalizable]
		public static class CWABBusinessAccountViewDetailSourceTypeAttribute
		{
			/// <summary>
			/// The two texts shown for the source type labelled by
			/// CWABBusinessAccountViewDetail.SourceType.
			/// </summary>
			public const string New = "New";
			public const string Default = "Default";
		}

		[PXLocalizable]
		public static class CWABCopyBudgetProcess
		{
			/// <summary>
			/// This message covers a budget line that already exists and is not copied.
			/// DuplicateUnderlyingDataException, below, covers the mixed case: the line is copied
			/// but its existing underlying data is not.
			/// </summary>
			public const string DuplicateBudgetLineException = "The record already exists. The line couldn't be copied.";

			public const string DuplicateUnderlyingDataException =
				"Budget line copied successfully. The record with underlying data already exists. The underlying data couldn't be copied.";

			/// <summary>
			/// The single placeholder is the year that must first be set up on the Preferences
			/// screen.
			/// </summary>
			public const string CopiedYearMustBeSpecifiedOnPreferences = "Year {0} firstly must be specified on Preferences screen.";

			/// <summary>
			/// Index {1} is used twice, so the second argument appears both in the comparison and
			/// in the refusal. Arguments A and B give "A and B years have different count of
			/// periods. Copy to B year is not possible."
			/// </summary>
			public const string YearsHaveDifferentPeriods =
				"{0} and {1} years have different count of periods. Copy to {1} year is not possible.";

			/// <summary>
			/// A question, so it asks the user whether to copy budget lines that carry underlying
			/// data.
			/// </summary>
			public const string AskToCopyUnderlyingData = "Do you want to copy Budget lines with underlying data?";

			public const string CurrentLedgerDoesNotCorrespondCompanyOrBranch = "Copy to Ledger is not related to selected Company or Branch.";

			/// <summary>
			/// Texts for the copy and load actions, plus a message for when nothing is selected.
			/// </summary>
			public const string CopyBudgetAction = "Process";
			public const string CopyBudgetActionAll = "Process All";
			public const string LoadBudgetAction = "Load Budget";
			public const string RecordsNotSelectedErrorMessage = "No records were selected.";
		}

		[PXLocalizable]
		public static class CWABDistributionAssumption
		{
			public const string CacheName = "Distribution Assumptions";

			public const string Code = "Code";
			public const string Description = "Description";
			public const string FiscalYear = "Fiscal Year";
		}

		[PXLocalizable]
		public static class CWABDistributionAssumptionDetail
		{
			public const string CacheName = "Distribution Assumptions Detail";

			public const string Value = "Value";
		}

		[PXLocalizable]
		public static class CWABDistributionListAttribute
		{
			/// <summary>
			/// Evenly is the only distribution text defined here.
			/// </summary>
			public const string Evenly = "Evenly";
		}

		[PXLocalizable]
		public static class CWABEmployeeBudget
		{
			public const string CacheName = "Employee Subledger Budgets";

			/// <summary>
			/// Several shown texts here do not match their member names. EmployeeCd reads "Id",
			/// FutureEmployee reads "Employee Description" and TotalBonusAmount reads "Total", so
			/// search for a label by its text rather than its name.
			/// </summary>
			public const string EmployeeCd = "Id";
			public const string InternalEmployee = "Employee";
			public const string FutureEmployee = "Employee Description";
			public const string EmploymentType = "Employment Type";
			public const string FiscalYear = "Fiscal Year";
			public const string OrganizationId = "Company";
			public const string Ledger = "Ledger";
			public const string ContractedFte = "Contracted FTE";
			public const string ExpectedFte = "Expected FTE";
			public const string ExpectedHours = "Expected Hours";
			public const string TotalIncomeAmount = "Total Income";
			public const string TotalBonusAmount = "Total";
			public const string RemainingFte = "Remaining FTE";
			public const string RemainingHours = "Remaining Hours";
			public const string TotalOvertimeFte = "Total Overtime FTE";
			public const string TotalOvertimeHours = "Total Overtime Hours";
			public const string Status = "Status";
			public const string OnlyOneEmployeeIsAllowed = "Employee Name could be specified only once.";
			/// <summary>
			/// CWABEvent also has an ErrorInvalidPeriod member, but its text is different. Which
			/// one a message shows depends on the nested class named in the call.
			/// </summary>
			public const string ErrorInvalidPeriod = "Current period is included in another period.";
			public const string ErrorInvalidDate = "Start date must be less or equal to the end date.";
			public const string TotalSalary = "Total Salary";
			public const string ErrorUnique = "Employee Subledger Budget already exists.";
			public const string CannotParseDeductionValue = "Cannot parse Deduction value";
			public const string LoadToBudget = "Load To Budget";
			/// <summary>
			/// The check behind this text requires Remaining FTE, labelled by RemainingFte above,
			/// to come out at exactly zero before a load.
			/// </summary>
			public const string LoadToBudgetRemainingFteValidation = "Remaining FTE doesn't equal to 0";
		}

		[PXLocalizable]
		public static class CWABEmployeeBudgetBonus
		{
			public const string CacheName = "Bonus";
			/// <summary>
			/// This and CWABEmployeeBudgetPayRate.AtLeastOnePayRateMustBeAdded state the same
			/// at-least-one rule, one for bonuses and one for pay rates.
			/// </summary>
			public const string AtLeastOneBonusMustBeAdded = "At least one Bonus has to be added.";
		}

		[PXLocalizable]
		public static class CWABEmployeeBudgetBonusSplit
		{
			public const string CacheName = "Bonus Split";
			public const string SplitPercentage = "Split %";
			/// <summary>
			/// The text says the split percentages must add up to exactly 100.
			/// IEmployeeBudgetValidator.ValidateBonusSplitPercentage takes the list of bonus splits
			/// that such a total would come from.
			/// </summary>
			public const string SplitPercentageMustBe100 = "Split percentage must be equal 100.";
		}

		[PXLocalizable]
		public static class CWABEmployeeBudgetCommon
		{
			public const string FteAmount = "FTE";
			public const string Hours = "Hours";
			public const string Account = "Account";
			public const string AnnualAmount = "Annual";
			public const string HourlyAmount = "Hourly";
			public const string HourlyMultiplier = "Hourly Multiplier";
		}

		[PXLocalizable]
		public static class CWABEmployeeBudgetDateEntityBase
		{
			public const string StartDate = "Start Date";
			public const string EndDate = "End Date";
		}

		[PXLocalizable]
		public static class CWABEmployeeBudgetDeduction
		{
			public const string CacheName = "Deductions";
			public const string Description = "Description";
			public const string Value = "Value";
			public const string Result = "Result";
			public const string CalculateDeduction = "Calculate";
			public const string RescheduleEvent = "Reschedule";
		}

		[PXLocalizable]
		public static class CWABEmployeeBudgetDistribution
		{
			public const string CacheName = "Employee Subledger Budget Distribution";
			public const string Amount = "Amount";
			public const string DistributedAmount = "Distributed Amount";
		}

		[PXLocalizable]
		public static class CWABEmployeeBudgetDistributionDetail
		{
			public const string CacheName = "Employee Subledger Budget Distribution Detail";
		}

		[PXLocalizable]
		public static class CWABEmployeeBudgetOvertimeSplit
		{
			public const string CacheName = "Overtime Split";
		}

		[PXLocalizable]
		public static class CWABEmployeeBudgetPayRate
		{
			public const string CacheName = "Pay Rate";
			public const string SalaryPerTier = "Salary per Tier";
			public const string AtLeastOnePayRateMustBeAdded = "At least one Pay Rate has to be added.";
		}

		[PXLocalizable]
		public static class CWABEmployeeBudgetSalarySplit
		{
			public const string CacheName = "Salary Split";
			/// <summary>
			/// These two limits refer to the ExpectedHours and ExpectedFte labels of
			/// CWABEmployeeBudget.
			/// </summary>
			public const string HoursCannotExceedExpected = "Hours cannot exceed the Expected Hours.";
			public const string FteCannotExceedExpected = "FTE cannot exceed the Expected FTE.";
			/// <summary>
			/// The single placeholder is the subject of the sentence, such as a field label like
			/// "FTE" from CWABEmployeeBudgetCommon.
			/// </summary>
			public const string SplitCannotBeMoreThan100 = "{0} cannot be more then 100.";
		}

		[PXLocalizable]
		public static class CWABEmployeeBudgetSubaccountEntityBase
		{
			public const string Description = "Description";
			public const string BranchDoesNotCorrespondentToEmployeeBranch = "Selected branch doesn't correspondent to Branch applied for this Employee.";
			/// <summary>
			/// Paired with IEmployeeBudgetValidator.ValidateSubaccountSplitDates, which takes a
			/// list of subaccount date entities.
			/// </summary>
			public const string PeriodsForDifferentSubaccountsShouldBeMatched = "Periods for different subaccounts should be matched.";
		}

		[PXLocalizable]
		public static class CWABEmploymentType
		{
			/// <summary>
			/// "Hourly" is also held as CWABEmployeeBudgetCommon.HourlyAmount. That is a separate
			/// constant with the same text.
			/// </summary>
			public const string Hourly = "Hourly";
			public const string Salary = "Salary";
		}

		[PXLocalizable]
		public static class CWABEvent
		{
			public const string CacheName = "General Subledger Budgets";

			public const string ViewId = "View";
			public const string EventCd = "Event";
			public const string EventName = "Event Name";
			public const string Item = "Item";
			public const string BusinessAccount = "Business Account";
			/// <summary>
			/// Two placeholders, in this order: {0} is the event and {1} is the view it is already
			/// applied to.
			/// </summary>
			public const string EventAppliedForAnotherView = "Event {0} already applied for View {1}.";
			public const string StartFinPeriodId = "Start Period";
			public const string EndFinPeriodId = "End Period";
			public const string ErrorInvalidPeriod = "Start period must be less or equal to the end period.";
			/// <summary>
			/// The text states that the Event value may not contain spaces.
			/// </summary>
			public const string EventCannotContainSpaces = "'Event' cannot contain spaces.";
		}

		[PXLocalizable]
		public static class CWABEventDetail
		{
			public const string CacheName = "Event Detail View";
		}

		[PXLocalizable]
		public static class CWABEventFilter
		{
			public const string ViewId = "View";
			public const string FiscalYear = "Fiscal Year";
			public const string OrganizationId = "Company";
			public const string LedgerId = "Ledger";
			public const string BranchId = "Branch";
			public const string SubaccountId = "Subaccount";
			public const string Event = "Event";
			public const string StartPeriod = "Start Period";
			public const string EndPeriod = "End Period";
		}

		[PXLocalizable]
		public static class CWABEventMaint
		{
			public const string LoadToBudget = "Load To Budget";
		}

		[PXLocalizable]
		public static class CWABHoursPerYear
		{
			public const string CacheName = "Hours per Year";

			public const string Year = "Year";
			public const string Hours = "Working Hours per Year";
			/// <summary>
			/// The single placeholder is the year that already appears in the list.
			/// </summary>
			public const string YearHasAlreadyBeenAdded = "Year {0} has already been added";
			public const string Days = "Total Number of Days in Year";
			public const string ChangesCanRecalculateEmployeeBudgets = "Changes can recalculate Employee Subledger Budgets";
			/// <summary>
			/// A confirmation question for saving a change that triggers recalculation.
			/// ChangesCanRecalculateEmployeeBudgets, just above, states the same effect without
			/// asking.
			/// </summary>
			public const string TheDataIsAlreadyUsed = "Changes will lead to recalculations in Employee Budget Subledgers. Do you want to save changes?";
		}

		[PXLocalizable]
		public static class CWABLoadEmployeeBudgetFilter
		{
			public const string EmployeeBudgetId = "Employee Subledger Budget";
		}

		[PXLocalizable]
		public static class CWABVariableAssumption
		{
			public const string CacheName = "Variable Assumptions";

			public const string Code = "Code";
			public const string Description = "Description";
			/// <summary>
			/// The member Value shows "Old Value" and NValue shows "Default Value", so neither text
			/// matches its name.
			/// </summary>
			public const string Value = "Old Value";
			public const string NValue = "Default Value";

			public const string FiscalYear = "Fiscal Year";
			public const string Type = "Type";
			public const string DecimalPlaces = "Decimal Places";
		}

		[PXLocalizable]
		public static class CWABVariableSubledgerBudget
		{
			public const string VariableSubledgerBudgetCD = "Id";
			/// <summary>
			/// As with EmployeeCd, the CD member shows the short "Id", while the ID member shows
			/// the long descriptive text.
			/// </summary>
			public const string VariableSubledgerBudgetID = "Variable Subledger Buget ID";
			public const string OrganizationId = "Company";
			public const string Ledger = "Ledger";
			public const string Account = "Account";
			public const string StartPeriod = "Start Period";
			public const string EndPeriod = "End Period";
			public const string CalculationStatus = "Calculation Status";
			public const string InternalEmployee = "Employee";
			public const string Description = "Description";
		}

		/// <summary>
		/// Like CWABBudgetCalculationStatus, this class carries no [PXLocalizable] attribute.
		/// </summary>
		public static class CWABVariableSubledgerBudgetDetailBase
		{
			public const string Selected = "Selected";
			public const string LineNbr = "Line Nbr.";
			public const string VariableBudgetType = "Variable Budget Type";
			public const string OriginVariableBudgetId = "Origin Variable Budget Id";
			public const string OriginVariableBudgetType = "Origin Variable Budget Type";
			public const string OriginLineNbr = "Origin Line Nbr.";
			public const string VariableAssumptionId = "Code";
			public const string VarAssumptionType = "Type";
			public const string Description = "Description";
			public const string DecimalPlaces = "Decimal Places";
			public const string BudgetGroupId = "Budget Group";
			public const string BudgetSubGroupId = "Budget Subgroup";
			public const string Account = "Account";
			public const string OrganizationId = "Company";
			public const string Amount = "Amount";

			/// <summary>
			/// There are exactly twelve period labels, Period1 to Period12. This matches the "12
			/// consecutive periods" in CWABVariableSubledgerBudgetEntry.NotEnoughGeneratedPeriods.
			/// </summary>
			public const string Period1 = "Period 1";
			public const string Period2 = "Period 2";
			public const string Period3 = "Period 3";
			public const string Period4 = "Period 4";
			public const string Period5 = "Period 5";
			public const string Period6 = "Period 6";
			public const string Period7 = "Period 7";
			public const string Period8 = "Period 8";
			public const string Period9 = "Period 9";
			public const string Period10 = "Period 10";
			public const string Period11 = "Period 11";
			public const string Period12 = "Period 12";
		}

		[PXLocalizable]
		public static class CWABVariableSubledgerBudgetEntry
		{
			/// <summary>
			/// The same leading word as the fixed Period1 to Period12 labels.
			/// </summary>
			public const string PeriodDefaultPrefix = "Period";
			public const string PeriodNotFound = "Start Period not found in the system";
			public const string NotEnoughGeneratedPeriods = "There are not enough generated financial periods to calculate 12 consecutive periods from the starting period. Please select another start period or generate the required periods in the Master Calendar";
			public const string CalculateBudget = "Calculate";
			public const string DuplicateVariable = "Duplicate Variable";
			public const string CopyVarFromBudget = "Copy Variable from Budget";
			public const string MultiplyByOne = "Multiply Selected By One";
			public const string UpdateRelatedVariables = "Updated Related Variables";
			/// <summary>
			/// The group key here is Budget Group and Budget Subgroup.
			/// NothingToCalculateReviewVariables, below, describes a wider key that adds Account
			/// and Subaccount.
			/// </summary>
			public const string SameGroupVariablesMustBeOfSameType = "Same group key (Budget Group, Budget Subgroup) variables must be of the same type";
			/// <summary>
			/// Two placeholders, each a list of line numbers: {0} for the X variables and {1} for
			/// the Y variables of the group.
			/// </summary>
			public const string AtLeastOneVariableMustBeCurrency = "At least one set of variables of this group must be currency: X Variables Line Nbr(s): {0}; Y Variables Line Nbr(s): {1}";
			public const string VaribleExcludedByEmptyAmount = "This variable will be excluded from calculation because it has an empty amount";
			/// <summary>
			/// The single placeholder names the kind of partner variable that is missing.
			/// </summary>
			public const string UnpariedVariableExclued = "This variable will be excluded from calculation because it does not have a {0} variable to be paired with";
			public const string MultiplierGroupIsNotUsedByAnyVariables = "There are no X or Y variables that belongs to the same group of this multiplier";
			public const string BudgetProjectionMightBeOutdated = "They were changes on the variables that might left current projection outdated. Please calculate again to get the latest projection";
			public const string NothingToCalculate = "Nothing to calculate.";
			public const string NothingToCalculateReviewVariables = "There are no enough X and Y variables belonging to the same group key (Account, Subaccount, Budget Group, Budget Subgroup) or with not empty amounts to make any calculations. Please review the variables";
			public const string NoPeriodsMatchingForProjection = "Variables used for this line calculation doesn't have non empty matching period amounts.Please review the variables of this group";
			public const string NeedToSelectAVariable = "You must select a variable with an existing code to procced.";
			public const string VariableReferencedByOtherRecordWarning = "This variable is referenced by other budget. If you wish to proceed the reference will be removed";
		}

		[PXLocalizable]
		public static class CWABView
		{
			public const string CacheName = "General Subledger Configuration";

			public const string ViewId = "View";
		}

		[PXLocalizable]
		public static class CWABViewDetail
		{
			public const string Column = "Column";
			public const string Account = "Account";
			public const string Description = "Description";
			public const string FiscalYear = "Fiscal Year";
			public const string ErrorUnique = "Account already exists.";
			/// <summary>
			/// Positive, Negative and Null are three texts shown next to the Value label.
			/// </summary>
			public const string Positive = "Positive";
			public const string Negative = "Negative";
			public const string NullValue = "Null";
			public const string Value = "Value";
		}

		[PXLocalizable]
		public static class CWABViewFilter
		{
			public const string ViewId = "View";
			public const string Account = "Account";
			public const string Subaccount = "Subaccount";
		}
	}
}
