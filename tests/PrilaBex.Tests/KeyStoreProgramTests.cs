using System.IO;
using Xunit;

namespace PrilaBex.Tests
{
    public class KeyStoreProgramTests
    {
        [Fact]
        public void MpiexecVersion()
        {
            using (UserHome home = new UserHome())
            {
                Assert.Equal(Session.Version, home.Run("mpiexec.exe", "-version").Trim());
            }
        }
    }
}
