/*
 * Checks how toolpath calculation sorts parts into already calculated, to calculate and not ready,
 * and that the calculation panel closes only once a calculation has ended.
 */
using System.Collections.Generic;
using bridaLia.Commands;
using Sylenix.Dental;
using Xunit;

namespace Tests {
    public class CalculationTests {
        [Fact]
        public void CalculationSortsPartsByState() {
            var model = new BlankModel();
            model.SetBlank(new Blank(new BlankType { Name = "Zr" }));
            // One part in each state: toolpaths already exist, plain, and locked by the user.
            NestedPart done = model.AddPart(new Part("a.stl"));
            done.SetToolPathsExist(true);
            NestedPart ready = model.AddPart(new Part("b.stl"));
            NestedPart locked = model.AddPart(new Part("c.stl"));
            locked.SetUserLocked(true);
            // The context is given no selection, yet all three parts are expected to land in one
            // of the three lists.
            RunCalculateToolpaths.GetCalcDependentParts(View.Context(model),
                out List<NestedPart> calculated, out List<NestedPart> toCalc, out List<NestedPart> notReady);
            Assert.Equal(new[] { done }, calculated);
            Assert.Equal(new[] { ready }, toCalc);
            Assert.Equal(new[] { locked }, notReady);
        }

        [Fact]
        public void UserLockedPartIsReportedNotCalculated() {
            var model = new BlankModel();
            model.SetBlank(new Blank(new BlankType { Name = "Zr" }));
            NestedPart ready = model.AddPart(new Part("a.stl"));
            NestedPart locked = model.AddPart(new Part("b.stl"));
            locked.SetUserLocked(true);
            // Here both parts are selected; the locked one must be reported as invalid instead of
            // being calculated.
            List<NestedPart> calc = RunCalculateToolpaths.GetCalcParts(View.Context(model, ready, locked), out List<NestedPart> invalid);
            Assert.Equal(new[] { ready }, calc);
            Assert.Equal(new[] { locked }, invalid);
        }

        /// <summary>The calculation panel's end state: Close (back to the check-up) only once the calculation has ended.</summary>
        [Fact]
        public void CalculationPanelClosesOnlyAfterTheEnd() {
            var panel = new dorviTor.Controls.CalculationOperationViewModel();
            int closed = 0;
            panel.CloseCalculationOperation += () => closed++;
            // While the panel is active and nothing is calculated yet, Close must not fire the
            // event.
            panel.SetActivation(true, CalculationSuccess.NotCalculated);
            panel.CloseCommand.Execute(null);
            Assert.Equal(0, closed);
            // After deactivation with a successful result, the small workflow shows and Close
            // fires exactly once.
            panel.SetActivation(false, CalculationSuccess.WithoutError);
            Assert.True(panel.IsSmallWorkflowShown);
            panel.CloseCommand.Execute(null);
            Assert.Equal(1, closed);
        }
    }
}
