/*
 * Lets the user edit a list of Situations and each one's SubSituations in two grids, and hands the
 * edited list back through the situations property. The constructor fills the upper grid.
 * Selecting a row there fills the lower grid with that row's SubSituations. Each row's Tag carries
 * its Situations object. Every edit handler and bulk button writes the new value both to that Tag
 * object and to the entry found by ID in situations; for sub rows it finds the parent by ID first,
 * then the child by ID. Grid column indices 0 to 5 follow the designer's column order and are used
 * as literal indices throughout.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using static Talrator.EvraBex.Common.Utilities.ServerSettings;
using System.Windows.Forms;
using System.Drawing;

namespace Talrator.EvraBex.Client.ServerConfiguration
{
    public partial class situationManagement : Form
    {
        /// <summary>
        /// This is the same list instance the caller passed in, and its Situations objects are
        /// changed in place as the user edits. Every handler looks entries up here by ID, and First
        /// throws if the ID is not present.
        /// </summary>
        public List<Situations> situations { get; set; }
        /// <summary>
        /// These are the choices offered in each Event Type combo after the row's own EventType.
        /// PopulateSituations calls ToArray on this list, so it has to be assigned before the first
        /// populate.
        /// </summary>
        private List<string> _systemEventTypes = null;
        /// <summary>
        /// Index of the upper-grid row whose SubSituations are shown below. The starting value of
        /// -1 matches no row, so the first selection always loads the lower grid.
        /// </summary>
        private int _subRowDisplayed = -1;

        /// <summary>
        /// InitializeComponent runs first so that the grids and their columns exist, and
        /// _systemEventTypes is set before PopulateSituations reads it.
        /// </summary>
        public situationManagement(List<Situations> situations, List<string> systemEventTypes)
        {
            InitializeComponent();
            this.situations = situations;
            _systemEventTypes = systemEventTypes;
            PopulateSituations(dataGridViewMain, situations, true);
        }

        /// <summary>
        /// Rebuilds a grid from scratch. A null list leaves the grid empty; otherwise there is one
        /// row per entry in ascending ID order, whatever the list's own order. Cells are 0 name, 1
        /// device name (read-only), 2 event type, 3 severity, 4 ACK needed and 5 enabled. When
        /// allowSetType is true, the event type cell becomes a combo listing the row's own
        /// EventType followed by the system event types.
        /// </summary>
        private void PopulateSituations(DataGridView datagridview, List<Situations> situations, bool allowSetType)
        {
            datagridview.Rows.Clear();
            if (situations == null)
                return;

            foreach (var s in situations.OrderBy(x => x.ID))
            {
                datagridview.Rows.Add();
                // With AllowUserToAddRows false there is no placeholder row, so Count - 1 is
                // always the row just added.
                // Each row's Tag holds the Situations instance itself, taken from situations or
                // from its parent's SubSituations. The edit handlers write through it, so a later
                // ID lookup reaches the same object when IDs are unique. It is set first because
                // under Mono the first combo Items access below already selects row 0.
                datagridview.Rows[datagridview.Rows.Count - 1].Tag = s;
                datagridview.Rows[datagridview.Rows.Count - 1].Cells[0].Value = s.Name;
                datagridview.Rows[datagridview.Rows.Count - 1].Cells[1].Value = s.DeviceName;
                datagridview.Rows[datagridview.Rows.Count - 1].Cells[1].ReadOnly = true;

                if (allowSetType)
                {
                    // The cast works because column 2 is a DataGridViewComboBoxColumn in both
                    // grids, even though the lower grid's field is named as a text box column.
                    var dgvCbox = (datagridview.Rows[datagridview.Rows.Count - 1].Cells[2] as DataGridViewComboBoxCell);
                    dgvCbox.FlatStyle = FlatStyle.Flat;
                    dgvCbox.Items.Clear();
                    // The row's own EventType is always the first item. Choosing it again is how
                    // the CellEndEdit handlers clear an override.
                    dgvCbox.Items.Add(s.EventType);
                    dgvCbox.Items.AddRange(_systemEventTypes.ToArray());
                    dgvCbox.Value = s.EventType;
                    // Example: EventType "A" with system types "B" and "C" gives the items A, B,
                    // C. An override of "C" shows C on a light gray cell. An override not in the
                    // system list is ignored, and A shows with the default color.
                    if (!String.IsNullOrEmpty(s.SystemSituationOverride) && _systemEventTypes.Contains(s.SystemSituationOverride))
                    {
                        dgvCbox.Value = s.SystemSituationOverride;
                        dgvCbox.Style.BackColor = Color.LightGray;
                    }
                }
                else
                {
                    datagridview.Rows[datagridview.Rows.Count - 1].Cells[2].Value = s.EventType;
                    datagridview.Rows[datagridview.Rows.Count - 1].Cells[2].ReadOnly = true;
                }

                // Severity is stored as an int and shown by its AlarmSeverities name. That name
                // has to be one of the Severity column's items for the combo to display it.
                datagridview.Rows[datagridview.Rows.Count - 1].Cells[3].Value = ((AlarmSeverities)s.Severity).ToString();
                datagridview.Rows[datagridview.Rows.Count - 1].Cells[4].Value = s.isACKNeeded;
                datagridview.Rows[datagridview.Rows.Count - 1].Cells[5].Value = s.isEnabled;
            }
        }

        /// <summary>
        /// The edit handlers have already written every change into the Situations objects, so Save
        /// only reports OK and closes.
        /// </summary>
        private void bt_Save_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// This only sets the result and closes. Nothing the edit handlers wrote into the
        /// Situations objects is undone here.
        /// </summary>
        private void bt_Cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Selection changes fire on every cell move, including moves within the same row.
        /// Comparing with _subRowDisplayed means the lower grid is rebuilt only when the row
        /// changes.
        /// </summary>
        private void dataGridViewMain_SelectionChanged(object sender, EventArgs e)
        {
            if (dataGridViewMain.CurrentCell != null && dataGridViewMain.CurrentCell.RowIndex != _subRowDisplayed)
            {
                _subRowDisplayed = dataGridViewMain.CurrentCell.RowIndex;
                var currentMainSituation = dataGridViewMain.Rows[_subRowDisplayed].Tag as Situations;
                labelSubHeading.Text = String.Format("Sub JCI P2000 Event Types for [{0}]", currentMainSituation.Name);
                // A parent with no sub entries disables the whole lower panel, so its grid and
                // bulk buttons cannot be used. It also clears the rows left over from the previous
                // parent.
                if (currentMainSituation.SubSituations == null || currentMainSituation.SubSituations.Count == 0)
                {
                    panelSubTypes.Enabled = false;
                    dataGridViewSub.Rows.Clear();
                    return;
                }
                panelSubTypes.Enabled = true;
                PopulateSituations(dataGridViewSub, currentMainSituation.SubSituations, true);
            }
        }

        /// <summary>
        /// Handles edits in the lower grid by column index. Each branch takes the parent from the
        /// upper grid's CurrentRow, which is the row whose SubSituations were loaded by
        /// dataGridViewMain_SelectionChanged. It then finds the child by ID inside that parent's
        /// SubSituations.
        /// </summary>
        private void dataGridViewSub_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (dataGridViewSub.CurrentCell != null)
            {
                if (dataGridViewSub.CurrentCell.ColumnIndex == 0)
                {
                    Situations currentSituation = ((Situations)this.dataGridViewSub.CurrentRow.Tag);
                    currentSituation.Name = Convert.ToString(dataGridViewSub.CurrentCell.Value);
                    dataGridViewSub.CurrentRow.Tag = currentSituation;
                    Situations currentMainSituation = ((Situations)dataGridViewMain.CurrentRow.Tag);
                    // Removing the entry and adding it back moves it to the end of SubSituations:
                    // with IDs 1, 2, 3, renaming 2 gives the order 1, 3, 2. The grid keeps its
                    // order because PopulateSituations sorts by ID. When tmp is the same object as
                    // the row's Tag, the name is simply set twice.
                    Situations tmp = situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Where(x => x.ID == currentSituation.ID).First();
                    situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Remove(tmp);
                    tmp.Name = Convert.ToString(dataGridViewSub.CurrentCell.Value);
                    situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Add(tmp);

                }
                else if (dataGridViewSub.CurrentCell.ColumnIndex == 2)
                {
                    Situations currentMainSituation = ((Situations)dataGridViewMain.CurrentRow.Tag);
                    Situations currentSituation = ((Situations)dataGridViewSub.CurrentRow.Tag);
                    string newEventType = dataGridViewSub.CurrentCell.Value.ToString();
                    // Picking the row's own EventType clears SystemSituationOverride and restores
                    // a white background. Any other choice is stored as the override and the cell
                    // is marked light gray.
                    if (newEventType == currentSituation.EventType)
                    {
                        currentSituation.SystemSituationOverride = null;
                        situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Where(y => y.ID == currentSituation.ID).First().SystemSituationOverride = null;
                        dataGridViewSub.CurrentCell.Style.BackColor = Color.White;
                        return;
                    }
                    currentSituation.SystemSituationOverride = newEventType;
                    situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Where(y => y.ID == currentSituation.ID).First().SystemSituationOverride = newEventType;
                    dataGridViewSub.CurrentCell.Style.BackColor = Color.LightGray;
                }
                else if (dataGridViewSub.CurrentCell.ColumnIndex == 3)
                {
                    Situations currentMainSituation = ((Situations)dataGridViewMain.CurrentRow.Tag);
                    Situations currentSituation = ((Situations)dataGridViewSub.CurrentRow.Tag);
                    AlarmSeverities newSeverity = AlarmSeverities.Info;
                    // Text that does not parse as an AlarmSeverities name leaves Severity
                    // unchanged. The Info starting value is only a placeholder for the out
                    // parameter and is never stored on failure.
                    if (Enum.TryParse(dataGridViewSub.CurrentCell.Value.ToString(), out newSeverity))
                    {
                        currentSituation.Severity = (int)newSeverity;
                        situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Where(y => y.ID == currentSituation.ID).First().Severity = (int)newSeverity;
                    }
                }
                else if (dataGridViewSub.CurrentCell.ColumnIndex == 4)
                {
                    Situations currentSituation = (Situations)dataGridViewSub.CurrentRow.Tag;
                    // The check box value is unboxed to bool and written to both the Tag object
                    // and the list entry. The list entry is updated with the same
                    // remove-and-add-back step as the name branch, which moves it to the end of
                    // SubSituations.
                    currentSituation.isACKNeeded = (bool)dataGridViewSub.CurrentCell.Value;
                    dataGridViewSub.CurrentRow.Tag = currentSituation;

                    Situations currentMainSituation = ((Situations)dataGridViewMain.CurrentRow.Tag);
                    Situations tmp = situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Where(x => x.ID == currentSituation.ID).First();
                    situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Remove(tmp);
                    tmp.isACKNeeded = (bool)dataGridViewSub.CurrentCell.Value;
                    situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Add(tmp);
                }
                else if (dataGridViewSub.CurrentCell.ColumnIndex == 5)
                {
                    Situations currentSituation = (Situations)dataGridViewSub.CurrentRow.Tag;
                    // Same as the ACK branch but for isEnabled, including the reordering of
                    // SubSituations.
                    currentSituation.isEnabled = (bool)dataGridViewSub.CurrentCell.Value;
                    dataGridViewSub.CurrentRow.Tag = currentSituation;

                    Situations currentMainSituation = ((Situations)dataGridViewMain.CurrentRow.Tag);
                    Situations tmp = situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Where(x => x.ID == currentSituation.ID).First();
                    situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Remove(tmp);
                    tmp.isEnabled = (bool)dataGridViewSub.CurrentCell.Value;
                    situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Add(tmp);
                }
            }
        }

        /// <summary>
        /// Counterpart of dataGridViewSub_CellEndEdit for the upper grid. Here the entry is looked
        /// up in situations directly by ID, and nothing is removed or reordered.
        /// </summary>
        private void dataGridViewMain_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (dataGridViewMain.CurrentCell != null)
            {
                if (dataGridViewMain.CurrentCell.ColumnIndex == 0)
                {
                    Situations currentSituation = ((Situations)this.dataGridViewMain.CurrentRow.Tag);
                    // A cell left empty may hold null, which is kept as an empty name.
                    currentSituation.Name = Convert.ToString(dataGridViewMain.CurrentCell.Value);
                    dataGridViewMain.CurrentRow.Tag = currentSituation;
                    situations.Where(x => x.ID == currentSituation.ID).First().Name = Convert.ToString(dataGridViewMain.CurrentCell.Value);
                }
                else if (dataGridViewMain.CurrentCell.ColumnIndex == 2)
                {
                    Situations currentSituation = ((Situations)dataGridViewMain.CurrentRow.Tag);
                    string newEventType = dataGridViewMain.CurrentCell.Value.ToString();
                    // Same override rule as the lower grid: reselecting the original EventType
                    // clears SystemSituationOverride, and anything else sets it.
                    if (newEventType == currentSituation.EventType)
                    {
                        currentSituation.SystemSituationOverride = null;
                        situations.Where(x => x.ID == currentSituation.ID).First().SystemSituationOverride = null;
                        dataGridViewMain.CurrentCell.Style.BackColor = Color.White;
                        return;
                    }
                    dataGridViewMain.CurrentCell.Style.BackColor = Color.LightGray;
                    currentSituation.SystemSituationOverride = newEventType;
                    situations.Where(x => x.ID == currentSituation.ID).First().SystemSituationOverride = newEventType;
                }
                else if (dataGridViewMain.CurrentCell.ColumnIndex == 3)
                {
                    Situations currentSituation = ((Situations)dataGridViewMain.CurrentRow.Tag);
                    AlarmSeverities newSeverity = AlarmSeverities.Info;
                    // Unparsable severity text leaves the stored value as it was.
                    if (Enum.TryParse(dataGridViewMain.CurrentCell.Value.ToString(), out newSeverity))
                    {
                        currentSituation.Severity = (int)newSeverity;
                        situations.Where(x => x.ID == currentSituation.ID).First().Severity = (int)newSeverity;
                    }
                }
                else if (dataGridViewMain.CurrentCell.ColumnIndex == 4)
                {
                    Situations currentSituation = (Situations)dataGridViewMain.CurrentRow.Tag;
                    // Writes go both to the Tag object and to the list entry with the same ID, so
                    // both agree even if they are different instances.
                    currentSituation.isACKNeeded = (bool)dataGridViewMain.CurrentCell.Value;
                    dataGridViewMain.CurrentRow.Tag = currentSituation;
                    situations.Where(x => x.ID == currentSituation.ID).First().isACKNeeded = ((bool)dataGridViewMain.CurrentCell.Value);
                }
                else if (dataGridViewMain.CurrentCell.ColumnIndex == 5)
                {
                    Situations currentSituation = (Situations)dataGridViewMain.CurrentRow.Tag;
                    currentSituation.isEnabled = (bool)dataGridViewMain.CurrentCell.Value;
                    dataGridViewMain.CurrentRow.Tag = currentSituation;
                    situations.Where(x => x.ID == currentSituation.ID).First().isEnabled = ((bool)dataGridViewMain.CurrentCell.Value);
                }
            }
        }

        /// <summary>
        /// Sets ACK needed on every upper-grid row, updating the Tag object, the check box cell and
        /// the list entry with the same ID. Rows whose Tag is not a Situations are skipped.
        /// </summary>
        private void buttonParentAckAll_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dataGridViewMain.Rows)
            {
                if (row.Tag != null && row.Tag is Situations)
                {
                    Situations currentSituation = (Situations)row.Tag;
                    currentSituation.isACKNeeded = true;
                    row.Cells[4].Value = true;
                    situations.Where(x => x.ID == currentSituation.ID).First().isACKNeeded = true;
                }
            }
        }

        /// <summary>
        /// Same walk as buttonParentAckAll_Click, but clearing ACK needed.
        /// </summary>
        private void buttonPUnackAll_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dataGridViewMain.Rows)
            {
                if (row.Tag != null && row.Tag is Situations)
                {
                    Situations currentSituation = (Situations)row.Tag;
                    currentSituation.isACKNeeded = false;
                    row.Cells[4].Value = false;
                    situations.Where(x => x.ID == currentSituation.ID).First().isACKNeeded = false;
                }
            }
        }

        /// <summary>
        /// Same walk over the upper grid, setting the enabled flag in cell 5 and in the list.
        /// </summary>
        private void buttonParentCheckAll_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dataGridViewMain.Rows)
            {
                if (row.Tag != null && row.Tag is Situations)
                {
                    Situations currentSituation = (Situations)row.Tag;
                    currentSituation.isEnabled = true;
                    row.Cells[5].Value = true;
                    situations.Where(x => x.ID == currentSituation.ID).First().isEnabled = true;
                }
            }
        }

        /// <summary>
        /// Same walk over the upper grid, clearing the enabled flag.
        /// </summary>
        private void buttonParentUnCheckAll_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dataGridViewMain.Rows)
            {
                if (row.Tag != null && row.Tag is Situations)
                {
                    Situations currentSituation = (Situations)row.Tag;
                    currentSituation.isEnabled = false;
                    row.Cells[5].Value = false;
                    situations.Where(x => x.ID == currentSituation.ID).First().isEnabled = false;
                }
            }
        }

        /// <summary>
        /// Acts only on the rows of the lower grid, with the parent taken from the upper grid's
        /// current row. The button sits in panelSubTypes, which is disabled while the selected
        /// parent has no SubSituations. Children are found inside that parent's SubSituations by
        /// ID.
        /// </summary>
        private void buttonCAckAll_Click(object sender, EventArgs e)
        {
            Situations currentMainSituation = ((Situations)dataGridViewMain.CurrentRow.Tag);
            foreach (DataGridViewRow row in dataGridViewSub.Rows)
            {
                if (row.Tag != null && row.Tag is Situations)
                {
                    Situations currentSituation = (Situations)row.Tag;
                    currentSituation.isACKNeeded = true;
                    row.Cells[4].Value = true;
                    situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Where(y => y.ID == currentSituation.ID).First().isACKNeeded = true;
                }
            }
        }

        /// <summary>
        /// Same walk as buttonCAckAll_Click, clearing ACK needed on each shown sub entry.
        /// </summary>
        private void buttonCUnAckAll_Click(object sender, EventArgs e)
        {
            Situations currentMainSituation = ((Situations)dataGridViewMain.CurrentRow.Tag);
            foreach (DataGridViewRow row in dataGridViewSub.Rows)
            {
                if (row.Tag != null && row.Tag is Situations)
                {
                    Situations currentSituation = (Situations)row.Tag;
                    currentSituation.isACKNeeded = false;
                    row.Cells[4].Value = false;
                    situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Where(y => y.ID == currentSituation.ID).First().isACKNeeded = false;
                }
            }
        }

        /// <summary>
        /// Sets the enabled flag on each shown sub entry, both in cell 5 and in the parent's
        /// SubSituations.
        /// </summary>
        private void buttonCEnableAll_Click(object sender, EventArgs e)
        {
            Situations currentMainSituation = ((Situations)dataGridViewMain.CurrentRow.Tag);
            foreach (DataGridViewRow row in dataGridViewSub.Rows)
            {
                if (row.Tag != null && row.Tag is Situations)
                {
                    Situations currentSituation = (Situations)row.Tag;
                    currentSituation.isEnabled = true;
                    row.Cells[5].Value = true;
                    situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Where(y => y.ID == currentSituation.ID).First().isEnabled = true;
                }
            }
        }

        /// <summary>
        /// Clears the enabled flag on each shown sub entry in the same way.
        /// </summary>
        private void buttonCDisableAll_Click(object sender, EventArgs e)
        {
            Situations currentMainSituation = ((Situations)dataGridViewMain.CurrentRow.Tag);
            foreach (DataGridViewRow row in dataGridViewSub.Rows)
            {
                if (row.Tag != null && row.Tag is Situations)
                {
                    Situations currentSituation = (Situations)row.Tag;
                    currentSituation.isEnabled = false;
                    row.Cells[5].Value = false;
                    situations.Where(x => x.ID == currentMainSituation.ID).First().SubSituations.Where(y => y.ID == currentSituation.ID).First().isEnabled = false;
                }
            }
        }
    }
}
