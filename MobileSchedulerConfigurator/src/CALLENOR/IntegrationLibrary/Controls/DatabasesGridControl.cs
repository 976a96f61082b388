/*
 * A Windows Forms user control that lists integration connections (server, central and mobile
 * database) in a grid bound to a DataBases table, and edits the schedule settings of the selected
 * connection. Selecting a row raises the binding PositionChanged event, which leads to
 * RefreshFrequency; that method loads the row's settings into the controls while _updatingControls
 * is set. User edits flow back through Settings_ValueChanged or ScheduleSettings_ValueChanged into
 * SaveCurrentSettings. Version information for every row is read on a worker thread into
 * _databaseVersions, which drives cell colours, the custom tooltip panel, the central header text
 * and the repair button. Add, delete and repair run their database work in Task.Run behind a
 * progress form while the owner form is disabled; Init must be called after construction to bind
 * the grid.
 */
using CALLENOR.IntegrationLibrary.SQL;
using MobileSchedulerConfigurator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CALLENOR.IntegrationLibrary.Controls
{
	public class DatabasesGridControl : UserControl
	{
		/// <summary>
		/// Outcome of a structures-only repair, or of the restore step in the full repair; Error
		/// may carry text even when Repaired is true.
		/// </summary>
		private sealed class StructureRepairResult
		{
			public bool Repaired { get; set; }
			public string Error { get; set; }
		}

		/// <summary>
		/// Carries the out values of PrepareIntegrationForFullRepair back from the worker thread;
		/// IntegrationDisconnected can be true while Prepared is false, and the full repair still
		/// goes on to the restore step in that case.
		/// </summary>
		private sealed class FullRepairPreparationResult
		{
			public bool Prepared { get; set; }
			public bool IntegrationDisconnected { get; set; }
			public SettingsData ArchivedSettings { get; set; }
			public string Error { get; set; }
		}

		/// <summary>
		/// Result of the full repair: Restored tells the click handler to reload the grid, and
		/// Repaired chooses between the success message and the warning.
		/// </summary>
		private sealed class FullRepairResult
		{
			public bool Repaired { get; set; }
			public bool Restored { get; set; }
			public string Error { get; set; }
		}

		/// <summary>
		/// Wraps the progress form as IProgressUI so data-layer calls running inside Task.Run can
		/// report progress; the awaiting UI code uses the same form instance.
		/// </summary>
		private sealed class ProgressFormAdapter : IProgressUI
		{
			private readonly DevExpressProgressForm _progress;

			public ProgressFormAdapter(DevExpressProgressForm progress)
			{
				_progress = progress;
			}

			/// <summary>
			/// Showing the bar only resets its maximum to 1; no visibility is changed here.
			/// </summary>
			public void ShowProgressBar()
			{
				_progress.SetProgressMax(1);
			}

			/// <summary>
			/// Hiding the bar replaces the progress text with a finished message rather than hiding
			/// anything.
			/// </summary>
			public void HideProgressBar()
			{
				_progress.SetProgressText("Aktualizacja skryptów integracyjnych", "Zakończono wykonywanie skryptu.");
			}

			public void SetProgressMax(int max)
			{
				_progress.SetProgressMax(max);
			}

			public void SetProgressValue(int value)
			{
				_progress.SetProgressValue(value);
			}
		}

		/// <summary>
		/// Host callbacks: RestoreIntegrationClick runs when Restore is pressed, and WasChange
		/// receives true whenever a connection or its settings were saved.
		/// </summary>
		public delegate void RestoreIntegrationClick();
		public delegate void WasChange(bool isChange);
		private WasChange _wasChangeHandler;
		private RestoreIntegrationClick _restoreClickHandler;
		/// <summary>
		/// Service hooks for the full repair; any of them may be null, and the matching step
		/// (check, stop or start) is then skipped.
		/// </summary>
		private Func<bool> _isServiceRunningForRepair;
		private Func<Task<bool>> _stopServiceForRepairAsync;
		private Func<Task> _startServiceAfterRepairAsync;

		/// <summary>
		/// Does nothing until a handler has been registered.
		/// </summary>
		private void SetWasChangeFlag(bool isChange)
		{
			if (_wasChangeHandler != null) { _wasChangeHandler(isChange); }
		}
		/// <summary>
		/// A null argument is ignored, so once a handler is set this method cannot clear it.
		/// </summary>
		public void SetWasChangeHandler(WasChange wasChange)
		{
			if (wasChange != null) { _wasChangeHandler = wasChange; }
		}

		public void SetRepairServiceHandlers(Func<bool> isServiceRunning, Func<Task<bool>> stopServiceAsync, Func<Task> startServiceAsync)
		{
			_isServiceRunningForRepair = isServiceRunning;
			_stopServiceForRepairAsync = stopServiceAsync;
			_startServiceAfterRepairAsync = startServiceAsync;
		}
		/// <summary>
		/// Data layer holding DtBases (the grid source), DtSettings (the settings row of the
		/// selected connection) and the current schedule settings. It is created in the constructor
		/// after InitScheduleModeControls, so it is still null while that method runs.
		/// </summary>
		private DataBases _dataDB;
		public DataBases DataBasesCollection { get { return _dataDB; } }

		private CheckBox _chkIntegrationManual;
		private CheckBox _chkPeriodicTasksManual;
		private Label _lblIntegrationCycle;
		private Label _lblIntegrationCycleUnit;
		private Label _lblPeriodicTasks;
		private Label _lblPeriodicTasksUnit;
		private NumericUpDown _numIntegrationCycle;
		private NumericUpDown _numPeriodicTasks;
		/// <summary>
		/// Groups of controls that ApplyScheduleVisibility shows, hides and moves together.
		/// </summary>
		private Control[] _integrationFrequencyControls;
		private Control[] _periodicTasksFrequencyControls;
		private Control[] _archivizationFrequencyControls;
		private DateTimePicker _timeArchivization;
		private Label _lblArchivizationTimeUnit;
		private Label _lblArchivizationFrequency;
		private ToolTip _scheduleToolTip;
		private Panel _databaseToolTipPanel;
		private Label _databaseToolTipTitleLabel;
		private Label _databaseToolTipDetailsLabel;
		/// <summary>
		/// Hides the custom tooltip panel 10 seconds after it is shown.
		/// </summary>
		private Timer _databaseToolTipHideTimer;
		/// <summary>
		/// Row and column of the visible tooltip, -1 when there is none; used to skip redrawing on
		/// repeated mouse moves over the same cell.
		/// </summary>
		private int _gridToolTipRowIndex = -1;
		private int _gridToolTipColumnIndex = -1;
		/// <summary>
		/// Set by the Ctrl+Shift+Alt keyboard shortcut; nothing in this class sets it back to
		/// false.
		/// </summary>
		private bool _forceRepairMode;
		/// <summary>
		/// While true, the PositionChanged handler ignores rebinding, so RefreshFrequency does not
		/// run against a half-replaced data source.
		/// </summary>
		private bool _suspendGridRefresh;
		/// <summary>
		/// Guards RefreshDatabaseListFromRegistry against re-entry, because it can be reached from
		/// RefreshFrequency, which it also calls.
		/// </summary>
		private bool _refreshingRegistryList;
		/// <summary>
		/// Incremented at the start of each version refresh; a finished refresh whose id no longer
		/// matches is discarded.
		/// </summary>
		private int _databaseVersionsRefreshId;
		private bool _isServiceInstalled;
		/// <summary>
		/// While true, the value-changed handlers return at once, so loading values into controls
		/// does not save them back.
		/// </summary>
		private bool _updatingControls;
		/// <summary>
		/// Maps UniqueId to the result of IsBestInwentaryzatorConnection; it is cleared only in
		/// RefreshDatabaseListFromRegistry.
		/// </summary>
		private readonly Dictionary<string, bool> _manualScheduleRestrictionCache = new Dictionary<string, bool>();
		/// <summary>
		/// Maps UniqueId to that connection's version info; it is empty while a refresh runs, which
		/// hides the repair button and drops the row colours.
		/// </summary>
		private readonly Dictionary<string, DatabaseVersionInfo> _databaseVersions = new Dictionary<string, DatabaseVersionInfo>();

		private IContainer components;
		private DataGridView _gridBase;
		private DataGridViewTextBoxColumn ServerName;
		private DataGridViewTextBoxColumn UniqueId;
		private DataGridViewTextBoxColumn centralBaseName;
		private DataGridViewTextBoxColumn mobileBaseName;
		private DataGridViewCheckBoxColumn connectionEncryption;
		private DataGridViewCheckBoxColumn trustCertificate;
		private DataGridViewCheckBoxColumn Status;
		private Button _btnDodaj;
		private Button _btnUsun;
		private Button _btnNapraw;
		private Button _btnRestore;
		private Label labelFileConfigInfo;
		private Panel _panelButtons;
		private Label label1;
		private NumericUpDown _numCentralGainingInfo;
		private Label label2;
		private Label label3;
		private Label label4;
		private Label label5;
		private Label label6;
		private Label label11;
		private Label label7;
		private Label label8;
		private Label label9;
		private Label label10;
		private Label label12;
		private NumericUpDown _numArchiwizacja;
		private NumericUpDown _numCheckReplacement;
		private NumericUpDown _numImportCentralTmpTables;
		private NumericUpDown _numExport;
		private NumericUpDown _numImport;
		private Label _lblGenerateReports;
		private NumericUpDown _numGenerateReports;
		private Label _lblReportTime;
		private GroupBox _groupParameters;

		#region konstruktor
		/// <summary>
		/// Order matters: the tooltip panel needs the grid's parent, which InitializeComponent
		/// sets, and the schedule controls must exist before anything calls
		/// ApplyScheduleVisibility.
		/// </summary>
		public DatabasesGridControl()
		{
			InitializeComponent();
			LoadToolTips();
			InitDatabaseToolTipPanel();
			_gridBase.CellMouseEnter += GridBase_CellMouseEnter;
			_gridBase.MouseMove += GridBase_MouseMove;
			_gridBase.SelectionChanged += GridBase_SelectionChanged;
			_gridBase.CurrentCellChanged += GridBase_SelectionChanged;
			_gridBase.CellFormatting += GridBase_CellFormatting;
			SetDbPrgCodeName();
			InitScheduleModeControls();
			_dataDB = new DataBases();
		}

		/// <summary>
		/// Builds a tooltip from a bold title label over a details label instead of a ToolTip
		/// component, so the first line can be bold and text wraps at 520 pixels.
		/// </summary>
		private void InitDatabaseToolTipPanel()
		{
			_databaseToolTipTitleLabel = new Label();
			_databaseToolTipTitleLabel.AutoSize = false;
			_databaseToolTipTitleLabel.BackColor = SystemColors.Info;
			_databaseToolTipTitleLabel.ForeColor = SystemColors.InfoText;
			_databaseToolTipTitleLabel.Font = new Font(_gridBase.Font, FontStyle.Bold);
			_databaseToolTipTitleLabel.MaximumSize = new Size(520, 0);
			_databaseToolTipTitleLabel.Padding = new Padding(6, 4, 6, 1);

			_databaseToolTipDetailsLabel = new Label();
			_databaseToolTipDetailsLabel.AutoSize = false;
			_databaseToolTipDetailsLabel.BackColor = SystemColors.Info;
			_databaseToolTipDetailsLabel.ForeColor = SystemColors.InfoText;
			_databaseToolTipDetailsLabel.Font = _gridBase.Font;
			_databaseToolTipDetailsLabel.MaximumSize = new Size(520, 0);
			_databaseToolTipDetailsLabel.Padding = new Padding(6, 1, 6, 4);

			_databaseToolTipPanel = new Panel();
			_databaseToolTipPanel.AutoSize = false;
			_databaseToolTipPanel.BackColor = SystemColors.Info;
			_databaseToolTipPanel.BorderStyle = BorderStyle.FixedSingle;
			_databaseToolTipPanel.Controls.Add(_databaseToolTipDetailsLabel);
			_databaseToolTipPanel.Controls.Add(_databaseToolTipTitleLabel);

			_databaseToolTipPanel.Visible = false;
			// The panel is added to the grid's parent rather than the grid, so it can overlap the
			// grid and the panels below; BringToFront keeps it above them.
			_gridBase.Parent.Controls.Add(_databaseToolTipPanel);
			_databaseToolTipPanel.BringToFront();

			_databaseToolTipHideTimer = new Timer();
			_databaseToolTipHideTimer.Interval = 10000;
			_databaseToolTipHideTimer.Tick += DatabaseToolTipHideTimer_Tick;
		}

		/// <summary>
		/// Ctrl+Shift+Alt with the OemQuestion key turns on forced repair mode, re-evaluates the
		/// repair button and consumes the keystroke; every other key goes to the base handling.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			Keys repairShortcutModifiers = Keys.Shift | Keys.Control | Keys.Alt;
			if ((keyData & Keys.KeyCode) == Keys.OemQuestion &&
				(keyData & Keys.Modifiers) == repairShortcutModifiers)
			{
				_forceRepairMode = true;
				SetRepairButtonEnabled();
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Builds the runtime schedule controls and groups the per-stage controls from
		/// InitializeComponent. Those rows are first pushed 130 pixels down; groups that
		/// ApplyScheduleVisibility lays out then get explicit positions, while hidden groups keep
		/// the shifted ones. Both checkboxes start checked, so the first layout shows the single
		/// cycle rows.
		/// </summary>
		private void InitScheduleModeControls()
		{
			_groupParameters.AutoSize = false;
			_integrationFrequencyControls = new Control[]
			{
				label1, _numCentralGainingInfo, label2,
				label3, _numImport, label7,
				label5, _numExport, label8,
				label4, _numImportCentralTmpTables, label9
			};
			label6.Text = "Czas czyszczenia danych w tabelach tymczasowych";
			// These coordinates are initial only; SetArchivizationFrequencyTop reassigns them on
			// every layout pass.
			_timeArchivization = CreateArchivizationTimePicker(300, 119);
			_lblArchivizationTimeUnit = CreateScheduleLabel("godzina", 362, 122, false);
			_lblArchivizationFrequency = CreateScheduleLabel("Częstotliwość czyszczenia", 425, 122, false);
			_archivizationFrequencyControls = new Control[]
			{
				label6, _timeArchivization, _lblArchivizationTimeUnit,
				_lblArchivizationFrequency, _numArchiwizacja, label10
			};
			_periodicTasksFrequencyControls = new Control[]
			{
				_lblGenerateReports, _numGenerateReports, _lblReportTime,
				label11, _numCheckReplacement, label12
			};
			MoveControlsDown(_integrationFrequencyControls, 130);
			MoveControlsDown(_archivizationFrequencyControls, 130);
			MoveControlsDown(_periodicTasksFrequencyControls, 130);

			_lblIntegrationCycle = CreateScheduleLabel("Cykl integracyjny", 18, 54, false);
			// Integration cycle in minutes, 1 to 1440.
			_numIntegrationCycle = CreateScheduleNumericUpDown(250, 50, 1, 1440, DataBases.DefaultIntegrationCycleInterval);
			_lblIntegrationCycleUnit = CreateScheduleLabel("min", 312, 54, false);

			_lblPeriodicTasks = CreateScheduleLabel("Zadania cykliczne co", 18, 82, false);
			// Number of integration cycles between periodic tasks, 1 to 99.
			_numPeriodicTasks = CreateScheduleNumericUpDown(250, 78, 1, 99, DataBases.DefaultPeriodicTasksCycleCount);
			_lblPeriodicTasksUnit = CreateScheduleLabel("cykle integracji, około 60 min", 312, 82, false);

			_chkIntegrationManual = CreateScheduleCheckBox("Automatyczne ustawienia integracji", 18, 22);
			_chkPeriodicTasksManual = CreateScheduleCheckBox("Automatyczne ustawienia zadań cyklicznych", 260, 22);
			_scheduleToolTip = new ToolTip();
			_scheduleToolTip.SetToolTip(_chkIntegrationManual,
				"Zaznaczone: etapy integracji są wykonywane kolejno w jednym cyklu. Odznaczone: możesz ustawić osobną częstotliwość dla każdego etapu integracji.");
			_scheduleToolTip.SetToolTip(_chkPeriodicTasksManual,
				"Zaznaczone: zadania cykliczne uruchamiają się po wskazanej liczbie zakończonych cykli integracji. Odznaczone: możesz ustawić osobne częstotliwości dla raportów mobilnych i zastępstw kontrahentów.");
			InitScheduleValueToolTips();

			_groupParameters.Controls.Add(_lblIntegrationCycle);
			_groupParameters.Controls.Add(_numIntegrationCycle);
			_groupParameters.Controls.Add(_lblIntegrationCycleUnit);
			_groupParameters.Controls.Add(_lblPeriodicTasks);
			_groupParameters.Controls.Add(_numPeriodicTasks);
			_groupParameters.Controls.Add(_lblPeriodicTasksUnit);
			_groupParameters.Controls.Add(_chkIntegrationManual);
			_groupParameters.Controls.Add(_chkPeriodicTasksManual);
			_groupParameters.Controls.Add(_timeArchivization);
			_groupParameters.Controls.Add(_lblArchivizationTimeUnit);
			_groupParameters.Controls.Add(_lblArchivizationFrequency);

			// Setting Checked fires ScheduleSettings_ValueChanged, but with no data source there
			// is no current row, so nothing is saved.
			_chkIntegrationManual.Checked = true;
			_chkPeriodicTasksManual.Checked = true;
			ApplyScheduleVisibility();
		}

		/// <summary>
		/// Uses the same font family, size and charset as the labels created in
		/// InitializeComponent, so runtime labels match them.
		/// </summary>
		private Label CreateScheduleLabel(string text, int left, int top, bool bold)
		{
			return new Label()
			{
				AutoSize = true,
				Font = new Font("Segoe UI", 8.25F, bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point, 238),
				ForeColor = Color.Black,
				Location = new Point(left, top),
				Text = text
			};
		}

		/// <summary>
		/// The checkbox reports changes through ScheduleSettings_ValueChanged, which relays out the
		/// group and saves.
		/// </summary>
		private CheckBox CreateScheduleCheckBox(string text, int left, int top)
		{
			CheckBox checkBox = new CheckBox()
			{
				AutoSize = true,
				Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 238),
				ForeColor = Color.Black,
				Location = new Point(left, top),
				Text = text
			};
			checkBox.CheckedChanged += ScheduleSettings_ValueChanged;
			return checkBox;
		}

		/// <summary>
		/// Inputs made here have no Tag and are wired to ScheduleSettings_ValueChanged, so their
		/// values reach the data layer through GetScheduleSettingsFromControls, not through a
		/// settings column.
		/// </summary>
		private NumericUpDown CreateScheduleNumericUpDown(int left, int top, int minimum, int maximum, int value)
		{
			NumericUpDown numeric = new NumericUpDown()
			{
				Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 238),
				Location = new Point(left, top),
				Minimum = minimum,
				Maximum = maximum,
				Size = new Size(53, 23),
				Value = value
			};
			numeric.ValueChanged += ScheduleSettings_ValueChanged;
			return numeric;
		}
		/// <summary>
		/// The Tag names the settings column that Settings_ValueChanged writes. The value is shown
		/// and stored as HH:mm on today's date, starting at DataBases.DefaultArchivizationTime.
		/// </summary>
		private DateTimePicker CreateArchivizationTimePicker(int left, int top)
		{
			DateTimePicker picker = new DateTimePicker()
			{
				Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 238),
				Format = DateTimePickerFormat.Custom,
				CustomFormat = "HH:mm",
				ShowUpDown = true,
				Location = new Point(left, top),
				Size = new Size(58, 23),
				Tag = "ArchivizationTime",
				Value = DateTime.Today.Add(TimeSpan.Parse(DataBases.DefaultArchivizationTime))
			};
			picker.ValueChanged += Settings_ValueChanged;
			return picker;
		}

		/// <summary>
		/// These are the normal tooltip texts; UpdateScheduleWarnings later sets the same texts,
		/// plus a warning where a value is low, so both lists must stay identical.
		/// </summary>
		private void InitScheduleValueToolTips()
		{
			SetValueToolTip(_numIntegrationCycle,
				"Częstotliwość wykonywania pełnego cyklu integracji. Zalecana wartość domyślna: 20 minut.");
			SetValueToolTip(_numPeriodicTasks,
				"Liczba zakończonych cykli integracji po których zostaną uruchomione zadania cykliczne. Łączny czas nie może być krótszy niż 10 minut.");
			SetValueToolTip(_numCentralGainingInfo,
				"Ręczna częstotliwość zbierania informacji z bazy centralnej.");
			SetValueToolTip(_numImport,
				"Ręczna częstotliwość importu danych do bazy mobilnej.");
			SetValueToolTip(_numExport,
				"Ręczna częstotliwość eksportu danych z bazy mobilnej.");
			SetValueToolTip(_numImportCentralTmpTables,
				"Ręczna częstotliwość importu z tabel pośrednich do tabel końcowych.");
			SetValueToolTip(_numGenerateReports,
				"Ręczna częstotliwość generowania raportów mobilnych.");
			SetValueToolTip(_numCheckReplacement,
				"Ręczna częstotliwość uwzględniania zastępstw kontrahentów.");
			SetValueToolTip(_timeArchivization,
				"Godzina uruchomienia czyszczenia danych z tabel tymczasowych.");
			SetValueToolTip(_numArchiwizacja,
				"Częstotliwość czyszczenia danych w tabelach tymczasowych, w dniach.");
		}

		private void SetValueToolTip(Control control, string text)
		{
			_scheduleToolTip.SetToolTip(control, text);
		}

		/// <summary>
		/// Adds the offset to the current Top, so calling it twice moves the controls twice.
		/// </summary>
		private void MoveControlsDown(Control[] controls, int offset)
		{
			foreach (Control control in controls)
			{
				control.Top += offset;
			}
		}

		private void SetControlsVisible(Control[] controls, bool visible)
		{
			foreach (Control control in controls)
			{
				control.Visible = visible;
			}
		}

		/// <summary>
		/// Returns early before InitScheduleModeControls has created the controls. The mode
		/// switches stay disabled while they are hidden for the selected connection.
		/// </summary>
		private void SetScheduleControlsEnabled(bool enabled)
		{
			if (_chkIntegrationManual == null) { return; }
			bool hideManualSwitches = HideManualScheduleSwitches();
			_chkIntegrationManual.Enabled = enabled && !hideManualSwitches;
			_chkPeriodicTasksManual.Enabled = enabled && !hideManualSwitches;
			_numIntegrationCycle.Enabled = enabled;
			_numPeriodicTasks.Enabled = enabled;
			if (_timeArchivization != null) { _timeArchivization.Enabled = enabled; }
		}

		/// <summary>
		/// True only when the data layer and its connection table exist and hold at least one row.
		/// </summary>
		private bool HasRows()
		{
			return _dataDB != null && _dataDB.DtBases != null && _dataDB.DtBases.Rows.Count > 0;
		}

		/// <summary>
		/// Lays out the schedule group from top to bottom, starting at 22 and adding 28 per single
		/// row, 92 for the four per-stage integration rows and 48 for the two per-stage periodic
		/// rows. Example with both boxes checked: checkboxes at 22, integration cycle at 50,
		/// periodic cycle at 78, archivization at 106. With both unchecked, archivization lands at
		/// 22+28+92+48 = 190.
		/// </summary>
		private void ApplyScheduleVisibility()
		{
			if (_chkIntegrationManual == null) { return; }
			bool showManualSwitches = !HideManualScheduleSwitches();
			// When the switches are hidden, both boxes are forced back to checked.
			// _updatingControls is raised and then restored to its earlier value, so the
			// CheckedChanged events this causes neither run the layout again nor save.
			if (!showManualSwitches && (!_chkIntegrationManual.Checked || !_chkPeriodicTasksManual.Checked))
			{
				bool oldChange = _updatingControls;
				_updatingControls = true;
				_chkIntegrationManual.Checked = true;
				_chkPeriodicTasksManual.Checked = true;
				_updatingControls = oldChange;
			}
			// A hidden switch counts as checked, so a restricted connection always uses the single
			// cycle mode.
			bool integrationManual = !showManualSwitches || _chkIntegrationManual.Checked;
			bool periodicTasksManual = !showManualSwitches || _chkPeriodicTasksManual.Checked;
			int top = 22;
			_chkIntegrationManual.Visible = showManualSwitches;
			_chkPeriodicTasksManual.Visible = showManualSwitches;

			// Restricted layout: only the integration cycle row (at 22) and the archivization row
			// (at 50) are shown.
			if (!showManualSwitches)
			{
				SetControlsVisible(_integrationFrequencyControls, false);
				SetControlsVisible(_periodicTasksFrequencyControls, false);
				SetControlsVisible(_archivizationFrequencyControls, true);
				_lblIntegrationCycle.Visible = true;
				_numIntegrationCycle.Visible = true;
				_lblIntegrationCycleUnit.Visible = true;
				_lblPeriodicTasks.Visible = false;
				_numPeriodicTasks.Visible = false;
				_lblPeriodicTasksUnit.Visible = false;
				SetIntegrationCycleTop(top);
				top += 28;
				SetArchivizationFrequencyTop(top);
				SetScheduleControlsEnabled(HasRows());
				UpdateScheduleWarnings();
				return;
			}

			// A checked box shows the single cycle row of its section; an unchecked one shows the
			// per-stage rows instead.
			SetControlsVisible(_integrationFrequencyControls, !integrationManual);
			SetControlsVisible(_periodicTasksFrequencyControls, !periodicTasksManual);
			SetControlsVisible(_archivizationFrequencyControls, true);

			_chkIntegrationManual.Top = top;
			_chkPeriodicTasksManual.Top = top;
			top += 28;

			_lblIntegrationCycle.Visible = integrationManual;
			_numIntegrationCycle.Visible = integrationManual;
			_lblIntegrationCycleUnit.Visible = integrationManual;
			if (integrationManual)
			{
				SetIntegrationCycleTop(top);
				top += 28;
			}
			else
			{
				SetIntegrationFrequencyTop(top);
				top += 92;
			}

			_lblPeriodicTasks.Visible = periodicTasksManual;
			_numPeriodicTasks.Visible = periodicTasksManual;
			_lblPeriodicTasksUnit.Visible = periodicTasksManual;
			if (periodicTasksManual)
			{
				SetPeriodicTasksCycleTop(top);
				top += 28;
			}
			else
			{
				SetPeriodicTasksFrequencyTop(top);
				top += 48;
			}
			SetArchivizationFrequencyTop(top);
			SetScheduleControlsEnabled(HasRows());
			UpdateScheduleWarnings();
		}

		/// <summary>
		/// Four rows 22 pixels apart; together with the spacing they fill the 92 pixels that
		/// ApplyScheduleVisibility reserves.
		/// </summary>
		private void SetIntegrationFrequencyTop(int top)
		{
			SetFrequencyRowTop(label1, _numCentralGainingInfo, label2, top);
			SetFrequencyRowTop(label3, _numImport, label7, top + 22);
			SetFrequencyRowTop(label5, _numExport, label8, top + 44);
			SetFrequencyRowTop(label4, _numImportCentralTmpTables, label9, top + 66);
		}

		/// <summary>
		/// Labels sit 3 pixels below the numeric box's top so their text lines up with the box's
		/// text.
		/// </summary>
		private void SetIntegrationCycleTop(int top)
		{
			_lblIntegrationCycle.Left = 18;
			_lblIntegrationCycle.Top = top + 3;
			_numIntegrationCycle.Left = 250;
			_numIntegrationCycle.Top = top;
			_lblIntegrationCycleUnit.Left = 312;
			_lblIntegrationCycleUnit.Top = top + 3;
		}

		/// <summary>
		/// Also refreshes the unit text, which depends on the current cycle and count.
		/// </summary>
		private void SetPeriodicTasksCycleTop(int top)
		{
			_lblPeriodicTasks.Left = 18;
			_lblPeriodicTasks.Top = top + 3;
			_numPeriodicTasks.Left = 250;
			_numPeriodicTasks.Top = top;
			_lblPeriodicTasksUnit.Left = 312;
			_lblPeriodicTasksUnit.Top = top + 3;
			UpdatePeriodicTasksCycleDescription();
		}

		/// <summary>
		/// The count is raised to its minimum first, so the shown total is never under 10 minutes
		/// while the periodic checkbox is checked. Example: cycle 20 and count 3 give the text
		/// ending in about 60 min.
		/// </summary>
		private void UpdatePeriodicTasksCycleDescription()
		{
			EnsurePeriodicTasksMinimumMinutes();
			int automaticMinutes = GetPeriodicTasksAutomaticMinutes();
			_lblPeriodicTasksUnit.Text = "cykle integracji, około " + automaticMinutes + " min";
		}

		/// <summary>
		/// Total minutes between periodic tasks is cycle times count; for example 20 and 3 give 60.
		/// </summary>
		private int GetPeriodicTasksAutomaticMinutes()
		{
			int integrationCycle = Convert.ToInt32(_numIntegrationCycle.Value);
			int periodicCycles = Convert.ToInt32(_numPeriodicTasks.Value);
			return integrationCycle * periodicCycles;
		}

		/// <summary>
		/// Returns the smallest count whose total reaches 10 minutes. Cycle 3 gives ceiling(10/3) =
		/// 4, which is 12 minutes; cycle 20 gives 1. The &lt;= 0 guard keeps the division defined
		/// even though the control's minimum is 1.
		/// </summary>
		private int GetMinimumPeriodicTaskCycles()
		{
			int integrationCycle = Convert.ToInt32(_numIntegrationCycle.Value);
			if (integrationCycle <= 0) { return 1; }
			return Math.Max(1, (int)Math.Ceiling(10m / integrationCycle));
		}

		/// <summary>
		/// Does nothing while the periodic checkbox is unchecked. The raised value is still clamped
		/// to the control's range, and _updatingControls suppresses the save the change would
		/// otherwise trigger.
		/// </summary>
		private void EnsurePeriodicTasksMinimumMinutes()
		{
			if (!_chkPeriodicTasksManual.Checked) { return; }
			int minimumCycles = GetMinimumPeriodicTaskCycles();
			if (_numPeriodicTasks.Value >= minimumCycles) { return; }
			bool oldChange = _updatingControls;
			_updatingControls = true;
			_numPeriodicTasks.Value = ClampValue(_numPeriodicTasks, minimumCycles);
			_updatingControls = oldChange;
		}

		/// <summary>
		/// Recomputes the warnings for every interval control. The texts passed here must match
		/// InitScheduleValueToolTips, or a tooltip changes after the first update.
		/// </summary>
		private void UpdateScheduleWarnings()
		{
			UpdateNumericWarning(_numIntegrationCycle,
				"Częstotliwość wykonywania pełnego cyklu integracji. Zalecana wartość domyślna: 20 minut.");
			UpdateNumericWarning(_numCentralGainingInfo,
				"Ręczna częstotliwość zbierania informacji z bazy centralnej.");
			UpdateNumericWarning(_numImport,
				"Ręczna częstotliwość importu danych do bazy mobilnej.");
			UpdateNumericWarning(_numExport,
				"Ręczna częstotliwość eksportu danych z bazy mobilnej.");
			UpdateNumericWarning(_numImportCentralTmpTables,
				"Ręczna częstotliwość importu z tabel pośrednich do tabel końcowych.");
			UpdateNumericWarning(_numGenerateReports,
				"Ręczna częstotliwość generowania raportów mobilnych.");
			UpdateNumericWarning(_numCheckReplacement,
				"Ręczna częstotliwość uwzględniania zastępstw kontrahentów.");
			UpdatePeriodicTasksWarning();
		}

		/// <summary>
		/// Warns only for a visible control whose value is 5 or less. A hidden control or a larger
		/// value resets colour and tooltip to normal, so a red state does not persist after a
		/// layout change.
		/// </summary>
		private void UpdateNumericWarning(NumericUpDown numeric, string normalToolTip)
		{
			bool warning = numeric.Visible && numeric.Value <= 5;
			numeric.ForeColor = warning ? Color.Red : Color.Black;
			_scheduleToolTip.SetToolTip(numeric, warning
				? normalToolTip + " Uwaga: wartość 5 minut lub mniej może powodować nakładanie się operacji i obciążenie serwera."
				: normalToolTip);
		}

		/// <summary>
		/// Tests the product of cycle and count rather than the control's own value; for example
		/// cycle 1 and count 5 give 5 minutes and turn the field red.
		/// </summary>
		private void UpdatePeriodicTasksWarning()
		{
			int automaticMinutes = GetPeriodicTasksAutomaticMinutes();
			bool warning = _numPeriodicTasks.Visible && automaticMinutes <= 5;
			_numPeriodicTasks.ForeColor = warning ? Color.Red : Color.Black;
			_scheduleToolTip.SetToolTip(_numPeriodicTasks, warning
				? "Łączny czas dla zadań cyklicznych wynosi 5 minut lub mniej. Minimalna dozwolona wartość to 10 minut."
				: "Liczba zakończonych cykli integracji po których zostaną uruchomione zadania cykliczne. Łączny czas nie może być krótszy niż 10 minut.");
		}

		/// <summary>
		/// Two rows 22 pixels apart, matching the 48 pixels reserved for this section.
		/// </summary>
		private void SetPeriodicTasksFrequencyTop(int top)
		{
			SetFrequencyRowTop(_lblGenerateReports, _numGenerateReports, _lblReportTime, top);
			SetFrequencyRowTop(label11, _numCheckReplacement, label12, top + 22);
		}

		/// <summary>
		/// Places the whole archivization row at fixed x positions, with labels 3 pixels below the
		/// input tops.
		/// </summary>
		private void SetArchivizationFrequencyTop(int top)
		{
			label6.Left = 18;
			label6.Top = top + 3;
			_timeArchivization.Left = 300;
			_timeArchivization.Top = top;
			_lblArchivizationTimeUnit.Left = 362;
			_lblArchivizationTimeUnit.Top = top + 3;
			_lblArchivizationFrequency.Left = 425;
			_lblArchivizationFrequency.Top = top + 3;
			_numArchiwizacja.Left = 590;
			_numArchiwizacja.Top = top;
			label10.Left = 655;
			label10.Top = top + 3;
		}

		private void SetFrequencyRowTop(Control label, NumericUpDown numeric, Control unit, int top)
		{
			label.Top = top + 3;
			numeric.Top = top;
			unit.Top = top + 3;
		}

		/// <summary>
		/// Decides whether the schedule mode switches are hidden for the selected connection, by
		/// asking the data layer's IsBestInwentaryzatorConnection. Results are cached by UniqueId
		/// because this check runs on every layout and save. A null data layer, no current row or
		/// any exception gives false, which leaves the switches visible.
		/// </summary>
		private bool HideManualScheduleSwitches()
		{
			try
			{
				if (_dataDB == null) { return false; }
				DataRow row = GetCurrentRow();
				if (row == null) { return false; }
				string uniqueId = row["UniqueId"].ToString();
				bool isBestInwentaryzatorConnection;
				// Only UniqueId is used as the cache key; the cache is emptied in
				// RefreshDatabaseListFromRegistry.
				if (_manualScheduleRestrictionCache.TryGetValue(uniqueId, out isBestInwentaryzatorConnection)) { return isBestInwentaryzatorConnection; }
				isBestInwentaryzatorConnection = _dataDB.IsBestInwentaryzatorConnection(
						row["ServerName"].ToString(),
						row["CentralbaseName"].ToString(),
						row["MobilebaseName"].ToString(),
						bool.Parse(row["encrypt"].ToString()),
						bool.Parse(row["trustCert"].ToString()));
				_manualScheduleRestrictionCache[uniqueId] = isBestInwentaryzatorConnection;
				return isBestInwentaryzatorConnection;
			}
			catch { return false; }
		}

		/// <summary>
		/// Loads stored schedule settings into the controls; a null argument falls back to
		/// DataBases.CreateExistingScheduleSettings. A section uses its single cycle row when the
		/// switches are hidden, when the overall mode is simple, or when its own mode is the cycle
		/// mode. Callers run it with _updatingControls set, so checkbox and value changes are not
		/// saved back.
		/// </summary>
		private void SetScheduleControls(ScheduleSettings settings)
		{
			ScheduleSettings currentSettings = settings ?? DataBases.CreateExistingScheduleSettings();
			bool showManualSwitches = !HideManualScheduleSwitches();
			bool integrationManual = !showManualSwitches || string.Equals(currentSettings.ScheduleMode, DataBases.ScheduleModeSimple, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(currentSettings.IntegrationScheduleMode, DataBases.ScheduleIntervalCycle, StringComparison.OrdinalIgnoreCase);
			bool periodicTasksManual = !showManualSwitches || string.Equals(currentSettings.ScheduleMode, DataBases.ScheduleModeSimple, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(currentSettings.PeriodicTasksScheduleMode, DataBases.ScheduleIntervalCycle, StringComparison.OrdinalIgnoreCase);

			// Values outside a control's range are clamped rather than assigned as they are,
			// because NumericUpDown.Value throws on out-of-range values.
			_numIntegrationCycle.Value = ClampValue(_numIntegrationCycle, currentSettings.IntegrationCycleInterval);
			_numPeriodicTasks.Value = ClampValue(_numPeriodicTasks, currentSettings.PeriodicTasksCycleCount);
			_chkIntegrationManual.Checked = integrationManual;
			_chkPeriodicTasksManual.Checked = periodicTasksManual;
			ApplyScheduleVisibility();
		}

		/// <summary>
		/// Example: on a 1 to 1440 control, 0 returns 1, 5000 returns 1440, and 30 stays 30.
		/// </summary>
		private decimal ClampValue(NumericUpDown numeric, int value)
		{
			if (value < numeric.Minimum) { return numeric.Minimum; }
			if (value > numeric.Maximum) { return numeric.Maximum; }
			return value;
		}

		/// <summary>
		/// Always produces the advanced mode; a section is stored as manual only when its switch is
		/// shown and unchecked. Example: cycle 20 and count 3 give PeriodicTasksInterval 60 and
		/// PeriodicTasksCycleCount 3.
		/// </summary>
		private ScheduleSettings GetScheduleSettingsFromControls()
		{
			bool showManualSwitches = !HideManualScheduleSwitches();
			int integrationCycle = Convert.ToInt32(_numIntegrationCycle.Value);
			int periodicCycles = Convert.ToInt32(_numPeriodicTasks.Value);

			return new ScheduleSettings
			{
				ScheduleMode = DataBases.ScheduleModeAdvanced,
				IntegrationScheduleMode = showManualSwitches && !_chkIntegrationManual.Checked ? DataBases.ScheduleIntervalManual : DataBases.ScheduleIntervalCycle,
				IntegrationCycleInterval = integrationCycle,
				PeriodicTasksScheduleMode = showManualSwitches && !_chkPeriodicTasksManual.Checked ? DataBases.ScheduleIntervalManual : DataBases.ScheduleIntervalCycle,
				PeriodicTasksInterval = integrationCycle * periodicCycles,
				PeriodicTasksCycleCount = periodicCycles
			};
		}

		/// <summary>
		/// Copies per-stage interval values into the settings row, but only for sections in
		/// per-stage mode; in cycle mode those columns keep their values. Nothing happens unless
		/// exactly one settings row is loaded.
		/// </summary>
		private void ApplyScheduleSettingsToDataRow()
		{
			if (_dataDB == null || _dataDB.DtSettings == null || _dataDB.DtSettings.Rows.Count != 1) { return; }
			DataRow row = _dataDB.DtSettings.Rows[0];
			bool showManualSwitches = !HideManualScheduleSwitches();
			bool integrationManual = !showManualSwitches || _chkIntegrationManual.Checked;
			bool periodicTasksManual = !showManualSwitches || _chkPeriodicTasksManual.Checked;

			if (!integrationManual)
			{
				row["CentralGainingInfo"] = Convert.ToInt32(_numCentralGainingInfo.Value);
				row["ImportToMobile"] = Convert.ToInt32(_numImport.Value);
				row["ExportFromMobile"] = Convert.ToInt32(_numExport.Value);
				row["CentralUpdateTable"] = Convert.ToInt32(_numImportCentralTmpTables.Value);
			}

			if (!periodicTasksManual)
			{
				row["GenerateReports"] = Convert.ToInt32(_numGenerateReports.Value);
				row["CheckReplacement"] = Convert.ToInt32(_numCheckReplacement.Value);
			}
		}
		#endregion

		#region inicjalizacja
		/// <summary>
		/// Must be called once after construction: it binds the grid, starts the background version
		/// read without awaiting it, and subscribes to that data source's currency manager. The
		/// handler is called directly when rows exist, because the first position was set before
		/// the subscription.
		/// </summary>
		public void Init(RestoreIntegrationClick restoreClick = null)
		{
			if (restoreClick != null) { _restoreClickHandler = restoreClick; }
			_gridBase.DataSource = _dataDB.GetDatabases();
			_ = RefreshDatabaseVersionsAsync();
			BindingContext[_gridBase.DataSource].PositionChanged += GridBase_PositionChanged;
			if (_dataDB.DtBases.Rows.Count > 0) { GridBase_PositionChanged(_gridBase, EventArgs.Empty); }
		}

		/// <summary>
		/// Reads version info for every connection without blocking the UI. Row values are copied
		/// into SettingsData objects on the UI thread first, so the worker never touches the
		/// DataTable. The dictionary is cleared at once so stale colours and the repair button
		/// disappear during the read. After the await, results are dropped if the control was
		/// disposed or a newer refresh has started.
		/// </summary>
		private async Task RefreshDatabaseVersionsAsync()
		{
			if (_dataDB == null || _dataDB.DtBases == null) { return; }
			// Example: refreshes 4 and 5 start one after another; when 4 finishes, the counter is
			// 5, so its results are discarded.
			int refreshId = ++_databaseVersionsRefreshId;
			List<SettingsData> settings = new List<SettingsData>();
			foreach (DataRow row in _dataDB.DtBases.Rows)
			{
				settings.Add(new SettingsData
				{
					UniqueId = row["UniqueId"].ToString(),
					ServerName = row["ServerName"].ToString(),
					CentralBaseName = row["CentralBaseName"].ToString(),
					MobileBaseName = row["MobileBaseName"].ToString(),
					Encrypt = bool.Parse(row["Encrypt"].ToString()),
					TrustCert = bool.Parse(row["TrustCert"].ToString())
				});
			}

			_databaseVersions.Clear();
			UpdateCentralDatabaseHeader();
			ApplyDatabaseVersionPresentation();
			SetRepairButtonEnabled();

			Dictionary<string, DatabaseVersionInfo> loadedVersions = await Task.Run(() =>
			{
				Dictionary<string, DatabaseVersionInfo> versions = new Dictionary<string, DatabaseVersionInfo>();
				foreach (SettingsData setting in settings)
				{
					// One entry per UniqueId; if an id appears twice, the last row's result is
					// kept.
					versions[setting.UniqueId] = _dataDB.GetDatabaseVersionInfo(
						setting.ServerName,
						setting.CentralBaseName,
						setting.MobileBaseName,
						setting.Encrypt,
						setting.TrustCert,
						setting.UniqueId);
				}
				return versions;
			});

			if (IsDisposed || refreshId != _databaseVersionsRefreshId) { return; }
			_databaseVersions.Clear();
			foreach (KeyValuePair<string, DatabaseVersionInfo> version in loadedVersions)
			{
				_databaseVersions[version.Key] = version.Value;
			}
			ApplyDatabaseVersionPresentation();
			UpdateCentralDatabaseHeader();
			SetRepairButtonEnabled();
		}

		/// <summary>
		/// Clears per-cell tooltips and colour overrides and resets the ServerName tooltip to the
		/// cell value. The actual colours come from GridBase_CellFormatting when Invalidate
		/// repaints the grid.
		/// </summary>
		private void ApplyDatabaseVersionPresentation()
		{
			foreach (DataGridViewRow row in _gridBase.Rows)
			{
				row.Cells[ServerName.Index].ToolTipText = Convert.ToString(row.Cells[ServerName.Index].Value);
				row.Cells[centralBaseName.Index].ToolTipText = string.Empty;
				row.Cells[mobileBaseName.Index].ToolTipText = string.Empty;
				foreach (DataGridViewCell cell in row.Cells)
				{
					cell.Style.BackColor = Color.Empty;
					cell.Style.SelectionBackColor = Color.Empty;
				}
			}
			_gridBase.Invalidate();
			ResetGridToolTip();
		}

		/// <summary>
		/// Only the central and mobile database cells get the custom tooltip; other cells leave a
		/// visible one as it is until the timer hides it.
		/// </summary>
		private void GridBase_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex < 0 || e.ColumnIndex < 0 || e.RowIndex >= _gridBase.Rows.Count) { return; }
			if (!IsDatabaseColumn(e.ColumnIndex)) { return; }
			ShowDatabaseToolTip(e.RowIndex, e.ColumnIndex);
		}

		/// <summary>
		/// Repeats the lookup on every mouse move so the tooltip follows the cell under the cursor;
		/// ShowDatabaseToolTip returns at once when the cell has not changed.
		/// </summary>
		private void GridBase_MouseMove(object sender, MouseEventArgs e)
		{
			DataGridView.HitTestInfo hit = _gridBase.HitTest(e.X, e.Y);
			if (hit.RowIndex < 0 || !IsDatabaseColumn(hit.ColumnIndex)) { return; }
			ShowDatabaseToolTip(hit.RowIndex, hit.ColumnIndex);
		}

		private void DatabaseToolTipHideTimer_Tick(object sender, EventArgs e)
		{
			ResetGridToolTip();
		}

		/// <summary>
		/// Sizes the panel from the labels' preferred sizes (width capped at 520) plus 2 for the
		/// border. It is placed 14 right and 18 below the cursor, flipped above the cursor if it
		/// would cross the bottom margin, then clamped 4 pixels inside the parent. Example: parent
		/// 700x500, panel 300x100, cursor at (600,450): start is (614,468); 568 &gt; 496 flips Y to
		/// 342, and X is clamped to 396.
		/// </summary>
		private void ShowDatabaseToolTip(int rowIndex, int columnIndex)
		{
			// Same cell with the panel already shown: nothing to do, so the hide timer keeps
			// running from the first show.
			if (_gridToolTipRowIndex == rowIndex && _gridToolTipColumnIndex == columnIndex && _databaseToolTipPanel.Visible) { return; }
			ResetGridToolTip();
			string toolTipText = GetGridToolTipText(rowIndex, columnIndex);
			// An empty text leaves the panel hidden after the reset.
			if (string.IsNullOrEmpty(toolTipText)) { return; }
			_gridToolTipRowIndex = rowIndex;
			_gridToolTipColumnIndex = columnIndex;
			string title;
			string details;
			SplitDatabaseToolTipText(toolTipText, out title, out details);
			_databaseToolTipTitleLabel.Text = title;
			Size titleSize = _databaseToolTipTitleLabel.GetPreferredSize(new Size(520, 0));
			_databaseToolTipTitleLabel.Location = Point.Empty;
			_databaseToolTipTitleLabel.Size = titleSize;

			_databaseToolTipDetailsLabel.Text = details;
			bool hasDetails = !string.IsNullOrEmpty(details);
			_databaseToolTipDetailsLabel.Visible = hasDetails;
			Size detailsSize = hasDetails
				? _databaseToolTipDetailsLabel.GetPreferredSize(new Size(520, 0))
				: Size.Empty;
			_databaseToolTipDetailsLabel.Location = new Point(0, titleSize.Height);
			_databaseToolTipDetailsLabel.Size = detailsSize;

			int width = Math.Max(titleSize.Width, detailsSize.Width);
			int height = titleSize.Height + detailsSize.Height;
			_databaseToolTipPanel.Size = new Size(width + 2, height + 2);

			Control canvas = _databaseToolTipPanel.Parent;
			Point mousePosition = canvas.PointToClient(Cursor.Position);
			Point location = mousePosition;
			location.Offset(14, 18);
			if (location.Y + _databaseToolTipPanel.Height > canvas.ClientSize.Height - 4)
			{
				location.Y = mousePosition.Y - _databaseToolTipPanel.Height - 8;
			}

			int maxX = Math.Max(4, canvas.ClientSize.Width - _databaseToolTipPanel.Width - 4);
			int maxY = Math.Max(4, canvas.ClientSize.Height - _databaseToolTipPanel.Height - 4);
			location.X = Math.Max(4, Math.Min(location.X, maxX));
			location.Y = Math.Max(4, Math.Min(location.Y, maxY));

			_databaseToolTipPanel.Location = location;
			_databaseToolTipPanel.Visible = true;
			_databaseToolTipPanel.BringToFront();
			_databaseToolTipHideTimer.Start();
		}

		/// <summary>
		/// Splits at the first CRLF: A\r\nB\r\nC gives title A and details B\r\nC; with no CRLF the
		/// whole text is the title.
		/// </summary>
		private void SplitDatabaseToolTipText(string text, out string title, out string details)
		{
			int separatorIndex = text.IndexOf("\r\n", StringComparison.Ordinal);
			if (separatorIndex < 0)
			{
				title = text;
				details = string.Empty;
				return;
			}
			title = text.Substring(0, separatorIndex);
			details = text.Substring(separatorIndex + 2);
		}

		/// <summary>
		/// Returns the server name for the ServerName column and the central-side or mobile-side
		/// version text for the two database columns. It returns a waiting message while versions
		/// are not loaded, and an empty string for other columns.
		/// </summary>
		private string GetGridToolTipText(int rowIndex, int columnIndex)
		{
			DataGridViewRow row = _gridBase.Rows[rowIndex];
			if (columnIndex < 0 || columnIndex >= _gridBase.Columns.Count) { return string.Empty; }
			string propertyName = _gridBase.Columns[columnIndex].DataPropertyName;

			if (string.Equals(propertyName, "ServerName", StringComparison.OrdinalIgnoreCase))
			{
				return Convert.ToString(row.Cells[columnIndex].Value);
			}
			bool centralBase = string.Equals(propertyName, "centralBaseName", StringComparison.OrdinalIgnoreCase);
			bool mobileBase = string.Equals(propertyName, "mobileBaseName", StringComparison.OrdinalIgnoreCase);
			if (!centralBase && !mobileBase) { return string.Empty; }

			DatabaseVersionInfo versions;
			if (!TryGetDatabaseVersionInfo(row, out versions))
			{
				return "Trwa odczytywanie informacji o wersjach baz...";
			}
			return BuildVersionToolTip(versions, centralBase);
		}

		/// <summary>
		/// Matches columns by DataPropertyName, ignoring case.
		/// </summary>
		private bool IsDatabaseColumn(int columnIndex)
		{
			if (columnIndex < 0 || columnIndex >= _gridBase.Columns.Count) { return false; }
			string propertyName = _gridBase.Columns[columnIndex].DataPropertyName;
			return string.Equals(propertyName, "centralBaseName", StringComparison.OrdinalIgnoreCase) ||
				string.Equals(propertyName, "mobileBaseName", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Can be called before the panel and timer exist.
		/// </summary>
		private void ResetGridToolTip()
		{
			if (_databaseToolTipHideTimer != null) { _databaseToolTipHideTimer.Stop(); }
			if (_databaseToolTipPanel != null) { _databaseToolTipPanel.Visible = false; }
			_gridToolTipRowIndex = -1;
			_gridToolTipColumnIndex = -1;
		}

		private void GridBase_SelectionChanged(object sender, EventArgs e)
		{
			if (_dataDB == null) { return; }
			UpdateCentralDatabaseHeader();
		}

		/// <summary>
		/// Colours every cell of a row whose versions were read: light coral when program versions
		/// differ, otherwise orange when only structure versions differ. Rows without info, or with
		/// IsAvailable false, keep the default colours.
		/// </summary>
		private void GridBase_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			if (e.RowIndex < 0 || e.RowIndex >= _gridBase.Rows.Count) { return; }
			DatabaseVersionInfo versions;
			if (!TryGetDatabaseVersionInfo(_gridBase.Rows[e.RowIndex], out versions) || !versions.IsAvailable) { return; }
			if (!versions.IsProgramVersionCompatible)
			{
				e.CellStyle.BackColor = Color.LightCoral;
				e.CellStyle.SelectionBackColor = Color.LightCoral;
			}
			else if (!versions.IsStructureVersionCompatible)
			{
				e.CellStyle.BackColor = Color.Orange;
				e.CellStyle.SelectionBackColor = Color.Orange;
			}
		}

		/// <summary>
		/// Looks up the UniqueId of the bound DataRowView; returns false for a null row, an unbound
		/// row, or a connection whose versions are not loaded.
		/// </summary>
		private bool TryGetDatabaseVersionInfo(DataGridViewRow gridRow, out DatabaseVersionInfo versions)
		{
			versions = null;
			DataRowView rowView = gridRow == null ? null : gridRow.DataBoundItem as DataRowView;
			return rowView != null && _databaseVersions.TryGetValue(rowView.Row["UniqueId"].ToString(), out versions);
		}

		/// <summary>
		/// Resets the central column header, then adds the central program name based on the
		/// selected row's MobileProgramCode; other codes or missing info keep the plain header.
		/// </summary>
		private void UpdateCentralDatabaseHeader()
		{
			centralBaseName.HeaderText = "Baza centralna";
			DatabaseVersionInfo versions;
			if (!TryGetDatabaseVersionInfo(_gridBase.CurrentRow, out versions)) { return; }
			if (versions.MobileProgramCode == (int)DatabaseList.masterPRGKOD.InwentaryzatorST) { centralBaseName.HeaderText = "Baza centralna (Ralsavel Best)"; }
			else if (versions.MobileProgramCode == (int)DatabaseList.masterPRGKOD.Mobile || versions.MobileProgramCode == (int)DatabaseList.masterPRGKOD.Magazynier) { centralBaseName.HeaderText = "Baza centralna (Ralsavel Mag)"; }
		}

		/// <summary>
		/// Builds the tooltip text: a status line, then the program version and structure version
		/// for the central or mobile side, the disconnection date, and a recommendation when one
		/// exists. A ReadError replaces all of this with an error line plus the error text. The
		/// first line becomes the bold title in ShowDatabaseToolTip.
		/// </summary>
		private string BuildVersionToolTip(DatabaseVersionInfo versions, bool centralDatabase)
		{
			if (!string.IsNullOrEmpty(versions.ReadError))
			{
				return "[X] Nie można potwierdzić zgodności baz.\r\n" + versions.ReadError;
			}

			string status;
			if (versions.IsProgramVersionCompatible && versions.IsStructureVersionCompatible)
			{
				status = "✓ Wersje programów i skrypty są poprawne.";
			}
			else if (!versions.IsProgramVersionCompatible && !versions.IsStructureVersionCompatible)
			{
				status = "[X] Wersje programów i skrypty integracyjne są niezgodne.";
			}
			else if (!versions.IsProgramVersionCompatible)
			{
				status = "[X] Wersje programów są niezgodne.";
			}
			else
			{
				status = "[X] Skrypty integracyjne są niezgodne.";
			}

			string centralProgramName = versions.MobileProgramCode == (int)DatabaseList.masterPRGKOD.InwentaryzatorST ? "Ralsavel Best" : "Ralsavel Mag";
			string mobileProgramName = versions.MobileProgramCode == (int)DatabaseList.masterPRGKOD.InwentaryzatorST ? "Ralsavel Mobile ST" : "Ralsavel Mobile";
			string programName = centralDatabase ? centralProgramName : mobileProgramName;
			string programVersion = centralDatabase ? versions.CentralProgramVersion : versions.MobileProgramVersion;
			string structureVersion = centralDatabase ? versions.CentralStructureVersionText : versions.MobileStructureVersionText;
			string disconnectionDate = versions.DisconnectionDate.HasValue
				? versions.DisconnectionDate.Value.ToString("dd.MM.yyyy HH:mm:ss")
				: "brak informacji";
			string recommendation = BuildUpdateRecommendation(versions);
			return status + "\r\n" +
				"Wersja programu " + programName + ": " + programVersion + "\r\n" +
				"Wersja struktur programu " + programName + ": " + structureVersion + "\r\n" +
				"Data rozłączenia baz: " + disconnectionDate + (string.IsNullOrEmpty(recommendation) ? string.Empty : "\r\n\r\nZalecenie: " + recommendation);
		}

		/// <summary>
		/// Program mismatch is checked first: a higher central version asks for a mobile program
		/// update, otherwise for a central program update. For a structure mismatch with numeric
		/// versions, a lower central version asks to run Aktualizuj when structures can be
		/// repaired, otherwise for a central program update; a higher one asks for a mobile update.
		/// Equal or non-numeric versions fall through to the Aktualizuj advice.
		/// </summary>
		private string BuildUpdateRecommendation(DatabaseVersionInfo versions)
		{
			string centralProgramName = versions.MobileProgramCode == (int)DatabaseList.masterPRGKOD.InwentaryzatorST ? "Ralsavel Best" : "Ralsavel Mag";
			if (!versions.IsProgramVersionCompatible)
			{
				int comparison = CompareVersionNumbers(versions.CentralProgramVersion, versions.MobileProgramVersion);
				if (comparison > 0) { return "Wymagana aktualizacja programu Ralsavel Mobile."; }
				return "Wymagana aktualizacja programu " + centralProgramName + ".";
			}
			if (!versions.IsStructureVersionCompatible)
			{
				int centralVersion;
				int mobileVersion;
				if (int.TryParse(versions.CentralStructureVersion, out centralVersion) &&
					int.TryParse(versions.MobileStructureVersion, out mobileVersion))
				{
					if (centralVersion < mobileVersion && versions.CanRepairStructures) { return "Niezbędna aktualizacja skryptów integracyjnych. Wykonaj poniższą operację „Aktualizuj”."; }
					if (centralVersion < mobileVersion) { return "Wymagana aktualizacja programu " + centralProgramName + "."; }
					if (centralVersion > mobileVersion) { return "Wymagana aktualizacja programu Ralsavel Mobile."; }
				}
				return "Niezbędna aktualizacja skryptów integracyjnych. Wykonaj poniższą operację „Aktualizuj”.";
			}
			return string.Empty;
		}

		/// <summary>
		/// Compares dot-separated versions part by part, with missing parts counted as 0. Example:
		/// 2.10 against 2.9 compares 10 with 9 and returns a positive value; 1.0 equals 1.
		/// </summary>
		private int CompareVersionNumbers(string leftVersion, string rightVersion)
		{
			string[] left = (leftVersion ?? string.Empty).Split('.');
			string[] right = (rightVersion ?? string.Empty).Split('.');
			int partsCount = Math.Max(left.Length, right.Length);
			for (int i = 0; i < partsCount; i++)
			{
				int leftPart = GetNumericVersionPart(left, i);
				int rightPart = GetNumericVersionPart(right, i);
				if (leftPart != rightPart) { return leftPart.CompareTo(rightPart); }
			}
			return 0;
		}

		/// <summary>
		/// Takes only the leading digits of a part: 12rc gives 12, while rc1 or an empty part gives
		/// 0. A digit run too large for int fails TryParse and also gives 0.
		/// </summary>
		private int GetNumericVersionPart(string[] versionParts, int index)
		{
			if (versionParts == null || index >= versionParts.Length) { return 0; }
			string text = versionParts[index] ?? string.Empty;
			int length = 0;
			while (length < text.Length && char.IsDigit(text[length])) { length++; }
			int number;
			return int.TryParse(text.Substring(0, length), out number) ? number : 0;
		}

		/// <summary>
		/// Must be set before dialogs that read SqlAccess, such as the add-connection dialog.
		/// </summary>
		public void ChangeSqlAccessType(AuthType authType)
		{
			_dataDB.SqlAccess = authType;
		}

		/// <summary>
		/// Hides the buttons and settings so the grid fills the control.
		/// </summary>
		public void ShowOnlyGrid()
		{
			_panelButtons.Visible = false;
			_groupParameters.Visible = false;
			_gridBase.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// Runs when the bound position moves and is ignored during rebinding. Otherwise it loads
		/// the new row's settings, then updates the header and the repair button.
		/// </summary>
		private void GridBase_PositionChanged(object sender, EventArgs e)
		{
			if (_suspendGridRefresh) { return; }
			DataRow row = GetCurrentRow();
			if (row == null) { return; }
			RefreshFrequency(row["UniqueId"].ToString());
			UpdateCentralDatabaseHeader();
			SetRepairButtonEnabled();
		}


		/// <summary>
		/// Fills column headers and label texts with program names from DataBases. If the entry
		/// assembly name contains mobileconfiguration, the mobile header uses a generic text. If
		/// the entry assembly cannot be read, the error is shown and the default header stays.
		/// </summary>
		private void SetDbPrgCodeName()
		{
			centralBaseName.HeaderText = "Baza centralna";
			mobileBaseName.HeaderText = "Baza RALSAVEL " + DataBases.GetMobileDbPrgCodeName();

			// Zmiana opician na uniwersalnych dla wszystkich aplikacji integracyjnych które będą używać biblioteki
			try
			{
				if (String.Concat(Assembly.GetEntryAssembly().FullName).ToLower().IndexOf("mobileconfiguration") > -1)
				{
					mobileBaseName.HeaderText = "Bazy Mobilne";
				}
			}
			catch (Exception exe)
			{
				MessageWindow.Show("SetDbPrgCodeName", "Błąd odczytu nazwy exe\n" + exe.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			label1.Text = "Częstotliwość zbierania informacji z tabel bazy RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + " ";
			label3.Text = "Częstotliwość importu danych do bazy RALSAVEL " + DataBases.GetMobileDbPrgCodeName() + " z bazy RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + " ";
			label4.Text = "Częstotliwość importu z tabel pośrednich bazy RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + " do tabel końcowych ";
			label5.Text = "Częstotliwość eksportu danych z bazy RALSAVEL " + DataBases.GetMobileDbPrgCodeName() + " do bazy RALSAVEL " + DataBases.GetMasterDbPrgCodeName() + " ";
        }

		/// <summary>
		/// Button tooltips; this ToolTip instance is not kept in a field.
		/// </summary>
		private void LoadToolTips()
		{
			ToolTip toolTips = new ToolTip();
			toolTips.SetToolTip(_btnDodaj, "Dodaj nowe połączenie integracyjne.");
			toolTips.SetToolTip(_btnUsun, "Usuń zaznaczone połączenie integracyjne.");
			toolTips.SetToolTip(_btnNapraw,
				"Aktualizuje skrypty integracyjne zaznaczonego zestawu baz. Udostępnia zalecaną pełną procedurę z rozłączeniem i odtworzeniem połączenia oraz wariant wgrania samego skryptu.");
			toolTips.SetToolTip(_btnRestore, "Przywróć połączenia integracyjne z pliku konfiguracyjnego.");
		}
		#endregion

		#region ustawienia gui

		/// <summary>
		/// Re-applies the UI state with the last known service flag.
		/// </summary>
		private void SetUI()
		{
			SetUI(_isServiceInstalled);
		}
		/// <summary>
		/// Enables inputs and buttons according to the installed service, existing rows and the
		/// temporary settings file. Add is assigned twice and the last assignment wins, so it ends
		/// enabled exactly when no temporary settings file exists. The same file shows the Restore
		/// button and its label.
		/// </summary>
		public void SetUI(bool isServiceInstalled)
		{
			_isServiceInstalled = isServiceInstalled;
			// menu
			_btnDodaj.Enabled = _isServiceInstalled;
			bool hasRows = _dataDB.DtBases != null && _dataDB.DtBases.Rows.Count > 0;
			_numCentralGainingInfo.Enabled =
			_numArchiwizacja.Enabled =
			_numExport.Enabled =
			_numImport.Enabled =
			_numImportCentralTmpTables.Enabled =
			_numGenerateReports.Enabled =
			_numCheckReplacement.Enabled = hasRows;
			SetScheduleControlsEnabled(hasRows);
			ApplyScheduleVisibility();
			_btnUsun.Enabled = hasRows;
			SetRepairButtonEnabled();

			// jeżeli istnieje plik ustawień to pokaż przycisk przywrócenia i uniemożliw dodawanie baz
			var tempConfigExist = _dataDB.TempSettingsFileExists();
			labelFileConfigInfo.Visible =
			_btnRestore.Visible = tempConfigExist;

			_btnDodaj.Enabled = tempConfigExist == false;
		}

		/// <summary>
		/// Shows and enables Aktualizuj only for a selected row with loaded version info that
		/// either allows a normal structure repair or, in forced mode, passes
		/// CanForceRepairStructures. While versions are reloading, the button is hidden.
		/// </summary>
		private void SetRepairButtonEnabled()
		{
			DataRow row = GetCurrentRow();
			DatabaseVersionInfo versions = null;
			bool repairStructuresEnabled = row != null &&
				_databaseVersions.TryGetValue(row["UniqueId"].ToString(), out versions) &&
				(versions.CanRepairStructures ||
				(_forceRepairMode && CanForceRepairStructures(versions)));
			_btnNapraw.Visible = repairStructuresEnabled;
			_btnNapraw.Enabled = repairStructuresEnabled;
		}

		/// <summary>
		/// A forced repair is offered only when versions were read and already match, and the
		/// mobile structure version parses as a number of at least 9002.
		/// </summary>
		private bool CanForceRepairStructures(DatabaseVersionInfo versions)
		{
			int mobileVersion;
			return versions != null && versions.IsAvailable &&
				versions.IsProgramVersionCompatible &&
				versions.IsStructureVersionCompatible &&
				int.TryParse(versions.MobileStructureVersion, out mobileVersion) &&
				mobileVersion >= 9002;
		}

		/// <summary>
		/// Loads one connection's settings into the controls and hands its schedule to the data
		/// layer as CurrentScheduleSettings. _updatingControls stays set for the whole load, so no
		/// assignment triggers a save, and the finally block clears it even on errors. A value
		/// outside a numeric control's range throws and is reported in the generic error branch.
		/// </summary>
		private void RefreshFrequency(string uniqueId)
		{
			try
			{
				DataTable dt = _dataDB.GetSettingsForBase(uniqueId);
				_updatingControls = true;
				_numCentralGainingInfo.Value = (int)dt.Rows[0]["CentralGainingInfo"];
				_numExport.Value = (int)dt.Rows[0]["ExportFromMobile"];
				_numImport.Value = (int)dt.Rows[0]["ImportToMobile"];
				_numImportCentralTmpTables.Value = (int)dt.Rows[0]["CentralUpdateTable"];
				_numArchiwizacja.Value = (int)dt.Rows[0]["Archivization"];
				// Time values that cannot be parsed fall back to the default time instead of
				// failing.
				SetArchivizationTimeValue(dt.Rows[0]["ArchivizationTime"]);
				_numGenerateReports.Value = (int)dt.Rows[0]["GenerateReports"];
				_numCheckReplacement.Value = (int)dt.Rows[0]["CheckReplacement"];
				ScheduleSettings scheduleSettings = _dataDB.GetScheduleSettingsForBase(uniqueId);
                //Przypisanie rekordu
				_dataDB.CurrentScheduleSettings = scheduleSettings;
				SetScheduleControls(scheduleSettings);
				SetScheduleControlsEnabled(HasRows());
				UpdateScheduleWarnings();
				_updatingControls = false;
			}
			catch (MineLix.RegConnectionEx ex)
			{
				// A registry error for a connection whose definition no longer exists means it was
				// removed; the list is reloaded instead of showing an error.
				if (!_dataDB.IntegrationDefinitionExists(uniqueId))
				{
					RefreshDatabaseListFromRegistry();
					return;
				}
				MessageWindow.Show("Błąd", "Błąd podczas odczytu ustawień:\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception e)
			{
				MessageWindow.Show("Błąd", "Błąd podczas odczytu ustawień:\n" + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				_updatingControls = false;
			}
		}

		/// <summary>
		/// Rebinds the grid from the data layer and restarts the version read, with re-entry
		/// blocked and PositionChanged ignored during the rebind. The restriction cache is emptied
		/// because connections may have changed. Afterwards it reapplies the UI, selects the
		/// current row and loads that row's settings explicitly, since the suppressed
		/// PositionChanged did not.
		/// </summary>
		private void RefreshDatabaseListFromRegistry()
		{
			if (_refreshingRegistryList) { return; }
			try
			{
				_refreshingRegistryList = true;
				_suspendGridRefresh = true;
				_manualScheduleRestrictionCache.Clear();
				_gridBase.DataSource = _dataDB.GetDatabases();
				_ = RefreshDatabaseVersionsAsync();
			}
			finally
			{
				_suspendGridRefresh = false;
				_refreshingRegistryList = false;
			}
			SetUI();
			SelectCurrentRow();
			DataRow row = GetCurrentRow();
			if (row != null) { RefreshFrequency(row["UniqueId"].ToString()); }
		}

		/// <summary>
		/// Appends a row to the bound table without reading the registry; callers use it after the
		/// data layer has created the connection.
		/// </summary>
		public void AddNewRow(int uniqueId, string serverName, string centralBase, string mobileBase, bool encrypt, bool trustCert)
		{
			DataTable dt = (DataTable)_gridBase.DataSource;
			var newRow = dt.NewRow();
			newRow["UniqueId"] = uniqueId;
			newRow["ServerName"] = serverName;
			newRow["centralBaseName"] = centralBase;
			newRow["mobileBaseName"] = mobileBase;
			newRow["encrypt"] = encrypt;
			newRow["trustCert"] = trustCert;
			dt.Rows.Add(newRow);
		}

		public void ReloadDatabaseList()
		{
			RefreshDatabaseListFromRegistry();
		}

		/// <summary>
		/// Reads the current item from the BindingContext currency manager rather than the grid
		/// selection and returns its DataRow. Returns null without a data source, with no items, or
		/// when the item is not a DataRowView.
		/// </summary>
		public DataRow GetCurrentRow()
		{
			if (_gridBase.DataSource == null)
			{
				return null;
			}
			if (BindingContext[_gridBase.DataSource, _gridBase.DataMember].Count == 0)
			{
				return null;
			}
			DataRowView row = BindingContext[_gridBase.DataSource, _gridBase.DataMember].Current as DataRowView;
			return row == null ? null : row.Row;
		}

		public void SelectCurrentRow()
		{
			if (_gridBase.CurrentRow != null)
			{
				_gridBase.CurrentRow.Selected = true;
			}
		}

		public bool TempSettingsFileExists()
		{
			return _dataDB.TempSettingsFileExists();
		}

		/// <summary>
		/// IsEmpty queries the data layer again through GetDatabases, while HasData checks only the
		/// table already loaded.
		/// </summary>
		public bool IsEmpty() { return _dataDB.GetDatabases().Rows.Count == 0; }
		public bool IsNullOrEmpty() { return HasData(); }
		public bool HasData() { return _dataDB != null && _dataDB.DtBases != null && _dataDB.DtBases.Rows.Count > 0; }
		public bool HasData(string serverName, string mobileBase) { return _dataDB.RowExists(serverName, mobileBase); }

		#endregion

		#region events
		/// <summary>
		/// Opens the connection dialog with ValidateIntegration as its pre-accept check; on OK, the
		/// integration is created behind a progress form.
		/// </summary>
		private async void _btnDodajDatabase_Click(object sender, EventArgs e)
		{
			var createDBDefinition = new DialogDBDefinition(_dataDB.SqlAccess);
			createDBDefinition.BeforeAccept += ValidateIntegration;
			if (createDBDefinition.ShowDialog(FindForm()) == DialogResult.OK)
			{
				await CreateIntegrationWithProgressAsync(
					createDBDefinition.ServerName,
					createDBDefinition.CentralBase,
					createDBDefinition.MobileBase,
					createDBDefinition.Encrypt,
					createDBDefinition.TrustCert);
			}
		}
		/// <summary>
		/// Delegates to the data layer, passing the currently loaded connection table along.
		/// </summary>
		public bool ValidateIntegration(string serverName, string centralBase, string mobileBase, bool encrypt, bool trustCert, IProgressUI progressUI)
		{
			return _dataDB.ValidateIntegration(serverName, centralBase, mobileBase, encrypt, trustCert, _dataDB.DtBases, progressUI);
		}

		/// <summary>
		/// Creates a connection with the next free id, which is taken before the background work
		/// starts. The owner is disabled and the progress form shown; only the data-layer call runs
		/// in Task.Run. On success the row is added, the UI updated, the change reported and
		/// versions reloaded. Errors are shown and return false, and the finally block closes the
		/// progress form (AllowClose first) and re-enables the owner.
		/// </summary>
		private async Task<bool> CreateIntegrationWithProgressAsync(
			string serverName,
			string centralBase,
			string mobileBase,
			bool encrypt,
			bool trustCert)
		{
			int maxId = GetNextIntegrationId();
			Form owner = FindForm();
			using (DevExpressProgressForm progress = new DevExpressProgressForm())
			{
				progress.Text = "Tworzenie konfiguracji integracji. Proszę czekać...";
				progress.SetProgressText("Tworzenie konfiguracji integracji", "Proszę czekać...");
				try
				{
					if (owner != null) { owner.Enabled = false; }
					progress.Show(owner);
					progress.Refresh();

					bool result = await Task.Run(() => _dataDB.CreateIntegration(
						maxId.ToString(),
						serverName,
						centralBase,
						mobileBase,
						encrypt,
						trustCert));
					if (result)
					{
						AddNewRow(maxId, serverName, centralBase, mobileBase, encrypt, trustCert);
						SetUI();
						SetWasChangeFlag(true);
						_ = RefreshDatabaseVersionsAsync();
					}
					return result;
				}
				catch (Exception ex)
				{
					MessageWindow.Show("Tworzenie integracji", "Wystąpił błąd podczas tworzenia konfiguracji integracji:\r\n" + ex.Message,
						MessageBoxButtons.OK, MessageBoxIcon.Error, owner);
					return false;
				}
				finally
				{
					progress.AllowClose = true;
					progress.Close();
					if (owner != null)
					{
						owner.Enabled = true;
						owner.BringToFront();
					}
				}
			}
		}

		/// <summary>
		/// Returns one more than the highest UniqueId in the loaded table, or 1 when the table is
		/// empty; ids 1, 2 and 5 give 6. int.Parse throws if the top id is not numeric.
		/// </summary>
		private int GetNextIntegrationId()
		{
			int maxId = 1;
			if (_dataDB.DtBases.Rows.Count > 0)
			{
				DataRow[] maxIdRow = _dataDB.DtBases.Select("", "UniqueId DESC");
				maxId = int.Parse(maxIdRow[0]["UniqueId"].ToString()) + 1;
			}
			return maxId;
		}

		/// <summary>
		/// Same steps as the add path, but synchronous, with no progress form and no error
		/// handling.
		/// </summary>
		public bool CreateIntegration(
			string serverName,
			string centralBase,
			string mobileBase,
			bool encrypt,
			bool trustCert)
		{
			int maxId = GetNextIntegrationId();

			if (_dataDB.CreateIntegration(maxId.ToString(), serverName, centralBase, mobileBase, encrypt, trustCert))
			{
				AddNewRow(maxId, serverName, centralBase, mobileBase, encrypt, trustCert);
				SetUI();
				SetWasChangeFlag(true);
				_ = RefreshDatabaseVersionsAsync();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Asks for confirmation, then deletes the selected connection behind a progress form.
		/// After a successful delete, or a failed one whose definition is gone anyway, the grid is
		/// reloaded from the registry so it matches the stored connections.
		/// </summary>
		private async void _btnUsun_Click(object sender, EventArgs e)
		{
			string msg = "Czy chcesz usunąć wybrane połączenie? " +
						"\r\n\r\n" +
						"Uwaga!\r\n"
						+ "Usunięcie połączenia spowoduje brak możliwości wykonania integracji.\r\n"
						+ "Istnieje ryzyko utraty niewysłanych danych. Wyślij/Pobierz dane przed usunięciem połączenia.";

			MessageWindow dialog = new MessageWindow();
			dialog.SetIcon(MessageBoxIcon.Warning);
			dialog.AddMessage(msg);
			dialog.AddButton("Nie", DialogResult.No);
			dialog.AddButton("Tak", DialogResult.Yes);
			if (dialog.Show("Usuwanie połączenia", this)== DialogResult.Yes)
			{
				// The current row is read after the dialog closes, and its values are copied
				// before the await.
				DataRow row = GetCurrentRow();
				if (row != null)
				{
					var uniqueId = row["UniqueId"].ToString();
					var serverName = row["ServerName"].ToString();
					var mobileBaseName = row["mobileBaseName"].ToString();
					var centralBaseName = row["centralBaseName"].ToString();
					var encrypt = bool.Parse(row["encrypt"].ToString());
					var trustCert = bool.Parse(row["trustCert"].ToString());
					try
					{
						if (await DeleteIntegrationWithProgressAsync(uniqueId, serverName, mobileBaseName, centralBaseName, encrypt, trustCert))
						{
							RefreshDatabaseListFromRegistry();
							SetWasChangeFlag(true);
						}
						else if (!_dataDB.IntegrationDefinitionExists(uniqueId))
						{
							RefreshDatabaseListFromRegistry();
						}
					}
					catch (Exception ex)
					{
						MessageWindow.Show("Usuwanie połączenia", "Wystąpił błąd podczas usuwania połączenia:\r\n" + ex.Message,
							MessageBoxButtons.OK, MessageBoxIcon.Error, FindForm());
					}
				}
			}
		}

		/// <summary>
		/// Runs DeleteIntegration in Task.Run behind a progress form; exceptions are not caught
		/// here but passed to the click handler, which reports them.
		/// </summary>
		private async Task<bool> DeleteIntegrationWithProgressAsync(
			string uniqueId,
			string serverName,
			string mobileBaseName,
			string centralBaseName,
			bool encrypt,
			bool trustCert)
		{
			Form owner = FindForm();
			using (DevExpressProgressForm progress = new DevExpressProgressForm())
			{
				progress.Text = "Usuwanie połączenia. Proszę czekać...";
				progress.SetProgressText("Usuwanie połączenia", "Proszę czekać...");
				try
				{
					if (owner != null) { owner.Enabled = false; }
					progress.Show(owner);
					progress.Refresh();

					return await Task.Run(() => _dataDB.DeleteIntegration(
						uniqueId,
						serverName,
						mobileBaseName,
						centralBaseName,
						encrypt,
						trustCert,
						true));
				}
				finally
				{
					progress.AllowClose = true;
					progress.Close();
					if (owner != null)
					{
						owner.Enabled = true;
						owner.BringToFront();
					}
				}
			}
		}

		/// <summary>
		/// Offers a full repair (archive, disconnect, reconnect) or a structures-only repair for
		/// the selected connection. forceRepair is true only when forced mode is on and the
		/// connection qualifies for a forced repair but not a normal one.
		/// </summary>
		private async void _btnNapraw_Click(object sender, EventArgs e)
		{
			DataRow row = GetCurrentRow();
			if (row == null) { return; }
			DatabaseVersionInfo versions;
			bool forceRepair = _forceRepairMode &&
				_databaseVersions.TryGetValue(row["UniqueId"].ToString(), out versions) &&
				!versions.CanRepairStructures &&
				CanForceRepairStructures(versions);

			MessageWindow dialog = new MessageWindow();
			dialog.SetIcon(MessageBoxIcon.Warning);
			dialog.AddMessage(
				"Wybierz sposób aktualizacji skryptów integracyjnych.\r\n\r\n" +
				"Pełna procedura (zalecana) - zabezpieczy ustawienia, wgra właściwy skrypt, wykona Wyślij/Pobierz i potwierdzenie danych, rozłączy wskazany zestaw baz, zatrzyma usługę, automatycznie odtworzy połączenie z zachowanymi ustawieniami i ponownie uruchomi usługę, jeżeli była wcześniej uruchomiona.\r\n\r\n" +
				"Tylko wgraj skrypt - wgra struktury bez rozłączania połączenia i bez odbudowy danych. Ten wariant jest mniej bezpieczny; zalecana jest pełna procedura rozłączenia i odtworzenia.");
			dialog.AddButton("Anuluj", DialogResult.Cancel);
			dialog.AddButton("Tylko wgraj skrypt", DialogResult.No);
			dialog.AddButton("Pełna procedura (zalecana)", DialogResult.Yes);
			dialog.FocusButton(DialogResult.Yes);
			DialogResult result = dialog.Show("Aktualizacja skryptów integracyjnych", FindForm());
			if (result == DialogResult.Cancel) { return; }

			// Full repair: a restored connection is reloaded from the registry and its versions
			// read again before the message, whether or not the whole procedure succeeded.
			if (result == DialogResult.Yes)
			{
				FullRepairResult fullResult = await RepairIntegrationWithReconnectWithProgressAsync(
					row["UniqueId"].ToString(),
					forceRepair);
				if (fullResult.Restored)
				{
					RefreshDatabaseListFromRegistry();
					await RefreshDatabaseVersionsAsync();
				}
				if (fullResult.Repaired)
				{
					string message = "Pełna aktualizacja została zakończona. Połączenie odtworzono z zachowanymi ustawieniami.";
					if (!string.IsNullOrEmpty(fullResult.Error)) { message += "\r\n\r\n" + fullResult.Error; }
					MessageWindow.Show("Aktualizacja skryptów integracyjnych", message,
						MessageBoxButtons.OK, MessageBoxIcon.Information, FindForm());
				}
				else if (!string.IsNullOrEmpty(fullResult.Error))
				{
					MessageWindow.Show("Aktualizacja skryptów integracyjnych", fullResult.Error,
						MessageBoxButtons.OK, MessageBoxIcon.Warning, FindForm());
				}
				return;
			}

			// Structures-only repair; on success only the versions are read again, since the
			// connection itself is unchanged.
			StructureRepairResult repairResult = await RepairIntegrationStructuresWithProgressAsync(row["ServerName"].ToString(),
				row["centralBaseName"].ToString(),
				row["mobileBaseName"].ToString(),
				bool.Parse(row["encrypt"].ToString()),
				bool.Parse(row["trustCert"].ToString()),
				forceRepair);
			if (repairResult.Repaired)
			{
				await RefreshDatabaseVersionsAsync();
				SetWasChangeFlag(true);
			}
			else if (!string.IsNullOrEmpty(repairResult.Error))
			{
				MessageWindow.Show("Aktualizacja skryptów integracyjnych", repairResult.Error,
					MessageBoxButtons.OK, MessageBoxIcon.Warning, FindForm());
			}
		}

		/// <summary>
		/// Checks whether the service runs, prepares on a worker thread, stops the service if it
		/// was running, restores from archived settings, then restarts the service if this method
		/// stopped it. The restore runs whenever preparation succeeded or already disconnected, so
		/// a disconnected set always gets a restore attempt. Repaired requires successful
		/// preparation and, if the service ran, a successful stop and restart.
		/// </summary>
		private async Task<FullRepairResult> RepairIntegrationWithReconnectWithProgressAsync(string uniqueId, bool forceRepair)
		{
			Form owner = FindForm();
			using (DevExpressProgressForm progress = new DevExpressProgressForm())
			{
				progress.Text = "Pełna aktualizacja skryptów integracyjnych. Proszę czekać...";
				progress.SetProgressText("Pełna aktualizacja skryptów integracyjnych", "Zabezpieczanie ustawień i przygotowanie baz...");
				bool serviceWasRunning = false;
				bool serviceStopped = false;
				bool serviceRestarted = false;
				bool integrationRestored = false;
				string serviceWarning = string.Empty;
				try
				{
					if (owner != null) { owner.Enabled = false; }
					progress.Show(owner);
					progress.Refresh();

					// Read on the UI thread before any work, so the restart decision reflects the
					// state before the repair.
					if (_isServiceRunningForRepair != null) { serviceWasRunning = _isServiceRunningForRepair(); }
					FullRepairPreparationResult preparation = await Task.Run(() =>
					{
						SettingsData archivedSettings;
						bool integrationDisconnected;
						string error;
						bool prepared = _dataDB.PrepareIntegrationForFullRepair(
							uniqueId,
							forceRepair,
							new ProgressFormAdapter(progress),
							out archivedSettings,
							out integrationDisconnected,
							out error);
						return new FullRepairPreparationResult
						{
							Prepared = prepared,
							IntegrationDisconnected = integrationDisconnected,
							ArchivedSettings = archivedSettings,
							Error = error
						};
					});
					// Nothing has changed yet, so the error is returned without touching the
					// service.
					if (!preparation.Prepared && !preparation.IntegrationDisconnected)
					{
						return new FullRepairResult { Repaired = false, Restored = false, Error = preparation.Error };
					}

					if (serviceWasRunning && _stopServiceForRepairAsync != null)
					{
						progress.SetProgressText("Pełna aktualizacja skryptów integracyjnych", "Zatrzymywanie usługi integracyjnej...");
						// A failed stop only adds a warning; the restore still runs.
						serviceStopped = await _stopServiceForRepairAsync();
						if (!serviceStopped) { serviceWarning = "Nie udało się bezpiecznie zatrzymać usługi integracyjnej."; }
					}

					progress.SetProgressText("Pełna aktualizacja skryptów integracyjnych", "Odtwarzanie połączenia z zarchiwizowanymi ustawieniami...");
					StructureRepairResult restoreResult = await Task.Run(() =>
					{
						string error;
						bool restored = _dataDB.RestoreIntegrationAfterFullRepair(preparation.ArchivedSettings, out error);
						return new StructureRepairResult { Repaired = restored, Error = error };
					});
					integrationRestored = restoreResult.Repaired;
					// A failed restore leaves the connection disconnected; if the service was
					// stopped here, the message tells the user to start it again manually.
					if (!integrationRestored)
					{
						return new FullRepairResult
						{
							Repaired = false,
							Restored = false,
							Error = JoinRepairMessages(preparation.Error, serviceWarning, restoreResult.Error)
								+ (serviceStopped ? "\r\n\r\nUsługa pozostała zatrzymana. Po ręcznym odtworzeniu połączenia uruchom ją ponownie." : string.Empty)
						};
					}

					// Restarts only a service this method stopped; a start failure becomes a
					// warning after a successful restore.
					if (serviceWasRunning && serviceStopped && _startServiceAfterRepairAsync != null)
					{
						progress.SetProgressText("Pełna aktualizacja skryptów integracyjnych", "Uruchamianie usługi integracyjnej...");
						try
						{
							await _startServiceAfterRepairAsync();
							serviceRestarted = true;
						}
						catch (Exception serviceException)
						{
							serviceWarning = JoinRepairMessages(serviceWarning, "Połączenie odtworzono, ale nie udało się ponownie uruchomić usługi.\r\n" + serviceException.Message);
						}
					}

					// Example: service running, stopped and restarted, with preparation succeeded,
					// gives true; service running but the stop failed gives false even though
					// Restored is true.
					bool repaired = preparation.Prepared && (!serviceWasRunning || (serviceStopped && serviceRestarted));
					return new FullRepairResult
					{
						Repaired = repaired,
						Restored = true,
						Error = JoinRepairMessages(preparation.Error, serviceWarning, restoreResult.Error)
					};
				}
				catch (Exception ex)
				{
					// Restored reflects whether the restore step finished before the exception, so
					// the caller still reloads after a late failure.
					return new FullRepairResult
					{
						Repaired = false,
						Restored = integrationRestored,
						Error = "Pełna aktualizacja nie została zakończona.\r\n" + ex.Message + (serviceStopped && !integrationRestored ? "\r\n\r\nUsługa pozostała zatrzymana, a archiwum ustawień jest dostępne do ręcznego odtworzenia." : string.Empty)
					};
				}
				finally
				{
					progress.AllowClose = true;
					progress.Close();
					if (owner != null)
					{
						owner.Enabled = true;
						owner.BringToFront();
					}
				}
			}
		}

		/// <summary>
		/// Drops null or blank messages, trims the rest and separates them with a blank line; for
		/// example a, null and b give a\r\n\r\nb.
		/// </summary>
		private string JoinRepairMessages(params string[] messages)
		{
			List<string> normalizedMessages = new List<string>();
			foreach (string message in messages)
			{
				if (!string.IsNullOrWhiteSpace(message)) { normalizedMessages.Add(message.Trim()); }
			}
			return string.Join("\r\n\r\n", normalizedMessages);
		}

		/// <summary>
		/// Reinstalls structures only, on a worker thread behind a progress form; exceptions become
		/// a failed result carrying their message.
		/// </summary>
		private async Task<StructureRepairResult> RepairIntegrationStructuresWithProgressAsync(
			string serverName,
			string centralBaseName,
			string mobileBaseName,
			bool encrypt,
			bool trustCert,
			bool forceRepair)
		{
			Form owner = FindForm();
			using (DevExpressProgressForm progress = new DevExpressProgressForm())
			{
				progress.Text = "Aktualizacja skryptów integracyjnych. Proszę czekać...";
				progress.SetProgressText("Aktualizacja skryptów integracyjnych", "Trwa przygotowanie aktualizacji...");
				try
				{
					if (owner != null) { owner.Enabled = false; }
					progress.Show(owner);
					progress.Refresh();

					return await Task.Run(() =>
					{
						string error;
						bool repaired = _dataDB.RepairIntegrationStructures(
							serverName,
							centralBaseName,
							mobileBaseName,
							encrypt,
							trustCert,
							forceRepair,
							new ProgressFormAdapter(progress),
							out error);
						return new StructureRepairResult { Repaired = repaired, Error = error };
					});
				}
				catch (Exception ex)
				{
					return new StructureRepairResult { Repaired = false, Error = ex.Message };
				}
				finally
				{
					progress.AllowClose = true;
					progress.Close();
					if (owner != null)
					{
						owner.Enabled = true;
						owner.BringToFront();
					}
				}
			}
		}

		/// <summary>
		/// Restoring is left to the host callback; nothing happens if Init received none.
		/// </summary>
		private void _btnRestore_Click(object sender, EventArgs e)
		{
			if (_restoreClickHandler != null) { _restoreClickHandler(); }
		}

		/// <summary>
		/// Zmiana w polach numerycznych
		/// </summary>
		private void Settings_ValueChanged(object sender, EventArgs e)
		{
			// Handles numeric and time inputs whose Tag names a column of the settings row.
			// Warnings are updated first. With a current row and exactly one settings row, numbers
			// are written as int and the time as HH:mm text, then the whole settings set is saved.
			// Senders without a Tag are ignored.
			if (_updatingControls) { return; }
			var control = (sender as Control);
			if (control == null || control.Tag == null) { return; }
			UpdateScheduleWarnings();
			DataRow row = GetCurrentRow();
			if (row == null) { return; }

			string paramName = control.Tag.ToString();
			if (_dataDB.DtSettings != null && _dataDB.DtSettings.Rows.Count == 1)
			{
				var numControl = sender as NumericUpDown;
				var timeControl = sender as DateTimePicker;
				if (numControl != null)
				{
					_dataDB.DtSettings.Rows[0][paramName] = Convert.ToInt32(numControl.Value);
				}
				else if (timeControl != null)
				{
					_dataDB.DtSettings.Rows[0][paramName] = timeControl.Value.ToString("HH:mm");
				}
				else { return; }
				SaveCurrentSettings(row);
			}
		}
		/// <summary>
		/// Normalizes whatever the settings row holds through DataBases.NormalizeArchivizationTime
		/// and uses the default time if parsing fails.
		/// </summary>
		private void SetArchivizationTimeValue(object value)
		{
			if (_timeArchivization == null) { return; }
			TimeSpan time;
			if (!TimeSpan.TryParse(DataBases.NormalizeArchivizationTime(value), out time))
			{
				time = TimeSpan.Parse(DataBases.DefaultArchivizationTime);
			}
			_timeArchivization.Value = DateTime.Today.Add(time);
		}

		/// <summary>
		/// Handles the mode checkboxes and cycle inputs: relayout, then save the current row's
		/// settings. The RadioButton test lets only the checked button of a pair through;
		/// checkboxes and numeric inputs pass it.
		/// </summary>
		private void ScheduleSettings_ValueChanged(object sender, EventArgs e)
		{
			if (_updatingControls) { return; }
			RadioButton changedButton = sender as RadioButton;
			if (changedButton != null && !changedButton.Checked) { return; }
			ApplyScheduleVisibility();
			DataRow row = GetCurrentRow();
			if (row == null) { return; }
			SaveCurrentSettings(row);
		}

		/// <summary>
		/// Writes per-stage values into the settings row, rebuilds CurrentScheduleSettings from the
		/// controls and saves through the data layer; a true result reports a change. The finally
		/// block always leaves _updatingControls false.
		/// </summary>
		private void SaveCurrentSettings(DataRow row)
		{
			if (_dataDB.DtSettings == null || _dataDB.DtSettings.Rows.Count != 1) { return; }
			try
			{
				ApplyScheduleSettingsToDataRow();
				_dataDB.CurrentScheduleSettings = GetScheduleSettingsFromControls();
				// The mobile database name is passed before the central one here.
				if (_dataDB.SaveSettingsForBase(row["ServerName"].ToString(),
					row["MobilebaseName"].ToString(),
					row["CentralbaseName"].ToString(),
					bool.Parse(row["encrypt"].ToString()),
					bool.Parse(row["trustCert"].ToString()), false)) { SetWasChangeFlag(true); }
			}
			finally
			{
				_updatingControls = false;
			}
		}
		#endregion

		/// <summary>
		/// The hide timer is not part of components, so it is disposed here separately.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && _databaseToolTipHideTimer != null) { _databaseToolTipHideTimer.Dispose(); }
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Creates the grid, the buttons and the per-stage settings controls. Numeric inputs carry
		/// Tag values that name settings columns and report to Settings_ValueChanged; the runtime
		/// schedule controls are added later by InitScheduleModeControls.
		/// </summary>
		private void InitializeComponent()
		{
			this._gridBase = new System.Windows.Forms.DataGridView();
			this.ServerName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.UniqueId = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.centralBaseName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.mobileBaseName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.connectionEncryption = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.trustCertificate = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.Status = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.labelFileConfigInfo = new System.Windows.Forms.Label();
			this._panelButtons = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this._numCentralGainingInfo = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this._numArchiwizacja = new System.Windows.Forms.NumericUpDown();
			this._numCheckReplacement = new System.Windows.Forms.NumericUpDown();
			this._numImportCentralTmpTables = new System.Windows.Forms.NumericUpDown();
			this._numExport = new System.Windows.Forms.NumericUpDown();
			this._numImport = new System.Windows.Forms.NumericUpDown();
			this._lblGenerateReports = new System.Windows.Forms.Label();
			this._numGenerateReports = new System.Windows.Forms.NumericUpDown();
			this._lblReportTime = new System.Windows.Forms.Label();
			this._groupParameters = new System.Windows.Forms.GroupBox();
			this._btnRestore = new System.Windows.Forms.Button();
			this._btnNapraw = new System.Windows.Forms.Button();
			this._btnUsun = new System.Windows.Forms.Button();
			this._btnDodaj = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this._gridBase)).BeginInit();
			this._panelButtons.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._numCentralGainingInfo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numArchiwizacja)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numCheckReplacement)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numImportCentralTmpTables)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numExport)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numImport)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numGenerateReports)).BeginInit();
			this._groupParameters.SuspendLayout();
			this.SuspendLayout();
			// 
			// _gridBase
			// 
			this._gridBase.AllowUserToAddRows = false;
			this._gridBase.AllowUserToDeleteRows = false;
			this._gridBase.AllowUserToResizeRows = false;
			this._gridBase.BackgroundColor = System.Drawing.Color.WhiteSmoke;
			this._gridBase.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this._gridBase.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
				this.ServerName,
				this.UniqueId,
				this.centralBaseName,
				this.mobileBaseName,
				this.connectionEncryption,
				this.trustCertificate,
				this.Status});
			this._gridBase.Dock = System.Windows.Forms.DockStyle.Top;
			this._gridBase.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this._gridBase.GridColor = System.Drawing.Color.LightGray;
			this._gridBase.Location = new System.Drawing.Point(0, 0);
			this._gridBase.MultiSelect = false;
			this._gridBase.Name = "_gridBase";
			this._gridBase.ReadOnly = true;
			this._gridBase.RowHeadersVisible = false;
			this._gridBase.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this._gridBase.ShowCellToolTips = true;
			this._gridBase.Size = new System.Drawing.Size(705, 200);
			this._gridBase.TabIndex = 1;
			// 
			// ServerName
			// 
			this.ServerName.DataPropertyName = "ServerName";
			this.ServerName.HeaderText = "Serwer";
			this.ServerName.Name = "ServerName";
			this.ServerName.ReadOnly = true;
			this.ServerName.Width = 120;
			// 
			// UniqueId
			// 
			this.UniqueId.DataPropertyName = "UniqueId";
			this.UniqueId.HeaderText = "ID";
			this.UniqueId.Name = "UniqueId";
			this.UniqueId.ReadOnly = true;
			this.UniqueId.Visible = false;
			// 
			// centralBaseName
			// 
			this.centralBaseName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.centralBaseName.DataPropertyName = "centralBaseName";
			this.centralBaseName.HeaderText = "Baza centralna";
			this.centralBaseName.Name = "centralBaseName";
			this.centralBaseName.ReadOnly = true;
			this.centralBaseName.Width = 167;
			// 
			// mobileBaseName
			// 
			this.mobileBaseName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.mobileBaseName.DataPropertyName = "mobileBaseName";
			this.mobileBaseName.HeaderText = "Baza RALSAVEL Mobile";
			this.mobileBaseName.Name = "mobileBaseName";
			this.mobileBaseName.ReadOnly = true;
			this.mobileBaseName.Width = 197;
			// 
			// connectionEncryption
			// 
			this.connectionEncryption.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.connectionEncryption.HeaderText = "Szyfrowanie";
			this.connectionEncryption.Name = "encrypt";
			this.connectionEncryption.DataPropertyName = "encrypt";
			this.connectionEncryption.Visible = true;
			this.connectionEncryption.ReadOnly = true;
			this.connectionEncryption.Width = 50;
			// 
			// trustCertificate
			// 
			this.trustCertificate.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.trustCertificate.HeaderText = "Ufaj cert. serwera";
			this.trustCertificate.Name = "trustCert";
			this.trustCertificate.DataPropertyName = "trustCert";
			this.trustCertificate.Visible = true;
			this.trustCertificate.ReadOnly = true;
			this.trustCertificate.Width = 60;
			// 
			// Status
			// 
			this.Status.HeaderText = "Active";
			this.Status.Name = "Status";
			this.Status.ReadOnly = true;
			this.Status.Visible = false;
			// 
			// labelFileConfigInfo
			// 
			this.labelFileConfigInfo.AutoSize = true;
			this.labelFileConfigInfo.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.labelFileConfigInfo.ForeColor = System.Drawing.Color.Green;
			this.labelFileConfigInfo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelFileConfigInfo.Location = new System.Drawing.Point(344, 12);
			this.labelFileConfigInfo.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.labelFileConfigInfo.Name = "labelFileConfigInfo";
			this.labelFileConfigInfo.Size = new System.Drawing.Size(147, 15);
			this.labelFileConfigInfo.TabIndex = 2;
			this.labelFileConfigInfo.Text = "Wykryto plik konfiguracji";
			// 
			// _panelButtons
			// 
			this._panelButtons.AutoSize = true;
			this._panelButtons.BackColor = System.Drawing.Color.WhiteSmoke;
			this._panelButtons.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._panelButtons.Controls.Add(this.labelFileConfigInfo);
			this._panelButtons.Controls.Add(this._btnRestore);
			this._panelButtons.Controls.Add(this._btnNapraw);
			this._panelButtons.Controls.Add(this._btnUsun);
			this._panelButtons.Controls.Add(this._btnDodaj);
			this._panelButtons.Dock = System.Windows.Forms.DockStyle.Top;
			this._panelButtons.Location = new System.Drawing.Point(0, 117);
			this._panelButtons.Name = "_panelButtons";
			this._panelButtons.Size = new System.Drawing.Size(700, 41);
			this._panelButtons.TabIndex = 2;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.label1.ForeColor = System.Drawing.Color.Black;
			this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1.Location = new System.Drawing.Point(258, 28);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(316, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Częstotliwość zbierania informacji z tabel bazy RALSAVEL Mag ";
			// 
			// _numCentralGainingInfo
			// 
			this._numCentralGainingInfo.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this._numCentralGainingInfo.Location = new System.Drawing.Point(590, 25);
			this._numCentralGainingInfo.Maximum = new decimal(new int[] { 1440, 0, 0, 0 });
			this._numCentralGainingInfo.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this._numCentralGainingInfo.Name = "_numCentralGainingInfo";
			this._numCentralGainingInfo.Size = new System.Drawing.Size(53, 23);
			this._numCentralGainingInfo.TabIndex = 1;
			this._numCentralGainingInfo.Tag = "CentralGainingInfo";
			this._numCentralGainingInfo.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this._numCentralGainingInfo.ValueChanged += new System.EventHandler(this.Settings_ValueChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.label2.ForeColor = System.Drawing.Color.Black;
			this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label2.Location = new System.Drawing.Point(655, 28);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(26, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "min";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.label3.ForeColor = System.Drawing.Color.Black;
			this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label3.Location = new System.Drawing.Point(182, 51);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(418, 13);
			this.label3.TabIndex = 3;
			this.label3.Text = "Częstotliwość importu danych do bazy RALSAVEL Mag Mobile z bazy RALSAVEL Mag ";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.label4.ForeColor = System.Drawing.Color.Black;
			this.label4.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label4.Location = new System.Drawing.Point(150, 99);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(424, 13);
			this.label4.TabIndex = 4;
			this.label4.Text = "Częstotliwość importu z tabel pośrednich bazy RALSAVEL Mag do tabel końcowych ";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.label5.ForeColor = System.Drawing.Color.Black;
			this.label5.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label5.Location = new System.Drawing.Point(177, 75);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(397, 13);
			this.label5.TabIndex = 5;
			this.label5.Text = "Częstotliwość eksportu danych z bazy RALSAVEL Mobile do bazy RALSAVEL Mag ";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.label6.ForeColor = System.Drawing.Color.Black;
			this.label6.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label6.Location = new System.Drawing.Point(251, 122);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(320, 13);
			this.label6.TabIndex = 6;
			this.label6.Text = "Czas czyszczenia danych w tabelach tymczasowych";
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.label11.ForeColor = System.Drawing.Color.Black;
			this.label11.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label11.Location = new System.Drawing.Point(264, 168);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(306, 13);
			this.label11.TabIndex = 6;
			this.label11.Text = "Częstotliwość uwzględniania zastępstw dla kontrahentów";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.label7.ForeColor = System.Drawing.Color.Black;
			this.label7.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label7.Location = new System.Drawing.Point(655, 51);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(26, 13);
			this.label7.TabIndex = 7;
			this.label7.Text = "min";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.label8.ForeColor = System.Drawing.Color.Black;
			this.label8.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label8.Location = new System.Drawing.Point(655, 75);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(26, 13);
			this.label8.TabIndex = 8;
			this.label8.Text = "min";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.label9.ForeColor = System.Drawing.Color.Black;
			this.label9.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label9.Location = new System.Drawing.Point(655, 99);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(26, 13);
			this.label9.TabIndex = 9;
			this.label9.Text = "min";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.label10.ForeColor = System.Drawing.Color.Black;
			this.label10.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label10.Location = new System.Drawing.Point(655, 122);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(24, 13);
			this.label10.TabIndex = 10;
			this.label10.Text = "dni";
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.label12.ForeColor = System.Drawing.Color.Black;
			this.label12.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label12.Location = new System.Drawing.Point(655, 168);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(26, 13);
			this.label12.TabIndex = 10;
			this.label12.Text = "min";
			// 
			// _numArchiwizacja
			// 
			this._numArchiwizacja.Location = new System.Drawing.Point(590, 119);
			this._numArchiwizacja.Maximum = new decimal(new int[] { 24, 0, 0, 0 });
			this._numArchiwizacja.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this._numArchiwizacja.Name = "_numArchiwizacja";
			this._numArchiwizacja.Size = new System.Drawing.Size(53, 23);
			this._numArchiwizacja.TabIndex = 11;
			this._numArchiwizacja.Tag = "Archivization";
			this._numArchiwizacja.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this._numArchiwizacja.ValueChanged += new System.EventHandler(this.Settings_ValueChanged);
			// 
			// _numCheckReplacement
			// 
			this._numCheckReplacement.Location = new System.Drawing.Point(590, 165);
			this._numCheckReplacement.Maximum = new decimal(new int[] { 2880, 0, 0, 0 });
			this._numCheckReplacement.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
			this._numCheckReplacement.Name = "_numCheckReplacement";
			this._numCheckReplacement.Size = new System.Drawing.Size(53, 23);
			this._numCheckReplacement.TabIndex = 11;
			this._numCheckReplacement.Tag = "CheckReplacement";
			this._numCheckReplacement.Value = new decimal(new int[] { 240, 0, 0, 0 });
			this._numCheckReplacement.ValueChanged += new System.EventHandler(this.Settings_ValueChanged);
			// 
			// _numImportCentralTmpTables
			// 
			this._numImportCentralTmpTables.Location = new System.Drawing.Point(590, 96);
			this._numImportCentralTmpTables.Maximum = new decimal(new int[] { 1440, 0, 0, 0 });
			this._numImportCentralTmpTables.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this._numImportCentralTmpTables.Name = "_numImportCentralTmpTables";
			this._numImportCentralTmpTables.Size = new System.Drawing.Size(53, 23);
			this._numImportCentralTmpTables.TabIndex = 12;
			this._numImportCentralTmpTables.Tag = "CentralUpdateTable";
			this._numImportCentralTmpTables.Value = new decimal(new int[] { 10, 0, 0, 0 });
			this._numImportCentralTmpTables.ValueChanged += new System.EventHandler(this.Settings_ValueChanged);
			// 
			// _numExport
			// 
			this._numExport.Location = new System.Drawing.Point(590, 72);
			this._numExport.Maximum = new decimal(new int[] { 1440, 0, 0, 0 });
			this._numExport.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this._numExport.Name = "_numExport";
			this._numExport.Size = new System.Drawing.Size(53, 23);
			this._numExport.TabIndex = 13;
			this._numExport.Tag = "ExportFromMobile";
			this._numExport.Value = new decimal(new int[] { 5, 0, 0, 0 });
			this._numExport.ValueChanged += new System.EventHandler(this.Settings_ValueChanged);
			// 
			// _numImport
			// 
			this._numImport.Location = new System.Drawing.Point(590, 48);
			this._numImport.Maximum = new decimal(new int[] { 1440, 0, 0, 0 });
			this._numImport.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this._numImport.Name = "_numImport";
			this._numImport.Size = new System.Drawing.Size(53, 23);
			this._numImport.TabIndex = 14;
			this._numImport.Tag = "ImportToMobile";
			this._numImport.Value = new decimal(new int[] { 5, 0, 0, 0 });
			this._numImport.ValueChanged += new System.EventHandler(this.Settings_ValueChanged);
			// 
			// _lblGenerateReports
			// 
			this._lblGenerateReports.AutoSize = true;
			this._lblGenerateReports.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this._lblGenerateReports.ForeColor = System.Drawing.Color.Black;
			this._lblGenerateReports.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this._lblGenerateReports.Location = new System.Drawing.Point(316, 145);
			this._lblGenerateReports.Name = "_lblGenerateReports";
			this._lblGenerateReports.Size = new System.Drawing.Size(255, 13);
			this._lblGenerateReports.TabIndex = 15;
			this._lblGenerateReports.Text = "Częstotliwość generowania raportów mobilnych";
			// 
			// _numGenerateReports
			// 
			this._numGenerateReports.Location = new System.Drawing.Point(590, 142);
			this._numGenerateReports.Maximum = new decimal(new int[] { 2880, 0, 0, 0 });
			this._numGenerateReports.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
			this._numGenerateReports.Name = "_numGenerateReports";
			this._numGenerateReports.Size = new System.Drawing.Size(53, 23);
			this._numGenerateReports.TabIndex = 16;
			this._numGenerateReports.Tag = "GenerateReports";
			this._numGenerateReports.Value = new decimal(new int[] { 10, 0, 0, 0 });
			this._numGenerateReports.ValueChanged += new System.EventHandler(this.Settings_ValueChanged);
			// 
			// _lblReportTime
			// 
			this._lblReportTime.AutoSize = true;
			this._lblReportTime.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this._lblReportTime.ForeColor = System.Drawing.Color.Black;
			this._lblReportTime.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this._lblReportTime.Location = new System.Drawing.Point(655, 145);
			this._lblReportTime.Name = "_lblReportTime";
			this._lblReportTime.Size = new System.Drawing.Size(26, 13);
			this._lblReportTime.TabIndex = 17;
			this._lblReportTime.Text = "min";
			// 
			// _groupParameters
			// 
			this._groupParameters.AutoSize = true;
			this._groupParameters.BackColor = System.Drawing.Color.WhiteSmoke;
			this._groupParameters.Controls.Add(this._lblReportTime);
			this._groupParameters.Controls.Add(this._numGenerateReports);
			this._groupParameters.Controls.Add(this._lblGenerateReports);
			this._groupParameters.Controls.Add(this._numImport);
			this._groupParameters.Controls.Add(this._numExport);
			this._groupParameters.Controls.Add(this._numImportCentralTmpTables);
			this._groupParameters.Controls.Add(this._numCheckReplacement);
			this._groupParameters.Controls.Add(this._numArchiwizacja);
			this._groupParameters.Controls.Add(this.label12);
			this._groupParameters.Controls.Add(this.label10);
			this._groupParameters.Controls.Add(this.label9);
			this._groupParameters.Controls.Add(this.label8);
			this._groupParameters.Controls.Add(this.label7);
			this._groupParameters.Controls.Add(this.label11);
			this._groupParameters.Controls.Add(this.label6);
			this._groupParameters.Controls.Add(this.label5);
			this._groupParameters.Controls.Add(this.label4);
			this._groupParameters.Controls.Add(this.label3);
			this._groupParameters.Controls.Add(this.label2);
			this._groupParameters.Controls.Add(this._numCentralGainingInfo);
			this._groupParameters.Controls.Add(this.label1);
			this._groupParameters.Dock = System.Windows.Forms.DockStyle.Fill;
			this._groupParameters.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this._groupParameters.ForeColor = System.Drawing.Color.SlateGray;
			this._groupParameters.Location = new System.Drawing.Point(0, 158);
			this._groupParameters.Name = "_groupParameters";
			this._groupParameters.Size = new System.Drawing.Size(700, 250);
			this._groupParameters.TabIndex = 3;
			this._groupParameters.TabStop = false;
			this._groupParameters.Text = "Ustawienia";
			// 
			// _btnRestore
			// 
			this._btnRestore.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this._btnRestore.Image = Properties.Resources.refresh;
			this._btnRestore.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._btnRestore.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this._btnRestore.Location = new System.Drawing.Point(257, 6);
			this._btnRestore.Name = "_btnRestore";
			this._btnRestore.Size = new System.Drawing.Size(81, 30);
			this._btnRestore.TabIndex = 1;
			this._btnRestore.Text = "Przywróć";
			this._btnRestore.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._btnRestore.UseVisualStyleBackColor = true;
			this._btnRestore.Click += new System.EventHandler(this._btnRestore_Click);
			// 
			// _btnNapraw
			// 
			this._btnNapraw.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this._btnNapraw.Image = (System.Drawing.Image)Properties.Resources.ResourceManager.GetObject("repair_wrench");
			this._btnNapraw.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._btnNapraw.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this._btnNapraw.Location = new System.Drawing.Point(164, 6);
			this._btnNapraw.Name = "_btnNapraw";
			this._btnNapraw.Size = new System.Drawing.Size(87, 30);
			this._btnNapraw.TabIndex = 2;
			this._btnNapraw.Text = "Aktualizuj";
			this._btnNapraw.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._btnNapraw.UseVisualStyleBackColor = true;
			this._btnNapraw.Visible = false;
			this._btnNapraw.Click += new System.EventHandler(this._btnNapraw_Click);
			// 
			// _btnUsun
			// 
			this._btnUsun.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this._btnUsun.Image = Properties.Resources.delete;
			this._btnUsun.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._btnUsun.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this._btnUsun.Location = new System.Drawing.Point(83, 6);
			this._btnUsun.Name = "_btnUsun";
			this._btnUsun.Size = new System.Drawing.Size(75, 30);
			this._btnUsun.TabIndex = 1;
			this._btnUsun.Text = "Usuń";
			this._btnUsun.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._btnUsun.UseVisualStyleBackColor = true;
			this._btnUsun.Click += new System.EventHandler(this._btnUsun_Click);
			// 
			// _btnDodaj
			// 
			this._btnDodaj.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this._btnDodaj.Image = Properties.Resources.add;
			this._btnDodaj.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._btnDodaj.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this._btnDodaj.Location = new System.Drawing.Point(2, 6);
			this._btnDodaj.Name = "_btnDodaj";
			this._btnDodaj.Size = new System.Drawing.Size(75, 30);
			this._btnDodaj.TabIndex = 0;
			this._btnDodaj.Text = "Dodaj";
			this._btnDodaj.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._btnDodaj.UseVisualStyleBackColor = true;
			this._btnDodaj.Click += new System.EventHandler(this._btnDodajDatabase_Click);
			// 
			// DatabasesGridControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._groupParameters);
			this.Controls.Add(this._panelButtons);
			this.Controls.Add(this._gridBase);
			this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.Name = "DatabasesGridControl";
			this.Size = new System.Drawing.Size(700, 500);
			((System.ComponentModel.ISupportInitialize)(this._gridBase)).EndInit();
			this._panelButtons.ResumeLayout(false);
			this._panelButtons.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._numCentralGainingInfo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numArchiwizacja)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numCheckReplacement)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numImportCentralTmpTables)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numExport)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numImport)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numGenerateReports)).EndInit();
			this._groupParameters.ResumeLayout(false);
			this._groupParameters.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
