<%@ Control Language="C#" AutoEventWireup="false" Inherits="SolraRa.UserControls.GALVATECExpressionPanel" %>
<%@ Register TagPrefix="px" Namespace="PX.Web.UI" Assembly="PX.Stubs" %>
<px:PXSmartPanel ID="pnlExpressionPanel" runat="server" Caption="Formula Editor" CssClass="expression-panel" OnCallBack="getExc_CallBack" OnLoadContent="HandleContentLoad">
    <px:PXPanel ID="pnlTop" runat="server" CssClass="expression-top">
        <px:PXLayoutRule ID="PXLayoutRule1" runat="server" StartColumn="True" />
        <px:PXTreeView ID="cat" runat="server" CssClass="expression-categories">
            <Nodes>
                <px:PXTreeNode Text="Parameters" Value="parameters" />
                <px:PXTreeNode Text="Operators" Value="">
                    <ChildNodes>
                        <px:PXTreeNode Text="Arithmetic" Value="op:Arithmetic" />
                        <px:PXTreeNode Text="Logical" Value="op:Logical" />
                        <px:PXTreeNode Text="Comparison" Value="op:Comparison" />
                        <px:PXTreeNode Text="Other" Value="op:Other" />
                    </ChildNodes>
                </px:PXTreeNode>
                <px:PXTreeNode Text="Functions" Value="">
                    <ChildNodes>
                        <px:PXTreeNode Text="Conversion" Value="fn:Conversion" />
                        <px:PXTreeNode Text="Aggregates" Value="fn:Aggregates" />
                        <px:PXTreeNode Text="Text" Value="fn:Text" />
                        <px:PXTreeNode Text="Math" Value="fn:Math" />
                        <px:PXTreeNode Text="Date/Time" Value="fn:DateTime" />
                        <px:PXTreeNode Text="Other" Value="fn:Other" />
                        <px:PXTreeNode Text="Application" Value="fn:Application" />
                    </ChildNodes>
                </px:PXTreeNode>
                <px:PXTreeNode Text="Fields" Value="">
                    <ChildNodes>
                        <px:PXTreeNode Text="Variable Assumption" Value="fields:__variableAssumptionFields" />
                        <px:PXTreeNode Text="Employee" Value="fields:__employeeFields" />
                        <px:PXTreeNode Text="Pay Rate" Value="fields:__payRateFields" />
                        <px:PXTreeNode Text="Budget Bonus" Value="fields:__budgetBonusFields" />
                        <px:PXTreeNode Text="Hours Per Year" Value="fields:__hoursPerYearFields" />
                        <px:PXTreeNode Text="Employee Budget" Value="fields:__employeeBudgetFields" />
                        <px:PXTreeNode Text="Master Fin Period" Value="fields:__masterFinPeriodFields" />
                    </ChildNodes>
                </px:PXTreeNode>
            </Nodes>
        </px:PXTreeView>
        <px:PXLayoutRule ID="PXLayoutRule2" runat="server" StartColumn="True" />
        <px:PXListBox ID="lst" runat="server" CssClass="expression-items" />
    </px:PXPanel>
    <px:PXLayoutRule ID="PXLayoutRule3" runat="server" StartRow="True" />
    <px:PXTextEdit ID="txt" runat="server" TextMode="MultiLine" Rows="4" Columns="60" CssClass="expression-text" />
    <px:PXLayoutRule ID="PXLayoutRule4" runat="server" StartRow="True" />
    <px:PXPanel ID="pnlBtn" runat="server" CssClass="expression-buttons">
        <px:PXLabel ID="lblValidate" runat="server" CssClass="expression-result" />
        <px:PXButton ID="btnValidate" runat="server" Text="Validate" />
        <px:PXButton ID="btnSaveExp" runat="server" Text="OK" DialogResult="OK" />
        <px:PXButton ID="btnCancelExp" runat="server" Text="Cancel" DialogResult="Cancel" />
    </px:PXPanel>
</px:PXSmartPanel>
