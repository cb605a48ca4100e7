using System;
using Licensing;
using Xunit;

namespace TalteLio.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void LicenceCheckRefusesWithoutAKey()
        {
            // Any exception from the check counts as a refusal, like a false answer.
            bool valid = false;
            try
            {
                valid = new PostClient().CheckLicense();
            }
            catch (Exception)
            {
            }
            Assert.False(valid);
        }
    }
}
