/*
 * Code-behind for the interactive repair window. The constructor builds the service graph around a
 * logger bound to the window's output console and looks up the installed Office applications. It
 * then fills one version, bitness and path form per application type, plus a separate version and
 * bitness form for Office itself. Any change to those controls hides the repair-plan panel.
 * Generating a plan first copies the current control values back into the shared OfficeAppInfo
 * list, then asks RepairPlanForm to show the plan. Selecting the Restore tab reloads the backup
 * list, and each restore button hands its backup name to RestoreBackupForm.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Services;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair
{
    [ExcludeFromCodeCoverage]
    public partial class OfficeRepairWindow : Window, IOfficeRepairWindow
    {
        private readonly IOfficeAppLookupService _officeAppLookupService;
        private readonly IMessageBoxService _messageBoxService;
        private readonly ILoggerService _loggerService;

        private MicrosoftOfficeRepairForm _microsoftOfficeRepairForm;
        /// <summary>
        /// Application entries from the lookup. RefreshAppInfo edits them in place, and
        /// CurrentAppInfo reads them by tab position.
        /// </summary>
        private readonly IList<OfficeAppInfo> _appInfos;
        private readonly RestoreBackupForm _restoreBackupForm;
        private readonly Forms.RepairPlanForm _repairPlanForm;

        /// <summary>
        /// Maps each of the four application types to its version combo box, bitness combo box and
        /// path text box.
        /// </summary>
        private readonly Dictionary<OfficeAppType, OfficeInfoForm> _appTypeToUiElementsMap =
            new Dictionary<OfficeAppType, OfficeInfoForm>();

        internal OfficeRepairWindow(ILogWriter logWriter)
        {
            InitializeComponent();
            // This must run after InitializeComponent because it reads the named XAML controls.
            // InitForm later depends on this map being filled.
            InitAppTypeToUiElementsMap();

            _loggerService = new ConsoleLoggerService(OutputConsole, logWriter);

            var registryService = new RegistryWrap();
            _messageBoxService = new MessageBoxService();
            var fileSystemService = new FileSystemService(_loggerService);
            var externalProcessExecutorService = new ExternalProcessExecutorService();
            var jsonSerializerService = new JsonSerializerService(_loggerService);
            var bitnessService = new EnvironmentBitnessService();

            var scriptGeneratorService =
                new ScriptGeneratorService(_loggerService, fileSystemService, registryService, bitnessService);
            var backupService = new BackupService(fileSystemService, externalProcessExecutorService, _loggerService,
                jsonSerializerService);
            var registryRepairService = new RegistryRepairService(scriptGeneratorService, backupService,
                fileSystemService,
                externalProcessExecutorService, _loggerService);
            var officeRepairService = new MicrosoftOfficeRepairService(externalProcessExecutorService, registryService,
                _loggerService);

            _officeAppLookupService = new OfficeAppLookupService(registryService, _loggerService);
            // ToList materializes the lookup once. The same OfficeAppInfo objects are later
            // overwritten by RefreshAppInfo and handed to the plan form.
            _appInfos = _officeAppLookupService.GetInfoForOfficeApplications().ToList();
            _restoreBackupForm =
                new RestoreBackupForm(FileDataGrid, NoBackupsFoundLabel, backupService, _loggerService, _messageBoxService);

            var repairService = new RepairService(registryRepairService, officeRepairService);
            var configurationLoaderService = new ConfigurationLoaderService(jsonSerializerService, fileSystemService);

            // There is one action form per application type, plus one for Office itself, which is
            // created without an application type.
            _repairPlanForm = new Forms.RepairPlanForm(
                RepairActionsStackPanel,
                GenerateRegButton,
                RunRepairButton,
                ExportConfiguration,
                OutputConsole,
                new List<Forms.SingleRepairActionForm>
                {
                    new Forms.SingleRepairActionForm(
                        RepairExcelCheckbox,
                        ExcelSteps,
                        OfficeAppType.Excel),
                    new Forms.SingleRepairActionForm(
                        RepairOutlookCheckbox,
                        OutlookSteps,
                        OfficeAppType.Outlook),
                    new Forms.SingleRepairActionForm(
                        RepairWordCheckbox,
                        WordSteps,
                        OfficeAppType.Word),
                    new Forms.SingleRepairActionForm(
                        RepairPowerPointCheckbox,
                        PowerPointSteps,
                        OfficeAppType.PowerPoint)
                },
                new Forms.SingleRepairActionForm(
                    RepairOfficeCheckbox,
                    OfficeSteps),
                scriptGeneratorService,
                officeRepairService,
                _messageBoxService,
                _loggerService,
                configurationLoaderService,
                repairService
            );

            // This runs last because it needs the map, _appInfos and _restoreBackupForm, all set
            // above.
            InitForm();
        }

        private void InitAppTypeToUiElementsMap()
        {
            _appTypeToUiElementsMap[OfficeAppType.Excel] =
                new OfficeInfoForm(ExcelVersionComboBox, ExcelBitnessComboBox, ExcelFilePath);
            _appTypeToUiElementsMap[OfficeAppType.Outlook] =
                new OfficeInfoForm(OutlookVersionComboBox, OutlookBitnessComboBox, OutlookFilePath);
            _appTypeToUiElementsMap[OfficeAppType.Word] =
                new OfficeInfoForm(WordVersionComboBox, WordBitnessComboBox, WordFilePath);
            _appTypeToUiElementsMap[OfficeAppType.PowerPoint] =
                new OfficeInfoForm(PowerPointVersionComboBox, PowerPointBitnessComboBox, PowerPointFilePath);

            _microsoftOfficeRepairForm = new MicrosoftOfficeRepairForm(OfficeVersionComboBox, OfficeBitnessComboBox);
        }

        private void InitForm()
        {
            foreach (var kvp in _appTypeToUiElementsMap)
            {
                // FirstOrDefault yields null when the lookup found no entry of that type. The
                // null-forgiving operator only suppresses the compiler warning, so InitializeForm
                // still receives null in that case.
                ControlHelpers.InitializeForm(_appInfos.FirstOrDefault(x => x.AppType == kvp.Key)!, kvp.Value);
                // Handlers are attached after InitializeForm fills the controls, so that initial
                // population does not trigger HideScriptPanel.
                kvp.Value.Version.SelectionChanged += VersionComboBoxSelectionChanged;
                kvp.Value.Bitness.SelectionChanged += BitnessComboBoxSelectionChanged;
                kvp.Value.PathTextBox.TextChanged += FilePathTextChanged;
            }

            _restoreBackupForm.Refresh();
            InitRestoreMicrosoftOfficeForm();
        }

        private void InitRestoreMicrosoftOfficeForm()
        {
            // First throws if the lookup returned no Excel entry.
            var excelAppInfo = _appInfos.First(x => x.AppType == OfficeAppType.Excel);
            // The Office repair selector offers only the versions in NewerThan2010. If Excel's
            // detected version is not among them, Office2013 is preselected instead. The bitness
            // follows Excel's.
            var version = OfficeConstants.NewerThan2010.Contains(excelAppInfo.Version)
                ? excelAppInfo.Version
                : OfficeVersion.Office2013;

            ControlHelpers.PopulateComboBoxWithEnumValues(_microsoftOfficeRepairForm.Version, OfficeConstants.NewerThan2010,
                version);
            ControlHelpers.PopulateComboBoxWithEnumValues<OfficeBitness>(_microsoftOfficeRepairForm.Bitness,
                excelAppInfo.Bitness);

            _microsoftOfficeRepairForm.Version.SelectionChanged += VersionComboBoxSelectionChanged;
            _microsoftOfficeRepairForm.Bitness.SelectionChanged += BitnessComboBoxSelectionChanged;
        }

        private void BrowseButton_OnClick(object sender, RoutedEventArgs e)
        {
            // CurrentAppInfo maps the selected tab to an entry of _appInfos by index. This is only
            // valid when the button is clicked on an application tab.
            var officeAppType = CurrentAppInfo!.AppType;
            var officeInfoFormControls = _appTypeToUiElementsMap[officeAppType];
            var browseFileDialog = new OpenFileDialog();

            var result = browseFileDialog.ShowDialog();
            if (result == true)
            {
                try
                {
                    // Version and bitness are read from the chosen file. On any exception the
                    // error is only logged, and the form keeps its previous values.
                    var info = _officeAppLookupService.GetAppInfo(officeAppType, browseFileDialog.FileName);
                    ControlHelpers.InitializeForm(info, officeInfoFormControls);
                    // The path is set after the combo boxes are initialized. Its TextChanged then
                    // hides the plan panel through FilePathTextChanged.
                    officeInfoFormControls.PathTextBox.Text = browseFileDialog.FileName;
                }
                catch (Exception exception)
                {
                    _loggerService.TraceError($"OfficeRepairWindow -Error: {exception}");
                }
            }
        }

        private void GeneratePlanButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Control values are copied back first so the plan uses what the user now sees, not
            // the values originally found by the lookup.
            RefreshAppInfo();
            // The Office-wide version and bitness come from the Tag of each selected combo box
            // item, cast to its enum.
            var officeVersion = (OfficeVersion)((ComboBoxItem)OfficeVersionComboBox?.SelectedItem)?.Tag!;
            var officeBitness = (OfficeBitness)((ComboBoxItem)OfficeBitnessComboBox?.SelectedItem)?.Tag!;

            _repairPlanForm.ShowPanel(_appInfos, officeVersion, officeBitness);
        }

        private void RefreshAppInfo()
        {
            foreach (var info in _appInfos)
            {
                var ctrl = _appTypeToUiElementsMap[info.AppType];
                // Bitness, version and path are all overwritten from the form mapped to this
                // entry's application type.
                info.Bitness = (OfficeBitness)((ComboBoxItem)ctrl.Bitness.SelectedItem).Tag;
                info.Version = (OfficeVersion)((ComboBoxItem)ctrl.Version.SelectedItem).Tag;
                info.InstallPath = ctrl.PathTextBox.Text;
            }
        }

        private void Restore_OnClick(object sender, RoutedEventArgs e)
        {
            // The backup name is taken from the clicked button's CommandParameter and is null when
            // none is set.
            var backupName = ((Button)sender).CommandParameter?.ToString();
            _restoreBackupForm.Restore(backupName);
        }

        private void FilePathTextChanged(object sender, TextChangedEventArgs e)
        {
            HideScriptPanel();
        }

        private void VersionComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HideScriptPanel();
        }

        private void BitnessComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HideScriptPanel();
        }

        private OfficeAppInfo CurrentAppInfo
        {
            // The index is offset by one, so tab index 1 maps to _appInfos[0] and tab index 0 has
            // no entry. This relies on the application tabs following the same order as the lookup
            // results.
            get { return _appInfos[Tabs.SelectedIndex - 1]; }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that bubbles up from child selectors such as the
            // combo boxes. Comparing sender with OriginalSource keeps only the tab control's own
            // selection changes.
            if (!Equals(sender, e.OriginalSource))
                return;

            // Only switching to the tab named Restore reloads the backups and hides the plan
            // panel.
            if ((sender as TabControl)?.SelectedItem is not TabItem selectedTab || selectedTab.Name != "Restore") return;

            _restoreBackupForm.Refresh();
            HideScriptPanel();
        }

        private void HideScriptPanel()
        {
            _repairPlanForm.HidePanel();
        }
    }
}
