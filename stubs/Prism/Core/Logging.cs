// Stand-in for Prism 7 (Prism.Core: Prism.Logging), written for this project from its callers.
namespace Prism.Logging
{
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    public enum Priority
    {
        None,
        High,
        Medium,
        Low
    }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    /// <summary>Writes to the trace listeners; used until the application registers its own.</summary>
    public class TextLogger : ILoggerFacade
    {
        public void Log(string message, Category category, Priority priority)
        {
            System.Diagnostics.Trace.WriteLine($"{category.ToString().ToUpperInvariant()}: {message}. Priority: {priority}.");
        }
    }
}
