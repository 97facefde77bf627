/*
 * Observable list of LogMessage items that raises change notifications when items change.
 */
using System.Collections.ObjectModel;
namespace LanvoRo.ViewModels
{
    public class LogMessageCollection : ObservableCollection<LogMessage>
    {
        public LogMessageCollection() : base()
        {
        }
    }
}
