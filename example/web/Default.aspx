<%@ Page Language="C#" %>
<%@ Register TagPrefix="sr" Namespace="SolraRa.Controls" Assembly="SolraRa" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Deduction formula</title>
    <style>
        body { font-family: sans-serif; }
        .px-smartpanel { border: 1px solid #888; padding: 8px; margin-top: 6px; width: 640px; background: #fafafa; }
        .px-caption { font-weight: bold; margin-bottom: 6px; }
        .expression-top { display: flex; gap: 8px; }
        .px-tree ul { list-style: none; padding-left: 12px; margin: 0; }
        .expression-items { min-width: 260px; }
        .expression-text { width: 100%; margin: 6px 0; }
        .expression-result.error { color: #b00; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <p>Deduction formula</p>
        <sr:ExpressionControl ID="edFormula" runat="server" Width="400px" />
    </form>
</body>
</html>
