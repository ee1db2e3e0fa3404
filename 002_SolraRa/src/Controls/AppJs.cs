using System;
using PX.Web.UI;

namespace SolraRa.Controls
{
  /// <summary>
  /// The script key is the control type, and its Name is also the client class name, so renaming
  /// ExpressionControl changes both.
  /// </summary>
  public static class AppJs
  {
    /// <summary>
    /// The embedded resource name of the expression editor script.
    /// </summary>
    public const string ExpressionControlJs = "SolraRa.Scripts.expressionEditor.js";

    public static readonly Type ExpressionControlKey = typeof(ExpressionControl);
  }
}
