/*
 * Drives the situationManagement dialog the way a user would and checks that Save writes the grid
 * edits back into the caller's Situations objects. Run shows the dialog modally and performs the
 * steps from its Shown event, Edit commits one cell so that CellEndEdit runs, and the assertions
 * read the caller's list after the dialog returns. Columns, as the tests use them, are name, a
 * read-only column, system override, severity, ack needed and enabled. Every test builds its
 * situations afresh, so no edit carries over to another test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Talrator.EvraBex.Client.ServerConfiguration;
using Xunit;
using static Talrator.EvraBex.Common.Utilities.ServerSettings;

namespace Talrator.EvraBex.Tests
{
    /// <summary>
    /// Drives the dialog as a user does (run under xvfb-run): cells are edited so that CellEndEdit
    /// runs, buttons are clicked, and the caller's list is read after Save.
    /// </summary>
    public class SituationManagementTests
    {
        /// <summary>
        /// These are the choices offered in the override column; selecting one marks the row as
        /// overridden.
        /// </summary>
        private static readonly List<string> SystemTypes = new List<string> { "external/Custom/Fire", "external/Custom/Badge" };

        // Rows show in ID order: main row 0 is Fire Alarm, row 1 Badge Data; sub row 0 is Reader Up.
        private static List<Situations> MakeSituations()
        {
            var badge = new Situations(2, "Badge Data", "JCI-P2000 External Device", "Badge Data", 1, true, false);
            // The sub list is given as ID 5 then ID 1, and the main list as Badge before Fire, so
            // the grids' ID order differs from list order and the tests look objects up by ID.
            badge.SubSituations = new List<Situations>
            {
                new Situations(5, "Reader Down", "JCI-P2000 External Device", "Reader Down", 5, true, false),
                new Situations(1, "Reader Up", "JCI-P2000 External Device", "Reader Up", 5, false, true),
            };
            return new List<Situations> { badge, new Situations(1, "Fire Alarm", "JCI-P2000 External Device", "Fire Alarm", 1, false, true) };
        }

        private static T Find<T>(Form dialog, string name) where T : Control
        {
            // Searches child controls recursively, and Single fails the test unless exactly one
            // control has that name.
            return (T)dialog.Controls.Find(name, true).Single();
        }

        /// <summary>Shows the dialog modally and runs the steps once it is on screen.</summary>
        private static DialogResult Run(situationManagement dialog, Action steps)
        {
            // An exception thrown inside Shown is caught here and the dialog is closed, so
            // ShowDialog returns and the failure is rethrown on the test thread with its original
            // stack.
            ExceptionDispatchInfo error = null;
            dialog.Shown += (s, e) =>
            {
                try { steps(); }
                catch (Exception x) { error = ExceptionDispatchInfo.Capture(x); dialog.Close(); }
            };
            DialogResult result = dialog.ShowDialog();
            error?.Throw();
            return result;
        }

        /// <summary>
        /// A user's edit: the editing control (a check box cell's own editing value) takes the new
        /// value and EndEdit commits it, which raises CellEndEdit with the cell still current.
        /// </summary>
        private static void Edit(DataGridView grid, int row, int column, object value)
        {
            // Making the cell current first lets EndEdit commit exactly that cell while
            // CellEndEdit still sees it as the current cell.
            grid.CurrentCell = grid.Rows[row].Cells[column];
            grid.BeginEdit(true);
            // Text and combo cells have an editing control; check box cells have none, so their
            // value goes through IDataGridViewEditingCell.
            if (grid.EditingControl != null)
                grid.EditingControl.Text = value.ToString();
            else
                ((IDataGridViewEditingCell)grid.CurrentCell).EditingCellFormattedValue = value;
            grid.EndEdit();
        }

        [Fact]
        public void MainGridEditsReachTheCallersSituations()
        {
            var situations = MakeSituations();
            var dialog = new situationManagement(situations, SystemTypes);
            var main = Find<DataGridView>(dialog, "dataGridViewMain");
            Color overrideColour = Color.Empty;

            var result = Run(dialog, () =>
            {
                // The second column cannot be edited.
                Assert.True(main.Rows[0].Cells[1].ReadOnly);
                Edit(main, 0, 0, "Fire");
                Edit(main, 0, 2, "external/Custom/Fire");
                // Choosing a system type as the override colours the cell LightGray at once, so
                // the colour is captured before any further edit.
                overrideColour = main.Rows[0].Cells[2].Style.BackColor;
                Edit(main, 1, 2, "external/Custom/Badge");
                // Setting the override back to the situation's own type clears it to null and
                // turns the cell white.
                Edit(main, 1, 2, "Badge Data");
                // The severity text is stored as the matching AlarmSeverities value cast to int.
                Edit(main, 1, 3, "Low");
                Edit(main, 1, 4, false);
                Edit(main, 0, 5, false);
                // Save closes the dialog with OK and writes every edited row into the caller's
                // objects.
                Find<Button>(dialog, "bt_Save").PerformClick();
            });

            Assert.Equal(DialogResult.OK, result);
            var fire = situations.Single(s => s.ID == 1);
            var badge = situations.Single(s => s.ID == 2);
            Assert.Equal(new object[] { "Fire", "external/Custom/Fire", false }, new object[] { fire.Name, fire.SystemSituationOverride, fire.isEnabled });
            Assert.Equal(Color.LightGray, overrideColour);
            Assert.Null(badge.SystemSituationOverride);
            Assert.Equal(Color.White, main.Rows[1].Cells[2].Style.BackColor);
            Assert.Equal((int)AlarmSeverities.Low, badge.Severity);
            Assert.False(badge.isACKNeeded);
        }

        [Fact]
        public void SubGridShowsTheSelectedRowsSubSituationsAndKeepsItsEdits()
        {
            var situations = MakeSituations();
            var dialog = new situationManagement(situations, SystemTypes);
            var main = Find<DataGridView>(dialog, "dataGridViewMain");
            var sub = Find<DataGridView>(dialog, "dataGridViewSub");
            var panel = Find<Panel>(dialog, "panelSubTypes");

            var result = Run(dialog, () =>
            {
                // Fire Alarm has no sub situations, so the panel stays disabled and the sub grid
                // is empty.
                main.CurrentCell = main.Rows[0].Cells[0];
                Assert.False(panel.Enabled);
                Assert.Equal(0, sub.Rows.Count);

                // Selecting the Badge Data row enables the panel, names the row in the heading and
                // fills the sub grid in ID order.
                main.CurrentCell = main.Rows[1].Cells[0];
                Assert.True(panel.Enabled);
                Assert.Equal("Sub JCI P2000 Event Types for [Badge Data]", Find<Label>(dialog, "labelSubHeading").Text);
                Assert.Equal(new object[] { "Reader Up", "Reader Down" }, sub.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));

                Edit(sub, 0, 0, "Reader Online");
                Edit(sub, 0, 2, "external/Custom/Badge");
                Edit(sub, 1, 2, "external/Custom/Badge");
                // As in the main grid, choosing the situation's own type clears the override.
                Edit(sub, 1, 2, "Reader Down");
                Edit(sub, 1, 3, "Critical");
                Edit(sub, 0, 4, true);
                Edit(sub, 1, 5, true);
                Find<Button>(dialog, "bt_Save").PerformClick();
            });

            Assert.Equal(DialogResult.OK, result);
            var subs = situations.Single(s => s.ID == 2).SubSituations;
            var up = subs.Single(s => s.ID == 1);
            var down = subs.Single(s => s.ID == 5);
            Assert.Equal(new object[] { "Reader Online", "external/Custom/Badge", true }, new object[] { up.Name, up.SystemSituationOverride, up.isACKNeeded });
            Assert.Equal(new object[] { null, (int)AlarmSeverities.Critical, true }, new object[] { down.SystemSituationOverride, down.Severity, down.isEnabled });
            // The override colours remain in the sub grid after Save.
            Assert.Equal(new[] { Color.LightGray, Color.White }, sub.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[2].Style.BackColor));
        }

        /// <summary>
        /// Each case names a bulk button, whether it acts on the sub grid, the column it sets (4
        /// for ack needed, 5 for enabled) and the value it sets.
        /// </summary>
        [Theory]
        [InlineData("buttonParentAckAll", false, 4, true)]
        [InlineData("buttonPUnackAll", false, 4, false)]
        [InlineData("buttonParentCheckAll", false, 5, true)]
        [InlineData("buttonParentUnCheckAll", false, 5, false)]
        [InlineData("buttonCAckAll", true, 4, true)]
        [InlineData("buttonCUnAckAll", true, 4, false)]
        [InlineData("buttonCEnableAll", true, 5, true)]
        [InlineData("buttonCDisableAll", true, 5, false)]
        public void BulkButtonsSetTheirColumnForEveryRowOfTheirGrid(string button, bool subGrid, int column, bool expected)
        {
            var situations = MakeSituations();
            var dialog = new situationManagement(situations, SystemTypes);
            var main = Find<DataGridView>(dialog, "dataGridViewMain");
            var grid = Find<DataGridView>(dialog, subGrid ? "dataGridViewSub" : "dataGridViewMain");

            var result = Run(dialog, () =>
            {
                // Selecting Badge Data first fills the sub grid, so the sub grid buttons have rows
                // to change.
                main.CurrentCell = main.Rows[1].Cells[0];
                Find<Button>(dialog, button).PerformClick();
                Find<Button>(dialog, "bt_Save").PerformClick();
            });

            Assert.Equal(DialogResult.OK, result);
            var changed = subGrid ? situations.Single(s => s.ID == 2).SubSituations : situations;
            // The bulk value must reach both the caller's objects and every cell of the affected
            // column.
            Assert.All(changed, s => Assert.Equal(expected, column == 4 ? s.isACKNeeded : s.isEnabled));
            Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.Equal(expected, r.Cells[column].Value));
        }

        [Fact]
        public void CancelAnswersCancel()
        {
            var dialog = new situationManagement(MakeSituations(), SystemTypes);

            // The Cancel button closes the dialog with a Cancel result.
            Assert.Equal(DialogResult.Cancel, Run(dialog, () => Find<Button>(dialog, "bt_Cancel").PerformClick()));
        }
    }
}
