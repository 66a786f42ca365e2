/*
 * Runs the tool as a console process: it parses the arguments, applies the optional UI language,
 * wires both executors with their log files and registry and certificate-store wrappers, lets
 * ExecutionCoordinator choose one, and prints the result to standard output as JSON. Any exception
 * from parsing through execution is caught and printed as a single error message instead, so the
 * console receives one JSON response unless serialization itself fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using UiPath.Integration.OfficeExtensions.ExcelAddin;
using UiPath.Integration.OfficeExtensions.OfficeRepair;
using UiPath.Integration.OfficeExtensions.Utils;
using UiPath.Integration.OfficeExtensions.Utils.CertificateStore;

namespace UiPath.Integration.OfficeExtensions
{
    [ExcludeFromCodeCoverage]
    public class Program
    {
        /// <summary>
        /// Argument name, without dashes, whose value is a culture name such as fr-FR.
        /// </summary>
        private const string LanguageArgument = "Language";

        /// <summary>
        /// The process runs in the single-threaded apartment that WPF controls and COM interop
        /// objects need.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            ToolResponse toolResponse;
            try
            {
                var parser = new CommandLineParser();
                var parsedParams = parser.Parse(args);

                // Runs before the executors are built so resource strings loaded afterwards use
                // the requested culture.
                SetLocalizationLanguage(parsedParams);

                var executionCoordinator = new ExecutionCoordinator(GetExcelAddinExecutor(), GetOfficeRepairExecutor());

                var executionResponse = executionCoordinator.Execute(parsedParams);
                toolResponse = BuildToolResponse(executionResponse.Text, executionResponse.Icon, executionResponse.Tag);
            }
            catch (Exception ex)
            {
                // The exception message becomes the response text, with the error icon and no
                // translation tag.
                toolResponse = BuildToolResponse(ex.Message, ExecutionResponseIcons.Error);
            }

            WriteSerializedResponseToConsole(toolResponse);
        }

        private static void SetLocalizationLanguage(Dictionary<string, string> executionParams)
        {
            if (executionParams.ContainsKey(LanguageArgument))
            {
                try
                {
                    // An unknown or malformed culture name is only traced to _OfficeTools.log, and
                    // the resource culture stays as it was.
                    Properties.Resources.Culture = CultureInfo.CreateSpecificCulture(executionParams[LanguageArgument]);
                }
                catch(Exception e)
                {
                    var logWriter = GetLogWriter("_OfficeTools.log");
                    logWriter.Trace($"Error changing UiPath.MicrosoftOffice.Tools resource culture. {e}");
                }
            }
        }

        private static ExcelAddinExecutor GetExcelAddinExecutor()
        {
            // The add-in path has its own log file, shared by every service built in this method.
            var logWriter = GetLogWriter("_ExcelAddIn_Install.log");

            // Certificate imports go into the current user's TrustedPublisher store.
            var x509StoreWrap = new X509StoreWrap("TrustedPublisher",
                                                  StoreLocation.CurrentUser);

            var excelApplicationFactory = new ExcelApplicationFactory();
            var certificateHelper = new CertificateHelper(logWriter, x509StoreWrap);

            var excelAddinChecker = new ExcelAddinChecker(logWriter,
                                                          excelApplicationFactory,
                                                          new RegistryWrap());

            var excelAppService = new ExcelAppService(logWriter, new RegistryWrap());
            var vstoService = new VstoService(logWriter, new RegistryWrap());

            var applicationChecker = new ApplicationChecker(new RegistryWrap(),
                                                            new EnvironmentBitnessService());

            return new ExcelAddinExecutor(excelAppService, vstoService, logWriter, certificateHelper,
                                          excelAddinChecker, applicationChecker);
        }

        private static OfficeRepairExecutor GetOfficeRepairExecutor()
        {
            var logWriter = GetLogWriter("_OfficeExtensions.log");
            return new OfficeRepairExecutor(new OfficeRepairWindowFactory(), logWriter);
        }

        private static ILogWriter GetLogWriter(string logName)
        {
            // Logs go to %LOCALAPPDATA%\UiPath\Logs\ with the given file name; if the variable is
            // unset, the null concatenates as empty and the path starts at \UiPath\Logs\.
            return new LogWriter(System.Environment.GetEnvironmentVariable("LOCALAPPDATA") + @"\UiPath\Logs\", logName);
        }

        private static ToolResponse BuildToolResponse(string text, string icon, string translationTag = null)
        {
            // Wraps the outcome in one message with an OK button and id 1; Retry is left at false.
            return new ToolResponse
            {
                Messages = new List<ToolMessage>
                {
                    new ToolMessage
                    {
                        Buttons = "OK",
                        Id = "1",
                        Text = text,
                        Icon = icon,
                        TranslationTag = translationTag
                    }
                }
            };
        }

        private static void WriteSerializedResponseToConsole(ToolResponse response)
        {
            var jsonSerializer = new JsonSerializer();
            Console.WriteLine(jsonSerializer.Serialize(response));
        }
    }
}
