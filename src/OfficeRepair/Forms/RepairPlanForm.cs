/*
 * Drives the repair panel of a WPF window. ShowPanel receives the detected Office apps, version
 * and bitness. It fills each app's action form with generated repair steps, or with the reason
 * they are unavailable, and sets up the Office-wide repair option. The three buttons wired in the
 * constructor then act on the user's checkbox choices: running the repair with log output in the
 * console box, saving a .reg script, or exporting the same configuration as JSON. ShowPanel must
 * run before any button is used, because the app list, version and bitness are only stored there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Models;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Services;
using UiPath.Integration.OfficeExtensions.Utils;
using UiPath.Integration.OfficeExtensions.Properties;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair.Forms
{
    internal class RepairPlanForm
    {
        private readonly StackPanel _actionsPanel;
        private readonly TextBox _console;
        private readonly IEnumerable<SingleRepairActionForm> _actionForms;
        /// <summary>
        /// Drives only the Office-wide repair option; its checkbox decides whether version and
        /// bitness go into the configuration model.
        /// </summary>
        private readonly SingleRepairActionForm _officeRepairActionForm;

        private readonly IScriptGeneratorService _scriptGeneratorService;
        private readonly IMicrosoftOfficeRepairService _officeRepairService;
        private readonly IMessageBoxService _messageBoxService;
        private readonly ILoggerService _loggerService;
        private readonly IConfigurationLoaderService _configurationLoaderService;
        private readonly IRepairService _repairService;

        /// <summary>
        /// Null until ShowPanel runs; GetCheckedAppInfos would then throw from Where, so every
        /// button handler depends on ShowPanel having been called.
        /// </summary>
        private IList<OfficeAppInfo> _appInfos;
        private OfficeVersion _officeVersion;
        private OfficeBitness _officeBitness;

        public RepairPlanForm(StackPanel actionsPanel,
            Button generateRegButton,
            Button executeRepairActionsButton,
            Button exportConfigurationButton,
            TextBox console,
            IEnumerable<SingleRepairActionForm> actionForms,
            SingleRepairActionForm officeRepairActionForm,
            IScriptGeneratorService scriptGeneratorService,
            IMicrosoftOfficeRepairService officeRepairService,
            IMessageBoxService messageBoxService,
            ILoggerService loggerService,
            IConfigurationLoaderService configurationLoaderService,
            IRepairService repairService)
        {
            _actionsPanel = actionsPanel;
            _console = console;
            _actionForms = actionForms;
            _officeRepairActionForm = officeRepairActionForm;

            _scriptGeneratorService = scriptGeneratorService;
            _officeRepairService = officeRepairService;
            _messageBoxService = messageBoxService;
            _loggerService = loggerService;
            _configurationLoaderService = configurationLoaderService;
            _repairService = repairService;

            // Handlers are attached once here, and none are detached anywhere in this class.
            generateRegButton.Click += GenerateRegFileButton_Click;
            executeRepairActionsButton.Click += RunRepairButton_OnClick;
            exportConfigurationButton.Click += ExportConfigurationButtonOnClick;
        }

        public void ShowPanel(IList<OfficeAppInfo> userProvidedAppInfos, OfficeVersion officeVersion, OfficeBitness officeBitness)
        {
            _appInfos = userProvidedAppInfos;
            _officeVersion = officeVersion;
            _officeBitness = officeBitness;

            foreach (var appInfo in _appInfos)
            {
                // Only the first form with a matching AppType is used; apps without a form are
                // skipped, and their steps are never shown.
                var actionForm = _actionForms.FirstOrDefault(x => x.AppType == appInfo.AppType);
                if (actionForm != null)
                {
                    try
                    {
                        // An exception while generating steps disables only that app's option and
                        // shows the exception message, so one failing app does not stop the others
                        // from being set up.
                        var lines = _scriptGeneratorService.GetUserFriendlyStepsFor(appInfo);
                        actionForm.EnableRepairOption(string.Join(Environment.NewLine, lines));
                    }
                    catch (Exception e)
                    {
                        actionForm.DisableRepairOption(e.Message);
                    }
                }
            }

            ConfigureOfficeRepairSection(_officeVersion, _officeBitness);

            _actionsPanel.Visibility = Visibility.Visible;
            _console.Visibility = Visibility.Collapsed;
        }

        public void HidePanel()
        {
            _console.Visibility = Visibility.Collapsed;
            _actionsPanel.Visibility = Visibility.Collapsed;
            _loggerService.Reset();
        }

        private void ConfigureOfficeRepairSection(OfficeVersion officeVersion, OfficeBitness officeBitness)
        {
            var command = _officeRepairService.GenerateCommand(officeVersion, officeBitness);
            // A null or empty command means no repair command could be built, so the option is
            // disabled with a message naming the version.
            if (string.IsNullOrEmpty(command))
            {
                _officeRepairActionForm.DisableRepairOption(string.Format(Resources.MicrosoftOfficeRepair_CouldNotDetectVersion, officeVersion));
            }
            else
            {
                _officeRepairActionForm.EnableRepairOption(command);
            }
        }

        private IEnumerable<OfficeAppInfo> GetCheckedAppInfos()
        {
            var selectedActionForms = _actionForms.Where(x => x.CheckBox.IsChecked == true);
            // Keeps every app info whose type matches a checked form, including several infos of
            // the same type. ToList fixes the selection at the moment of the call.
            return _appInfos.Where(x => selectedActionForms.Any(y => y.AppType == x.AppType))
                .ToList();
        }

        private bool ShouldPerformOfficeRepair()
        {
            // IsChecked is a nullable bool, so an indeterminate checkbox counts as unchecked.
            return _officeRepairActionForm.CheckBox.IsChecked == true;
        }

        private void RunRepairButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The action panel is swapped for the console and the logger is cleared first, so the
            // console shows only this run's output. The panel is not restored afterwards;
            // ShowPanel or HidePanel reset the visibility.
            _actionsPanel.Visibility = Visibility.Collapsed;
            _console.Visibility = Visibility.Visible;
            _loggerService.Reset();

            try
            {
                _repairService.Repair(BuildConfigurationModel());
                _loggerService.TraceInformation(Resources.ExecuteRepair_RepairSuccessful);
            }
            catch (Exception ex)
            {
                // Any exception from building the model or from the repair is logged as an error
                // rather than rethrown, so the click handler does not raise to WPF.
                _loggerService.TraceError(string.Format(Resources.ExecuteRepair_RepairFailedTemplate, ex.Message));
            }
        }

        private void GenerateRegFileButton_Click(object sender, RoutedEventArgs e)
        {
            var appInfos = GetCheckedAppInfos();
            const string filter = "Registry files (*.reg)|*.reg";
            var initialFileName = "RepairInterop.reg";
            // SaveFileDialog returns a nullable bool; only true, meaning the user confirmed a
            // path, writes the file, while cancel or null does nothing.
            var dialogResult = _messageBoxService.SaveFileDialog(filter, "reg", true, initialFileName, out var fullPath);
            if (dialogResult == true)
            {
                _scriptGeneratorService.GenerateRegFile(appInfos, fullPath);
                _loggerService.TraceInformation("Script generated successfully, file was saved as " + fullPath);
            }
        }

        private void ExportConfigurationButtonOnClick(object sender, RoutedEventArgs e)
        {
            const string filter = "Json files (*.json)|*.json";
            var initialFileName = "UiPath_RepairTool_Configuration";
            var dialogResult = _messageBoxService.SaveFileDialog(filter, "json", true, initialFileName, out var fullPath);
            if (dialogResult == true)
            {
                // Exports the same model the repair button would run, so the saved JSON mirrors
                // the checkbox state at the time of the click.
                _configurationLoaderService.Persist(BuildConfigurationModel(), fullPath);
                _loggerService.TraceInformation("Persisted the configuration to " + fullPath);
            }
        }

        private ApplyFixConfigurationModel BuildConfigurationModel()
        {
            var model = new ApplyFixConfigurationModel
            {
                AppInfos = GetCheckedAppInfos()
            };

            // Version and bitness are copied only when the Office repair box is checked; otherwise
            // they keep whatever defaults the model type gives them.
            if (ShouldPerformOfficeRepair())
            {
                model.OfficeBitness = _officeBitness;
                model.OfficeVersion = _officeVersion;
            }

            return model;
        }
    }

    /// <summary>
    /// Pairs a checkbox and a text box with an optional app type; the checkbox state is what
    /// GetCheckedAppInfos and ShouldPerformOfficeRepair read.
    /// </summary>
    internal class SingleRepairActionForm
    {
        public CheckBox CheckBox { get; }

        public TextBox TextBox { get; }

        public OfficeAppType? AppType { get; }

        public SingleRepairActionForm(CheckBox checkBox, TextBox textBox, OfficeAppType? appType = null)
        {
            CheckBox = checkBox;
            TextBox = textBox;
            AppType = appType;
        }
    }
}
