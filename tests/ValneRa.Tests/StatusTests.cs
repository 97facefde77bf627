/*
 * Checks that Status.UpdateStatus keeps the worse of two states in either argument position: Warn
 * over Completed, Failed over Warn.
 */
using TeldaLin.Assist.Client.Utilities;
using Xunit;

namespace ValneRa.Tests
{
    public class StatusTests
    {
        [Fact]
        public void UpdateStatusKeepsTheWorseState()
        {
            Assert.Equal(StatusTypes.Warn, Status.UpdateStatus(StatusTypes.Completed, StatusTypes.Warn));
            Assert.Equal(StatusTypes.Failed, Status.UpdateStatus(StatusTypes.Failed, StatusTypes.Warn));
        }
    }
}
