/*
 * Contract for actions that take string parameters and return an ExecutionResponse.
 */
using System.Collections.Generic;

namespace UiPath.Integration.OfficeExtensions
{
    public interface IExecutor
    {
        ExecutionResponse Execute(Dictionary<string, string> executionParams);
    }
}
