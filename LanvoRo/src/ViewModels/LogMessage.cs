/*
 * An empty message type with only a parameterless constructor.
 */
namespace LanvoRo.ViewModels
{
    public class LogMessage
    {
        public LogMessage ()
        {

        }
    }
}
