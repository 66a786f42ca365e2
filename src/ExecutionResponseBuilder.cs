/*
 * Fills one ExecutionResponse through chained setters and hands it out from Build. AsInfo and
 * AsError overwrite each other's icon, so the last call wins; Build returns the same instance each
 * time, so setters called after Build still change the response already returned.
 */
namespace UiPath.Integration.OfficeExtensions
{
    internal class ExecutionResponseBuilder
    {
        private readonly ExecutionResponse _instance;

        public ExecutionResponseBuilder()
        {
            _instance = new ExecutionResponse();
        }

        public ExecutionResponseBuilder WithText(string text)
        {
            _instance.Text = text;
            return this;
        }

        public ExecutionResponseBuilder AsInfo()
        {
            _instance.Icon = ExecutionResponseIcons.Information;
            return this;
        }

        public ExecutionResponseBuilder AsError()
        {
            _instance.Icon = ExecutionResponseIcons.Error;
            return this;
        }

        public ExecutionResponseBuilder WithTag(string tag)
        {
            _instance.Tag = tag;
            return this;
        }

        public ExecutionResponse Build()
        {
            return _instance;
        }
    }
}
