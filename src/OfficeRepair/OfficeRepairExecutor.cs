/*
 * Runs an Office repair either silently from a configuration file or interactively through a
 * window, and turns the outcome into an ExecutionResponse. Execute picks the path from the
 * parameters. The silent path builds its own set of services with a dated log file, loads the
 * configuration and passes it to the repair service. The interactive path shows a window from the
 * injected factory as a modal dialog. Both paths report only the done or cancelled text, each with
 * the information icon.
 */
using System;
using System.Collections.Generic;
using UiPath.Integration.OfficeExtensions.OfficeRepair.Services;
using UiPath.Integration.OfficeExtensions.Utils;

namespace UiPath.Integration.OfficeExtensions.OfficeRepair
{
    internal class OfficeRepairExecutor : IOfficeRepairExecutor
    {
        public const string ResponseDone = "Repair done";
        public const string ResponseCancelled = "Repair cancelled";

        /// <summary>
        /// If this parameter key is present, silent mode runs, and its value is used as the
        /// configuration file path.
        /// </summary>
        private const string SilentExecutionArgument = "RunRepair";

        private readonly IOfficeRepairWindowFactory _officeRepairWindowFactory;
        private readonly ILogWriter _logWriter;

        internal OfficeRepairExecutor(IOfficeRepairWindowFactory officeRepairWindowFactory, ILogWriter logWriter)
        {
            _officeRepairWindowFactory = officeRepairWindowFactory;
            _logWriter = logWriter;
        }

        public ExecutionResponse Execute(Dictionary<string, string> executionParams)
        {
            // Silent mode takes priority whenever the key is present, whatever other parameters
            // are passed.
            if (executionParams.ContainsKey(SilentExecutionArgument))
            {
                return ExecuteSilently(executionParams[SilentExecutionArgument]);
            }

            // ShowDialog returns a nullable bool. Only an explicit true counts as done. False, or
            // null when the window closes without a result, is reported as cancelled.
            return _officeRepairWindowFactory.Create(_logWriter).ShowDialog() == true
                ? new ExecutionResponse { Text = ResponseDone, Icon = ExecutionResponseIcons.Information }
                : new ExecutionResponse { Text = ResponseCancelled, Icon = ExecutionResponseIcons.Information };
        }

        private ExecutionResponse ExecuteSilently(string configurationFile)
        {
            // The file name starts with today's date in yy-MM-dd form, so all silent runs on the
            // same day use the same log file name.
            var loggerService =
                new ToLogFileLoggerService($"{DateTime.Today:yy-MM-dd}_UiPath_OfficeRepair.log", _logWriter);
            var registryService = new RegistryWrap();
            var fileSystemService = new FileSystemService(loggerService);
            var externalProcessExecutorService = new ExternalProcessExecutorService();
            var jsonSerializerService = new JsonSerializerService(loggerService);
            var bitnessService = new EnvironmentBitnessService();
            // Services are built in dependency order, because each constructor takes instances
            // created above it. The same logger, file system and process executor objects are
            // shared among them.
            var scriptGeneratorService =
                new ScriptGeneratorService(loggerService, fileSystemService, registryService, bitnessService);
            var backupService = new BackupService(fileSystemService, externalProcessExecutorService, loggerService,
                jsonSerializerService);
            var registryRepairService = new RegistryRepairService(scriptGeneratorService, backupService,
                fileSystemService,
                externalProcessExecutorService, loggerService);
            var officeRepairService = new MicrosoftOfficeRepairService(externalProcessExecutorService, registryService,
                loggerService);
            var configurationLoaderService = new ConfigurationLoaderService(jsonSerializerService, fileSystemService);
            var repairService = new RepairService(registryRepairService, officeRepairService);

            // Any exception from loading or repairing is logged and reported as cancelled; the
            // caller receives no details of the failure.
            try
            {
                var configuration = configurationLoaderService.Load(configurationFile);
                repairService.Repair(configuration);

                return new ExecutionResponse { Text = ResponseDone, Icon = ExecutionResponseIcons.Information };
            }
            catch (Exception e)
            {
                loggerService.TraceError(e.Message);
                return new ExecutionResponse { Text = ResponseCancelled, Icon = ExecutionResponseIcons.Information };
            }
        }
    }
}
