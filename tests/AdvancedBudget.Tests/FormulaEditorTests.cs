/*
 * Runs the formula editor page end to end. The Site fixture starts the web host as a child process
 * once for the whole class, on a free loopback port, and waits until the page answers. Each test
 * then fetches the page or posts a ReadFormula callback carrying a formula, and compares the raw
 * response text. The host process is killed when the fixture is disposed after the last test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace AdvancedBudget.Tests
{
    /// <summary>
    /// The formula editor as the ERP's page runs it. The web host (example/web) serves Default.aspx holding an
    /// ExpressionControl; the Validate button's client callback "ReadFormula" reaches GALVATECExpressionPanel.getExc_CallBack.
    /// </summary>
    public class FormulaEditorTests : IClassFixture<FormulaEditorTests.Site>
    {
        private readonly Site site;
        public FormulaEditorTests(Site site) { this.site = site; }

        [Fact]
        public void Page_lists_the_record_fields_for_the_editor()
        {
            // The page must publish the record's field list for the editor and create the control
            // bound to edFormula.
            string page = site.Get();
            Assert.Contains("window.__payRateFields = '[PayRate.AnnualAmount],[PayRate.EndDate],[PayRate.FteAmount],[PayRate.HourlyAmount],[PayRate.SalaryPerTier],[PayRate.StartDate]';", page);
            Assert.Contains("new window['ExpressionControl']('edFormula'", page);
        }

        [Fact]
        public void Known_field_formula_passes() =>
            Assert.Equal("0|edFormula_pnl_lblValidate&&Validation passed.", site.Validate("=[PayRate.AnnualAmount]*0.062"));

        /// <summary>
        /// The parser's message comes back verbatim inside the callback reply.
        /// </summary>
        [Fact]
        public void Incomplete_formula_returns_the_parser_message() =>
            Assert.Equal("0|edFormula_pnl_lblValidate&Unexpected end of expression: an operand is missing.&", site.Validate("[PayRate.AnnualAmount] *"));

        [Fact]
        public void Unknown_field_is_refused() =>
            Assert.Equal("0|edFormula_pnl_lblValidate&The table 'PayRate' has no field 'Nope'.&", site.Validate("[PayRate.Nope] + 1"));

        /// <summary>Starts `mono example/web/bin/WebHost.exe example/web PORT` (built through the test project's reference).</summary>
        public sealed class Site : IDisposable
        {
            private readonly Process process;
            private readonly string url;

            public Site()
            {
                // The web root is resolved from this source file's location, so the host needs the
                // repository at the path the tests were compiled from.
                string web = Path.Combine(RepositoryRoot(), "example", "web");
                // Binding to port 0 lets the operating system choose a free port. The listener is
                // stopped right away so the host can bind that port itself.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                url = $"http://127.0.0.1:{port}/Default.aspx";
                // The executable path and web root are quoted so that paths containing spaces stay
                // single arguments.
                process = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(web, "bin", "WebHost.exe")}\" \"{web}\" {port}")
                {
                    UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                });
                // Polls the page every half second for up to 90 seconds. The filter lets the
                // WebException escape once the deadline passes or the host has exited, so a failed
                // start fails the fixture instead of looping forever.
                var deadline = DateTime.UtcNow.AddSeconds(90);
                while (true)
                {
                    try { Get(); return; }
                    catch (WebException) when (DateTime.UtcNow < deadline && !process.HasExited) { Thread.Sleep(500); }
                }
            }

            /// <summary>
            /// CallerFilePath supplies the compile-time path of this file, and two levels up from
            /// its folder is the repository root.
            /// </summary>
            private static string RepositoryRoot([CallerFilePath] string thisFile = "") =>
                Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", ".."));

            public string Get()
            {
                using (var client = new WebClient()) return client.DownloadString(url);
            }

            /// <summary>Posts the page's form with the formula in the panel's text box, as the editor script does.</summary>
            public string Validate(string formula)
            {
                // A fresh GET supplies the view state and event-validation values the post must
                // send back.
                string page = Get();
                // Returns the first capture group, or an empty string when the pattern does not
                // match.
                string Attr(string pattern) => Regex.Match(page, pattern).Groups[1].Value;
                // The text box's name and the callback target are scraped from the page, so the
                // post follows whatever IDs the page renders.
                var form = new Dictionary<string, string>
                {
                    ["__VIEWSTATE"] = Attr("id=\"__VIEWSTATE\" value=\"([^\"]*)\""),
                    ["__EVENTVALIDATION"] = Attr("id=\"__EVENTVALIDATION\" value=\"([^\"]*)\""),
                    [Attr("<textarea[^>]*name=\"([^\"]*)\"")] = formula,
                    ["__CALLBACKID"] = Attr("data-callback=\"([^\"]*)\""),
                    ["__CALLBACKPARAM"] = "ReadFormula",
                };
                var body = new StringBuilder();
                // Each key and value is URL-encoded and joined with & into a form body.
                foreach (var pair in form)
                    body.Append(body.Length == 0 ? "" : "&").Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value));
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    return client.UploadString(url, body.ToString());
                }
            }

            public void Dispose()
            {
                // Kill throws InvalidOperationException if the process ends between the check and
                // the call. That is ignored so disposal still releases the process handle.
                try { if (!process.HasExited) process.Kill(); } catch (InvalidOperationException) { }
                process.Dispose();
            }
        }
    }
}
